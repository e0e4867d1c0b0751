/// <summary>
/// Every field is a string, so each column is kept as decoded text, prices included.
/// </summary>
public class GameOrder360Data : GameConnectionData
{
	public string _itemmallId, _accessToken, _username, _qihooUserId, _orderGuid, _productName, _priceRMB, _exchangeRate, _appName, _notifyUri, _appExt1, _appExt2;

	public static GameConnectionData CreateNew()
	{
		return new GameOrder360Data();
	}
}

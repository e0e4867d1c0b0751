/// <summary>
/// Holds one item-mall purchase reply: readJson replaces _data with a new Data filled from row 1.
/// </summary>
public class GameBuyItemmallData : GameConnectionData
{
	public class Data
	{
		public string _id;
		public string _newItemUID, _newCharUID, _newSupporterUID;
		public int _newQty;
	}

	public Data _data;

	public static GameConnectionData CreateNew()
	{
		return new GameBuyItemmallData();
	}

	public override void readJson(JSONObject json)
	{
		_data = new Data();
		readRow(_data, json, 1);
	}
}

/// <summary>
/// Each readJson replaces _data with a new Data filled from table row 1; CreateNew returns an empty
/// instance.
/// </summary>
public class GameDayLoginGiftData : GameConnectionData
{
	public class Data
	{
		public int _day;
		public string _newItemUID, _newCharUID, _newSupporterUID;
	}

	public Data _data;

	public static GameConnectionData CreateNew()
	{
		return new GameDayLoginGiftData();
	}

	public override void readJson(JSONObject json)
	{
		_data = new Data();
		readRow(_data, json, 1);
	}
}

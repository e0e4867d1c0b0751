/*
 * Daily login gifts read from JSON through readTable: for each day, a resource type, an item or
 * character info id, a quantity and a quality.
 */
using System.Collections.Generic;

public class GameDayLoginGiftListData : GameConnectionData
{
	public class Data
	{
		public string _resourceType;
		public int _day, _itemOrCharInfoId, _qty, _quality;
	}

	public List<Data> _dataList = new List<Data>();

	public static GameConnectionData CreateNew()
	{
		return new GameDayLoginGiftListData();
	}

	public override void readJson(JSONObject json)
	{
		readTable(json, _dataList);
	}
}

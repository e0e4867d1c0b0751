/*
 * Holds rows of a type string and five integers, among them a probability; readJson passes them
 * with the JSON to readTable.
 */
using System.Collections.Generic;

public class GameItemmallEggPoolData : GameConnectionData
{
	public class Data
	{
		public string _type;
		public int _groupId, _itemOrCharInfoId, _quality, _qty, _probability;
	}

	public List<Data> _dataList = new List<Data>();

	public static GameConnectionData CreateNew()
	{
		return new GameItemmallEggPoolData();
	}

	public override void readJson(JSONObject json)
	{
		readTable(json, _dataList);
	}
}

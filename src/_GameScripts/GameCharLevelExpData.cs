/*
 * Parses a table of per-character level and exp rows into _dataList through readTable, one Data
 * per row.
 */
using System.Collections.Generic;

public class GameCharLevelExpData : GameConnectionData
{
	public class Data
	{
		public string _id;
		public int _level, _exp;
	}

	public List<Data> _dataList = new List<Data>();

	public static GameConnectionData CreateNew()
	{
		return new GameCharLevelExpData();
	}

	public override void readJson(JSONObject json)
	{
		readTable(json, _dataList);
	}
}

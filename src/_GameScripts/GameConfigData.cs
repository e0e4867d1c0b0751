/*
 * Parses a table of config rows, each a key with string and int values, into _dataList through
 * readTable.
 */
using System.Collections.Generic;

public class GameConfigData : GameConnectionData
{
	public class Data
	{
		public string _key, _strValue;
		public int _intValue;
	}

	public List<Data> _dataList = new List<Data>();

	public static GameConnectionData CreateNew()
	{
		return new GameConfigData();
	}

	public override void readJson(JSONObject json)
	{
		readTable(json, _dataList);
	}
}

/*
 * A GameConnectionData holding rows of one string field; readJson passes the JSON and the row list
 * to readTable.
 */
using System.Collections.Generic;

public class GameSystemMessageData : GameConnectionData
{
	public class Data
	{
		public string _msg;
	}

	public List<Data> _dataList = new List<Data>();

	public static GameConnectionData CreateNew()
	{
		return new GameSystemMessageData();
	}

	public override void readJson(JSONObject json)
	{
		readTable(json, _dataList);
	}
}

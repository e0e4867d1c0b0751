/*
 * Connection data holding rows of GameItemmallEggPoolData.Data; readJson fills _dataList from the
 * JSON through the base class's readTable.
 */
using System.Collections.Generic;

public class GameItemmallBoxGroupData : GameConnectionData
{
	public List<GameItemmallEggPoolData.Data> _dataList = new List<GameItemmallEggPoolData.Data>();

	public static GameConnectionData CreateNew()
	{
		return new GameItemmallBoxGroupData();
	}

	public override void readJson(JSONObject json)
	{
		readTable(json, _dataList);
	}
}

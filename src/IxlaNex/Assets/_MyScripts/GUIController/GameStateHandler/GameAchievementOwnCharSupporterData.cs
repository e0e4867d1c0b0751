/*
 * Character or supporter rows (info id and type) read from JSON through readTable into _dataList.
 */
using System.Collections.Generic;

public class GameAchievementOwnCharSupporterData : GameConnectionData
{
	public class Data
	{
		public int _charInfoId, _type;
	}

	public List<Data> _dataList = new List<Data>();

	public static GameConnectionData CreateNew()
	{
		return new GameAchievementOwnCharSupporterData();
	}

	public override void readJson(JSONObject json)
	{
		readTable(json, _dataList);
	}
}

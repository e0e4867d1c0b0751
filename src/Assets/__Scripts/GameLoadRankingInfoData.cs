/*
 * Ranking rows read from JSON through readTable into _dataList: nickname, id, king level, rank,
 * achievement points and total zhanLi.
 */
using System.Collections.Generic;

public class GameLoadRankingInfoData : GameConnectionData
{
	public class Data
	{
		public string _nickname;
		public int _id, _kingLevel, _rank, _totalAchievementPoint, _totalZhanLi;
	}

	public List<Data> _dataList = new List<Data>();

	public static GameConnectionData CreateNew()
	{
		return new GameLoadRankingInfoData();
	}

	public override void readJson(JSONObject json)
	{
		readTable(json, _dataList);
	}
}

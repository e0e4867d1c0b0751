/*
 * TaoFa ranking rows read from JSON through readTable into _dataList: nickname, id, the three
 * versus counters and total zhanLi.
 */
using System.Collections.Generic;

public class GameLoadRankingTaoFaInfoData : GameConnectionData
{
	public class Data
	{
		public string _nickname;
		public int _id, _sumVersusCount, _totalVersusWinCount, _totalVersusByWinCount, _totalZhanLi;
	}

	public List<Data> _dataList = new List<Data>();

	public static GameConnectionData CreateNew()
	{
		return new GameLoadRankingTaoFaInfoData();
	}

	public override void readJson(JSONObject json)
	{
		readTable(json, _dataList);
	}
}

/*
 * Appends one Data per stage row of a server table to _dataList.
 */
using System.Collections.Generic;

public class GameLoginPlayerStageProgressData : GameConnectionData
{
	public class Data
	{
		public int _stageInfoId, _playCount, _winCount, _bestClearTime, _bestKoCount, _bestChainCount, _quickPlayCount;
		/// <summary>
		/// A long, so this is read through Convert.ChangeType as a plain number, never through the
		/// DateTime path.
		/// </summary>
		public long _resetStageAvailableTime;
	}

	public List<Data> _dataList = new List<Data>();

	public static GameConnectionData CreateNew()
	{
		return new GameLoginPlayerStageProgressData();
	}

	public override void readJson(JSONObject json)
	{
		readTable(json, _dataList);
	}
}

/*
 * Holds rows of two string ids and nine integers in a list; readJson hands that list and the JSON
 * to the inherited readTable, and CreateNew returns an empty instance.
 */
using System.Collections.Generic;

public class GameVersusPVPCharInfoData : GameConnectionData
{
	public class Data
	{
		public string _id, _playerId;
		public int _charInfoId, _kingdomNameId, _level, _spMax, _phyAtkLow, _phyAtkHigh, _phyDef, _critical, _orderSpeed;
	}

	public List<Data> _dataList = new List<Data>();

	public static GameConnectionData CreateNew()
	{
		return new GameVersusPVPCharInfoData();
	}

	public override void readJson(JSONObject json)
	{
		readTable(json, _dataList);
	}
}

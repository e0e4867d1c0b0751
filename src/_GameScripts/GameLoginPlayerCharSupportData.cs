/*
 * Appends one Data per supporter row of a server table to _dataList, skipping the column-name row.
 */
using System.Collections.Generic;

public class GameLoginPlayerCharSupportData : GameConnectionData
{
	public class Data
	{
		public string _id;
		public int _charInfoId, _kingdomNameId, _quality;
		/// <summary>
		/// Two slots by default; an array value in the row replaces it at its own length.
		/// </summary>
		public int[] _equipItemUIDs = new int[2];
	}

	public List<Data> _dataList = new List<Data>();

	public static GameConnectionData CreateNew()
	{
		return new GameLoginPlayerCharSupportData();
	}

	public override void readJson(JSONObject json)
	{
		readTable(json, _dataList);
	}
}

/*
 * Turns each row after the column-name row into a Data describing one character and appends it to
 * _dataList.
 */
using System.Collections.Generic;

public class GameLoginPlayerCharData : GameConnectionData
{
	public class Data
	{
		public string _id;
		public int _charInfoId, _kingdomNameId, _quality, _level, _exp;
		public CharPrimaryAttrib _charPrimaryAttrib = new CharPrimaryAttrib();
		public UnitAttrib _unitAttrib = new UnitAttrib();
		/// <summary>
		/// Five slots by default. A JSON array in the row replaces this array with one of the
		/// incoming array's own length.
		/// </summary>
		public int[] _equipItemUIDs = new int[5];
	}

	public List<Data> _dataList = new List<Data>();

	public static GameConnectionData CreateNew()
	{
		return new GameLoginPlayerCharData();
	}

	public override void readJson(JSONObject json)
	{
		readTable(json, _dataList);
	}
}

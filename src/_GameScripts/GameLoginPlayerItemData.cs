/*
 * Reads each item row of a server table into a Data appended to _dataList. Earlier entries stay,
 * because readTable does not clear the list.
 */
using System.Collections.Generic;

public class GameLoginPlayerItemData : GameConnectionData
{
	public class Data
	{
		public string _id;
		public int _itemInfoId, _itemQty, _quality, _minLevel, _rare, _modExp, _modLevel, _slotCount, _embedItemId1, _embedItemId2, _embedItemId3;
	}

	public List<Data> _dataList = new List<Data>();

	public static GameConnectionData CreateNew()
	{
		return new GameLoginPlayerItemData();
	}

	public override void readJson(JSONObject json)
	{
		readTable(json, _dataList);
	}
}

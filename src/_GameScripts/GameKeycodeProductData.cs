/*
 * Collects the data rows of a server table into _dataList, one Data per row after the column-name
 * row.
 */
using System.Collections.Generic;

public class GameKeycodeProductData : GameConnectionData
{
	public class Data
	{
		public string _resourceType;
		public int _itemOrCharInfoId, _quality, _qty;
	}

	public List<Data> _dataList = new List<Data>();

	public static GameConnectionData CreateNew()
	{
		return new GameKeycodeProductData();
	}

	public override void readJson(JSONObject json)
	{
		// readTable appends without clearing, so a second readJson adds to the earlier rows.
		readTable(json, _dataList);
	}
}

/*
 * Holds rows of eight strings, a float, two DateTime fields (hence the System import) and
 * seventeen integers; readJson passes the JSON and the row list to readTable, and CreateNew
 * returns an empty instance.
 */
using System;
using System.Collections.Generic;

public class GameItemmallData : GameConnectionData
{
	public class Data
	{
		public string _id, _productIdentifier, _name, _desc, _iconName, _costDisplay, _type, _paycode;
		public float _costPay;
		public DateTime _promoteDateBegin, _promoteDateEnd;
		public int _itemOrCharInfoId, _quality, _qty, _costCash, _costGoldcoin, _promoteCostCash, _promoteCostGoldcoin, _consumable, _enableDoubleGain;
		public int _eggPoolGroupId, _boxGroupId, _addBattleEnergy, _addVersusEnergy, _addCash, _addGoldcoin, _addInvSize, _sellOnlyPromote;
	}

	public List<Data> _dataList = new List<Data>();

	public static GameConnectionData CreateNew()
	{
		return new GameItemmallData();
	}

	public override void readJson(JSONObject json)
	{
		readTable(json, _dataList);
	}
}

/*
 * Holds rows of three strings and fifteen integers each; readJson passes the JSON and the row list
 * to the inherited readTable, and CreateNew returns an empty instance.
 */
using System.Collections.Generic;

public class GameAchievementQuestData : GameConnectionData
{
	public class Data
	{
		public string _type, _name, _rewardItemCharSupporterType;
		public int _id, _counter, _reqCounter, _reqValue, _gotReward, _sortOrder, _rewardPoint, _rewardGoldcoin, _rewardCash, _rewardFame, _rewardExp, _rewardBagSize;
		public int _rewardItemCharSupporterId, _quality, _qty;
	}

	public List<Data> _dataList = new List<Data>();

	public static GameConnectionData CreateNew()
	{
		return new GameAchievementQuestData();
	}

	public override void readJson(JSONObject json)
	{
		readTable(json, _dataList);
	}
}

/// <summary>
/// Holds one achievement reward reply: readJson makes a new Data and fills it from row 1 of the
/// table.
/// </summary>
public class GameAchievementQuestRewardData : GameConnectionData
{
	public class Data
	{
		public int _achievementId, _addedInvSize;
		public string _newItemUID, _newCharUID, _newSupporterUID;
	}

	public Data _data;

	public static GameConnectionData CreateNew()
	{
		return new GameAchievementQuestRewardData();
	}

	public override void readJson(JSONObject json)
	{
		_data = new Data();
		readRow(_data, json, 1);
	}
}

/// <summary>
/// Holds one reward row: readJson builds a new Data and fills it from row 1, so earlier values
/// never survive a reread.
/// </summary>
public class GameEndStageRewardData : GameConnectionData
{
	public class Data
	{
		public int _rewardIndex, _resourceType, _itemOrCharInfoId, _randQty;
		public string _newItemUID, _newCharUID, _newSupporterUID;
	}

	public Data _data;

	public static GameConnectionData CreateNew()
	{
		return new GameEndStageRewardData();
	}

	public override void readJson(JSONObject json)
	{
		_data = new Data();
		readRow(_data, json, 1);
	}
}

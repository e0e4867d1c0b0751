/// <summary>
/// Holds a single row instead of a list: each readJson call replaces _data with a new Data and
/// fills it through readRow, so values from an earlier call are not kept.
/// </summary>
public class GameVersusPVPPlayerInfoData : GameConnectionData
{
	public class Data
	{
		public int _versusEnergy, _winLoseCash, _winLoseFame, _winLoseExp, _winStatus;
		public long _lastGenVersusEnergyTime, _versusPVPRecordId;
		public string _charUID1, _charUID2, _charUID3, _targetNickName, _targetCharUID1, _targetCharUID2, _targetCharUID3;
	}

	public Data _data;

	public static GameConnectionData CreateNew()
	{
		return new GameVersusPVPPlayerInfoData();
	}

	public override void readJson(JSONObject json)
	{
		_data = new Data();
		readRow(_data, json, 1);
	}
}

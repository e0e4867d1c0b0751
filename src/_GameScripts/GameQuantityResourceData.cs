/// <summary>
/// readJson fills a new Data from row 1. Field lookup is case-sensitive, so _goldcoin needs a
/// column named goldcoin, not goldCoin.
/// </summary>
public class GameQuantityResourceData : GameConnectionData
{
	public class Data
	{
		public int _kingLevel, _exp, _cash, _goldcoin, _fame, _battleEnergy, _versusEnergy, _totalZhanLi, _invSize, _allyPoint;
		public long _lastGenBattleEnergyTime, _lastGenVersusEnergyTime;
		public uint _msgFlag;
	}

	public Data _data;

	public static GameConnectionData CreateNew()
	{
		return new GameQuantityResourceData();
	}

	public override void readJson(JSONObject json)
	{
		_data = new Data();
		readRow(_data, json, 1);
	}
}

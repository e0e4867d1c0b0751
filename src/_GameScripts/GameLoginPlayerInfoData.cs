/// <summary>
/// Holds the player's profile from one login reply. The inherited readJson fills these fields from
/// row 1, matching each column name with a leading underscore. Any field without a matching column
/// keeps its default. The uint flag fields are parsed with Convert.ChangeType, so their columns
/// must hold non-negative whole numbers within uint range. _dayLoginStartDate is a string, so it
/// stays decoded text rather than becoming a DateTime.
/// </summary>
public class GameLoginPlayerInfoData : GameConnectionData
{
	public string _id, _nickname, _battleCharUID1, _battleCharUID2, _battleCharUID3, _battleSupportCharUID1, _versusCharUID1, _versusCharUID2, _versusCharUID3, _versusSupportCharUID1, _dayLoginStartDate;
	public long _takeSalaryAvailableTime, _lastGenBattleEnergyTime, _lastGenVersusEnergyTime;
	public uint _tutorBitFlag, _msgFlag;
	public int _kingdomNameId, _fame, _rank, _kingLevel, _exp, _cash, _goldCoin, _battleEnergy, _versusEnergy, _salaryTaken, _charGetCount, _maxCharLevel;
	public int _battleWinCount, _totalKoCount, _maxChainCount, _maxDamage, _battleItemID1, _battleItemID2, _battleItemID3, _invSize, _totalZhanLi;
	public int _totalVersusCount, _totalVersusWinCount, _totalVersusWinCash, _totalVersusWinFame, _totalVersusByCount, _totalVersusByWinCount, _totalVersusByLoseCash, _totalVersusByLoseFame;
	public int _canGotDayLoginGiftFlag, _gotDayLoginGiftCount, _canGotPayDayLoginGiftFlag, _gotPayDayLoginGiftCount, _totalAchievementPoint;
	public int _allyPoint, _lastBackingAllyCount, _lastBackingNonAllyCount, _lastBackingAllyPoint;

	public static GameConnectionData CreateNew()
	{
		return new GameLoginPlayerInfoData();
	}
}

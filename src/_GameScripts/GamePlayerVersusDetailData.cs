/// <summary>
/// Fills its eight versus counters from row 1 through the base readJson; missing columns leave
/// zero.
/// </summary>
public class GamePlayerVersusDetailData : GameConnectionData
{
	public int _totalVersusCount, _totalVersusWinCount, _totalVersusWinCash, _totalVersusWinFame, _totalVersusByCount, _totalVersusByWinCount, _totalVersusByLoseCash, _totalVersusByLoseFame;

	public static GameConnectionData CreateNew()
	{
		return new GamePlayerVersusDetailData();
	}
}

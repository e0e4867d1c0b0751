/// <summary>
/// Adds no fields or parsing to GameConnectionData; CreateNew returns a new instance.
/// </summary>
public class GameVersusLogRecData : GameConnectionData
{
	public static GameConnectionData CreateNew()
	{
		return new GameVersusLogRecData();
	}
}

// Server data kept between scenes.
public class GameConnectionDataPool
{
	/// <summary>
	/// Created once when the class is first used; Instance always returns this same object.
	/// </summary>
	static GameConnectionDataPool _instance = new GameConnectionDataPool();

	public GameSystemMessageData _systemMessageData;
	public GameVersusLogRecData _versusLogRecData;

	public static GameConnectionDataPool Instance {
		get { return _instance; }
	}
}

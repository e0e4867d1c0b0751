/*
 * Command objects that hold the arguments of a GameCenter call in public fields and forward them
 * to the singleton when excute runs. Each excute returns the bool from the matching GameCenter
 * method, which only says whether the request was started; outcomes arrive later through
 * GameCenter's static events. All of them need a GameCenter to exist, because
 * GameCenter.instance() is used without a null check.
 */
using UnityEngine;

public abstract class GameCenterCmd
{
	public abstract bool excute();
}

public class GameCenterInitCmd : GameCenterCmd
{
	public string _gameIdentifier;
	
	/// <summary>
	/// Always returns true, even when a null identifier leaves GameCenter uninitialised and its
	/// later requests are refused.
	/// </summary>
	public override bool excute()
	{
		GameCenter.instance().init(_gameIdentifier);
		return true;
	}
}

public class GameCenterReportAchievementCmd : GameCenterCmd
{
	public string _achievementIdentifier;
	public float _percentage;
	
	public override bool excute()
	{
		return GameCenter.instance().reportAchievement(_achievementIdentifier, _percentage);
	}
}

public class GameCenterReportLeaderboardCmd : GameCenterCmd
{
	public string _leaderboardIdentifier;
	public int _value;
	
	public override bool excute()
	{
		return GameCenter.instance().reportLeaderboard(_leaderboardIdentifier, _value);
	}
}

public class GameCenterReportPlayPointCmd : GameCenterCmd
{
	public string _playPointType;
	public int _point;
	
	public override bool excute()
	{
		return GameCenter.instance().reportPlayPoint(_playPointType, _point);
	}
}

public class GameCenterGetGamePointCmd : GameCenterCmd
{
	public override bool excute()
	{
		return GameCenter.instance().getGamePoint();
	}
}

public class GameCenterLoadAchievementListCmd : GameCenterCmd
{
	public override bool excute()
	{
		return GameCenter.instance().loadAchievementList();
	}
}

public class GameCenterLoadPlayerAchievementListCmd : GameCenterCmd
{
	public override bool excute()
	{
		return GameCenter.instance().loadPlayerAchievementList();
	}
}

public class GameCenterLoadLeaderboardListCmd : GameCenterCmd
{
	public override bool excute()
	{
		return GameCenter.instance().loadLeaderboardList();
	}
}

public class GameCenterLoadPlayerLeaderboardListCmd : GameCenterCmd
{
	public string _leaderboardIdentifier;
	
	public override bool excute()
	{
		return GameCenter.instance().loadPlayerLeaderboardList(_leaderboardIdentifier);
	}
}

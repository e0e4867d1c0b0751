/// <summary>
/// Each command object carries the parameters of one server request as public fields. A caller
/// fills the fields and then calls excute. By default excute passes the whole object to
/// GameConnection.instance().request, so the concrete class and its field values are the entire
/// payload. In this file only GameConnectionInitCmd overrides excute, and it calls init instead of
/// request. Classes with no fields send nothing but their type. The reset methods give the array
/// fields a fixed size of three.
/// </summary>
public abstract class GameConnectionCmd
{
	/// <summary>
	/// This is virtual so that a command can use a different GameConnection entry point. The
	/// default passes the command itself, so every field must be set before the call.
	/// </summary>
	public virtual void excute()
	{
		GameConnection.instance().request(this);
	}
}

public class GameConnectionInitCmd : GameConnectionCmd
{
	public string _gameIdentifier;
	public int _gameVersionCode;

	public override void excute()
	{
		// The identifier and version code go to init as arguments, so this command is never handed
		// to request.
		GameConnection.instance().init(_gameIdentifier, _gameVersionCode);
	}
}

public class GameSetTutorFlagCmd : GameConnectionCmd
{
	public Inventory.TutorLesson _tutorLesson;
}

public class GameEquipCharCmd : GameConnectionCmd
{
	public string[] _charUID;
	public int[] _charInfoId;

	/// <summary>
	/// Rebuilds both arrays with three slots. Each UID becomes the string "0" and each info id
	/// becomes 0, which replaces any earlier selection.
	/// </summary>
	public void reset()
	{
		_charUID = new string[] { "0", "0", "0" };
		_charInfoId = new int[3];
	}
}

public class GameEquipSupporterCmd : GameConnectionCmd
{
	public string _supporterUID;
	public int _charInfoId;
}

public class GameEuipItemCmd : GameConnectionCmd
{
	public bool _equipFlag;
	public string _itemUID;
	public int _itemId;
	public string _charUID;
	public string _supporterUID;
}

public class GameSetBattleItemCmd : GameConnectionCmd
{
	public int[] _itemId;

	/// <summary>
	/// Allocates a new three-slot array of zero ids, matching the three slots that
	/// GameEquipCharCmd.reset gives.
	/// </summary>
	public void reset()
	{
		_itemId = new int[3];
	}
}

public class GameStartStageCmd : GameConnectionCmd
{
	public int _stageInfoId;
	public string _backingPlayerId;
}

public class GameStartStageQuickPlayCmd : GameConnectionCmd
{
	public int _stageInfoId;
}

public class GameResetQuickPlayCmd : GameConnectionCmd
{
	public int _chapterNameId;
}

public class GameEndStageCmd : GameConnectionCmd
{
	public long _stageRecordId;
	public int _stageInfoId;
	public int _killMobExpAdd;
	public int _killMobCashAdd;
	public int _killMobFameAdd;
	public int _isFinish;
	public int _isWin;
	public int _clearTime;
	public int _killCount;
	public int _maxChainCount;

	/// <summary>
	/// Zeroes every field, so a reused command carries no values over from the previous stage end.
	/// </summary>
	public void reset()
	{
		_stageRecordId = 0;
		// The chained assignment runs from right to left and sets all nine int fields to 0.
		_stageInfoId = _killMobExpAdd = _killMobCashAdd = _killMobFameAdd = _isFinish = _isWin = _clearTime = _killCount = _maxChainCount = 0;
	}
}

public class GameEndStagePaidBoxCmd : GameConnectionCmd
{
	public long _stageRecordId;
	public int _stageInfoId;
}

public class GameSetUseBattleItemCmd : GameConnectionCmd
{
	public int _itemId;
}

public class GameQiangFaUpLevelCmd : GameConnectionCmd
{
	public int _type;
	public string _uniqueId;
	public int _expAdd;
	public string[] _jisiList;
	/// <summary>
	/// This count is a separate field from _jisiList. Nothing here derives one from the other, so
	/// callers set both.
	/// </summary>
	public int _jisiListLength;
	public int[] _jisiListType;
}

public class GameQiangFaUpQualityCmd : GameConnectionCmd
{
	public int _type;
	public string _uniqueId;
	public string[] _jisiList;
	public int _jisiListLength;
}

public class GameXiangQianCmd : GameConnectionCmd
{
	public int _mode;
	public string _itemUID;
	public string _embedItemUID;
	public int _slotIndex;
}

/// <summary>
/// These commands carry no parameters, so only their class tells them apart when they are passed to
/// request.
/// </summary>
public class GameCheckMessageFlagCmd : GameConnectionCmd {}
public class GameTakeSalaryCmd : GameConnectionCmd {}
public class GameUpRankCmd : GameConnectionCmd {}
public class GameCheckGameStatusCmd : GameConnectionCmd {}
public class GameLoadItemmallCmd : GameConnectionCmd {}
public class GameLoadItemmallEggPoolCmd : GameConnectionCmd {}
public class GameLoadItemmallBoxGroupCmd : GameConnectionCmd {}
public class GameGetDayLoginGiftListCmd : GameConnectionCmd {}
public class GameGetPayDayLoginGiftListCmd : GameConnectionCmd {}
public class GameLoadAchievementCmd : GameConnectionCmd {}

public class GameBuyItemmallCmd : GameConnectionCmd
{
	public string _itemmallId;
	public int _promotePrice;
}

public class GameValidateItemmallCmd : GameConnectionCmd
{
	public string _productIdentifier;
	public string _receipt;
	public int _sandbox;
}

public class GameOrderProductCmd : GameConnectionCmd
{
	public string _payMethod;
	public string _productIdentifier;
}

public class GameOrder360ProductCmd : GameConnectionCmd
{
	public string _authorCode;
	public string _payMethod;
	public string _productIdentifier;
}

public class GameValidateOrderProductCmd : GameConnectionCmd
{
	public string _orderGuid;
}

public class GameValidateOrderGoogleProductCmd : GameConnectionCmd
{
	public string _purchaseInfo;
	public string _signature;
}

public class GameUseKeycodeProductCmd : GameConnectionCmd
{
	public string _keycode;
}

public class GameGetDayLoginGiftCmd : GameConnectionCmd
{
	public int _day;
}

public class GameGetPayDayLoginGiftCmd : GameConnectionCmd
{
	public int _day;
}

public class GameOrder360PayDayLoginGiftCmd : GameConnectionCmd
{
	public string _authorCode;
	public string _payMethod;
	public string _productIdentifier;
	public int _day;
}

public class GameValidateOrder360PayDayLoginGiftCmd : GameConnectionCmd
{
	public string _orderGuid;
}

public class GameGetAchievementQuestRewardCmd : GameConnectionCmd
{
	public int _achievementId;
}

public class GameLoadRankingCmd : GameConnectionCmd
{
	public string _rankingType;
}

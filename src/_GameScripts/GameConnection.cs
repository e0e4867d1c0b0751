/*
 * Keeps one persistent connection object that sends a single form request at a time and turns each
 * JSON reply into a typed static event. request builds a form from a command's public fields by
 * reflection, and send adds the account fields and starts the download. waitReply sorts the reply
 * by status, and onReply picks the event from the command's type. The parsed reply stays in
 * _reply, where str, the number readers, data and dataList read it while handlers run. init should
 * run before any request so that the identifier and version code go out.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;

// Client of the game server. Every request is a form POST to GameConfig.GameServerURL + "cmd/<Name>" (<Name> is the
// command class name without "Game" and "Cmd") carrying the command's fields by name (without "_"; arrays comma-joined,
// bools and enums as numbers) plus username, token, gameIdentifier and versionCode. The reply is one JSON object:
// "status" is "ok", "fail" (with "statusCode") or "login" (token refused); numbers are strings; data are tables
// (first row column names, later rows values) under the keys of _dataTypes.
// A queued command (request) ends with one resultStateEvent, after its result event. The direct calls (login, 168
// orders) raise no STATE_FINISHED: GameConnectionEvent would take it as the end of the first queued command.
public class GameConnection : MonoBehaviour
{
	/// <summary>
	/// LOGIN_REQUIRE is raised when the token is invalid or the server answers login, BUSY when a
	/// download is still running, NETWORK_ERROR when no status can be read, and FINISHED only for
	/// queued commands.
	/// </summary>
	public enum ResultState
	{
		STATE_LOGIN_REQUIRE,
		STATE_BUSY,
		STATE_NETWORK_ERROR,
		STATE_FINISHED,
	}

	/// <summary>
	/// Every result delegate gets the ok flag first. The other arguments come from the command's
	/// own fields or from reply keys, as onReply shows; missing numeric keys arrive as 0 and
	/// missing tables as null.
	/// </summary>
	public delegate void OnResultStateDelegate(ResultState state);
	public delegate void OnGameLoginDelegate(bool result, string statusCode, Dictionary<string, GameConnectionData> playerData);
	public delegate void OnDropItemDelegate(bool result, string itemUID);
	public delegate void OnDropCharDelegate(bool result, string charUID);
	public delegate void OnDropSupporterDelegate(bool result, string supporterUID);
	public delegate void OnCharEquipItemDelegate(bool result, string charUID, int equipFlag, string itemUID, GameConnectionData quantityResourceData);
	public delegate void OnSupporterEquipItemDelegate(bool result, string supporterUID, int equipFlag, string itemUID, GameConnectionData quantityResourceData);
	public delegate void OnEquipCharDelegate(bool result, string charUID1, string charUID2, string charUID3, GameConnectionData quantityResourceData);
	public delegate void OnEquipSupporterDelegate(bool result, string supporterUID, GameConnectionData quantityResourceData);
	public delegate void OnSetBattleItemDelegate(bool result, int itemId1, int itemId2, int itemId3);
	public delegate void OnUpRankDelegate(bool result, int rank, int fame);
	public delegate void OnTakeSalaryDelegate(bool result, int salaryTaken, int salaryAvailable, int cash);
	public delegate void OnResetQuickPlayDelegate(bool result, int chapterNameId, string statusCode, string statusCodeDesc);
	public delegate void OnStartStageQuickPlayDelegate(bool result, int stageInfoId, GameConnectionData quantityResourceData, GameConnectionData charLevelExpData);
	public delegate void OnStartStageDelegate(bool result, int stageInfoId, long stageRecordId, GameConnectionData quantityResourceData);
	public delegate void OnEndStageDelegate(bool result, long stageRecordId, int stageInfoId, Dictionary<string, GameConnectionData> endStageData, string backingPlayerId, int isAlly);
	public delegate void OnEndStagePaidBoxDelegate(bool result, long stageRecordId, int stageInfoId, Dictionary<string, GameConnectionData> endStageData);
	public delegate void OnQiangFaUpLevelDelegate(bool result, GameConnectionData quantityResourceData, int level, int exp);
	public delegate void OnQiangFaUpQualityDelegate(bool result, GameConnectionData quantityResourceData, GameLoginPlayerItemData playerItemData, int upQualityResult, int newQuality);
	public delegate void OnQiangFaXiangQianDelegate(bool result, GameConnectionData quantityResourceData, GameLoginPlayerItemData playerItemData, int mode, int xiangQianResult);
	public delegate void OnBuyItemmallDelegate(bool result, string statusCode, Dictionary<string, GameConnectionData> buyItemmallDataList);
	public delegate void OnValidateItemmallDelegate(bool result, string productIdentifier, int goldcoin, int cash, int doubleGain);
	public delegate void OnCheckGameStatusDelegate(bool result, string statusCode);
	public delegate void OnSetTutorFlagDelegate(bool result, Inventory.TutorLesson tutorLesson);
	public delegate void OnUseBattleItemDelegate(bool result, string itemUniqueId, int itemId);
	public delegate void OnStartVersusPVPDelegate(bool result, int statusCode, Dictionary<string, GameConnectionData> versusDataList);
	public delegate void OnEndVersusPVPRewardBoxDelegate(bool result, int statusCode, int versusBoxId, Dictionary<string, GameConnectionData> endVersusPVPRewardBoxData);
	public delegate void OnEndVersusPVPPaidBoxDelegate(bool result, int statusCode, Dictionary<string, GameConnectionData> endVersusPVPPaidBoxData);
	public delegate void OnProcessMessageFlagDelegate(bool result, Dictionary<string, GameConnectionData> processMessageFlagDataList);
	public delegate void OnCheckMessageFlagDelegate(bool result, uint messageFlag);
	public delegate void OnUseKeycodeProductDelegate(bool result, string statusCode, Dictionary<string, GameConnectionData> useKeycodeProductData);
	public delegate void OnGetDayLoginGiftDelegate(bool result, string statusCode, Dictionary<string, GameConnectionData> dayLoginGiftDataList);
	public delegate void OnGetPayDayLoginGiftDelegate(bool result, string statusCode, Dictionary<string, GameConnectionData> dayLoginGiftDataList);
	public delegate void OnValidateOrder360PayDayLoginGiftDelegate(bool result, string orderGuid, Dictionary<string, GameConnectionData> dayLoginGiftDataList);
	public delegate void OnGetAchievementQuestRewardDelegate(bool result, string statusCode, int achievementId, Dictionary<string, GameConnectionData> achievementQuestRewardDataList);
	public delegate void OnloadItemmallDelegate(bool result, GameConnectionData itemmallData);
	public delegate void OnloadItemmallEggPoolDelegate(bool result, GameConnectionData itemmallEggPoolData);
	public delegate void OnloadItemmallBoxGroupDelegate(bool result, GameConnectionData itemmallBoxGroupData);
	public delegate void OnOrderProductDelegate(bool result, string payMethod, string productIdentifier, string productName, string orderGuid, float priceUSD, float priceRMB);
	public delegate void OnValidateOrderProductDelegate(bool result, string orderGuid, string productIdentifier, int goldcoin, int cash, int doubleGain);
	public delegate void OnOrder360ProductDelegate(bool result, string payMethod, string productIdentifier, GameOrder360Data order360Data);
	public delegate void OnValidateOrderGoogleProductDelegate(bool result, string statusCode, string orderGuid, string productIdentifier, int goldcoin, int cash, int doubleGain);
	public delegate void OnGetDayLoginGiftListDelegate(bool result, GameDayLoginGiftListData dayLoginGiftListData);
	public delegate void OnOrder360PayDayLoginGiftDelegate(bool result, string statusCode, string payMethod, string productIdentifier, GameOrder360Data order360Data);
	public delegate void OnLoadAchievementDelegate(bool result, Dictionary<string, GameConnectionData> loadAchievementDataList);
	public delegate void OnLoadRankingDelegate(bool result, string rankingType, GameLoadRankingInfoData rankingData, GameLoadRankingTaoFaInfoData rankingTaoFaData);

	/// <summary>
	/// All events are static, so handlers attach without an instance and stay attached if the
	/// instance is destroyed and recreated.
	/// </summary>
	public static event OnResultStateDelegate resultStateEvent;
	public static event OnGameLoginDelegate gameLoginEvent;
	public static event OnDropItemDelegate dropItemEvent;
	public static event OnDropCharDelegate dropCharEvent;
	public static event OnDropSupporterDelegate dropSupporterEvent;
	public static event OnCharEquipItemDelegate charEquipItemEvent;
	public static event OnSupporterEquipItemDelegate supporterEquipItemEvent;
	public static event OnEquipCharDelegate equipCharEvent;
	public static event OnEquipSupporterDelegate equipSupporterEvent;
	public static event OnSetBattleItemDelegate setBattleItemEvent;
	public static event OnUpRankDelegate upRankEvent;
	public static event OnTakeSalaryDelegate takeSalaryEvent;
	public static event OnResetQuickPlayDelegate resetQuickPlayEvent;
	public static event OnStartStageQuickPlayDelegate startStageQuickPlayEvent;
	public static event OnStartStageDelegate startStageEvent;
	public static event OnEndStageDelegate endStageEvent;
	public static event OnEndStagePaidBoxDelegate endStagePaidBoxEvent;
	public static event OnQiangFaUpLevelDelegate qiangFaUpLevelEvent;
	public static event OnQiangFaUpQualityDelegate qiangFaUpQualityEvent;
	public static event OnQiangFaXiangQianDelegate qiangFaXiangQianEvent;
	public static event OnBuyItemmallDelegate buyItemmallEvent;
	public static event OnValidateItemmallDelegate validateItemmallEvent;
	public static event OnCheckGameStatusDelegate checkGameStatusEvent;
	public static event OnSetTutorFlagDelegate setTutorFlagEvent;
	public static event OnUseBattleItemDelegate useBattleItemEvent;
	public static event OnStartVersusPVPDelegate startVersusPVPEvent;
	public static event OnEndVersusPVPRewardBoxDelegate endVersusPVPRewardBoxEvent;
	public static event OnEndVersusPVPPaidBoxDelegate endVersusPVPPaidBoxEvent;
	public static event OnProcessMessageFlagDelegate processMessageFlagEvent;
	public static event OnCheckMessageFlagDelegate checkMessageFlagEvent;
	public static event OnUseKeycodeProductDelegate useKeycodeProductEvent;
	public static event OnGetDayLoginGiftDelegate getDayLoginGiftEvent;
	public static event OnGetPayDayLoginGiftDelegate getPayDayLoginGiftEvent;
	public static event OnValidateOrder360PayDayLoginGiftDelegate validateOrder360PayDayLoginGiftEvent;
	public static event OnGetAchievementQuestRewardDelegate getAchievementQuestRewardEvent;
	public static event OnloadItemmallDelegate loadItemmallEvent;
	public static event OnloadItemmallEggPoolDelegate loadItemmallEggPoolEvent;
	public static event OnloadItemmallBoxGroupDelegate loadItemmallBoxGroupEvent;
	public static event OnOrderProductDelegate orderProductEvent;
	public static event OnValidateOrderProductDelegate validateOrderProductEvent;
	public static event OnOrder360ProductDelegate order360ProductEvent;
	public static event OnValidateOrderGoogleProductDelegate validateOrderGoogleProductEvent;
	public static event OnGetDayLoginGiftListDelegate getDayLoginGiftListEvent;
	/// <summary>
	/// Uses the same delegate type as getDayLoginGiftListEvent, and both read the dayLoginGiftList
	/// table.
	/// </summary>
	public static event OnGetDayLoginGiftListDelegate getPayDayLoginGiftListEvent;
	public static event OnOrder360PayDayLoginGiftDelegate order360PayDayLoginGiftEvent;
	public static event OnLoadAchievementDelegate loadAchievementEvent;
	public static event OnLoadRankingDelegate loadRankingEvent;

	/// <summary>
	/// Maps reply keys to factories for their table types. data and dataList parse only these keys,
	/// so a new table needs an entry here; two keys share GameDayLoginGiftData.
	/// </summary>
	static readonly Dictionary<string, Func<GameConnectionData>> _dataTypes = new Dictionary<string, Func<GameConnectionData>> {
		{ "config", GameConfigData.CreateNew },
		{ "playerInfo", GameLoginPlayerInfoData.CreateNew },
		{ "playerItem", GameLoginPlayerItemData.CreateNew },
		{ "playerChar", GameLoginPlayerCharData.CreateNew },
		{ "playerCharSupport", GameLoginPlayerCharSupportData.CreateNew },
		{ "playerStageProgress", GameLoginPlayerStageProgressData.CreateNew },
		{ "systemMessage", GameSystemMessageData.CreateNew },
		{ "quantityResource", GameQuantityResourceData.CreateNew },
		{ "charLevelExpData", GameCharLevelExpData.CreateNew },
		{ "endStageReward", GameEndStageRewardData.CreateNew },
		{ "buyItemmallData", GameBuyItemmallData.CreateNew },
		{ "keycodeProduct", GameKeycodeProductData.CreateNew },
		{ "dayLoginGiftData", GameDayLoginGiftData.CreateNew },
		{ "payDayLoginGiftData", GameDayLoginGiftData.CreateNew },
		{ "dayLoginGiftList", GameDayLoginGiftListData.CreateNew },
		{ "achievementQuestRewardData", GameAchievementQuestRewardData.CreateNew },
		{ "ownCharSupporter", GameAchievementOwnCharSupporterData.CreateNew },
		{ "achievementQuest", GameAchievementQuestData.CreateNew },
		{ "itemmallData", GameItemmallData.CreateNew },
		{ "itemmallEggPoolData", GameItemmallEggPoolData.CreateNew },
		{ "itemmallBoxGroupData", GameItemmallBoxGroupData.CreateNew },
		{ "order360Data", GameOrder360Data.CreateNew },
		{ "rankingInfo", GameLoadRankingInfoData.CreateNew },
		{ "rankingTaoFaInfo", GameLoadRankingTaoFaInfoData.CreateNew },
	};

	/// <summary>
	/// Set by Awake and cleared by OnDestroy of that same object.
	/// </summary>
	static GameConnection _instance;

	/// <summary>
	/// The running download. It is non-null only from send until waitReply sees it finish, and
	/// isBusy reports exactly that.
	/// </summary>
	WWW _www;
	/// <summary>
	/// The last parsed reply, or null after a failed download. It stays until the next reply
	/// arrives, so readers called during a handler see that handler's reply.
	/// </summary>
	JSONObject _reply;
	string _gameIdentifier;
	int _gameVersionCode;

	public static GameConnection instance()
	{
		// Unity's null check also treats a destroyed instance as null, so a new one is made after
		// destruction.
		if (_instance == null)
		{
			// AddComponent runs Awake at once, and Awake stores the new component in _instance
			// before the return below.
			new GameObject("GameConnection").AddComponent<GameConnection>();
		}
		return _instance;
	}

	void Awake()
	{
		// A second copy destroys its own object, so only one connection exists.
		if (_instance != null && _instance != this)
		{
			Destroy(gameObject);
			return;
		}
		_instance = this;
		// Keeps the object alive across scene loads, and with it any running waitReply coroutine.
		DontDestroyOnLoad(gameObject);
	}

	void OnDestroy()
	{
		// Guarded so that a destroyed duplicate does not clear the live instance.
		if (_instance == this)
		{
			_instance = null;
		}
	}

	public bool isBusy()
	{
		return _www != null;
	}

	public void init(string gameIdentifier, int gameVersionCode)
	{
		// Stored for send, which adds both to every request, direct calls included.
		_gameIdentifier = gameIdentifier;
		_gameVersionCode = gameVersionCode;
	}

	public void request(GameConnectionCmd cmd)
	{
		// Substring(4, length - 7) turns GameStartStageCmd, 17 characters, into StartStage, 10
		// characters. A class name shorter than seven characters makes Substring throw.
		string name = cmd.GetType().Name;
		WWWForm form = new WWWForm();
		// Fields holding null are left out. TrimStart removes every leading underscore, so
		// _stageInfoId is sent as stageInfoId, and each value is formatted by wireValue.
		foreach (FieldInfo field in cmd.GetType().GetFields())
		{
			object value = field.GetValue(cmd);
			if (value != null)
			{
				form.AddField(field.Name.TrimStart('_'), wireValue(value));
			}
		}
		// The lambda keeps cmd so onReply can read its fields, and true marks the command as
		// queued, so STATE_FINISHED follows its event.
		send(name.Substring(4, name.Length - 7), form, (ok, statusCode) => onReply(cmd, ok, statusCode), true);
	}

	public void GameConnet_requestGameLoginForMGame(int bypassId)
	{
		WWWForm form = new WWWForm();
		// Goes through send like every other call, so it also needs a valid token and an idle
		// connection.
		form.AddField("bypassId", bypassId.ToString());
		send("Login", form, (ok, statusCode) => {
			// Login hands over every known table in the reply, so the handler picks the player
			// data it needs by key.
			if (gameLoginEvent != null) gameLoginEvent(ok, statusCode, dataList());
		});
	}

	public void order168Product(string targetType, string productIdentifier)
	{
		WWWForm form = new WWWForm();
		form.AddField("payMethod", targetType);
		form.AddField("productIdentifier", productIdentifier);
		send("OrderProduct", form, (ok, statusCode) => {
			// The pay method and product come from the arguments, and the name, order id and
			// prices from the reply; missing prices arrive as 0.
			if (orderProductEvent != null) orderProductEvent(ok, targetType, productIdentifier, str("productName"), str("orderGuid"), toFloat("priceUSD"), toFloat("priceRMB"));
			// Runs only on success and after the event handlers, and needs the named scene object
			// with its UI component when the reply arrives.
			if (ok) GameObject.Find("DaldarioObject").GetComponent<DaldarioUI>().CallPayment(productIdentifier, str("productName"), str("productName"), productIdentifier, str("priceRMB"), str("orderGuid"));
		});
	}

	public void finish168OrderProduct(string productIdentifier, string productResult, string bypassId, string orderGuid)
	{
		WWWForm form = new WWWForm();
		form.AddField("orderGuid", orderGuid);
		form.AddField("productIdentifier", productIdentifier);
		form.AddField("productResult", productResult);
		form.AddField("bypassId", bypassId);
		send("ValidateOrderProduct", form, (ok, statusCode) => {
			// goldcoin, cash and doubleGain come from the reply and are 0 when absent.
			if (validateOrderProductEvent != null) validateOrderProductEvent(ok, orderGuid, productIdentifier, toInt("goldcoin"), toInt("cash"), toInt("doubleGain"));
		});
	}

	void send(string name, WWWForm form, Action<bool, string> reply, bool queued = false)
	{
		// A refusal here raises only the state event. The reply callback never runs, so direct
		// calls raise no result event and queued commands get no STATE_FINISHED.
		if (!LoginAccount.isTokenValid())
		{
			onResultState(ResultState.STATE_LOGIN_REQUIRE);
		}
		else if (isBusy())
		{
			// Only one download may run at a time; a second call while one is waiting is refused,
			// not held.
			onResultState(ResultState.STATE_BUSY);
		}
		else
		{
			form.AddField("username", LoginAccount.UserName);
			form.AddField("token", LoginAccount.Token);
			form.AddField("gameIdentifier", _gameIdentifier);
			form.AddField("versionCode", _gameVersionCode.ToString());
			_www = new WWW(GameConfig.GameServerURL + "cmd/" + name, form);
			StartCoroutine(waitReply(reply, queued));
		}
	}

	IEnumerator waitReply(Action<bool, string> reply, bool queued)
	{
		// Suspends until the download ends, whether it succeeds or fails.
		yield return _www;
		string error = _www.error;
		// The body is parsed only when there is no download error. Otherwise _reply is null and
		// every reader returns null or 0.
		_reply = error == null ? new JSONObject(_www.text) : null;
		// Cleared before any handler runs, so a handler may start the next request without being
		// refused as busy.
		_www = null;
		string status = str("status");
		// A missing status covers both a failed download and a body without that key. reply is not
		// called, so a queued command ends with NETWORK_ERROR instead of FINISHED.
		if (status == null)
		{
			Debug.Log("GameConnection: " + (error ?? "reply not understood"));
			onResultState(ResultState.STATE_NETWORK_ERROR);
		}
		else if (status == "login")
		{
			// The server refused the token; as with a network error, no result event and no
			// STATE_FINISHED follow.
			onResultState(ResultState.STATE_LOGIN_REQUIRE);
		}
		else
		{
			try
			{
				// Only ok counts as success. fail and any other status go to the handler as false,
				// and a missing statusCode becomes an empty string.
				reply(status == "ok", str("statusCode") ?? string.Empty);
			}
			finally
			{
				// Raised in finally so that a throwing handler still ends the queued command; the
				// exception then still leaves the coroutine.
				if (queued) onResultState(ResultState.STATE_FINISHED);
			}
		}
	}

	void onReply(GameConnectionCmd cmd, bool ok, string statusCode)
	{
		// Picks the event by the command's runtime type; a command type with no branch here raises
		// only STATE_FINISHED.
		if (cmd is GameSetTutorFlagCmd)
		{
			GameSetTutorFlagCmd c = (GameSetTutorFlagCmd)cmd;
			if (setTutorFlagEvent != null) setTutorFlagEvent(ok, c._tutorLesson);
		}
		else if (cmd is GameEquipCharCmd)
		{
			GameEquipCharCmd c = (GameEquipCharCmd)cmd;
			// The three UIDs come from the command itself, so _charUID must hold at least three
			// entries; the same holds for _itemId below.
			if (equipCharEvent != null) equipCharEvent(ok, c._charUID[0], c._charUID[1], c._charUID[2], data("quantityResource"));
		}
		else if (cmd is GameEquipSupporterCmd)
		{
			GameEquipSupporterCmd c = (GameEquipSupporterCmd)cmd;
			if (equipSupporterEvent != null) equipSupporterEvent(ok, c._supporterUID, data("quantityResource"));
		}
		else if (cmd is GameEuipItemCmd)
		{
			GameEuipItemCmd c = (GameEuipItemCmd)cmd;
			// A null _charUID marks an equip for a supporter. At most one of these two events
			// fires, and the bool flag goes out as 1 or 0.
			if (c._charUID != null && charEquipItemEvent != null) charEquipItemEvent(ok, c._charUID, c._equipFlag ? 1 : 0, c._itemUID, data("quantityResource"));
			if (c._charUID == null && supporterEquipItemEvent != null) supporterEquipItemEvent(ok, c._supporterUID, c._equipFlag ? 1 : 0, c._itemUID, data("quantityResource"));
		}
		else if (cmd is GameSetBattleItemCmd)
		{
			GameSetBattleItemCmd c = (GameSetBattleItemCmd)cmd;
			if (setBattleItemEvent != null) setBattleItemEvent(ok, c._itemId[0], c._itemId[1], c._itemId[2]);
		}
		else if (cmd is GameUpRankCmd)
		{
			if (upRankEvent != null) upRankEvent(ok, toInt("rank"), toInt("fame"));
		}
		else if (cmd is GameTakeSalaryCmd)
		{
			if (takeSalaryEvent != null) takeSalaryEvent(ok, toInt("salaryTaken"), toInt("salaryAvailableTime"), toInt("cash"));
		}
		else if (cmd is GameResetQuickPlayCmd)
		{
			GameResetQuickPlayCmd c = (GameResetQuickPlayCmd)cmd;
			// Besides statusCode, this passes the reply's statusCodeDesc text, which is null when
			// absent.
			if (resetQuickPlayEvent != null) resetQuickPlayEvent(ok, c._chapterNameId, statusCode, str("statusCodeDesc"));
		}
		else if (cmd is GameStartStageQuickPlayCmd)
		{
			GameStartStageQuickPlayCmd c = (GameStartStageQuickPlayCmd)cmd;
			if (startStageQuickPlayEvent != null) startStageQuickPlayEvent(ok, c._stageInfoId, data("quantityResource"), data("charLevelExpData"));
		}
		else if (cmd is GameStartStageCmd)
		{
			GameStartStageCmd c = (GameStartStageCmd)cmd;
			// stageRecordId is read as a long and is 0 when absent; the stage id comes from the
			// command.
			if (startStageEvent != null) startStageEvent(ok, c._stageInfoId, toLong("stageRecordId"), data("quantityResource"));
		}
		else if (cmd is GameEndStageCmd)
		{
			GameEndStageCmd c = (GameEndStageCmd)cmd;
			// A missing backingPlayerId is passed as "0" and a missing isAlly as 0. The tables
			// from dataList go along by key.
			if (endStageEvent != null) endStageEvent(ok, c._stageRecordId, c._stageInfoId, dataList(), str("backingPlayerId") ?? "0", toInt("isAlly"));
		}
		else if (cmd is GameEndStagePaidBoxCmd)
		{
			GameEndStagePaidBoxCmd c = (GameEndStagePaidBoxCmd)cmd;
			if (endStagePaidBoxEvent != null) endStagePaidBoxEvent(ok, c._stageRecordId, c._stageInfoId, dataList());
		}
		else if (cmd is GameQiangFaUpLevelCmd)
		{
			if (qiangFaUpLevelEvent != null) qiangFaUpLevelEvent(ok, data("quantityResource"), toInt("level"), toInt("exp"));
		}
		else if (cmd is GameQiangFaUpQualityCmd)
		{
			// The cast holds because _dataTypes builds playerItem as GameLoginPlayerItemData; a
			// missing key gives null.
			if (qiangFaUpQualityEvent != null) qiangFaUpQualityEvent(ok, data("quantityResource"), (GameLoginPlayerItemData)data("playerItem"), toInt("upQualityResult"), toInt("newQuality"));
		}
		else if (cmd is GameXiangQianCmd)
		{
			GameXiangQianCmd c = (GameXiangQianCmd)cmd;
			// The mode echoes the command's own _mode, not a reply value.
			if (qiangFaXiangQianEvent != null) qiangFaXiangQianEvent(ok, data("quantityResource"), (GameLoginPlayerItemData)data("playerItem"), c._mode, toInt("xiangQianResult"));
		}
		else if (cmd is GameBuyItemmallCmd)
		{
			if (buyItemmallEvent != null) buyItemmallEvent(ok, statusCode, dataList());
		}
		else if (cmd is GameValidateItemmallCmd)
		{
			GameValidateItemmallCmd c = (GameValidateItemmallCmd)cmd;
			if (validateItemmallEvent != null) validateItemmallEvent(ok, c._productIdentifier, toInt("goldcoin"), toInt("cash"), toInt("doubleGain"));
		}
		else if (cmd is GameCheckGameStatusCmd)
		{
			if (checkGameStatusEvent != null) checkGameStatusEvent(ok, statusCode);
		}
		else if (cmd is GameSetUseBattleItemCmd)
		{
			GameSetUseBattleItemCmd c = (GameSetUseBattleItemCmd)cmd;
			if (useBattleItemEvent != null) useBattleItemEvent(ok, str("itemUniqueId"), c._itemId);
		}
		else if (cmd is GameCheckMessageFlagCmd)
		{
			// Read as a long and then cast, so a value like 4294967295 arrives as uint.MaxValue.
			if (checkMessageFlagEvent != null) checkMessageFlagEvent(ok, (uint)toLong("msgFlag"));
		}
		else if (cmd is GameUseKeycodeProductCmd)
		{
			if (useKeycodeProductEvent != null) useKeycodeProductEvent(ok, statusCode, dataList());
		}
		else if (cmd is GameGetDayLoginGiftCmd)
		{
			if (getDayLoginGiftEvent != null) getDayLoginGiftEvent(ok, statusCode, dataList());
		}
		else if (cmd is GameGetPayDayLoginGiftCmd)
		{
			if (getPayDayLoginGiftEvent != null) getPayDayLoginGiftEvent(ok, statusCode, dataList());
		}
		else if (cmd is GameValidateOrder360PayDayLoginGiftCmd)
		{
			GameValidateOrder360PayDayLoginGiftCmd c = (GameValidateOrder360PayDayLoginGiftCmd)cmd;
			if (validateOrder360PayDayLoginGiftEvent != null) validateOrder360PayDayLoginGiftEvent(ok, c._orderGuid, dataList());
		}
		else if (cmd is GameGetAchievementQuestRewardCmd)
		{
			GameGetAchievementQuestRewardCmd c = (GameGetAchievementQuestRewardCmd)cmd;
			if (getAchievementQuestRewardEvent != null) getAchievementQuestRewardEvent(ok, statusCode, c._achievementId, dataList());
		}
		else if (cmd is GameLoadItemmallCmd)
		{
			if (loadItemmallEvent != null) loadItemmallEvent(ok, data("itemmallData"));
		}
		else if (cmd is GameLoadItemmallEggPoolCmd)
		{
			if (loadItemmallEggPoolEvent != null) loadItemmallEggPoolEvent(ok, data("itemmallEggPoolData"));
		}
		else if (cmd is GameLoadItemmallBoxGroupCmd)
		{
			if (loadItemmallBoxGroupEvent != null) loadItemmallBoxGroupEvent(ok, data("itemmallBoxGroupData"));
		}
		else if (cmd is GameOrderProductCmd)
		{
			GameOrderProductCmd c = (GameOrderProductCmd)cmd;
			if (orderProductEvent != null) orderProductEvent(ok, c._payMethod, c._productIdentifier, str("productName"), str("orderGuid"), toFloat("priceUSD"), toFloat("priceRMB"));
		}
		else if (cmd is GameValidateOrderProductCmd)
		{
			GameValidateOrderProductCmd c = (GameValidateOrderProductCmd)cmd;
			// Unlike the direct validation call, this takes the product identifier from the reply,
			// not from the caller.
			if (validateOrderProductEvent != null) validateOrderProductEvent(ok, c._orderGuid, str("productIdentifier"), toInt("goldcoin"), toInt("cash"), toInt("doubleGain"));
		}
		else if (cmd is GameOrder360ProductCmd)
		{
			GameOrder360ProductCmd c = (GameOrder360ProductCmd)cmd;
			if (order360ProductEvent != null) order360ProductEvent(ok, c._payMethod, c._productIdentifier, (GameOrder360Data)data("order360Data"));
		}
		else if (cmd is GameValidateOrderGoogleProductCmd)
		{
			if (validateOrderGoogleProductEvent != null) validateOrderGoogleProductEvent(ok, statusCode, str("orderGuid"), str("productIdentifier"), toInt("goldcoin"), toInt("cash"), toInt("doubleGain"));
		}
		else if (cmd is GameGetDayLoginGiftListCmd)
		{
			// This branch and the next both read the dayLoginGiftList table.
			if (getDayLoginGiftListEvent != null) getDayLoginGiftListEvent(ok, (GameDayLoginGiftListData)data("dayLoginGiftList"));
		}
		else if (cmd is GameGetPayDayLoginGiftListCmd)
		{
			if (getPayDayLoginGiftListEvent != null) getPayDayLoginGiftListEvent(ok, (GameDayLoginGiftListData)data("dayLoginGiftList"));
		}
		else if (cmd is GameOrder360PayDayLoginGiftCmd)
		{
			GameOrder360PayDayLoginGiftCmd c = (GameOrder360PayDayLoginGiftCmd)cmd;
			if (order360PayDayLoginGiftEvent != null) order360PayDayLoginGiftEvent(ok, statusCode, c._payMethod, c._productIdentifier, (GameOrder360Data)data("order360Data"));
		}
		else if (cmd is GameLoadAchievementCmd)
		{
			if (loadAchievementEvent != null) loadAchievementEvent(ok, dataList());
		}
		else if (cmd is GameLoadRankingCmd)
		{
			GameLoadRankingCmd c = (GameLoadRankingCmd)cmd;
			// Either ranking table is null when its key is missing from the reply.
			if (loadRankingEvent != null) loadRankingEvent(ok, c._rankingType, (GameLoadRankingInfoData)data("rankingInfo"), (GameLoadRankingTaoFaInfoData)data("rankingTaoFaInfo"));
		}
	}

	void onResultState(ResultState state)
	{
		// With no subscribers the state is simply dropped.
		if (resultStateEvent != null)
		{
			resultStateEvent(state);
		}
	}

	static string wireValue(object value)
	{
		// Recurses into arrays: an int[] of 3, 0, 7 sends 3,0,7, and a bool[] of true, false sends
		// 1,0. Enums go through Convert.ToInt32.
		if (value is bool)
		{
			return (bool)value ? "1" : "0";
		}
		if (value is Enum)
		{
			return Convert.ToInt32(value).ToString();
		}
		if (value is Array)
		{
			List<string> items = new List<string>();
			foreach (object item in (Array)value)
			{
				items.Add(wireValue(item));
			}
			// Nested arrays flatten into one list, so their boundaries are lost, and a null
			// element gives an empty item, e.g. a, null sends "a,".
			return string.Join(",", items.ToArray());
		}
		// Other values use the invariant culture, so 1.5 goes out as 1.5 in any locale.
		return Convert.ToString(value, CultureInfo.InvariantCulture);
	}

	string str(string key)
	{
		JSONObject field = _reply == null ? null : _reply.GetField(key);
		// The number readers below go through this as well; it returns null when there is no reply
		// or no such key.
		return field == null ? null : field.str;
	}

	int toInt(string key)
	{
		// The cast keeps only the low 32 bits in C#'s default unchecked context, e.g. 4294967297
		// becomes 1.
		return (int)toLong(key);
	}

	long toLong(string key)
	{
		string value = str(key);
		// A missing or empty value gives 0, and any other non-numeric text makes long.Parse throw
		// inside the handler.
		return string.IsNullOrEmpty(value) ? 0 : long.Parse(value, CultureInfo.InvariantCulture);
	}

	float toFloat(string key)
	{
		string value = str(key);
		// Parsed with the invariant culture, so the decimal mark must be a dot, e.g. 9.99.
		return string.IsNullOrEmpty(value) ? 0f : float.Parse(value, CultureInfo.InvariantCulture);
	}

	GameConnectionData data(string key)
	{
		JSONObject field = _reply == null ? null : _reply.GetField(key);
		if (field == null)
		{
			return null;
		}
		// Builds a fresh object on each call, so calling data twice for one key parses the table
		// twice. The key must be in _dataTypes, or the lookup throws KeyNotFoundException.
		GameConnectionData result = _dataTypes[key]();
		result.readJson(field);
		return result;
	}

	Dictionary<string, GameConnectionData> dataList()
	{
		Dictionary<string, GameConnectionData> result = new Dictionary<string, GameConnectionData>();
		if (_reply != null)
		{
			foreach (string key in _reply.keys)
			{
				// Keys without a table type, such as status, are skipped.
				if (_dataTypes.ContainsKey(key))
				{
					result[key] = data(key);
				}
			}
		}
		return result;
	}
}

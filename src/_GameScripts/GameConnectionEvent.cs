/*
 * Queues server commands, runs them one at a time, and folds each server reply into
 * Inventory.mainInstance before passing a trimmed result on to listeners. Callers enqueue through
 * excuteCmd. Update starts the head of the queue only when nothing is running, no retry is pending
 * and GameConnection is not busy. GameConnection reports through static events this singleton
 * subscribes to in Awake. resultState manages the queue, removing the head only on STATE_FINISHED.
 * Several handlers read the queue head to learn what was asked for, so they rely on it still being
 * the command that produced the reply.
 */
using UnityEngine;
using System.Collections.Generic;

public class GameConnectionEvent : MonoBehaviour {
	
	/// <summary>
	/// Outgoing callback shapes for listeners of this class. Most take the server's success flag
	/// first and drop the raw GameConnectionData that the matching GameConnection callbacks carry,
	/// because the handlers below have already written that data into the Inventory before raising
	/// these.
	/// </summary>
	public delegate void OnResultStateDelegate(GameConnection.ResultState state);
	public delegate void OnInvItemDataChangeDelegate();
	public delegate void OnCharAttribChangeDelegate();
	public delegate void OnSupporterAttribChangeDelegate();
	public delegate void OnCharEquipItemDelegate(bool result);
	public delegate void OnSupporterEquipItemDelegate(bool result);
	/// <summary>
	/// The three UIDs are passed through exactly as the server sent them, so an empty slot arrives
	/// as "0" or an empty string, as onEquipChar treats them.
	/// </summary>
	public delegate void OnEquipCharDelegate(bool result, string charUID1, string charUID2, string charUID3);
	public delegate void OnEquipSupporterDelegate(bool result, string supporterUID);
	public delegate void OnSetBattleItemDelegate(bool result);
	public delegate void OnUpRankDelegate(bool result);
	public delegate void OnTakeSalaryDelegate(bool result);
	public delegate void OnResetQuickPlayDelegate(bool result, string statusCode);
	public delegate void OnStartStageQuickPlayDelegate(bool result, int stageInfoId);
	public delegate void OnStartStageDelegate(bool result, int stageInfoId, long stageRecordId);
	public delegate void OnEndStageDelegate(bool result, long stageRecordId, int stageInfoId, GameEndStageRewardData endStageReward);
	public delegate void OnEndStagePaidBoxDelegate(bool result, long stageRecordId, int stageInfoId, GameEndStageRewardData endStageReward);
	public delegate void OnQiangFaUpLevelDelegate(bool result, int expAdded, int newLevel);
	public delegate void OnQiangFaUpQualityDelegate(bool result, InvItemData newItemData, int upQualityResult, int newQuality);
	public delegate void OnQiangFaXiangQianDelegate(bool result, int mode, int xiangQianResult);
	public delegate void OnBuyItemmallDelegate(bool result, string statusCode, GameBuyItemmallData buyItemmallData);
	public delegate void OnValidateItemmallDelegate(bool result, string productIdentifier, int doubleGain);
	public delegate void OnCheckGameStatusDelegate(bool result, string statusCode);
	public delegate void OnSetTutorFlag(bool result, Inventory.TutorLesson tutorLesson);
	public delegate void OnUseBattleItemDelegate(bool result, string itemUniqueId, int itemId);
	public delegate void OnStartVersusPVPDelegate(bool result, int statusCode, Dictionary<string, GameConnectionData> versusDataList);
	public delegate void OnEndVersusPVPRewardBoxDelegate(bool result, int statusCode, int versusBoxId, GameEndStageRewardData endStageReward);
	public delegate void OnEndVersusPVPPaidBoxDelegate(bool result, int statusCode, GameEndStageRewardData endStageReward);
	public delegate void OnProcessMessageFlagDelegate(bool result, Dictionary<string, GameConnectionData> processMessageFlagDataList);
	public delegate void OnUseKeycodeProductDelegate(bool result, string statusCode, GameKeycodeProductData keycodeProductData);
	public delegate void OnGetDayLoginGiftDelegate(bool result, string statusCode, GameDayLoginGiftData dayLoginGiftData);
	public delegate void OnGetPayDayLoginGiftDelegate(bool result, string statusCode, GameDayLoginGiftData dayLoginGiftData);
	public delegate void OnValidate360PayDayLoginGiftDelegate(bool result, string orderGuid, GameDayLoginGiftData dayLoginGiftData);
	public delegate void OnGetAchievementQuestRewardDelegate(bool result, string statusCode, int achievementId, GameAchievementQuestRewardData achievementQuestRewardData);
	
	/// <summary>
	/// The single live instance. Awake sets it and OnDestroy clears it only when the object being
	/// destroyed is this one.
	/// </summary>
	private static GameConnectionEvent _instance;
	
	/// <summary>
	/// Raised at the end of resultState, after the queue flags have been updated, for every state
	/// including ones the switch does not handle.
	/// </summary>
	public event OnResultStateDelegate resultStateEvent;
	/// <summary>
	/// This event and the two after it are raised only by the drop handlers, and only when the
	/// Inventory reports that the removal happened.
	/// </summary>
	public event OnInvItemDataChangeDelegate invItemDataChangedEvent;
	public event OnCharAttribChangeDelegate invCharAttribChangedEvent;
	public event OnSupporterAttribChangeDelegate invSupporterAttribChangedEvent;
	public event OnCharEquipItemDelegate charEquipItemEvent;
	public event OnSupporterEquipItemDelegate supporterEquipItemEvent;
	public event OnEquipCharDelegate equipCharEvent;
	public event OnEquipSupporterDelegate equipSupporterEvent;
	public event OnSetBattleItemDelegate setBattleItemEvent;
	public event OnUpRankDelegate upRankEvent;
	public event OnTakeSalaryDelegate takeSalaryEvent;
	public event OnResetQuickPlayDelegate resetQuickPlayEvent;
	public event OnStartStageQuickPlayDelegate startStageQuickPlayEvent;
	public event OnStartStageDelegate startStageEvent;
	public event OnEndStageDelegate endStageEvent;
	public event OnEndStageDelegate endStagePaidBoxEvent;
	public event OnQiangFaUpLevelDelegate qiangFaUpLevelEvent;
	public event OnQiangFaUpQualityDelegate qiangFaUpQualityEvent;
	public event OnQiangFaXiangQianDelegate qiangFaXiangQianEvent;
	public event OnBuyItemmallDelegate buyItemmallEvent;
	public event OnValidateItemmallDelegate validateItemmallEvent;
	public event OnCheckGameStatusDelegate checkGameStatusEvent;
	public event OnSetTutorFlag setTutorFlagEvent;
	public event OnUseBattleItemDelegate useBattleItemEvent;
	public event OnStartVersusPVPDelegate startVersusPVPEvent;
	public event OnEndVersusPVPRewardBoxDelegate endVersusPVPRewardBoxEvent;
	public event OnEndVersusPVPPaidBoxDelegate endVersusPVPPaidBoxEvent;
	public event OnProcessMessageFlagDelegate processMessageFlagEvent;
	public event OnUseKeycodeProductDelegate useKeycodeProductEvent;
	public event OnGetDayLoginGiftDelegate getDayLoginGiftEvent;
	public event OnGetPayDayLoginGiftDelegate getPayDayLoginGiftEvent;
	public event OnValidate360PayDayLoginGiftDelegate validatePayDayLoginGiftEvent;
	public event OnGetAchievementQuestRewardDelegate getAchievementQuestRewardEvent;
	
	// Cmd
	bool _excutingCmd;
	/// <summary>
	/// Set by a network error and cleared only by reconnect or relogin. While it is true, Update
	/// starts nothing, and the failed command stays at the head waiting to be run again.
	/// </summary>
	bool _waitRetry;
	/// <summary>
	/// Minimum gap in real seconds between two dispatches, checked against _lastExcuteCmdTime.
	/// Nothing here assigns it, so with its default of 0 the gap check never holds a command back.
	/// </summary>
	float _excuteCmdInterval;
	/// <summary>
	/// Uses Time.realtimeSinceStartup rather than scaled time, so pausing or slowing the game clock
	/// does not delay dispatch.
	/// </summary>
	float _lastExcuteCmdTime;
	/// <summary>
	/// FIFO command queue. Index 0 is the command in flight, or the next one to run, and it stays
	/// in the list until STATE_FINISHED. This is what lets the upgrade handlers read their request
	/// parameters back from it.
	/// </summary>
	List<GameConnectionCmd> _gameConnectionList;
	
	/// <summary>
	/// Scratch buffer for the log text of the current state.
	/// </summary>
	string _msg;
	
	// connection state
	bool _loginRequire;

	/// <summary>
	/// A second instance destroys its whole GameObject and returns before subscribing, so only the
	/// first one ever receives GameConnection callbacks. DontDestroyOnLoad keeps the survivor alive
	/// through the Application.LoadLevel calls this class makes itself.
	/// </summary>
	void Awake() {
		if(_instance != null) {
			Destroy(this.gameObject);
			return;
		}
		
		_instance = this;
		
		DontDestroyOnLoad(gameObject);
		
		// The queue is created here and not in a field initializer, so a duplicate that returns
		// early never allocates one.
		_gameConnectionList = new List<GameConnectionCmd>();
		
		// GameConnection's events are static, so these handlers stay attached across scene loads
		// until OnDestroy removes them. Removing with a new delegate works because delegates built
		// from the same target and method compare equal.
		GameConnection.resultStateEvent += new GameConnection.OnResultStateDelegate(resultState);
		GameConnection.gameLoginEvent += new GameConnection.OnGameLoginDelegate(gameLogin);
		GameConnection.dropItemEvent += new GameConnection.OnDropItemDelegate(dropItem);
		GameConnection.dropCharEvent += new GameConnection.OnDropCharDelegate(dropChar);
		GameConnection.dropSupporterEvent += new GameConnection.OnDropSupporterDelegate(dropSupporter);
		GameConnection.charEquipItemEvent += new GameConnection.OnCharEquipItemDelegate(onCharEquipItem);
		GameConnection.supporterEquipItemEvent += new GameConnection.OnSupporterEquipItemDelegate(onSupporterEquipItem);
		GameConnection.equipCharEvent += new GameConnection.OnEquipCharDelegate(onEquipChar);
		GameConnection.equipSupporterEvent += new GameConnection.OnEquipSupporterDelegate(onEquipSupporter);
		GameConnection.setBattleItemEvent += new GameConnection.OnSetBattleItemDelegate(onSetBattleItem);
		GameConnection.upRankEvent += new GameConnection.OnUpRankDelegate(onUpRank);
		GameConnection.takeSalaryEvent += new GameConnection.OnTakeSalaryDelegate(onTakeSalary);
		GameConnection.resetQuickPlayEvent += new GameConnection.OnResetQuickPlayDelegate(onResetQuickPlay);
		GameConnection.startStageQuickPlayEvent += new GameConnection.OnStartStageQuickPlayDelegate(onStartStageQuickPlay);
		GameConnection.startStageEvent += new GameConnection.OnStartStageDelegate(onStartStage);
		GameConnection.endStageEvent += new GameConnection.OnEndStageDelegate(onEndStage);
		GameConnection.endStagePaidBoxEvent += new GameConnection.OnEndStagePaidBoxDelegate(onEndStagePaidBox);
		GameConnection.qiangFaUpLevelEvent += new GameConnection.OnQiangFaUpLevelDelegate(onQiangFaUpLevel);
		GameConnection.qiangFaUpQualityEvent += new GameConnection.OnQiangFaUpQualityDelegate(onQiangFaUpQuality);
		GameConnection.qiangFaXiangQianEvent += new GameConnection.OnQiangFaXiangQianDelegate(onQiangFaXiangQian);
		GameConnection.buyItemmallEvent += new GameConnection.OnBuyItemmallDelegate(onBuyItemmall);
		GameConnection.validateItemmallEvent += new GameConnection.OnValidateItemmallDelegate(onValidateItemmall);
		GameConnection.checkGameStatusEvent += new GameConnection.OnCheckGameStatusDelegate(onCheckGameStatus);
		GameConnection.setTutorFlagEvent += new GameConnection.OnSetTutorFlagDelegate(onSetTutorFlag);
		GameConnection.useBattleItemEvent += new GameConnection.OnUseBattleItemDelegate(onUseBattleItem);
		GameConnection.startVersusPVPEvent += new GameConnection.OnStartVersusPVPDelegate(onStartVersusPVP);
		GameConnection.endVersusPVPRewardBoxEvent += new GameConnection.OnEndVersusPVPRewardBoxDelegate(onEndVersusPVPRewardBox);
		GameConnection.endVersusPVPPaidBoxEvent += new GameConnection.OnEndVersusPVPPaidBoxDelegate(onEndVersusPVPPaidBox);
		GameConnection.processMessageFlagEvent += new GameConnection.OnProcessMessageFlagDelegate(onProcessMessageFlag);
		GameConnection.checkMessageFlagEvent += new GameConnection.OnCheckMessageFlagDelegate(onCheckMessageFlag);
		GameConnection.useKeycodeProductEvent += new GameConnection.OnUseKeycodeProductDelegate(onUseKeycodeProduct);
		GameConnection.getDayLoginGiftEvent += new GameConnection.OnGetDayLoginGiftDelegate(onGetDayLoginGift);
		GameConnection.getPayDayLoginGiftEvent += new GameConnection.OnGetPayDayLoginGiftDelegate(onGetPayDayLoginGift);
		GameConnection.validateOrder360PayDayLoginGiftEvent += new GameConnection.OnValidateOrder360PayDayLoginGiftDelegate(onValidateOrder360PayDayLoginGift);
		GameConnection.getAchievementQuestRewardEvent += new GameConnection.OnGetAchievementQuestRewardDelegate(onGetAchievementQuestReward);
	}
	
	// Use this for initialization
	void Start () {
		// The init command is executed directly instead of going through excuteCmd. It is
		// therefore not held back by the queue, the login gate or the busy check. It runs in
		// Start, after every Awake has attached the handlers.
		GameConnectionInitCmd initCmd = new GameConnectionInitCmd();
		initCmd._gameIdentifier = GameConfig.GameIdentifier;
		initCmd._gameVersionCode = 24;
		initCmd.excute();
	}
	
	/// <summary>
	/// A duplicate destroyed in Awake also reaches here. The instance check stops it from clearing
	/// the live singleton, and its removals change nothing because its handlers were never added.
	/// </summary>
	void OnDestroy() {
		if(_instance == this) {
			_instance = null;
		}
		
		// Every subscription from Awake is undone here so the static events hold no reference to a
		// destroyed object. The order differs from Awake, but removal does not depend on order.
		GameConnection.resultStateEvent -= new GameConnection.OnResultStateDelegate(resultState);
		GameConnection.gameLoginEvent -= new GameConnection.OnGameLoginDelegate(gameLogin);
		GameConnection.dropItemEvent -= new GameConnection.OnDropItemDelegate(dropItem);
		GameConnection.dropCharEvent -= new GameConnection.OnDropCharDelegate(dropChar);
		GameConnection.dropSupporterEvent -= new GameConnection.OnDropSupporterDelegate(dropSupporter);
		GameConnection.charEquipItemEvent -= new GameConnection.OnCharEquipItemDelegate(onCharEquipItem);
		GameConnection.supporterEquipItemEvent -= new GameConnection.OnSupporterEquipItemDelegate(onSupporterEquipItem);
		GameConnection.equipCharEvent -= new GameConnection.OnEquipCharDelegate(onEquipChar);
		GameConnection.equipSupporterEvent -= new GameConnection.OnEquipSupporterDelegate(onEquipSupporter);
		GameConnection.setBattleItemEvent -= new GameConnection.OnSetBattleItemDelegate(onSetBattleItem);
		GameConnection.upRankEvent -= new GameConnection.OnUpRankDelegate(onUpRank);
		GameConnection.takeSalaryEvent -= new GameConnection.OnTakeSalaryDelegate(onTakeSalary);
		GameConnection.resetQuickPlayEvent -= new GameConnection.OnResetQuickPlayDelegate(onResetQuickPlay);
		GameConnection.startStageQuickPlayEvent -= new GameConnection.OnStartStageQuickPlayDelegate(onStartStageQuickPlay);
		GameConnection.qiangFaXiangQianEvent -= new GameConnection.OnQiangFaXiangQianDelegate(onQiangFaXiangQian);
		GameConnection.startStageEvent -= new GameConnection.OnStartStageDelegate(onStartStage);
		GameConnection.endStageEvent -= new GameConnection.OnEndStageDelegate(onEndStage);
		GameConnection.endStagePaidBoxEvent -= new GameConnection.OnEndStagePaidBoxDelegate(onEndStagePaidBox);
		GameConnection.qiangFaUpLevelEvent -= new GameConnection.OnQiangFaUpLevelDelegate(onQiangFaUpLevel);
		GameConnection.qiangFaUpQualityEvent -= new GameConnection.OnQiangFaUpQualityDelegate(onQiangFaUpQuality);
		GameConnection.buyItemmallEvent -= new GameConnection.OnBuyItemmallDelegate(onBuyItemmall);
		GameConnection.validateItemmallEvent -= new GameConnection.OnValidateItemmallDelegate(onValidateItemmall);
		GameConnection.checkGameStatusEvent -= new GameConnection.OnCheckGameStatusDelegate(onCheckGameStatus);
		GameConnection.setTutorFlagEvent -= new GameConnection.OnSetTutorFlagDelegate(onSetTutorFlag);
		GameConnection.useBattleItemEvent -= new GameConnection.OnUseBattleItemDelegate(onUseBattleItem);
		GameConnection.startVersusPVPEvent -= new GameConnection.OnStartVersusPVPDelegate(onStartVersusPVP);
		GameConnection.endVersusPVPRewardBoxEvent -= new GameConnection.OnEndVersusPVPRewardBoxDelegate(onEndVersusPVPRewardBox);
		GameConnection.endVersusPVPPaidBoxEvent -= new GameConnection.OnEndVersusPVPPaidBoxDelegate(onEndVersusPVPPaidBox);
		GameConnection.processMessageFlagEvent -= new GameConnection.OnProcessMessageFlagDelegate(onProcessMessageFlag);
		GameConnection.checkMessageFlagEvent -= new GameConnection.OnCheckMessageFlagDelegate(onCheckMessageFlag);
		GameConnection.useKeycodeProductEvent -= new GameConnection.OnUseKeycodeProductDelegate(onUseKeycodeProduct);
		GameConnection.getDayLoginGiftEvent -= new GameConnection.OnGetDayLoginGiftDelegate(onGetDayLoginGift);
		GameConnection.getPayDayLoginGiftEvent -= new GameConnection.OnGetPayDayLoginGiftDelegate(onGetPayDayLoginGift);
		GameConnection.validateOrder360PayDayLoginGiftEvent -= new GameConnection.OnValidateOrder360PayDayLoginGiftDelegate(onValidateOrder360PayDayLoginGift);
		GameConnection.getAchievementQuestRewardEvent -= new GameConnection.OnGetAchievementQuestRewardDelegate(onGetAchievementQuestReward);
	}
	
	/// <summary>
	/// Null before the first Awake and after the singleton is destroyed. Callers such as
	/// prologueEquipCharResult use it without a check.
	/// </summary>
	public static GameConnectionEvent Instance {
		get {
			return _instance;
		}
	}
		
	// Update is called once per frame
	void Update () {
		// Dispatches at most one command per frame, and only when all five gates are open: nothing
		// running, no retry pending, queue non-empty, connection idle, and the interval elapsed.
		// The head is not removed here; resultState removes it on STATE_FINISHED.
		if(!_excutingCmd && !_waitRetry && _gameConnectionList.Count > 0 && !GameConnection.instance().isBusy() && Time.realtimeSinceStartup - _lastExcuteCmdTime >= _excuteCmdInterval) {
			_lastExcuteCmdTime = Time.realtimeSinceStartup;
			
			// Set before excute is called. If excute reported its result before returning, setting
			// the flag afterwards would leave it stuck at true and block the queue.
			_excutingCmd = true;
			_gameConnectionList[0].excute();
		}
	}
	
	#region basic method
	/// <summary>
	/// True from dispatch until GameConnection reports any of the four handled result states.
	/// </summary>
	public bool isExcutingCmd() {
		return _excutingCmd;
	}
	
	/// <summary>
	/// Only appends. Nothing is sent until a later Update picks the command. While a login is
	/// required the command is dropped without any notice, and relogin reopens the gate.
	/// </summary>
	public void excuteCmd(GameConnectionCmd cmd) {
		if(_loginRequire) {
			return;
		}
		
		_gameConnectionList.Add(cmd);
	}
	#endregion
	
	/// <summary>
	/// Translates the connection's state into queue control. LOGIN_REQUIRE drops the whole queue
	/// and refuses new commands. BUSY clears only the running flag, so the same head is tried again
	/// on a later frame. NETWORK_ERROR keeps the head and pauses until reconnect. FINISHED removes
	/// the head so the next command can start.
	/// </summary>
	private void resultState(GameConnection.ResultState state) {
		switch(state) {
		case GameConnection.ResultState.STATE_LOGIN_REQUIRE:
			_msg = "GameConnection requestLogin";
			editorLog(_msg);
			_excutingCmd = false;
			_loginRequire = true;
			// Clearing the queue here means replies still arriving for earlier commands find an
			// empty queue. The upgrade handlers then skip their queue-based inventory updates.
			_gameConnectionList.Clear();
			break;
		case GameConnection.ResultState.STATE_BUSY:
			_msg = "GameConnection Busy";
			editorLog(_msg);
			_excutingCmd = false;
			break;
		case GameConnection.ResultState.STATE_NETWORK_ERROR:
			_msg = "GameConnection request network error";
			editorLog(_msg);
			_excutingCmd = false;
			// The head command is kept so that reconnect resumes with it, not with the next one.
			_waitRetry = true;
			break;
		case GameConnection.ResultState.STATE_FINISHED:
			_excutingCmd = false;
			
			// remove cmd from list
			if(_gameConnectionList.Count > 0) {
				// Guarded because relogin or LOGIN_REQUIRE may already have emptied the list
				// before a late FINISHED arrives.
				_gameConnectionList.RemoveAt(0);
			}
			break;
		default:
			// An unhandled state leaves _excutingCmd and _waitRetry unchanged.
			editorLog("uncatched state: " + state);
			break;
		}
		
		// notify
		if(resultStateEvent != null) {
			// Listeners run after the bookkeeping. A listener that enqueues a follow-up therefore
			// appends behind an already-removed head.
			resultStateEvent(state);
		}
	}
	
	/// <summary>
	/// Finds an item whose string id matches the numeric id. For example, 1205 is compared with
	/// "1205". The search runs from the end, so with duplicate ids the last entry wins. A null list
	/// or no match returns null.
	/// </summary>
	private InvItemData getInvItemDataFromList(List<InvItemData> list, int itemUniqueId) {
		if(list == null) {
			return null;
		}
		
		for(int i = list.Count - 1; i >= 0; i--) {
			if(list[i].itemUniqueId == itemUniqueId.ToString()) {
				return list[i];
			}
		}
		
		return null;
	}
	
	/// <summary>
	/// Rebuilds the whole local inventory from the login reply, then picks the first scene. Missing
	/// keys in playerData throw at the indexer, so the reply must always carry config, playerInfo,
	/// playerItem, playerChar, playerCharSupport, playerStageProgress and systemMessage.
	/// </summary>
	private void gameLogin(bool result, string statusCode, Dictionary<string, GameConnectionData> playerData) {
		_msg = result? "game login ok" : "game login fail";
		editorLog("Unity: " + _msg);
		
		if(!result) {
			// A failed login is reported through checkGameStatusEvent with the server's status
			// code. The inventory is left untouched and no scene is loaded.
			onCheckGameStatus(false, statusCode);
			return;
		}
		
		Inventory inv = Inventory.mainInstance;
		if(inv == null) {
			return;
		}
		
		// Each config entry is matched by key. Unknown keys are ignored, so the server can add
		// keys without breaking this loop.
		GameConfigData configData = (GameConfigData)playerData["config"];
		if(configData != null) {
			foreach(GameConfigData.Data data in configData._dataList) {
				if(data._key == "maxRank") {
					// The tables are sized to max + 1 so that index max is valid. For example,
					// maxRank 30 gives length 31, indices 0 to 30. Array.Resize keeps existing
					// values up to the new length and fills any added slots with 0.
					System.Array.Resize<int>(ref Inventory.fameTable, data._intValue + 1);
					System.Array.Resize<int>(ref Inventory.salaryTable, data._intValue + 1);
				}
				else if(data._key == "maxKingLevel") {
					System.Array.Resize<int>(ref CharAttrib.expTable, data._intValue + 1);
				}
				else if(data._key == "battleEnergyPerHour") {
					inv.BATTLE_ENERGY_PER_HOUR = data._intValue;
				}
				else if(data._key == "versusEnergyPerHour") {
					inv.VERSUS_ENERGY_PER_HOUR = data._intValue;
				}
				else if(data._key == "maxCharLevel") {
					// maxCharLevel from config is not used here. The player's value is taken from
					// playerInfo below.
					continue;
				}
				else if(data._key == "maxModLevel") {
					System.Array.Resize<int>(ref InvItemInfo.modExpTable, data._intValue + 1);
				}
				else if(data._key == "payDayLoginGift") {
					inv.payDayLoginGiftProductIdentifier = data._strValue;
				}
				else if(data._key == "enableAllyBacking") {
					// Any positive value enables the flag, and 0 or a negative value disables it.
					GameConfig.EnableAllyBacking = (data._intValue > 0);
				}
				else if(data._key == "allyBackingControlable") {
					GameConfig.GuestCharControlable = (data._intValue > 0);
				}
			}
		}
		
		GameLoginPlayerInfoData playerInfoData = (GameLoginPlayerInfoData)playerData["playerInfo"];
		if(playerInfoData != null) {
			inv.playerUniqueId = playerInfoData._id;
			inv.playerName = playerInfoData._nickname;
			inv.kingdomNameId = playerInfoData._kingdomNameId;
			inv.fame = playerInfoData._fame;
			inv.rank = playerInfoData._rank;
			inv.kingLevel = playerInfoData._kingLevel;
			inv.exp = playerInfoData._exp;
			inv.cash = playerInfoData._cash;
			inv.goldcoin = playerInfoData._goldCoin;
			inv.battleEnergy = playerInfoData._battleEnergy;
			inv.versusEnergy = playerInfoData._versusEnergy;
			inv.salaryTaken = playerInfoData._salaryTaken;
			inv.syncSalaryAvailableTime(playerInfoData._takeSalaryAvailableTime);
			inv.syncLastGenBattleEnergyTime(playerInfoData._lastGenBattleEnergyTime);
			inv.syncLastGenVersusEnergyTime(playerInfoData._lastGenVersusEnergyTime);
			inv.TutorBitFlag = playerInfoData._tutorBitFlag;
			inv.charGetCount = playerInfoData._charGetCount;
			inv.maxCharLevel = playerInfoData._maxCharLevel;
			inv.battleWinCount = playerInfoData._battleWinCount;
			inv.totalKoCount = playerInfoData._totalKoCount;
			inv.maxChainCount = playerInfoData._maxChainCount;
			inv.maxDamage = playerInfoData._maxDamage;
			
			// "0" marks an empty team slot, and only filled slots are added. The list length
			// therefore equals the number of characters: for example, "12","0","40" becomes
			// ["12","40"].
			inv.battleCharUniqueIds.Clear();
			if(playerInfoData._battleCharUID1 != "0") {
				inv.battleCharUniqueIds.Add(playerInfoData._battleCharUID1);
			}
			if(playerInfoData._battleCharUID2 != "0") {
				inv.battleCharUniqueIds.Add(playerInfoData._battleCharUID2);
			}
			if(playerInfoData._battleCharUID3 != "0") {
				inv.battleCharUniqueIds.Add(playerInfoData._battleCharUID3);
			}
			
			// Kept as sent, including "0" for no supporter, unlike the character lists.
			inv.battleSupporterUniqueId = playerInfoData._battleSupportCharUID1;
			
			// Always exactly three entries, with zero item ids kept, so code that indexes slots 0
			// to 2 can rely on the length.
			inv.battleItemIds.Clear();
			inv.battleItemIds.Add(playerInfoData._battleItemID1);
			inv.battleItemIds.Add(playerInfoData._battleItemID2);
			inv.battleItemIds.Add(playerInfoData._battleItemID3);
			
			inv.versusCharUniqueIds.Clear();
			if(playerInfoData._versusCharUID1 != "0") {
				inv.versusCharUniqueIds.Add(playerInfoData._versusCharUID1);
			}
			if(playerInfoData._versusCharUID2 != "0") {
				inv.versusCharUniqueIds.Add(playerInfoData._versusCharUID2);
			}
			if(playerInfoData._versusCharUID3 != "0") {
				inv.versusCharUniqueIds.Add(playerInfoData._versusCharUID3);
			}
			
			inv.versusSupporterUniqueId = playerInfoData._versusSupportCharUID1;
			
			inv.invBagSize = playerInfoData._invSize;
			inv.totalZhanLi = playerInfoData._totalZhanLi;
			inv.serverMsgFlag = playerInfoData._msgFlag;
			inv.totalVersusCount = playerInfoData._totalVersusCount;
			inv.totalVersusWinCount = playerInfoData._totalVersusWinCount;
			inv.totalVersusWinCash = playerInfoData._totalVersusWinCash;
			inv.totalVersusWinFame = playerInfoData._totalVersusWinFame;
			inv.totalVersusByCount = playerInfoData._totalVersusByCount;
			inv.totalVersusByWinCount = playerInfoData._totalVersusByWinCount;
			inv.totalVersusByLoseCash = playerInfoData._totalVersusByLoseCash;
			inv.totalVersusByLoseFame = playerInfoData._totalVersusByLoseFame;
			inv.canGotDayLoginGiftFlag = playerInfoData._canGotDayLoginGiftFlag;
			inv.dayLoginStartDate = playerInfoData._dayLoginStartDate;
			inv.gotDayLoginGiftCount = playerInfoData._gotDayLoginGiftCount;
			inv.canGotPayDayLoginGiftFlag = playerInfoData._canGotPayDayLoginGiftFlag;
			inv.gotPayDayLoginGiftCount = playerInfoData._gotPayDayLoginGiftCount;
			inv.totalAchievementPoint = playerInfoData._totalAchievementPoint;
			inv.allyPoint = playerInfoData._allyPoint;
			inv.lastBackingAllyCount = playerInfoData._lastBackingAllyCount;
			inv.lastBackingNonAllyCount = playerInfoData._lastBackingNonAllyCount;
			inv.lastBackingAllyPoint = playerInfoData._lastBackingAllyPoint;
		}
		
		// Items must be rebuilt before characters and supporters. readCharData and
		// readSupporterData resolve equipped items by searching invItemDataArray, so reading them
		// first would leave every character unequipped.
		inv.invItemDataArray.Clear();
		GameLoginPlayerItemData playerItemData = (GameLoginPlayerItemData)playerData["playerItem"];
		readItemData(playerItemData);
		
		inv.charAttribArray.Clear();
		GameLoginPlayerCharData playerCharData = (GameLoginPlayerCharData)playerData["playerChar"];
		readCharData(playerCharData);
		inv.supporterAttribArray.Clear();
		GameLoginPlayerCharSupportData playerCharSupportData = (GameLoginPlayerCharSupportData)playerData["playerCharSupport"];
		readSupporterData(playerCharSupportData);
		
		// Cleared so readStageProgressData starts from empty and every record comes from this
		// reply.
		inv.stageProgressArray.Clear();
		GameLoginPlayerStageProgressData playerStageProgressData = (GameLoginPlayerStageProgressData)playerData["playerStageProgress"];
		readStageProgressData(playerStageProgressData);
		
		// system message from the server
		GameConnectionDataPool.Instance._systemMessageData = (GameSystemMessageData)playerData["systemMessage"];
				
		Debug.Log("=================================================");
		Debug.Log(inv.tutorFlags[(int)Inventory.TutorLesson.PROLOGUE]);
		Debug.Log(inv.charAttribArray.Count);
		// A first login with characters but no completed prologue sets the flag locally at once.
		// Then it either tells the server (online) or saves (offline), and plays the prologue
		// cutscene. Every other login goes straight to the camp scene.
		if(!inv.tutorFlags[(int)Inventory.TutorLesson.PROLOGUE] && inv.charAttribArray.Count > 0) {
			inv.tutorFlags[(int)Inventory.TutorLesson.PROLOGUE] = true;
		
			if(GameConfig.OnlineMode) {
				GameSetTutorFlagCmd cmd = new GameSetTutorFlagCmd();
				cmd._tutorLesson = Inventory.TutorLesson.PROLOGUE;
				// Goes through the queue. The local flag is already true, so onSetTutorFlag only
				// confirms it.
				excuteCmd(cmd);
	        }
			else {
				inv.saveGame();
			}
				
			// Subscribed before the load so the continuation is in place by the time the cutscene
			// can end.
			CutSceneProgramme.cutSceneEndEvent += new CutSceneProgramme.CutSceneEndDelegate(this.onPrologueCutSceneEnd);
			Application.LoadLevel("cs1-scene");
		}
		else {
			Application.LoadLevel("Rfo_chi_camp");
		}
	}
	
	/// <summary>
	/// Runs after the prologue cutscene. It makes sure a usable battle character is equipped and
	/// then always continues into prologueEquipCharResult through equipCharEvent. With no
	/// characters at all it goes to the camp.
	/// </summary>
	public void onPrologueCutSceneEnd() {
		Inventory inv =  Inventory.mainInstance;
		if(inv.charAttribArray.Count > 0) {
			// check if last battle unit is still in inventory
			bool hasLastBattleChar = false;
			// Only one of the saved battle characters needs to still exist for the saved team to
			// be kept.
			foreach(string charUniqueId in inv.battleCharUniqueIds) {
				if(inv.getCharAttrib(charUniqueId) != null) {
					hasLastBattleChar = true;
					break;
				}
			}
			
			if(!hasLastBattleChar) {
				// Falls back to the first owned character when none of the saved battle characters
				// is still in the inventory.
				CharAttrib setCharAttrib = inv.charAttribArray[0];
				if(GameConfig.OnlineMode) {
					// Subscribed before enqueuing so the server's equip reply, relayed by
					// onEquipChar, reaches the prologue continuation.
					equipCharEvent += new GameConnectionEvent.OnEquipCharDelegate(prologueEquipCharResult);
					GameEquipCharCmd cmd = new GameEquipCharCmd();
					// reset prepares the command's slot arrays, and only slot 0 is filled here.
					cmd.reset();
					cmd._charUID[0] = setCharAttrib.charUniqueId;
					cmd._charInfoId[0] = setCharAttrib.charInfo.charInfoId;
					excuteCmd(cmd);
				}
				else {
					// Offline there is no server reply, so the team is set locally. The result
					// call then mimics a server reply, with "0" for the empty slots.
					inv.battleCharUniqueIds.Clear();
					inv.battleCharUniqueIds.Add(setCharAttrib.charUniqueId);
					equipCharEvent += new GameConnectionEvent.OnEquipCharDelegate(prologueEquipCharResult);
					prologueEquipCharResult(true, setCharAttrib.charUniqueId, "0", "0");
				}
			}
			else {
				// Subscribing before the direct call keeps things balanced:
				// prologueEquipCharResult removes itself first thing on every path.
				equipCharEvent += new GameConnectionEvent.OnEquipCharDelegate(prologueEquipCharResult);
				prologueEquipCharResult(true, inv.battleCharUniqueIds[0], "0", "0");
			}
		}
		else {
			// no character for player
			Application.LoadLevel("Rfo_chi_camp");
		}
	}
	
	/// <summary>
	/// Removes itself first so it handles exactly one equip result. Later team changes then do not
	/// restart the prologue stage. It starts the first stage in stageInfoArray if equipping
	/// succeeded and the stage requirements pass; otherwise it goes to the camp.
	/// </summary>
	private void prologueEquipCharResult(bool result, string charUniqueId1, string charUniqueId2, string charUniqueId3) {
		equipCharEvent -= new GameConnectionEvent.OnEquipCharDelegate(prologueEquipCharResult);
		StageInfo stageInfo = Inventory.mainInstance.stageInfoRes.stageInfoArray[0];
		// isStageRequirementPass returning a value above 0 is treated as a pass.
		if(result && Inventory.mainInstance.isStageRequirementPass(stageInfo) > 0) {
			Inventory.mainInstance.battleStageInfo = stageInfo;
			// The camp is set as the scene to return to once this battle ends.
			Inventory.mainInstance.battleEndLevelName = "Rfo_chi_camp";
			
			if(GameConfig.OnlineMode) {
				GameStartStageCmd cmd = new GameStartStageCmd();
				cmd._stageInfoId = stageInfo.stageId;
				cmd._backingPlayerId = "0";
				// Online, the stage starts through the queue with a backing player id of "0".
				// onStartStage then loads the battle scene when the reply comes back.
				Instance.excuteCmd(cmd);
			}
			else {
				// Offline, the server reply is simulated: record id 0 and no resource data.
				// onStartStage takes its offline branch, pays the stage cost and saves.
				onStartStage(true, stageInfo.stageId, 0, null);
			}
		}
		else {
			Application.LoadLevel("Rfo_chi_camp");
		}
	}
	
	/// <summary>
	/// A failed drop is ignored, and no outgoing event is raised in that case. The change event
	/// fires only when the item was found and removeInvItemSlot reports success.
	/// </summary>
	private void dropItem(bool result, string itemUID) {
		if(result) {
			InvItemData invItemData = Inventory.mainInstance.getItemData(itemUID);
			if(invItemData != null) {
				if(Inventory.mainInstance.removeInvItemSlot(invItemData)) {
					invItemDataChanged();
				}
			}
		}
	}
	
	/// <summary>
	/// Same pattern as dropItem, for characters.
	/// </summary>
	private void dropChar(bool result, string charUID) {
		if(result) {
			CharAttrib charAttrib = Inventory.mainInstance.getCharAttrib(charUID);
			if(charAttrib != null) {
				if(Inventory.mainInstance.removeCharAttrib(charAttrib)) {
					charAttribChanged();
				}
			}
		}
	}
	
	/// <summary>
	/// Same pattern as dropItem, for supporters.
	/// </summary>
	private void dropSupporter(bool result, string supporterUID) {
		if(result) {
			SupporterAttrib supporterAttrib = Inventory.mainInstance.getSupporterAttrib(supporterUID);
			if(supporterAttrib != null) {
				if(Inventory.mainInstance.removeSupporterAttrib(supporterAttrib)) {
					supporterAttribChanged();
				}
			}
		}
	}
	
	private void invItemDataChanged() {
		if(invItemDataChangedEvent != null) {
			invItemDataChangedEvent();
		}
	}
	
	private void charAttribChanged() {
		if(invCharAttribChangedEvent != null) {
			invCharAttribChangedEvent();
		}
	}
	
	private void supporterAttribChanged() {
		if(invSupporterAttribChangedEvent != null) {
			invSupporterAttribChangedEvent();
		}
	}
	
	/// <summary>
	/// On success, applies the resource snapshot and then equips the item (equipFlag 1) or unequips
	/// it (any other value). An unknown character is skipped. The outgoing event fires for every
	/// reply, success or not, so a waiting UI is always released.
	/// </summary>
	private void onCharEquipItem(bool result, string charUID, int equipFlag, string itemUID, GameConnectionData quantityResourceData) {
		if(result) {
			setQuantityResourceData(quantityResourceData);
			
			CharAttrib charAttrib = Inventory.mainInstance.getCharAttrib(charUID);
			if(charAttrib != null) {
				InvItemData targetItemData = Inventory.mainInstance.getItemData(itemUID);
				if(equipFlag == 1) {
					// equip item
					InvItemData out_removedItemData;
					// Slot index -1 is passed, and whatever item equipItem reports as displaced is
					// discarded here.
					charAttrib.equipItem(targetItemData, -1, out out_removedItemData, true);
				}
				else {
					// unequip item
					charAttrib.unequipItem(targetItemData);
				}
			}
		}
		
		if(charEquipItemEvent != null) {
			charEquipItemEvent(result);
		}
	}
	
	/// <summary>
	/// Mirror of onCharEquipItem for supporters.
	/// </summary>
	private void onSupporterEquipItem(bool result, string supporterUID, int equipFlag, string itemUID, GameConnectionData quantityResourceData) {
		if(result) {
			setQuantityResourceData(quantityResourceData);
			
			SupporterAttrib supporterAttrib = Inventory.mainInstance.getSupporterAttrib(supporterUID);
			if(supporterAttrib != null) {
				InvItemData targetItemData = Inventory.mainInstance.getItemData(itemUID);
				if(equipFlag == 1) {
					// equip item
					InvItemData out_removedItemData;
					supporterAttrib.equipItem(targetItemData, -1, out out_removedItemData, true);
				}
				else {
					// unequip item
					supporterAttrib.unequipItem(targetItemData);
				}
			}
		}
		
		if(supporterEquipItemEvent != null) {
			supporterEquipItemEvent(result);
		}
	}
	
	/// <summary>
	/// On success, rebuilds the battle team from the three server UIDs, treating null, "" and "0"
	/// as empty. It then strips equipment from every owned character that is not in the new team.
	/// The outgoing event fires whether or not the call succeeded.
	/// </summary>
	private void onEquipChar(bool result, string charUID1, string charUID2, string charUID3, GameConnectionData quantityResourceData) {
		if(result) {
			setQuantityResourceData(quantityResourceData);
			
			// Counts the filled slots. For example, "A","B","0" gives count 2.
			int count = (string.IsNullOrEmpty(charUID1) || charUID1 == "0")? 0 : 1;
			count += (string.IsNullOrEmpty(charUID2) || charUID2 == "0")? 0 : 1;
			count += (string.IsNullOrEmpty(charUID3) || charUID3 == "0")? 0 : 1;
			
			Inventory.mainInstance.battleCharUniqueIds.Clear();
			// Pads the list to count entries so the indexed writes below stay in range. With
			// "A","B","0" the result is ["A","B"].
			while(Inventory.mainInstance.battleCharUniqueIds.Count < count) {
				Inventory.mainInstance.battleCharUniqueIds.Add(string.Empty);
			}
			if(count > 0) {
				Inventory.mainInstance.battleCharUniqueIds[0] = charUID1;
			}
			if(count > 1) {
				Inventory.mainInstance.battleCharUniqueIds[1] = charUID2;
			}
			if(count > 2) {
				Inventory.mainInstance.battleCharUniqueIds[2] = charUID3;
			}
			
			// Characters outside the team lose all their equipment, matching the server's state.
			foreach(CharAttrib charAttrib in Inventory.mainInstance.charAttribArray) {
				if(charAttrib.charUniqueId != charUID1 && charAttrib.charUniqueId != charUID2 && charAttrib.charUniqueId != charUID3) {
					charAttrib.unequipAllItem();
				}
			}
		}
		
		if(equipCharEvent != null) {
			equipCharEvent(result, charUID1, charUID2, charUID3);
		}
	}
	
	private void onEquipSupporter(bool result, string supporterUID, GameConnectionData quantityResourceData) {
		if(result) {
			setQuantityResourceData(quantityResourceData);

			// A null supporter UID is stored as an empty string so later comparisons do not meet
			// null.
			Inventory.mainInstance.battleSupporterUniqueId = supporterUID != null? supporterUID : string.Empty;
			
			foreach(SupporterAttrib supporterAttrib in Inventory.mainInstance.supporterAttribArray) {
				// Every supporter other than the one now equipped has its equipment removed.
				if(supporterAttrib.charUniqueId != supporterUID) {
					supporterAttrib.unequipAllItem();
				}
			}
		}
		
		if(equipSupporterEvent != null) {
			equipSupporterEvent(result, supporterUID);
		}
	}
	
	private void onSetBattleItem(bool result, int itemId1, int itemId2, int itemId3) {
		if(result) {
			// Pads to three entries so the indexed writes below cannot go out of range on a
			// shorter list.
			while(Inventory.mainInstance.battleItemIds.Count < 3) {
				Inventory.mainInstance.battleItemIds.Add(0);
			}
			Inventory.mainInstance.battleItemIds[0] = itemId1;
			Inventory.mainInstance.battleItemIds[1] = itemId2;
			Inventory.mainInstance.battleItemIds[2] = itemId3;
		}
		
		if(setBattleItemEvent != null) {
			setBattleItemEvent(result);
		}
	}
	
	/// <summary>
	/// Rank and fame are replaced with the server's values only on success. The event always fires.
	/// </summary>
	private void onUpRank(bool result, int rank, int fame) {
		if(result) {
			Inventory.mainInstance.rank = rank;
			Inventory.mainInstance.fame = fame;
		}
		
		if(upRankEvent != null) {
			upRankEvent(result);
		}
	}
	
	/// <summary>
	/// The salary time is synced through the Inventory helper instead of being stored raw, just as
	/// the login path does.
	/// </summary>
	private void onTakeSalary(bool result, int salaryTaken, int salaryAvailable, int cash) {
		if(result) {
			Inventory.mainInstance.salaryTaken = salaryTaken;
			Inventory.mainInstance.syncSalaryAvailableTime(salaryAvailable);
			Inventory.mainInstance.cash = cash;
		}
		
		if(takeSalaryEvent != null) {
			takeSalaryEvent(result);
		}
	}
	
	/// <summary>
	/// On success, the chapter's local quick-play counts are reset. On failure with status "-3",
	/// statusCodeDesc carries the next reset time, which is parsed and synced. int.Parse throws if
	/// that text is not an integer. Status "-4" changes nothing locally.
	/// </summary>
	private void onResetQuickPlay(bool result, int chapterNameId, string statusCode, string statusCodeDesc) {
		if(result) {
			// update local data
			Inventory.mainInstance.resetStageQuickPlayCount(chapterNameId, false);
		}
		else {
			if(statusCode == "-3") {
				int resetAvailableTime = int.Parse(statusCodeDesc);
				Inventory.mainInstance.syncResetStageAvailableTime(chapterNameId, resetAvailableTime);
			}
			else if(statusCode == "-4") {
			}
		}
		
		if(resetQuickPlayEvent != null) {
			resetQuickPlayEvent(result, statusCode);
		}
	}
	
	/// <summary>
	/// Applies the resource and character level snapshots, then records one quick-play run of the
	/// stage in local progress.
	/// </summary>
	private void onStartStageQuickPlay(bool result, int stageInfoId, GameConnectionData quantityResourceData, GameConnectionData charLevelExpData) {
		if(result) {
			setQuantityResourceData(quantityResourceData);
			setCharLevelExpData(charLevelExpData);
			Inventory.mainInstance.updateStageProgress(stageInfoId, false, false, 0, 0, 0, true);
		}
		
		if(startStageQuickPlayEvent != null) {
			startStageQuickPlayEvent(result, stageInfoId);
		}
	}
	
	/// <summary>
	/// Online, applies the server's resource snapshot. Offline, it pays the stage cost locally and
	/// saves. The start event fires before any scene load, so listeners still run in the current
	/// scene. An unknown stage id or a failed start loads nothing.
	/// </summary>
	private void onStartStage(bool result, int stageInfoId, long stageRecordId, GameConnectionData quantityResourceData) {
		StageInfo stageInfo = null;
		if(result) {
			stageInfo = Inventory.mainInstance.stageInfoRes.getStage(stageInfoId);
			
			if(!GameConfig.OnlineMode) {
				// update stage cost
				if(stageInfo != null) {
					Inventory.mainInstance.payStageRequirement(stageInfo);
					Inventory.mainInstance.saveGame();
				}
			}
			else {
				setQuantityResourceData(quantityResourceData);
			}
		}
		
		if(startStageEvent != null) {
			startStageEvent(result, stageInfoId, stageRecordId);
		}
		
		if(result && stageInfo != null) {
			Inventory.mainInstance.battleStageInfo = stageInfo;
			// The record id is kept so the end-of-stage request can refer to this run. Offline it
			// is 0.
			Inventory.mainInstance.battleStageRecordId = stageRecordId;
			
			// loadlevel
			if(!GameConfig.EnableLoadingScene) {
				// The stage scene replaces the current one, and the wave scene is then loaded on
				// top of it additively.
				Application.LoadLevel(stageInfo.levelName);
				Application.LoadLevelAdditive(stageInfo.battleWaveName);
			}
			else {
				GUILoadindPageEventHandler.helpLoadZhengTaoLevelWithStory(stageInfo.levelName, stageInfo.battleWaveName, stageInfo.stageNameId);
			}			
		}
	}
	
	/// <summary>
	/// On success, records the backing guest and applies the resource, level and stage progress
	/// parts. These three keys are required, since the indexer throws if one is missing. Item,
	/// character and supporter updates are read only when a reward is present, and items come first
	/// so equipment links resolve.
	/// </summary>
	private void onEndStage(bool result, long stageRecordId, int stageInfoId, Dictionary<string, GameConnectionData> endStageData, string backingPlayerId, int isAlly) {
		GameEndStageRewardData endStageReward = null;
		if(result) {
			Inventory.mainInstance.battleGuestPlayerId = backingPlayerId;
			Inventory.mainInstance.battleGuestPlayerIsAlly = isAlly;

			setQuantityResourceData(endStageData["quantityResource"]);
			setCharLevelExpData(endStageData["charLevelExpData"]);
			GameLoginPlayerStageProgressData playerStageProgressData = (GameLoginPlayerStageProgressData)endStageData["playerStageProgress"];
			readStageProgressData(playerStageProgressData);
			
			endStageReward = endStageData.ContainsKey("endStageReward")? (GameEndStageRewardData)endStageData["endStageReward"] : null;
			if(endStageReward != null) {
				GameLoginPlayerItemData playerItemData = endStageData.ContainsKey("playerItem")? (GameLoginPlayerItemData)endStageData["playerItem"] : null;
				readItemData(playerItemData);
				GameLoginPlayerCharData playerCharData = endStageData.ContainsKey("playerChar")? (GameLoginPlayerCharData)endStageData["playerChar"] : null;
				readCharData(playerCharData);
				GameLoginPlayerCharSupportData playerCharSupportData = endStageData.ContainsKey("playerCharSupport")? (GameLoginPlayerCharSupportData)endStageData["playerCharSupport"] : null;
				readSupporterData(playerCharSupportData);
			}
		}
		
		if(endStageEvent != null) {
			endStageEvent(result, stageRecordId, stageInfoId, endStageReward);
		}
	}

	/// <summary>
	/// Same as onEndStage but without the guest or stage progress. This is the reply for the paid
	/// reward box after a stage.
	/// </summary>
	private void onEndStagePaidBox(bool result, long stageRecordId, int stageInfoId, Dictionary<string, GameConnectionData> endStageData) {
		GameEndStageRewardData endStageReward = null;
		if(result) {
			setQuantityResourceData(endStageData["quantityResource"]);
			setCharLevelExpData(endStageData["charLevelExpData"]);
			
			endStageReward = endStageData.ContainsKey("endStageReward")? (GameEndStageRewardData)endStageData["endStageReward"] : null;
			if(endStageReward != null) {
				GameLoginPlayerItemData playerItemData = endStageData.ContainsKey("playerItem")? (GameLoginPlayerItemData)endStageData["playerItem"] : null;
				readItemData(playerItemData);
				GameLoginPlayerCharData playerCharData = endStageData.ContainsKey("playerChar")? (GameLoginPlayerCharData)endStageData["playerChar"] : null;
				readCharData(playerCharData);
				GameLoginPlayerCharSupportData playerCharSupportData = endStageData.ContainsKey("playerCharSupport")? (GameLoginPlayerCharSupportData)endStageData["playerCharSupport"] : null;
				readSupporterData(playerCharSupportData);
			}
		}
		
		if(endStagePaidBoxEvent != null) {
			endStagePaidBoxEvent(result, stageRecordId, stageInfoId, endStageReward);
		}
	}

	/// <summary>
	/// Upgrades an item or character using the request parameters still at the head of the queue.
	/// If the head is no longer a GameQiangFaUpLevelCmd, only the resource snapshot is applied and
	/// the event reports 0 for both exp and level.
	/// </summary>
	private void onQiangFaUpLevel(bool result, GameConnectionData quantityResourceData, int level, int exp) {
		int newLevel = 0;
		int expAdd = 0;
		if(result) {
			setQuantityResourceData(quantityResourceData);
			
			// The reply carries only the new level and exp. Which target was upgraded and which
			// materials were spent come from the request command.
			if(_gameConnectionList.Count > 0 && _gameConnectionList[0] is GameQiangFaUpLevelCmd) {
				GameQiangFaUpLevelCmd cmd = (GameQiangFaUpLevelCmd)_gameConnectionList[0];
				expAdd = cmd._expAdd;
				
				Inventory inv = Inventory.mainInstance;
				
				// Remove all material item for UpLevel
				if(cmd._type == 1) {
					// by item
					InvItemData itemData = inv.getItemData(cmd._uniqueId);
					// Compared before modLevel is overwritten. For example, modLevel 3 and a
					// server level of 5 report newLevel 6, while an unchanged level reports 0.
					if(level > itemData.modLevel) {
						newLevel = level + 1;
					}
					
					itemData.modLevel = level;
					itemData.modExp = exp;
					
					// Each material listed in the request is removed from the bag, since the
					// server has consumed them.
					for(int i = 0; i < cmd._jisiListLength; i++) {
						
						InvItemData materialItemData = inv.getItemData(cmd._jisiList[i]);
						Inventory.mainInstance.removeInvItemSlot(materialItemData);
						
					}
				}
				else if(cmd._type == 2) {
					// by char
					CharAttrib charAttrib = inv.getCharAttrib(cmd._uniqueId);
					// For characters the reported new level is the server level itself, with no
					// +1. For example, level 7 becoming 9 reports 9.
					if(level > charAttrib.level) {
						newLevel = level;
					}
					
					charAttrib.level = level;
					charAttrib.exp = exp;
					
					for(int i = 0; i < cmd._jisiListLength; i++) {
						
						// Material type 1 is looked up among characters and type 2 among
						// supporters. Other values are ignored. Missing materials are skipped.
						if(cmd._jisiListType[i] == 1) {
							CharAttrib materialCharAttrib = inv.getCharAttrib(cmd._jisiList[i]);
							if(materialCharAttrib != null) {
								Inventory.mainInstance.removeCharAttrib(materialCharAttrib);
							}
						}
						else if(cmd._jisiListType[i] == 2) {
							SupporterAttrib materialSupporterAttrib = inv.getSupporterAttrib(cmd._jisiList[i]);
							if(materialSupporterAttrib != null) {
								Inventory.mainInstance.removeSupporterAttrib(materialSupporterAttrib);
							}
						}
					}
				}
			}
		}
		
		if(qiangFaUpLevelEvent != null) {
			qiangFaUpLevelEvent(result, expAdd, newLevel);
		}
	}
	
	/// <summary>
	/// Applies the resource snapshot and the returned items. It reports the first returned item
	/// that exists in the inventory as the new item data. Then, using the request at the queue
	/// head, it sets the new quality and consumes the materials for target type 1 (item), 2
	/// (character) or 3 (supporter). Type 4 follows its own rules below.
	/// </summary>
	private void onQiangFaUpQuality(bool result, GameConnectionData quantityResourceData, GameLoginPlayerItemData playerItemData, int upQualityResult, int newQuality) {
		InvItemData newItemData = null;
		
		if(result) {
			setQuantityResourceData(quantityResourceData);
			// Runs before the lookup below so that a newly created item is already in the
			// inventory and can be reported.
			readItemData(playerItemData);
			if(playerItemData != null) {
				for(int i = 0; i < playerItemData._dataList.Count; i++) {
					GameLoginPlayerItemData.Data data = playerItemData._dataList[i];
					InvItemData invItemData = Inventory.mainInstance.getItemData(data._id);
					if(invItemData != null) {
						newItemData = invItemData;
						break;
					}
				}
			}
			
			if(_gameConnectionList.Count > 0 && _gameConnectionList[0] is GameQiangFaUpQualityCmd) {
				GameQiangFaUpQualityCmd cmd = (GameQiangFaUpQualityCmd)_gameConnectionList[0];
				
				Inventory inv = Inventory.mainInstance;
				
				// Remove all material item for UpLevel
				if(cmd._type == 1) {
					// by item
					InvItemData itemData = inv.getItemData(cmd._uniqueId);
					itemData.quality = newQuality;
					
					for(int i = 0; i < cmd._jisiListLength; i++) {
						
						InvItemData materialItemData = inv.getItemData(cmd._jisiList[i]);
						Inventory.mainInstance.removeInvItemSlot(materialItemData);
						
					}
				}
				else if(cmd._type == 2) {
					// by char
					CharAttrib charAttrib = inv.getCharAttrib(cmd._uniqueId);
					charAttrib.quality = newQuality;
					
					for(int i = 0; i < cmd._jisiListLength; i++) {
						
						CharAttrib materialCharAttrib = inv.getCharAttrib(cmd._jisiList[i]);
						Inventory.mainInstance.removeCharAttrib(materialCharAttrib);
						
					}
				}
				else if(cmd._type == 3) {
					// by supporter
					SupporterAttrib supporterAttrib = inv.getSupporterAttrib(cmd._uniqueId);
					supporterAttrib.quality = newQuality;
					
					for(int i = 0; i < cmd._jisiListLength; i++) {
						
						SupporterAttrib materialSupporterAttrib = inv.getSupporterAttrib(cmd._jisiList[i]);
						Inventory.mainInstance.removeSupporterAttrib(materialSupporterAttrib);
						
					}
				}
				else if(cmd._type == 4) {
					// item
					if(upQualityResult > 0) {
						InvItemData itemData = inv.getItemData(cmd._uniqueId);
						Inventory.mainInstance.removeInvItemQtyAtSlot(itemData, 1, false);
					}
					
					// material
					for(int i = 0; i < cmd._jisiListLength; i++) {						
						InvItemData materialItemData = inv.getItemData(cmd._jisiList[i]);
						Inventory.mainInstance.removeInvItemQtyAtSlot(materialItemData, 1, false);
					}
				}
			}
		}
		
		if(qiangFaUpQualityEvent != null) {
			qiangFaUpQualityEvent(result, newItemData, upQualityResult, newQuality);
		}
	}
	
	/// <summary>
	/// Applies the returned items, then changes the target's slots according to the request at the
	/// queue head. Mode 0 adds a slot, mode 1 fills one with a gem, and mode 2 empties one. Each
	/// change happens only when xiangQianResult is positive.
	/// </summary>
	private void onQiangFaXiangQian(bool result, GameConnectionData quantityResourceData, GameLoginPlayerItemData playerItemData, int mode, int xiangQianResult) {
		if(result) {
			setQuantityResourceData(quantityResourceData);
			readItemData(playerItemData);
			
			if(_gameConnectionList.Count > 0 && _gameConnectionList[0] is GameXiangQianCmd) {
				GameXiangQianCmd cmd = (GameXiangQianCmd)_gameConnectionList[0];
				Inventory inv = Inventory.mainInstance;
				if(cmd._mode == 0) {
					// new slot
					if(xiangQianResult > 0) {
						InvItemData itemData = inv.getItemData(cmd._itemUID);
						// Grows the slot array by one, copying existing entries and leaving the
						// new last slot null. For example, 2 slots become 3, with index 2 empty.
						int slotCount = (itemData.slotItemInfos == null)? 0 : itemData.slotItemInfos.Length;
						InvItemInfo[] newSlotItemInfos = new InvItemInfo[slotCount + 1];
						for(int i = 0; i < slotCount; i++) {
							newSlotItemInfos[i] = itemData.slotItemInfos[i];
						}
						itemData.slotItemInfos = newSlotItemInfos;
					}
				}
				else if(cmd._mode == 1) {
					// insert gem
					if(xiangQianResult > 0) {
						InvItemData itemData = inv.getItemData(cmd._itemUID);
						InvItemData embedItemData = inv.getItemData(cmd._embedItemUID);
						// One unit of the inserted gem leaves the bag, and its item info is stored
						// in the slot. An out-of-range slot index skips the store, but the gem has
						// already been removed.
						inv.removeInvItemQtyAtSlot(embedItemData, 1, false);
						if(itemData.slotItemInfos.Length > cmd._slotIndex) {
							itemData.slotItemInfos[cmd._slotIndex] = embedItemData.itemInfo;
						}
					}
				}
				else if(cmd._mode == 2) {
					// remove gem
					if(xiangQianResult > 0) {
						InvItemData itemData = inv.getItemData(cmd._itemUID);
						if(itemData.slotItemInfos.Length > cmd._slotIndex) {
							// Only the slot is cleared here. Any returned gem item reaches the bag
							// through readItemData above.
							itemData.slotItemInfos[cmd._slotIndex] = null;
						}
					}
				}
			}
		}
		
		if(qiangFaXiangQianEvent != null) {
			qiangFaXiangQianEvent(result, mode, xiangQianResult);
		}
	}
	
	/// <summary>
	/// buyItemmallData and quantityResource are required keys, while the item, character and
	/// supporter parts are optional. Each part is written into the inventory before listeners
	/// receive the purchase data.
	/// </summary>
	private void onBuyItemmall(bool result, string statusCode, Dictionary<string, GameConnectionData> buyItemmallDataList) {
		GameBuyItemmallData buyItemmallData = null;
		if(result) {
			buyItemmallData = (GameBuyItemmallData)buyItemmallDataList["buyItemmallData"];

			setQuantityResourceData(buyItemmallDataList["quantityResource"]);
			GameLoginPlayerItemData playerItemData = buyItemmallDataList.ContainsKey("playerItem")? 
								(GameLoginPlayerItemData)buyItemmallDataList["playerItem"] : null;
			readItemData(playerItemData);
			GameLoginPlayerCharData playerCharData = buyItemmallDataList.ContainsKey("playerChar")? 
								(GameLoginPlayerCharData)buyItemmallDataList["playerChar"] : null;
			readCharData(playerCharData);
			GameLoginPlayerCharSupportData playerCharSupportData = buyItemmallDataList.ContainsKey("playerCharSupport")? 
								(GameLoginPlayerCharSupportData)buyItemmallDataList["playerCharSupport"] : null;
			readSupporterData(playerCharSupportData);
		}
		
		if(buyItemmallEvent != null) {
			buyItemmallEvent(result, statusCode, buyItemmallData);
		}
	}
	
	/// <summary>
	/// Only gold coin and cash are replaced. doubleGain is passed through to listeners untouched.
	/// </summary>
	private void onValidateItemmall(bool result, string productIdentifier, int goldcoin, int cash, int doubleGain) {
		if(result) {
			Inventory.mainInstance.goldcoin = goldcoin;
			Inventory.mainInstance.cash = cash;
		}
		
		if(validateItemmallEvent != null) {
			validateItemmallEvent(result, productIdentifier, doubleGain);
		}
	}
	
	/// <summary>
	/// Also reached from a failed gameLogin, so listeners receive both login failures and status
	/// check results here.
	/// </summary>
	private void onCheckGameStatus(bool result, string statusCode) {
		if(checkGameStatusEvent != null) {
			checkGameStatusEvent(result, statusCode);
		}
	}
	
	private void onSetTutorFlag(bool result, Inventory.TutorLesson tutorLesson) {
		if(result) {
			// Lessons outside the flag array are ignored instead of throwing. The event still
			// fires.
			if((int)tutorLesson >= 0 && (int)tutorLesson < Inventory.mainInstance.tutorFlags.Length) {
				Inventory.mainInstance.tutorFlags[(int)tutorLesson] = true;
			}
		}
		
		if(setTutorFlagEvent != null) {
			setTutorFlagEvent(result, tutorLesson);
		}
	}
	
	/// <summary>
	/// A pure pass-through. No inventory state changes here.
	/// </summary>
	private void onUseBattleItem(bool result, string itemUniqueId, int itemId) {
		if(useBattleItemEvent != null) {
			useBattleItemEvent(result, itemUniqueId, itemId);
		}
	}
	
	/// <summary>
	/// Sets up a versus battle from the server's reply. It applies the player's energy and pending
	/// win or loss amounts and updates the local versus totals. It then builds two teams from the
	/// character list: the player's own characters on the left and everyone else's on the right.
	/// Each character is placed at the slot whose UID it matches.
	/// </summary>
	private void onStartVersusPVP(bool result, int statusCode, Dictionary<string, GameConnectionData> versusDataList) {
		if(result) {
			// versusLogRec, versusPVPPlayerInfo and versusPVPCharInfo are required keys, since the
			// indexer throws if one is missing.
			GameConnectionDataPool.Instance._versusLogRecData = (GameVersusLogRecData)versusDataList["versusLogRec"];
			
			GameVersusPVPPlayerInfoData versusPVPPlayerInfoData = (GameVersusPVPPlayerInfoData)versusDataList["versusPVPPlayerInfo"];
			GameVersusPVPCharInfoData versusPVPCharInfoData = (GameVersusPVPCharInfoData)versusDataList["versusPVPCharInfo"];
			
			Inventory inv =  Inventory.mainInstance;
			inv.versusEnergy = versusPVPPlayerInfoData._data._versusEnergy;
			inv.syncLastGenVersusEnergyTime(versusPVPPlayerInfoData._data._lastGenVersusEnergyTime);
			inv.versusPVPRecordId = versusPVPPlayerInfoData._data._versusPVPRecordId;
			inv.versusLeftCashToAdd = versusPVPPlayerInfoData._data._winLoseCash;
			inv.versusLeftFameToAdd = versusPVPPlayerInfoData._data._winLoseFame;
			inv.versusLeftExpToAdd = versusPVPPlayerInfoData._data._winLoseExp;
			
			// Totals are counted locally here. onProcessMessageFlag later overwrites them with the
			// server's figures when it receives playerVersusDetail.
			inv.totalVersusCount += 1;
			if(versusPVPPlayerInfoData._data._winStatus > 0) {
				inv.totalVersusWinCount += 1;
				inv.totalVersusWinCash += versusPVPPlayerInfoData._data._winLoseCash;
				inv.totalVersusWinFame += versusPVPPlayerInfoData._data._winLoseFame;
			}
			
			// load battle para to team left | right
			inv.versusMySide = -1;
			int count = 0;
			// The first pass counts the player's characters so the arrays can be sized before the
			// second pass fills them.
			for(int i = versusPVPCharInfoData._dataList.Count - 1; i >= 0; i--) {
				GameVersusPVPCharInfoData.Data versusCharInfoData = versusPVPCharInfoData._dataList[i];
				if(versusCharInfoData._playerId == inv.playerUniqueId) {
					count++;
				}
			}
			// Replaced with a new list of "0" placeholders, so a slot no matching character fills
			// still reads as empty.
			inv.versusCharUniqueIds = new List<string>();
			for(int i = 0; i < count; i++) {
				inv.versusCharUniqueIds.Add("0");
			}
			
			inv.versusLeftPlayerName = inv.playerName;
			inv.versusLeftChars = new CharAttrib[count];
			inv.versusLeftAttribs = new SoldierAttrib[count];
			// Supporter and modifiers are cleared for this side, so only characters and their
			// fixed combat stats come from this reply.
			inv.versusLeftSupporter.supporterInfo = null;
			inv.versusLeftModifiers = null;
			
			for(int i = versusPVPCharInfoData._dataList.Count - 1; i >= 0; i--) {
				GameVersusPVPCharInfoData.Data versusCharInfoData = versusPVPCharInfoData._dataList[i];
				if(versusCharInfoData._playerId == inv.playerUniqueId) {
					int j = -1;
					// The slot is chosen by matching the character id against the three team UIDs.
					// A character matching none of them is not placed.
					if(versusCharInfoData._id == versusPVPPlayerInfoData._data._charUID1) {
						j = 0;
					}
					else if(versusCharInfoData._id == versusPVPPlayerInfoData._data._charUID2) {
						j = 1;
					}
					else if(versusCharInfoData._id == versusPVPPlayerInfoData._data._charUID3) {
						j = 2;
					}
					
					if(j != -1) {
						inv.versusCharUniqueIds[j] = versusCharInfoData._id;
						
						CharAttrib charAttrib = new CharAttrib();
						inv.versusLeftChars[j] = charAttrib;
						CharInfo charInfo = inv.charInfoRes.getCharInfo(versusCharInfoData._charInfoId);
						charAttrib.charInfo = charInfo;
						charAttrib.charUniqueId = versusCharInfoData._id;
						charAttrib.kingdomNameId = versusCharInfoData._kingdomNameId;
						charAttrib.level = versusCharInfoData._level;
						
						SoldierAttrib soldierAttrib = new SoldierAttrib();
						inv.versusLeftAttribs[j] = soldierAttrib;
						soldierAttrib.spMax = versusCharInfoData._spMax;
						soldierAttrib.phyAtkLow = versusCharInfoData._phyAtkLow;
						soldierAttrib.phyAtkHigh = versusCharInfoData._phyAtkHigh;
						soldierAttrib.phyDef = versusCharInfoData._phyDef;
						soldierAttrib.critical = versusCharInfoData._critical;
						soldierAttrib.orderSpeed = versusCharInfoData._orderSpeed;
					}
				}
			}
			
			// The same two-pass build repeated for the opposing side, matching against the target
			// UIDs.
			count = 0;
			for(int i = versusPVPCharInfoData._dataList.Count - 1; i >= 0; i--) {
				GameVersusPVPCharInfoData.Data versusCharInfoData = versusPVPCharInfoData._dataList[i];
				if(versusCharInfoData._playerId != inv.playerUniqueId) {
					count++;
				}
			}
			inv.versusRightPlayerName = versusPVPPlayerInfoData._data._targetNickName;
			inv.versusRightChars = new CharAttrib[count];
			inv.versusRightAttribs = new SoldierAttrib[count];
			inv.versusRightSupporter.supporterInfo = null;
			inv.versusRightModifiers = null;
			
			for(int i = versusPVPCharInfoData._dataList.Count - 1; i >= 0; i--) {
				GameVersusPVPCharInfoData.Data versusCharInfoData = versusPVPCharInfoData._dataList[i];
				if(versusCharInfoData._playerId != inv.playerUniqueId) {
					int j = -1;
					if(versusCharInfoData._id == versusPVPPlayerInfoData._data._targetCharUID1) {
						j = 0;
					}
					else if(versusCharInfoData._id == versusPVPPlayerInfoData._data._targetCharUID2) {
						j = 1;
					}
					else if(versusCharInfoData._id == versusPVPPlayerInfoData._data._targetCharUID3) {
						j = 2;
					}
					
					if(j != -1) {
						CharAttrib charAttrib = new CharAttrib();
						inv.versusRightChars[j] = charAttrib;
						CharInfo charInfo = inv.charInfoRes.getCharInfo(versusCharInfoData._charInfoId);
						charAttrib.charInfo = charInfo;
						charAttrib.charUniqueId = versusCharInfoData._id;
						charAttrib.kingdomNameId = versusCharInfoData._kingdomNameId;
						charAttrib.level = versusCharInfoData._level;
						
						SoldierAttrib soldierAttrib = new SoldierAttrib();
						inv.versusRightAttribs[j] = soldierAttrib;
						soldierAttrib.spMax = versusCharInfoData._spMax;
						soldierAttrib.phyAtkLow = versusCharInfoData._phyAtkLow;
						soldierAttrib.phyAtkHigh = versusCharInfoData._phyAtkHigh;
						soldierAttrib.phyDef = versusCharInfoData._phyDef;
						soldierAttrib.critical = versusCharInfoData._critical;
						soldierAttrib.orderSpeed = versusCharInfoData._orderSpeed;
					}
				}
			}
		}
		
		if(startVersusPVPEvent != null) {
			startVersusPVPEvent(result, statusCode, versusDataList);
		}
	}
	
	/// <summary>
	/// Same pattern as onEndStage for a versus reward box. quantityResource and charLevelExpData
	/// are required, and the rest is read only when a reward is present.
	/// </summary>
	private void onEndVersusPVPRewardBox(bool result, int statusCode, int versusBoxId, Dictionary<string, GameConnectionData> endVersusPVPRewardBoxData) {
		GameEndStageRewardData endStageReward = null;
		if(result) {
			setQuantityResourceData(endVersusPVPRewardBoxData["quantityResource"]);
			setCharLevelExpData(endVersusPVPRewardBoxData["charLevelExpData"]);
			
			endStageReward = endVersusPVPRewardBoxData.ContainsKey("endStageReward")? (GameEndStageRewardData)endVersusPVPRewardBoxData["endStageReward"] : null;
			if(endStageReward != null) {
				GameLoginPlayerItemData playerItemData = endVersusPVPRewardBoxData.ContainsKey("playerItem")? (GameLoginPlayerItemData)endVersusPVPRewardBoxData["playerItem"] : null;
				readItemData(playerItemData);
				GameLoginPlayerCharData playerCharData = endVersusPVPRewardBoxData.ContainsKey("playerChar")? (GameLoginPlayerCharData)endVersusPVPRewardBoxData["playerChar"] : null;
				readCharData(playerCharData);
				GameLoginPlayerCharSupportData playerCharSupportData = endVersusPVPRewardBoxData.ContainsKey("playerCharSupport")? (GameLoginPlayerCharSupportData)endVersusPVPRewardBoxData["playerCharSupport"] : null;
				readSupporterData(playerCharSupportData);
			}
		}
		
		if(endVersusPVPRewardBoxEvent != null) {
			endVersusPVPRewardBoxEvent(result, statusCode, versusBoxId, endStageReward);
		}
	}

	/// <summary>
	/// Same as onEndVersusPVPRewardBox, without a box id.
	/// </summary>
	private void onEndVersusPVPPaidBox(bool result, int statusCode, Dictionary<string, GameConnectionData> endVersusPVPPaidBoxData) {
		GameEndStageRewardData endStageReward = null;
		if(result) {
			setQuantityResourceData(endVersusPVPPaidBoxData["quantityResource"]);
			setCharLevelExpData(endVersusPVPPaidBoxData["charLevelExpData"]);
			
			endStageReward = endVersusPVPPaidBoxData.ContainsKey("endStageReward")? (GameEndStageRewardData)endVersusPVPPaidBoxData["endStageReward"] : null;
			if(endStageReward != null) {
				GameLoginPlayerItemData playerItemData = endVersusPVPPaidBoxData.ContainsKey("playerItem")? (GameLoginPlayerItemData)endVersusPVPPaidBoxData["playerItem"] : null;
				readItemData(playerItemData);
				GameLoginPlayerCharData playerCharData = endVersusPVPPaidBoxData.ContainsKey("playerChar")? (GameLoginPlayerCharData)endVersusPVPPaidBoxData["playerChar"] : null;
				readCharData(playerCharData);
				GameLoginPlayerCharSupportData playerCharSupportData = endVersusPVPPaidBoxData.ContainsKey("playerCharSupport")? (GameLoginPlayerCharSupportData)endVersusPVPPaidBoxData["playerCharSupport"] : null;
				readSupporterData(playerCharSupportData);
			}
		}
		
		if(endVersusPVPPaidBoxEvent != null) {
			endVersusPVPPaidBoxEvent(result, statusCode, endStageReward);
		}
	}
	
	/// <summary>
	/// Clears the local message flag state and then applies whichever optional parts the server
	/// sent. The versus totals are replaced outright, which supersedes the local counting in
	/// onStartVersusPVP. The raw data list goes on to listeners.
	/// </summary>
	private void onProcessMessageFlag(bool result, Dictionary<string, GameConnectionData> processMessageFlagDataList) {
		if(result) {
			Inventory.mainInstance.ClearMessageFlagXiaoXi();
			
			GameQuantityResourceData quantityResourceData = processMessageFlagDataList.ContainsKey("quantityResource")? (GameQuantityResourceData)processMessageFlagDataList["quantityResource"] : null;
			setQuantityResourceData(quantityResourceData);
			
			GameLoginPlayerCharData playerCharData = processMessageFlagDataList.ContainsKey("playerChar")? (GameLoginPlayerCharData)processMessageFlagDataList["playerChar"] : null;
			readCharData(playerCharData);
			GameLoginPlayerCharSupportData playerCharSupportData = processMessageFlagDataList.ContainsKey("playerCharSupport")? (GameLoginPlayerCharSupportData)processMessageFlagDataList["playerCharSupport"] : null;
			readSupporterData(playerCharSupportData);
			
			GamePlayerVersusDetailData playerVersusDetailData = processMessageFlagDataList.ContainsKey("playerVersusDetail")? (GamePlayerVersusDetailData)processMessageFlagDataList["playerVersusDetail"] : null;
			if(playerVersusDetailData != null) {
				Inventory inv =  Inventory.mainInstance;
				inv.totalVersusCount = playerVersusDetailData._totalVersusCount;
				inv.totalVersusWinCount = playerVersusDetailData._totalVersusWinCount;
				inv.totalVersusWinCash = playerVersusDetailData._totalVersusWinCash;
				inv.totalVersusWinFame = playerVersusDetailData._totalVersusWinFame;
				inv.totalVersusByCount = playerVersusDetailData._totalVersusByCount;
				inv.totalVersusByWinCount = playerVersusDetailData._totalVersusByWinCount;
				inv.totalVersusByLoseCash = playerVersusDetailData._totalVersusByLoseCash;
				inv.totalVersusByLoseFame = playerVersusDetailData._totalVersusByLoseFame;
			}
		}
		
		if(processMessageFlagEvent != null) {
			processMessageFlagEvent(result, processMessageFlagDataList);
		}
	}
	
	/// <summary>
	/// Only stores the server's flag on success. No outgoing event is raised.
	/// </summary>
	private void onCheckMessageFlag(bool result, uint messageFlag) {
		if(result) {
			Inventory.mainInstance.serverMsgFlag = messageFlag;
		}
	}
	
	/// <summary>
	/// keycodeProduct and quantityResource are required keys, and the remaining parts are optional.
	/// </summary>
	private void onUseKeycodeProduct(bool result, string statusCode, Dictionary<string, GameConnectionData> useKeycodeProductData) {
		GameKeycodeProductData keycodeProductData = null;
		
		if(result) {
			keycodeProductData = (GameKeycodeProductData)useKeycodeProductData["keycodeProduct"];

			setQuantityResourceData(useKeycodeProductData["quantityResource"]);
			GameLoginPlayerItemData playerItemData = useKeycodeProductData.ContainsKey("playerItem")? 
								(GameLoginPlayerItemData)useKeycodeProductData["playerItem"] : null;
			readItemData(playerItemData);
			GameLoginPlayerCharData playerCharData = useKeycodeProductData.ContainsKey("playerChar")? 
								(GameLoginPlayerCharData)useKeycodeProductData["playerChar"] : null;
			readCharData(playerCharData);
			GameLoginPlayerCharSupportData playerCharSupportData = useKeycodeProductData.ContainsKey("playerCharSupport")? 
								(GameLoginPlayerCharSupportData)useKeycodeProductData["playerCharSupport"] : null;
			readSupporterData(playerCharSupportData);
		}
		
		if(useKeycodeProductEvent != null) {
			useKeycodeProductEvent(result, statusCode, keycodeProductData);
		}
	}

	/// <summary>
	/// Updates the local counter and flag before reading the reply, so they change on success even
	/// before the gift data is looked at. Reads the gift from the key "dayLoginGiftData".
	/// </summary>
	private void onGetDayLoginGift(bool result, string statusCode, Dictionary<string, GameConnectionData> dayLoginGiftDataList) {
		GameDayLoginGiftData dayLoginGiftData = null;
		
		if(result) {
			Inventory.mainInstance.gotDayLoginGiftCount++;
			Inventory.mainInstance.canGotDayLoginGiftFlag = 0;
			
			dayLoginGiftData = (GameDayLoginGiftData)dayLoginGiftDataList["dayLoginGiftData"];
			
			setQuantityResourceData(dayLoginGiftDataList["quantityResource"]);
			GameLoginPlayerItemData playerItemData = dayLoginGiftDataList.ContainsKey("playerItem")? 
								(GameLoginPlayerItemData)dayLoginGiftDataList["playerItem"] : null;
			readItemData(playerItemData);
			GameLoginPlayerCharData playerCharData = dayLoginGiftDataList.ContainsKey("playerChar")? 
								(GameLoginPlayerCharData)dayLoginGiftDataList["playerChar"] : null;
			readCharData(playerCharData);
			GameLoginPlayerCharSupportData playerCharSupportData = dayLoginGiftDataList.ContainsKey("playerCharSupport")? 
								(GameLoginPlayerCharSupportData)dayLoginGiftDataList["playerCharSupport"] : null;
			readSupporterData(playerCharSupportData);
		}
		
		if(getDayLoginGiftEvent != null) {
			getDayLoginGiftEvent(result, statusCode, dayLoginGiftData);
		}
	}
	
	/// <summary>
	/// Same as onGetDayLoginGift but updates the paid counters and reads the gift from the key
	/// "payDayLoginGiftData".
	/// </summary>
	private void onGetPayDayLoginGift(bool result, string statusCode, Dictionary<string, GameConnectionData> dayLoginGiftDataList) {
		GameDayLoginGiftData dayLoginGiftData = null;
		
		if(result) {
			Inventory.mainInstance.gotPayDayLoginGiftCount++;
			Inventory.mainInstance.canGotPayDayLoginGiftFlag = 0;
			
			dayLoginGiftData = (GameDayLoginGiftData)dayLoginGiftDataList["payDayLoginGiftData"];
			
			setQuantityResourceData(dayLoginGiftDataList["quantityResource"]);
			GameLoginPlayerItemData playerItemData = dayLoginGiftDataList.ContainsKey("playerItem")? 
								(GameLoginPlayerItemData)dayLoginGiftDataList["playerItem"] : null;
			readItemData(playerItemData);
			GameLoginPlayerCharData playerCharData = dayLoginGiftDataList.ContainsKey("playerChar")? 
								(GameLoginPlayerCharData)dayLoginGiftDataList["playerChar"] : null;
			readCharData(playerCharData);
			GameLoginPlayerCharSupportData playerCharSupportData = dayLoginGiftDataList.ContainsKey("playerCharSupport")? 
								(GameLoginPlayerCharSupportData)dayLoginGiftDataList["playerCharSupport"] : null;
			readSupporterData(playerCharSupportData);
		}
		
		if(getPayDayLoginGiftEvent != null) {
			getPayDayLoginGiftEvent(result, statusCode, dayLoginGiftData);
		}
	}
	
	/// <summary>
	/// Updates the same paid counters as onGetPayDayLoginGift but reads the gift from the key
	/// "dayLoginGiftData". It reports the order guid to validatePayDayLoginGiftEvent listeners.
	/// </summary>
	private void onValidateOrder360PayDayLoginGift(bool result, string orderGuid, Dictionary<string, GameConnectionData> dayLoginGiftDataList) {
		GameDayLoginGiftData dayLoginGiftData = null;
		
		if(result) {
			Inventory.mainInstance.gotPayDayLoginGiftCount++;
			Inventory.mainInstance.canGotPayDayLoginGiftFlag = 0;
			
			dayLoginGiftData = (GameDayLoginGiftData)dayLoginGiftDataList["dayLoginGiftData"];
			
			setQuantityResourceData(dayLoginGiftDataList["quantityResource"]);
			GameLoginPlayerItemData playerItemData = dayLoginGiftDataList.ContainsKey("playerItem")? 
								(GameLoginPlayerItemData)dayLoginGiftDataList["playerItem"] : null;
			readItemData(playerItemData);
			GameLoginPlayerCharData playerCharData = dayLoginGiftDataList.ContainsKey("playerChar")? 
								(GameLoginPlayerCharData)dayLoginGiftDataList["playerChar"] : null;
			readCharData(playerCharData);
			GameLoginPlayerCharSupportData playerCharSupportData = dayLoginGiftDataList.ContainsKey("playerCharSupport")? 
								(GameLoginPlayerCharSupportData)dayLoginGiftDataList["playerCharSupport"] : null;
			readSupporterData(playerCharSupportData);
		}
		
		if(validatePayDayLoginGiftEvent != null) {
			validatePayDayLoginGiftEvent(result, orderGuid, dayLoginGiftData);
		}
	}
	
	/// <summary>
	/// achievementQuestRewardData and quantityResource are required keys, and the rest is optional.
	/// </summary>
	private void onGetAchievementQuestReward(bool result, string statusCode, int achievementId, Dictionary<string, GameConnectionData> achievementQuestRewardDataList) {
		GameAchievementQuestRewardData achievementQuestRewardData = null;
		
		if(result) {			
			achievementQuestRewardData = (GameAchievementQuestRewardData)achievementQuestRewardDataList["achievementQuestRewardData"];
			
			setQuantityResourceData(achievementQuestRewardDataList["quantityResource"]);
			GameLoginPlayerItemData playerItemData = achievementQuestRewardDataList.ContainsKey("playerItem")? 
								(GameLoginPlayerItemData)achievementQuestRewardDataList["playerItem"] : null;
			readItemData(playerItemData);
			GameLoginPlayerCharData playerCharData = achievementQuestRewardDataList.ContainsKey("playerChar")? 
								(GameLoginPlayerCharData)achievementQuestRewardDataList["playerChar"] : null;
			readCharData(playerCharData);
			GameLoginPlayerCharSupportData playerCharSupportData = achievementQuestRewardDataList.ContainsKey("playerCharSupport")? 
								(GameLoginPlayerCharSupportData)achievementQuestRewardDataList["playerCharSupport"] : null;
			readSupporterData(playerCharSupportData);
		}
		
		if(getAchievementQuestRewardEvent != null) {
			getAchievementQuestRewardEvent(result, statusCode, achievementId, achievementQuestRewardData);
		}
	}
	#region load data functions
	
	/// <summary>
	/// Merges server items into the bag by id. Unknown item infos are skipped, an existing entry is
	/// updated in place, and a missing one is created and appended. A null argument changes
	/// nothing, which is why callers can pass the result of an optional key lookup.
	/// </summary>
	private void readItemData(GameLoginPlayerItemData playerItemData) {
		if(playerItemData != null) {
			Inventory inv = Inventory.mainInstance;
			for(int i = 0; i < playerItemData._dataList.Count; i++) {
				GameLoginPlayerItemData.Data data = playerItemData._dataList[i];
				InvItemInfo itemInfo = inv.invItemInfoRes.getItemInfo(data._itemInfoId);
				if(itemInfo == null) {
					editorLog("InvItemInfo not found: " + data._itemInfoId);
					continue;
				}
				
				InvItemData invItemData = inv.getItemData(data._id);
				if(invItemData == null) {
					invItemData = InvItemData.createItemData(itemInfo, data._itemQty, data._quality);
					inv.invItemDataArray.Add(invItemData);
				}
				
				// Every field is overwritten after creation too, so an existing entry and a new
				// one end up the same.
				invItemData.itemInfo = itemInfo;
				invItemData.itemUniqueId = data._id.ToString();
				invItemData.qty = data._itemQty;
				invItemData.minLevel = data._minLevel;
				invItemData.rare = data._rare;
				invItemData.modExp = data._modExp;
				invItemData.modLevel = data._modLevel;
				
				// xiang qian
				if(data._slotCount > 0) {
					invItemData.slotItemInfos = new InvItemInfo[data._slotCount];
					int[] embedItemInfoIds = new int[]{data._embedItemId1, data._embedItemId2, data._embedItemId3};
					for(int j = 0; j < data._slotCount; j++) {
						InvItemInfo embedItemInfo = null;
						// An embed id of 0 leaves the slot null. For example, slotCount 2 with ids
						// 17 and 0 gives one filled slot followed by an empty one.
						if(embedItemInfoIds[j] != 0) {
							embedItemInfo = inv.invItemInfoRes.getItemInfo(embedItemInfoIds[j]);
						}
						invItemData.slotItemInfos[j] = embedItemInfo;
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Merges server characters by id, the same way readItemData merges items. It then re-equips up
	/// to five items by their numeric ids. Those items must already be in invItemDataArray, so
	/// items have to be read first.
	/// </summary>
	private void readCharData(GameLoginPlayerCharData playerCharData) {
		if(playerCharData != null) {
			Inventory inv = Inventory.mainInstance;
			for(int i = 0; i < playerCharData._dataList.Count; i++) {
				GameLoginPlayerCharData.Data data = playerCharData._dataList[i];
				CharInfo charInfo = inv.charInfoRes.getCharInfo(data._charInfoId);
				if(charInfo == null) {
					editorLog("CharInfo not found: " + data._charInfoId);
					continue;
				}
				
				CharAttrib charAttrib = inv.getCharAttrib(data._id);
				if(charAttrib == null) {
					charAttrib = new CharAttrib();
					inv.charAttribArray.Add(charAttrib);
				}
				
				charAttrib.charInfo = charInfo;
				charAttrib.charUniqueId = data._id;
				charAttrib.kingdomNameId = data._kingdomNameId;
				
				charAttrib.quality = data._quality;
				charAttrib.level = data._level;
				charAttrib.exp = data._exp;
				charAttrib.addCharPrimaryAttrib = data._charPrimaryAttrib;
				charAttrib.addUnitAttrib = data._unitAttrib;
				
				// load equipment
				for(int j = 0; j < 5; j++) {
					// Ids of 0 or less mark empty equipment slots.
					if(data._equipItemUIDs[j] > 0) {
						InvItemData equipItemData = getInvItemDataFromList(inv.invItemDataArray, data._equipItemUIDs[j]);
						if(equipItemData == null) {
							editorLog("Error load char equipItem from equipItemUID");
							continue;
						}
						
						InvItemData removedItemData;
						// Slot -1 is passed. A negative return means equipping failed, and the
						// character simply goes without that item.
						if(charAttrib.equipItem(equipItemData, -1, out removedItemData, true) < 0) {
							Debug.Log("Failed equip item");
						}
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Merges supporters by id. Unlike characters, the two equipment slots are set directly in the
	/// equipment array, without going through equipItem.
	/// </summary>
	private void readSupporterData(GameLoginPlayerCharSupportData playerCharSupportData) {
		if(playerCharSupportData != null) {
			Inventory inv = Inventory.mainInstance;
			for(int i = 0; i < playerCharSupportData._dataList.Count; i++) {
				GameLoginPlayerCharSupportData.Data data = playerCharSupportData._dataList[i];
				SupporterInfo supporterInfo = inv.supporterInfoRes.getSupporterInfo(data._charInfoId);
				if(supporterInfo == null) {
					editorLog("SupporterInfo not found: " + data._charInfoId);
					continue;
				}
				
				SupporterAttrib supporterAttrib = inv.getSupporterAttrib(data._id);
				if(supporterAttrib == null) {
					supporterAttrib = new SupporterAttrib();
					inv.supporterAttribArray.Add(supporterAttrib);
				}
				
				supporterAttrib.supporterInfo = supporterInfo;
				// The id is converted to its string form, since supporter lookups compare string
				// ids.
				supporterAttrib.charUniqueId = data._id.ToString();
				supporterAttrib.kingdomNameId = data._kingdomNameId;
				
				supporterAttrib.quality = data._quality;
				
				// load equipment
				for(int j = 0; j < 2; j++) {
					if(data._equipItemUIDs[j] > 0) {
						InvItemData equipItemData = getInvItemDataFromList(inv.invItemDataArray, data._equipItemUIDs[j]);
						if(equipItemData == null) {
							editorLog("Error load supporter equipItem from equipItemUID");
							continue;
						}
						
						supporterAttrib.equipment[j] = equipItemData;
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Refreshes stage progress records from the server. Stages unknown to the local stage table
	/// are skipped. An existing record is reused if there is one, otherwise a new one is made, and
	/// updateStageProgress then stores it.
	/// </summary>
	private void readStageProgressData(GameLoginPlayerStageProgressData playerStageProgressData) {
		if(playerStageProgressData != null) {
			Inventory inv = Inventory.mainInstance;
			for(int i = 0; i < playerStageProgressData._dataList.Count; i++) {
				GameLoginPlayerStageProgressData.Data data = playerStageProgressData._dataList[i];
				StageInfo stageInfo = inv.stageInfoRes.getStage(data._stageInfoId);
				if(stageInfo == null) {
					editorLog("StageInfo not found: " + data._stageInfoId);
					continue;
				}
				
				StageProgress stageProgress = inv.getStageProcess(data._stageInfoId);
				if(stageProgress == null) {
					stageProgress = new StageProgress();
				}
				stageProgress.stageId = data._stageInfoId;
				stageProgress.playCount = data._playCount;
				stageProgress.winCount = data._winCount;
				stageProgress.bestClearTime = data._bestClearTime;
				stageProgress.bestKoCount = data._bestKoCount;
				stageProgress.bestChainCount = data._bestChainCount;
				stageProgress.quickPlayCount = data._quickPlayCount;
				stageProgress.syncResetStageAvailableTime(data._resetStageAvailableTime);
				inv.updateStageProgress(stageProgress);
			}			
		}
	}
	
	/// <summary>
	/// Overwrites the player's resource counters with the server's snapshot. A null argument is a
	/// no-op, so optional resource parts can be passed straight in. Any other argument must
	/// actually be a GameQuantityResourceData, or the cast throws.
	/// </summary>
	private void setQuantityResourceData(GameConnectionData quantityResourceData) {
		if(quantityResourceData == null) {
			return;
		}
		
		GameQuantityResourceData.Data data = ((GameQuantityResourceData)quantityResourceData)._data;
		Inventory inv = Inventory.mainInstance;
		inv.kingLevel = data._kingLevel;
		inv.exp = data._exp;
		inv.cash = data._cash;
		inv.goldcoin = data._goldcoin;
		inv.fame = data._fame;
		inv.battleEnergy = data._battleEnergy;
		inv.versusEnergy = data._versusEnergy;
		inv.syncLastGenBattleEnergyTime(data._lastGenBattleEnergyTime);
		inv.syncLastGenVersusEnergyTime(data._lastGenVersusEnergyTime);
		inv.totalZhanLi = data._totalZhanLi;
		inv.serverMsgFlag = data._msgFlag;
		inv.invBagSize = data._invSize;
		inv.allyPoint = data._allyPoint;
	}
	
	/// <summary>
	/// Copies level and exp onto every owned character whose id appears in the list. Characters not
	/// listed keep their values. The argument must not be null, since its list is read without a
	/// check.
	/// </summary>
	private void setCharLevelExpData(GameConnectionData charLevelExpData) {
		List<GameCharLevelExpData.Data> dataList = ((GameCharLevelExpData)charLevelExpData)._dataList;
		Inventory inv = Inventory.mainInstance;
		foreach(CharAttrib charAttrib in inv.charAttribArray) {
			foreach(GameCharLevelExpData.Data data in dataList) {
				if(charAttrib.charUniqueId == data._id) {
					charAttrib.level = data._level;
					charAttrib.exp = data._exp;
				}
			}
		}
	}
	#endregion
	
	/// <summary>
	/// Lifts the pause set by a network error. The kept head command runs on a later Update.
	/// </summary>
	public void reconnect() {
		_waitRetry = false;
	}
	
	/// <summary>
	/// Reopens the gate that LOGIN_REQUIRE closed and drops anything still queued, so no command
	/// from the old session is sent after login.
	/// </summary>
	public void relogin() {
		_loginRequire = false;
		_waitRetry = false;
		_gameConnectionList.Clear();
	}
	
	private void editorLog(string msg) {
	}
}

/*
 * Runs one battle scene. It spawns the player's team and guest units from Inventory data,
 * refreshes the HUD every frame, and drives a state machine from STARTING through RUNNING, pause
 * and confirm dialogs, WINNING or LOSING, the reward report, and finally a scene load. Update
 * polls input and advances the flow using the InterfaceState value plus a per-state stateStep
 * counter. setInterfaceState resets that counter and decides which HUD objects are shown. Unit
 * events (kills, damage dealt, hits taken) and the server callbacks subscribed in Start feed the
 * counters and reward values that the report phase reads. Whenever gameplay must freeze,
 * Time.timeScale is set to 0, so those phases measure time with Time.realtimeSinceStartup.
 */
using UnityEngine;
using Umeng;

using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// findInstance looks this component up by the root object path "/BattleMain", so the GameObject
/// carrying it must have that name and sit at the hierarchy root.
/// </summary>
[AddComponentMenu("battle field/BattleMain")]
public class BattleMain : MonoBehaviour
{
	private const string killCounterFormatText = "{0} K.O.";
	private const string chainCounterFormatText = "{0} Combos!";
	
	/// <summary>
	/// At 99999 seconds this timed reset practically never fires within a battle. Chains therefore
	/// end mainly when onPlayerBeingHit sets chainCount to zero.
	/// </summary>
	private const float CHAIN_DURATION = 99999f; // The chain counter will be reset if the player cause no damage more than this second(s).
	private const float DISPLAY_CHAIN_DURATION = 99999f; // The chain counter will be hide if the player not cause damage within this second(s).
	/// <summary>
	/// createTeamMembers stops taking roster characters once playerTeam holds this many units.
	/// Guest units added afterwards do not count toward this stop.
	/// </summary>
	private const int PLAYER_TEAM_MAX_SIZE = 3;
	/// <summary>
	/// Each MP icon stands for this much MP. For example, CurMp 250 with mpMax 300 gives two full
	/// icons and one empty icon, and every further icon shows as locked.
	/// </summary>
	public const int MP_PER_ICON = 100;
	/// <summary>
	/// Seconds of further-damage protection given to surviving team members when the controlled
	/// unit dies and control passes to another member.
	/// </summary>
	private const float DIE_TEAMMATE_PROTECT_TIME = 3;
	/// <summary>
	/// Used twice. STARTING must last more than this many real seconds before RUNNING begins. After
	/// the last enemy dies, battleDurationSubSec must reach this value before the state becomes
	/// WINNING.
	/// </summary>
	private const float PRE_WIN_BATTLE_TIME = 3f;
	/// <summary>
	/// First index into textResInstance.defLang for every dialog message this class shows; the
	/// second index picks the message.
	/// </summary>
	private const int POPUP_NAME_GROUP_ID = 16;
	
	/// <summary>
	/// Static, so it outlives this component. Awake resolves it only while it is still null.
	/// </summary>
	public static LanguageString textResInstance = null;
	
	[System.FlagsAttribute]
	public enum InputControls // Must be non-negative power-of-2, so it can use FlagsAttribute.
	{
		PAUSE = (1 << 0),
		JOYSTICK = (1 << 1),
		ATTACK = (1 << 2),
		SKILL = (1 << 3),
		SUPPORTER = (1 << 4),
		BAG = (1 << 5),
		ITEM = (1 << 6),
		BAG_ITEM = (BAG | ITEM),
		TEAM_MEMBER = (1 << 7),
		HP_BAR = (1 << 8),
		MP_BAR = (1 << 9),
		STEPARROW = (1 << 10),
		DASH = (1 << 11),
		NONE = 0,
		ALL = 0xffff,
	}
	
	/// <summary>
	/// These values are stored in stateStep while state is CONFIRMING. The CONFIRMING case in
	/// Update reads them to decide what the Yes and No buttons do.
	/// </summary>
	private const int CONFIRMING_RETIRE = 1;
	private const int CONFIRMING_APP_QUIT = 2;
	private const int CONFIRMING_SERVER_LOGOUT = 3;
	private const int CONFIRMING_SERVER_RECONNECT = 4;
	private const int CONFIRMING_RESULT_FAIL = 5;
	private const int CONFIRMING_REPLAY = 6;

	/// <summary>
	/// Numeric order matters. setInterfaceState shows the battle HUD for STARTING through
	/// RUNNING_LAST, enables pause input for RUNNING through RUNNING_LAST, and hides the skill
	/// alert above RUNNING_LAST. A new state must be placed with those ranges in mind.
	/// </summary>
	public enum InterfaceState
	{
		INIT = 0,
		STARTING = 1,
		RUNNING = 2,
		PAUSED = 3,
		CONFIRMING = 4,
		VIP_CONFIRMING = 5,
		REVIVE_CONFIRMING = 6,
		
		MENU_1 = 7,
		
		PAUSED_LAST = 8,
		RUNNING_LAST = 9,
		
		WINNING = 10,
		WIN_REPORT = 11,
		LOSING = 12,
		LOSE_REPORT = 13,
		REPORT_END = 14,
	}
	
	/// <summary>
	/// One slot of the in-battle item bag. The public fields are wired in the Inspector; the
	/// internal fields are runtime state. itemId 0 marks an empty slot that every bag loop skips.
	/// availTime is the Time.time at which the cooldown ends. waitingReply blocks use until the
	/// server confirms. lastItemQty and lastCooldownSec cache the displayed values so text is
	/// rewritten only when it changes.
	/// </summary>
	[System.Serializable]
	public class ItemGroup
	{
		public GUITexture buttonBg;
		public GuiButton useButton;
		public GUIText qtyText;
		public GUIText cooldownText;

		internal int itemId;
		internal float availTime;
		internal int usedCount;
		internal bool waitingReply;
		internal int lastItemQty;
		internal int lastCooldownSec;
	}
	
	public Transform playerUnitPrefab;
	public Transform guestUnitPrefab;
	public LanguageString textRes;
	
	/// <summary>
	/// Update indexes this array by (int)WeaponType, so its order must match the enum values.
	/// </summary>
	public Texture2D[] weaponTypeIcons;
	
	public GuiTextureFont itemQtyFont;
	public Texture2D defaultSkillButtonTex;
	public Texture2D defaultSupporterSkillButtonTex;
	public Texture2D mpEmptyTex;
	public Texture2D mpIconTex;
	public Texture2D mpLockedTex;
	
	public AudioClip winningAudioClip;
	public AudioClip losingAudioClip;
	public AudioClip winReportAudioClip;
	public AudioClip loseReportAudioClip;
	public AudioClip buttonSound;
	public AudioClip cashSound;
	
	public String teamMemberPrevButtonName;
	public String teamMemberNextButtonName;
	
	public EnemySpawner enemySpawnerRoot;
	
	protected Transform cameraPivot = null; // This field set by BattleMain.Start() if it remain null, by searching the MainCamera object and its parent.
	/// <summary>
	/// Set together with cameraPivot in Start. setZoomLevel dereferences both, so it needs the
	/// MainCamera lookup to have succeeded first.
	/// </summary>
	protected Transform mainCamera = null;
	
	public Joystick moveJoystick;
	public GuiButton attackButton;
	public GUITexture attackButtonFg;
	public GuiButton skillButton;
	public GUIText skillCooldownText;
	public GuiButton supporterButton;
	public GUIText supporterCooldownText;
	public GuiButton bagButton;
	public GuiButton dashButton;
	public ItemGroup[] bagItemGroups;
	public GuiButton stepLeftButton;
	public GuiButton stepRightButton;
	public GuiButton stepUpButton;
	public GuiButton stepDownButton;
	public GuiButton pauseButton;
	public Transform playerStatusRoot;
	public GUITexture playerIcon;
	public GuiProgressBar playerHpBar;
	public GUITexture[] playerMpIcons;
	public GuiProgressBar playerExpBar;
	public GUIText playerLvText;
	public GUIText timerText;
	public GUITexture waveLabel;
	public GUIText waveText;
	public GUITexture moneySymbol;
	public GUIText moneyText;
	public Transform koCounterParent;
	public GUIText killCounter;
	public Transform chainCounterParent;
	public GUIText chainCounter;
	public Transform[] teamMemberButtonRoot;
	public GuiButton[] teamMemberButtons;
	public GUITexture[] teamMemberIcon;
	public GuiProgressBar[] teamMemberHpbars;
	public GUITexture startBattleLabel;
	public GUITexture winBattleLabel;
	public GUITexture loseBattleLabel;
	public GUITexture menuDark;
	public Animation redAlertLayer;
	public Animation skillAlertLayer;
	public GuiButton continueButton;
	public GuiButton retireButton;
	public GuiButton zoomLevelButton;
	public GUITexture confirmBackground;
	public GuiButton confirmYesButton;
	public GuiButton confirmNoButton;
	public GUIText confirmDialogText;
	
	public EndStageMenu reportMenu;
	
	public GUITexture vipConfirmBackground;
	public GuiButton vipConfirmYesButton;
	public GuiButton vipConfirmNoButton;
	
	public Transform reviveCharGraphic;
	public Transform reviveConfirmPanel;
	public GuiButton reviveConfirmYesButton;
	public GuiButton reviveConfirmNoButton;
	
	public GUITexture vipIcon;
	public GUITexture vipBtnBackground;
	public GuiButton vipButton;
	
	/// <summary>
	/// Mask of HUD controls the player may use. Update re-checks it every frame when enabling the
	/// skill, supporter, dash and item buttons. setEnabledInputControls is its only writer.
	/// </summary>
	private InputControls enabledInputControls = InputControls.ALL;
	
	private InterfaceState state;
	public InterfaceState State { get { return state; } }
	/// <summary>
	/// Taken from Time.realtimeSinceStartup, so state timers keep running while Time.timeScale is
	/// 0.
	/// </summary>
	private float stateStartTime;
	/// <summary>
	/// Sub-phase within the current state. setInterfaceState resets it to 0, so a caller that needs
	/// a different step must assign it after that call.
	/// </summary>
	private int stateStep;
	/// <summary>
	/// PlayerPrefs key for the chosen zoom level. Start reads it with a default of 1.
	/// </summary>
	private static readonly string ZOOM_LEVEL_KEY = "BattleZoomLevel";
	/// <summary>
	/// This array and the two below are parallel tables indexed by zoom level. setZoomLevel checks
	/// bounds only against this array, so all three must keep the same length.
	/// </summary>
	private static float[] cameraPivotEulerX = new float[] {
		36, // Normal Zooming
		30, // Zoom-Out
	};
	private static Vector3[] cameraLocalPosition = new Vector3[] {
		new Vector3 (0, 0.4045029f, -40.29391f), // Normal Zooming
		new Vector3 (0, 0.5f, -45f), // Zoom-Out
	};
	private static float[] cameraFov = new float[] {
		20, // Normal Zooming
		12.5f, // Zoom-Out
	};
	
	
    /// <summary>
    /// Spawns replayAnimation at the controlled unit's position and destroys any previous instance
    /// first. The instance is held on the component found through findInstance, and Update moves it
    /// along with playerUnit every frame. playerUnit must be non-null when replayAnimation is set.
    /// </summary>
    [ContextMenu ("TEST_REPLAY_ANIMATION")]
	public void PlayReplayAnimation()
	{
		if(replayAnimation != null)
		{
			if(findInstance.oldAnimObject != null)
			{
				Destroy(findInstance.oldAnimObject);
			}
			Vector3 pos = playerUnit.transform.position;
			findInstance.oldAnimObject = (GameObject)Instantiate(replayAnimation, pos, Quaternion.identity);
		}
	}
	
    /// <summary>
    /// Editor context-menu hook that calls replayHealWithOne on every player team member and every
    /// guest unit.
    /// </summary>
    [ContextMenu ("TEST_LOSE")]
	public void TESTLOSE()
	{
		if(playerTeam != null)
		{
			foreach(Unit unit in playerTeam)
			{
				unit.unitAttribComponent.replayHealWithOne();
			}
		}
		
		for(int i = 0; i < guestUnits.Count; ++i)
		{
			guestUnits[i].unitAttribComponent.replayHealWithOne();
		}
	}
	
    /// <summary>
    /// Editor hook that jumps straight to WINNING with time frozen. preWinBattle stays 0, so the
    /// report treats the battle as won without the post-kill wait.
    /// </summary>
    [ContextMenu ("TEST_WIN")]
	public void TESTWIN()
	{
		setInterfaceState(InterfaceState.WINNING);
		Time.timeScale = 0.0f;
	}
	
    /// <summary>
    /// Editor hook that freezes time and opens the VIP confirm panel through the same state used by
    /// ShowVIPConfirmBox.
    /// </summary>
    [ContextMenu ("TEST_VIP")]
	public void TESTVIP()
	{
		Time.timeScale = 0.0f;
		setInterfaceState(InterfaceState.VIP_CONFIRMING);
		vipConfirmBackground.gameObject.SetActiveRecursively(true);
	}
	
	/// <summary>
	/// The unit currently under player control. playerUnitCharAttrib must describe the same unit,
	/// and switchPlayer updates both together.
	/// </summary>
	private Unit playerUnit = null;
	public Unit PlayerUnit { get { return playerUnit; } }
	private CharAttrib playerUnitCharAttrib = null;
	/// <summary>
	/// Switchable members: roster characters, plus guests when GuestCharControlable is set.
	/// TeamUnits returns it as a List&lt;Unit&gt;.
	/// </summary>
	private UnitTeam playerTeam = null;
	public List<Unit> TeamUnits { get { return playerTeam; } }
	/// <summary>
	/// CharAttribs that receive experience in the report. Only roster characters are added here,
	/// never guests.
	/// </summary>
	private List<CharAttrib> reportCharAttribs = null;
	private List<Unit> guestUnits = null;
	private SupporterAttrib teamSupporter = null;
	/// <summary>
	/// Returns null unless a supporter was found and it has supporterInfo, so callers such as
	/// reportMenu.init see no supporter in either case.
	/// </summary>
	public SupporterAttrib TeamSupporter { get {
		return (teamSupporter != null && teamSupporter.supporterInfo != null) ? teamSupporter : null;
	} }
	/// <summary>
	/// Iterator from createTeamMembers. Update steps it once per frame during STARTING instead of
	/// running it as a coroutine.
	/// </summary>
	private IEnumerator createTeamMemberFinish = null;
	/// <summary>
	/// Every CharAttrib whose resources were loaded or ref-counted during setup. destroyTeamMember
	/// calls freeRes once for each and then clears the list.
	/// </summary>
	private List<CharAttrib> charAttribToFree = null;
	
	/// <summary>
	/// Whole seconds shown on the battle timer.
	/// </summary>
	private int battleDuration;
	/// <summary>
	/// Fractional-second accumulator for the timer. After the last enemy dies, onLastEnemyDie
	/// zeroes it and it serves as the post-victory wait timer, because the timer stops consuming it
	/// once preWinBattle is nonzero.
	/// </summary>
	private float battleDurationSubSec;
	/// <summary>
	/// While true, battleDurationSubSec stops growing. This also stalls the post-victory wait that
	/// reads it.
	/// </summary>
	private bool pauseBattleDuration = false;
	public bool PauseBattleDuration { get { return pauseBattleDuration; } set { pauseBattleDuration = value; } }
	/// <summary>
	/// 0 while fighting. onLastEnemyDie sets 1. It becomes 2 once battleDurationSubSec passes 1
	/// second, and WINNING starts when that accumulator reaches PRE_WIN_BATTLE_TIME.
	/// </summary>
	private int preWinBattle = 0;
	private int killCount = 0;
	private int chainCount = 0;
	private int maxChainCount = 0;
	private float lostChainTime = 0.0f;
	private float lastDisplayChainTime = 0.0f;
	
	/// <summary>
	/// Raw amounts earned from kills. GetExpToAdd, GetCashToAdd and GetFameToAdd apply the VIP
	/// doubling on top of them.
	/// </summary>
	private int expToAdd = 0;
	private int cashToAdd = 0;
	private int fameToAdd = 0;
	
	/// <summary>
	/// Rolled or server-sent rewards for the base roulette, the paid box and the VIP roulette. The
	/// report flow fills and consumes them.
	/// </summary>
	private RewardItemReceived rewardRandomItem = null;
	private RewardItemReceived paidBoxRandomItem = null;
	private RewardItemReceived vipRandomItem = null;
	
	/// <summary>
	/// State to return to when the quit-confirm or reconnect dialog is dismissed.
	/// </summary>
	private InterfaceState escapeDialogBackState;
	
	/// <summary>
	/// Next Time.time at which Update refreshes the bag slots. It is normally one second ahead but
	/// is pulled earlier to the moment a cooldown display will change.
	/// </summary>
	private float checkBagItemTime = 0;
	/// <summary>
	/// Kept so setWaveNumber can update one of the two numbers while the other keeps its last
	/// value.
	/// </summary>
	private int lastWaveNum = 0;
	private int lastTotalWaveNum = 0;
	/// <summary>
	/// Update compares this against Inventory cash before rewriting moneyText.
	/// </summary>
	private int lastMoneyValue = 0;
	/// <summary>
	/// Last whole-second cooldown shown, or -1 when the skill is ready. The label is rewritten only
	/// when this changes.
	/// </summary>
	private int lastSkillCooldownTime = 0;
	private int lastSupporterCooldownTime = 0;
	/// <summary>
	/// Starts at NONE, so the first melee weapon of any other type triggers the icon swap in
	/// Update.
	/// </summary>
	private WeaponType attackButtonWeaponType = WeaponType.NONE;
	/// <summary>
	/// Start disables the spawner during STARTING and records its previous enabled flag here.
	/// Entering RUNNING restores that flag.
	/// </summary>
	private bool enemySpawnerRootInitEnabled = false;
	
	/// <summary>
	/// Non-null while a supporter skill is playing. FixedUpdate feeds elapsed time to
	/// executeSkillEvent and clears this field once the returned next-event time reaches
	/// float.MaxValue.
	/// </summary>
	private SkillInfo supporterSkillInfo = null;
	private float supporterSkillStartTime = 0;
	private float nextUseSupporterSkillTime = 0;
	private float nextSkillEventTime = 0;
	
	/// <summary>
	/// Template text read from confirmDialogText in Awake. Every dialog passes it to
	/// DialogMenu.setDialogText together with the message.
	/// </summary>
	private String confirmDialogTestStr = null;
	/// <summary>
	/// At most one pending server-status popup. Update steps it each frame until it returns false.
	/// New status events are ignored while one is pending.
	/// </summary>
	private IEnumerator delayedPopupDialog = null;
	
	private int curZoomLevel;
	public int CurZoomLevel { get { return curZoomLevel; } }
	/// <summary>
	/// Middle half of the viewport, 0.25 to 0.75 on both axes. Both fingers must start a pinch
	/// inside it.
	/// </summary>
	private Rect zoomDragRect = new Rect (1.0f / 4.0f, 1.0f / 4.0f, 2.0f / 4.0f, 2.0f / 4.0f);
	/// <summary>
	/// Accumulated pinch distance, as a fraction of the smaller screen side, needed to change zoom
	/// level.
	/// </summary>
	const float zoomDragThreshold = 0.06f;
	/// <summary>
	/// About the cosine of 45 degrees. At least one finger must move within that angle of the line
	/// joining the two fingers.
	/// </summary>
	const float zoomDragCosAngle = 0.707f;
	private bool zoomStartDragInRect = false;
	private float zoomDragAccumlated = 0;
	
	/// <summary>
	/// -1 forces Update to write the level text the first time.
	/// </summary>
	private int lastPlayerLvDigits = -1;
	
	/// <summary>
	/// Runs GameObject.Find on every access. It returns null when no root object named BattleMain
	/// exists.
	/// </summary>
	public static BattleMain findInstance
	{
		get {
			GameObject battleMainObject = GameObject.Find ("/BattleMain");
			if (battleMainObject == null) {
				return null;
			}
			return battleMainObject.GetComponent<BattleMain> ();
		}
	}
	
	/// <summary>
	/// The first and last team button positions and rects from the scene layout. Awake captures
	/// them before createTeamMembers spreads the used buttons evenly between these ends.
	/// </summary>
	private Vector3 firstTeamMemberButtonPos = Vector3.zero;
	private Vector3 lastTeamMemberButtonPos = Vector3.zero;
	private Rect firstTeamMemberButtonRect;
	private Rect lastTeamMemberButtonRect;
	
	/// <summary>
	/// Reported to the server and to updateStageProgress. It is set when the last enemy dies, when
	/// the team is wiped online, when a revive or replay is declined, and by ShowLoseConfirmBox.
	/// </summary>
	private bool _isFinish = false;
	/// <summary>
	/// True while an end-stage or paid-box server reply is pending. The paid-box roulette result is
	/// not revealed until it clears.
	/// </summary>
	private bool _waitServerResult = false;
	/// <summary>
	/// Cleared in Start and raised by Replay.
	/// </summary>
	public bool doubleAttAndDef = false;
	public GameObject oldAnimObject = null;
	public GameObject replayAnimation = null;
	
	//helper
	private int roomId = 0;
	public bool isVipInRound = false;
	public bool isHelperInRound = false;
	public bool isBuyBackVip = false;
	public bool isLastBoss = false;
	public bool isFirstHitedBoss = false;
	/// <summary>
	/// Character id of the offline guest in rounds that are not helper rounds. That guest is
	/// created at level 30.
	/// </summary>
	private int VIP_CHAR_ID = 1014;
	
	/// <summary>
	/// Helper guest character ids, indexed by roomId minus 3 clamped at 0, so helper rooms 3 to 6
	/// use entries 0 to 3.
	/// </summary>
	private int[] helper_char_id = {1005,1008,1011,1017,1014};
	
	/// <summary>
	/// Subscribes when flag is true and unsubscribes when it is false. It does nothing when no
	/// GameConnectionEvent instance exists. Start calls it with true and OnDestroy with false. Each
	/// branch builds a new delegate for extendToken, and removal still works because delegates
	/// compare by target and method.
	/// </summary>
	private void setGameConnectionEventHandler(bool flag)
	{
		if (GameConnectionEvent.Instance == null) {
			return;
		}
		
		if (flag) {
			LoginDialogMsgHandler.OnExtendTokenDelegate fn = this.extendToken;
			LoginDialogMsgHandler.extendTokenEvent += fn;
			
			GameConnectionEvent.Instance.endStageEvent += endStageResult;
			GameConnectionEvent.Instance.endStagePaidBoxEvent += endStagePaidBoxResult;
			GameConnectionEvent.Instance.useBattleItemEvent += useBattleItemResult;
			GameConnectionEvent.Instance.checkGameStatusEvent += onCheckGameStatus;
			GameConnectionEvent.Instance.resultStateEvent += onGameConnectionResultState;
		}
		else {
			LoginDialogMsgHandler.OnExtendTokenDelegate fn = this.extendToken;
			LoginDialogMsgHandler.extendTokenEvent -= fn;
			
			GameConnectionEvent.Instance.endStageEvent -= endStageResult;
			GameConnectionEvent.Instance.endStagePaidBoxEvent -= endStagePaidBoxResult;
			GameConnectionEvent.Instance.useBattleItemEvent -= useBattleItemResult;
			GameConnectionEvent.Instance.checkGameStatusEvent -= onCheckGameStatus;
			GameConnectionEvent.Instance.resultStateEvent -= onGameConnectionResultState;
		}
	}
	
	/// <summary>
	/// Wires the shared button handlers. buttonCustomId stores the slot index, so one handler can
	/// tell which bag slot or team button fired. Bag slots, counters and team buttons start hidden
	/// until Start and setInterfaceState reveal them. teamMemberButtons must be at least as long as
	/// teamMemberButtonRoot, because both arrays are indexed by the same loop.
	/// </summary>
	void Awake ()
	{
		state = InterfaceState.INIT;
		
		// Fields initialization
		bagButton.SetEnable (false);
		bagButton.onButtonEvent += onBagButton;
		for (int i = 0; i < bagItemGroups.Length; ++i) {
			bagItemGroups[i].buttonBg.gameObject.SetActiveRecursively(false);
			bagItemGroups[i].useButton.buttonCustomId = i;
			bagItemGroups[i].useButton.onButtonEvent += onItemButton;
		}

		chainCounterParent.gameObject.SetActiveRecursively (false);
		koCounterParent.gameObject.SetActiveRecursively (false);
		
		skillCooldownText.enabled = false;
		
		for (int i = 0; i < teamMemberButtonRoot.Length; ++i) {
			teamMemberButtonRoot[i].gameObject.SetActiveRecursively (false);
			teamMemberButtons[i].buttonCustomId = i;
			teamMemberButtons[i].onButtonEvent += onTeamMemberButton;
		}
		// Read here before createTeamMembers moves the buttons, so every later re-layout starts
		// from the scene-authored positions.
		firstTeamMemberButtonPos = teamMemberButtonRoot[0].transform.localPosition;
		lastTeamMemberButtonPos = teamMemberButtonRoot[teamMemberButtonRoot.Length - 1].transform.localPosition;
		firstTeamMemberButtonRect = teamMemberButtons[0].buttonRect;
		lastTeamMemberButtonRect = teamMemberButtons[teamMemberButtonRoot.Length - 1].buttonRect;
		
		supporterButton.SetEnable (false);
		supporterButton.onButtonEvent += onSupporterButton;
		supporterCooldownText.enabled = false;
		
		pauseButton.onButtonEvent += onPauseButton;
		
		// The dialog label's authored text becomes the template, and the visible label starts
		// empty.
		confirmDialogTestStr = confirmDialogText.text;
		confirmDialogText.text = string.Empty;

		//紫色皮肤 隐藏调节视角
		zoomLevelButton.gameObject.active = false;
		
		if (textResInstance == null) {
			textResInstance = TextResLang.findTextResInstance (textRes);
		}
		
		charAttribToFree = new List<CharAttrib> ();
	}
	/// <summary>
	/// When token extension reports failure, sends a GameCheckMessageFlagCmd through the game
	/// connection. A successful result does nothing here.
	/// </summary>
	void extendToken(bool result){
		if(!result) {
			GameCheckMessageFlagCmd cmd = new GameCheckMessageFlagCmd ();
			GameConnectionEvent.Instance.excuteCmd (cmd);
		}
	}
	
	/// <summary>
	/// Order matters. The camera is located before setZoomLevel, which dereferences cameraPivot and
	/// mainCamera. playerTeam and guestUnits are created before setInterfaceState(STARTING), which
	/// iterates them. The enemy spawner is disabled so no enemies appear before RUNNING.
	/// isVipInRound is true only offline with a VIP level above 0.
	/// </summary>
	void Start ()
	{
		doubleAttAndDef = false;
		isVipInRound = !GameConfig.OnlineMode && Inventory.mainInstance.getVIP() > 0;
		
		StageInfo si = Inventory.mainInstance == null? null : Inventory.mainInstance.battleStageInfo;
		if (!isVipInRound && si != null) {
			roomId = si.stageNameId;
			// Only rounds that are not VIP rounds can become helper rounds, and only for stage
			// name ids 3 through 6.
			if(roomId >=3 && roomId <=6){
				isHelperInRound = true;
			}
		}
		
		vipConfirmBackground.gameObject.SetActiveRecursively (false);
		reviveCharGraphic.gameObject.active = false;
		reviveConfirmPanel.gameObject.SetActiveRecursively (false);
		
		setGameConnectionEventHandler (true);
		Bullet.CacheEnable ();
		
		// Cache-ing the camera Transform into field
		if (enemySpawnerRoot == null) {
			GameObject spawnerObj = GameObject.Find ("EnemySpawnRoot");
			if (spawnerObj != null) {
				enemySpawnerRoot = spawnerObj.GetComponent<EnemySpawner> ();
			}
		}
		
		if (cameraPivot == null) {
			GameObject mainCameraObject = GameObject.FindWithTag ("MainCamera");
			if (mainCameraObject != null) {
				mainCamera = mainCameraObject.transform;
				cameraPivot = mainCameraObject.transform.root;
			}
		}
		// Applies the saved zoom level, defaulting to 1, without writing it back.
		setZoomLevel (PlayerPrefs.GetInt (ZOOM_LEVEL_KEY, 1), false);
		
		playerHpBar.BarValue = 1.0f;
		playerExpBar.BarValue = 0.0f;
		
		foreach (ItemGroup itemGroup in bagItemGroups) {
			itemGroup.itemId = 0;
			itemGroup.usedCount = 0;
			itemGroup.useButton.SetEnable (false);
		}
		if (Inventory.mainInstance != null) {
			// Fills bag slots in battleItemIds order, stopping at the slot count. An id with no
			// matching inventory entry leaves its slot at itemId 0, so that slot stays hidden and
			// skipped.
			for (int i = 0; i < Inventory.mainInstance.battleItemIds.Count && i < bagItemGroups.Length; ++i) {
				int itemId = Inventory.mainInstance.battleItemIds[i];
				foreach (InvItemData invItemData in Inventory.mainInstance.invItemDataArray) {
					if (invItemData.itemInfo.itemId != itemId) {
						continue;
					}
					bagItemGroups[i].itemId = itemId;
					bagItemGroups[i].availTime = Time.time;
					bagItemGroups[i].buttonBg.texture = invItemData.itemInfo.iconTexture;
					bagItemGroups[i].waitingReply = false;
					bagItemGroups[i].useButton.SetEnable (true);
					// -1 cannot equal a real quantity, so Update writes the quantity text on its
					// first pass.
					bagItemGroups[i].lastItemQty = -1;
					bagItemGroups[i].lastCooldownSec = 0;
					
					// Any filled slot enables the bag button and opens the bag.
					bagButton.SetEnable (true);
					bagButton.ToggleButtonDown = true;
					bagItemGroups[i].buttonBg.gameObject.SetActiveRecursively(bagButton.ToggleButtonDown);
					break;
				}
			}
			
			if (si != null && GameConfig.ENABLE_UMENG) {
				Umeng.GA.StartLevel(si.stageId.ToString());
			}
		}
		if (isVipInRound && GameConfig.ENABLE_UMENG) {
			if (si != null) {
				Umeng.Analytics.Event("battle-vip", si.stageId.ToString());
			} else {
				Umeng.Analytics.Event("battle-vip");
			}
		}
		
		checkBagItemTime = Time.time;
		nextUseSupporterSkillTime = Time.time;
		
		if (enemySpawnerRoot != null) {
			enemySpawnerRoot.lastUnitDieEvent += onLastEnemyDie;
		}
		
		playerTeam = new UnitTeam ();
		guestUnits = new List<Unit> ();
		reportCharAttribs = new List<CharAttrib> ();

        if (Inventory.mainInstance != null)
        {
            // Only creates the iterator; its body runs when Update calls MoveNext during STARTING.
            // Offline play without an Inventory leaves it null and STARTING skips straight to the
            // timed wait.
            createTeamMemberFinish = createTeamMembers ();
        }
		
		setInterfaceState(InterfaceState.STARTING);
		if(enemySpawnerRoot != null){
			enemySpawnerRootInitEnabled = enemySpawnerRoot.enabled;
			enemySpawnerRoot.enabled = false;
		}
		
		// Plays the spawner's looping stage music when background music is enabled.
		playStageBgMusic ();
	}
	
	/// <summary>
	/// Undoes Start: removes the server handlers, destroys spawned units and frees their resources,
	/// and turns the bullet cache off.
	/// </summary>
	void OnDestroy ()
	{
		setGameConnectionEventHandler (false);
		destroyTeamMember ();
		Bullet.CacheDisable ();
	}
	
	/// <summary>
	/// Runs several jobs in a fixed order each frame: chain timeout, pinch zoom, the battle timer,
	/// HUD refresh for the controlled unit, bag slot refresh, team HP bars, highlight twinkle, the
	/// pending server popup, and finally the per-state logic.
	/// </summary>
	void Update () 
	{
		if (playerUnit != null) {
			// Chain count
			if (chainCount > 0) {
				lostChainTime += Time.deltaTime;
				if (lostChainTime >= CHAIN_DURATION) {
					chainCount = 0;
				}
			}
			
			// Updating old animation
			if(oldAnimObject != null)
			{
				oldAnimObject.transform.position = playerUnit.transform.position;
			}
		}
		
		// Hides the chain counter once DISPLAY_CHAIN_DURATION seconds pass without a new display.
		if (chainCounterParent.gameObject.active && Time.time - lastDisplayChainTime > DISPLAY_CHAIN_DURATION) {
			chainCounterParent.gameObject.SetActiveRecursively (false);
		}
		
		// Two-finger pinch zoom, active in STARTING, RUNNING and PAUSED. Both fingers must begin
		// inside zoomDragRect. After that, zoomStartDragInRect keeps the gesture alive even if the
		// fingers leave the rect. Any frame without exactly two touches resets the tracking.
		bool resetDragTracking = true;
		if (this.state == InterfaceState.STARTING || this.state == InterfaceState.RUNNING || this.state == InterfaceState.PAUSED) {
			if (Input.touchCount == 2) {
				resetDragTracking = false;
				Touch finger0 = Input.GetTouch (0);
				Touch finger1 = Input.GetTouch (1);
				Vector2 fingerDir = finger1.position - finger0.position;
				
				if (finger0.phase == TouchPhase.Moved && finger1.phase == TouchPhase.Moved) {
					if (this.zoomStartDragInRect || (this.zoomDragRect.Contains (Camera.main.ScreenToViewportPoint (new Vector3 (finger0.position.x, finger0.position.y, 1.0f))) &&
							this.zoomDragRect.Contains (Camera.main.ScreenToViewportPoint (new Vector3 (finger1.position.x, finger1.position.y, 1.0f))))) {
						this.zoomStartDragInRect = true;
						// Each value is the cosine between a finger's movement and the line from
						// finger0 to finger1. A finger that barely moved keeps 0.
						float cosDegreeAngle0 = 0;
						float cosDegreeAngle1 = 0;
						if (finger0.deltaPosition.sqrMagnitude > 0.0001f) {
							cosDegreeAngle0 = Vector2.Dot (finger0.deltaPosition.normalized, fingerDir.normalized);
						}
						if (finger1.deltaPosition.sqrMagnitude > 0.0001f) {
							cosDegreeAngle1 = Vector2.Dot (finger1.deltaPosition.normalized, fingerDir.normalized);
						}
						
						// A product of 0 or less means the fingers move in opposite senses along
						// their joining line, as in a pinch or spread, or that one finger is
						// still.
						if (cosDegreeAngle0 * cosDegreeAngle1 <= 0) {
							if (Mathf.Abs (cosDegreeAngle0) >= zoomDragCosAngle || Mathf.Abs (cosDegreeAngle1) >= zoomDragCosAngle) {
								// Spreading makes finger0 move against the joining line and
								// finger1 along it, which gives a negative difference and a sign
								// of +1 toward level 1. Pinching gives -1 toward level 0. Example:
								// each finger moving 40 pixels on a 1000-pixel short side gives a
								// step of 0.08. That passes the 0.06 threshold, switches to level
								// 1 and leaves 0.02 in the accumulator.
								float zoomDirSign = - Mathf.Sign (cosDegreeAngle0 - cosDegreeAngle1);
								float zoomStep = (finger0.deltaPosition.magnitude + finger1.deltaPosition.magnitude) / Mathf.Min(Screen.width, Screen.height);
								
								// A change of direction discards the progress made the other way
								// before adding the new step.
								if (Mathf.Sign (this.zoomDragAccumlated) != zoomDirSign) {
									this.zoomDragAccumlated = 0;
								}
								this.zoomDragAccumlated += zoomDirSign * zoomStep;
								
								if (this.zoomDragAccumlated > zoomDragThreshold) {
									setZoomLevel (1, true);
									this.zoomDragAccumlated -= zoomDragThreshold;
								} else if (this.zoomDragAccumlated < - zoomDragThreshold) {
									setZoomLevel (0, true);
									this.zoomDragAccumlated += zoomDragThreshold;
								}
							}
						}
					}
				}
			}
		}
		if (resetDragTracking) {
			this.zoomDragAccumlated = 0;
			this.zoomStartDragInRect = false;
		}

        // Advances the HH:MM:SS timer one whole second at a time. For example, battleDuration 3725
        // gives seconds 5, minutes 2 and hours 1, shown as 01:02:05, because the format string
        // reads its arguments in reverse order.
        if (state == InterfaceState.RUNNING)
        {
            if (!pauseBattleDuration)
            {
                battleDurationSubSec += Time.deltaTime;
            }
			// Once the last enemy has died, the shown time stops, while battleDurationSubSec keeps
			// growing to time the victory wait.
			if (preWinBattle == 0 && battleDurationSubSec >= 1.0f) {
				battleDurationSubSec -= 1.0f;
				++battleDuration;
				int timeSecs = battleDuration % 60;
				int timeMins = (battleDuration / 60) % 60;
				int timeHours = (battleDuration / 3600);
				string textLine = string.Format ("{2:00}:{1:00}:{0:00}", timeSecs, timeMins, timeHours);
				if (!textLine.Equals (timerText.text)) {
					timerText.text = textLine;
				}
			}
        }

        if (playerUnit != null)
        {
            if (playerUnit.meleeWeapon != null)
            {
                WeaponType newWeaponType = playerUnit.meleeWeapon.weaponType;
                if (newWeaponType != attackButtonWeaponType)
                {
                    attackButtonWeaponType = newWeaponType;
                    // Swaps the attack button icon only when the melee weapon type changes.
                    attackButtonFg.texture = weaponTypeIcons[(int)attackButtonWeaponType];
                }
            }
            
            float newFloat = GuiProgressBar.safeDiv(playerUnit.unitAttribComponent.CurHp, playerUnit.unitAttribComponent.CurAttrib.hpMax);
            if (playerHpBar.BarValue != newFloat)
            {
                playerHpBar.BarValue = newFloat;
            }

            // show MP icons:
            int playerMaxMP = playerUnit.unitAttribComponent.CurAttrib.mpMax / MP_PER_ICON;
            int playerCurMP = playerUnit.unitAttribComponent.CurMp / MP_PER_ICON;
            for (int mpIconIndex = 0; mpIconIndex < playerMpIcons.Length; ++mpIconIndex)
            {
                playerMpIcons[mpIconIndex].enabled = true;
                playerMpIcons[mpIconIndex].texture = (mpIconIndex < playerCurMP) ? mpIconTex : ((mpIconIndex < playerMaxMP) ? mpEmptyTex : mpLockedTex);
            }

            // Online, the bar shows experience including this battle's kills against the
            // requirement for the current level, or against 999999 beyond the table. Offline, it
            // shows progress toward the next MP icon instead: CurMp 250 gives 50 out of 100, which
            // is 0.5.
            if (GameConfig.OnlineMode)
            {
                newFloat = GuiProgressBar.safeDiv(playerUnitCharAttrib.exp + expToAdd,
                    (playerUnitCharAttrib.level < CharAttrib.expTable.Length) ? CharAttrib.expTable [playerUnitCharAttrib.level] : 999999);
            }
            else
            {
                newFloat = GuiProgressBar.safeDiv(playerUnit.unitAttribComponent.CurMp % MP_PER_ICON, MP_PER_ICON);
            }
            if (playerExpBar.BarValue != newFloat)
            {
                playerExpBar.BarValue = newFloat;
            }

            // Rewrites the level text only when the level changes, including after a switch to a
            // member of a different level.
            if (lastPlayerLvDigits != playerUnitCharAttrib.level)
            {
                playerLvText.text = playerUnitCharAttrib.level.ToString();
                lastPlayerLvDigits = playerUnitCharAttrib.level;

            }
            
            // The skill button needs both an affordable slot-0 skill and the SKILL bit in the
            // input mask.
            bool newBool = canUsePlayerSkill () && (enabledInputControls & InputControls.SKILL) != 0;
            if (newBool != skillButton.enabled) {
                skillButton.SetEnable (newBool);
            }
            
            // Remaining cooldown of the first skill, floored to whole seconds, or -1 when ready.
            // For example, 2.7 seconds shows "2". The label is hidden whenever the raw value is
            // not positive.
            float skillCooldownSec = (playerUnitCharAttrib.charInfo.skillAttacks.Length > 0)
                    ? playerUnit.unitAttribComponent.getRemainUseSkillTime (0, playerUnitCharAttrib.charInfo.skillAttacks[0])
                    : 0;
            int skillCooldownTime = (skillCooldownSec > 0)
                    ? Mathf.FloorToInt (skillCooldownSec)
                    : -1;
            if (lastSkillCooldownTime != skillCooldownTime) {
                lastSkillCooldownTime = skillCooldownTime;
                skillCooldownText.text = skillCooldownTime.ToString ();
                skillCooldownText.enabled = skillCooldownSec > 0;
            }
            
            newBool = canUseSupporterSkill () && (enabledInputControls & InputControls.SUPPORTER) != 0;
            if (newBool != supporterButton.enabled) {
                supporterButton.SetEnable (newBool);
            }
            
            // Same display rule for the supporter cooldown, measured against
            // nextUseSupporterSkillTime.
            int supporterCooldownTime = (Time.time < nextUseSupporterSkillTime)
                    ? Mathf.FloorToInt(nextUseSupporterSkillTime - Time.time)
                    : -1;
            if (lastSupporterCooldownTime != supporterCooldownTime) {
                lastSupporterCooldownTime = supporterCooldownTime;
                supporterCooldownText.text = supporterCooldownTime.ToString ();
                supporterCooldownText.enabled = Time.time < nextUseSupporterSkillTime;
            }
            
            newBool = canPlayerDash () && (enabledInputControls & InputControls.DASH) != 0;
            if (newBool != dashButton.enabled) {
                dashButton.SetEnable (newBool);
            }
        }
        
        // Runs only while the bag is open and at most when checkBagItemTime comes due. That keeps
        // inventory lookups and text writes off most frames.
        if (bagButton.ToggleButtonDown && Time.time >= checkBagItemTime)
        {
            checkBagItemTime = Time.time + 1.0f;
            foreach (ItemGroup itemGroup in bagItemGroups) {
                if (itemGroup.itemId == 0) {
                    continue;
                }
                
                bool inCooldown = Time.time < itemGroup.availTime;
                bool useEnable = !inCooldown && !itemGroup.waitingReply && Inventory.mainInstance.isItemExist(itemGroup.itemId) && (enabledInputControls & InputControls.ITEM) != 0;
                if (itemGroup.useButton.enabled != useEnable) {
                    itemGroup.useButton.SetEnable (useEnable);
                }
                
                // Quantities above 99 display as 99.
                int itemQty = Mathf.Min(Inventory.mainInstance.getItemQtyX(itemGroup.itemId), 99);
                if (itemGroup.lastItemQty != itemQty)
                { 
                    itemGroup.lastItemQty = itemQty;
                    itemGroup.qtyText.text = itemQty.ToString ();
                }
                
                if (inCooldown) {
                    float floatCooldownSec = itemGroup.availTime - Time.time;
                    int cooldownSec = Mathf.FloorToInt (floatCooldownSec);
                    if (cooldownSec != itemGroup.lastCooldownSec) {
                        itemGroup.lastCooldownSec = cooldownSec;
                        itemGroup.cooldownText.text = cooldownSec.ToString ();
                        itemGroup.cooldownText.enabled = true;
                    }
                    
                    // Moves the next check to the instant the floored countdown will drop.
                    // Example: availTime 10.4 and Time.time 7.0 give 3.4 seconds, shown as "3",
                    // and the boundary 10.4 minus 3 equals 7.4. The next check therefore happens
                    // at 7.4, when the text becomes "2", instead of 8.0.
                    if ((itemGroup.availTime - Mathf.Floor(floatCooldownSec)) < checkBagItemTime) {
                        checkBagItemTime = itemGroup.availTime - Mathf.Floor(floatCooldownSec);
                    }
                }
                else
                {
                    // -1 makes the next cooldown start rewrite its text.
                    itemGroup.lastCooldownSec = -1;
                    itemGroup.cooldownText.enabled = false;
                }
            }
        }
        
        if (Inventory.mainInstance != null && lastMoneyValue != Inventory.mainInstance.cash) {
            moneyText.text = Inventory.mainInstance.cash.ToString ();
        }
        
        int teamIconIndex = 0;
        // Team HP bars are updated only when there are at least two switchable members, matching
        // setInterfaceState, which shows team buttons only then.
        if (playerTeam.Count > 1) {
            for (int teamMemberIndex = 0; teamMemberIndex < playerTeam.Count && teamIconIndex < teamMemberButtonRoot.Length; ++teamMemberIndex, ++teamIconIndex) {
                Unit teamMember = playerTeam[teamMemberIndex];
                teamMemberHpbars[teamIconIndex].BarValue =
                    GuiProgressBar.safeDiv(teamMember.unitAttribComponent.CurHp, teamMember.unitAttribComponent.CurAttrib.hpMax);
            }
        }

        {
            // Guest HP bars use the button slots that follow the switchable members.
            teamIconIndex = playerTeam.Count;
            for (int guestUnitIndex = 0; guestUnitIndex < guestUnits.Count && teamIconIndex < teamMemberButtonRoot.Length; ++guestUnitIndex, ++teamIconIndex) {
                Unit guest = guestUnits[guestUnitIndex];
                teamMemberHpbars[teamIconIndex].BarValue =
                    GuiProgressBar.safeDiv(guest.unitAttribComponent.CurHp, guest.unitAttribComponent.CurAttrib.hpMax);
            }
        }
		
		// Highlighted controls twinkle every frame while any highlight bit is set.
		if (this.highlightInputControls != InputControls.NONE) {
			this.updateHighlightInputControls ();
		}
		
		// Resumes the pending server-status popup and drops it once it has shown its dialog.
		if ((delayedPopupDialog != null) && !delayedPopupDialog.MoveNext ()) {
			delayedPopupDialog = null;
		}
		
		switch (this.state) {
		case InterfaceState.STARTING:
			
			// Step 0 pumps createTeamMembers one step per frame until it finishes. Step 1 then
			// waits until more than PRE_WIN_BATTLE_TIME real seconds have passed since STARTING
			// began. Loading time counts toward that wait, so a slow load goes to RUNNING on the
			// next frame.
			if (stateStep == 0) { // Wait until createTeamMembers finished.
				bool finishCreateTeamMembers = true;
				if (createTeamMemberFinish != null) {
					if (createTeamMemberFinish.MoveNext ()) {
						finishCreateTeamMembers = false;
					} else {
						createTeamMemberFinish = null;
					}
				}
				if (finishCreateTeamMembers) {
					stateStep = 1;
				}
			} else if (stateStep == 1 && Time.realtimeSinceStartup - stateStartTime > PRE_WIN_BATTLE_TIME) {
				setInterfaceState (InterfaceState.RUNNING);
				if(enemySpawnerRoot != null){
					enemySpawnerRoot.enabled = enemySpawnerRootInitEnabled;
				}
				if (playerUnit != null) {
					// The controlled unit takes input only from RUNNING onward; createTeamMembers
					// disabled its UnitPlayer.
					playerUnit.GetComponent<UnitPlayer> ().enabled = true;
					
					// Offline, a character above level 1 with no supporter starts the fight with
					// 200 MP, which is two icons.
					if (!GameConfig.OnlineMode
							&& playerUnitCharAttrib.level > 1 && teamSupporter == null) {
						playerUnit.unitAttribComponent.CurMp = 200;
					}
				}
			}
			
			break;
		case InterfaceState.RUNNING:
			// Once the controlled unit's death animation finishes, control goes to the first
			// living member that switchPlayer accepts. That member and every later living member
			// receive protection; living members before it that could not be switched to do not.
			if (playerUnit != null && playerUnit.unitAttribComponent.IsDead && playerUnit.isDyingFinish ()) {
				bool failed = true;
				bool switchSuccess = false;
	            for (int teamMemberIndex = 0; teamMemberIndex < playerTeam.Count; ++teamMemberIndex) {
					if (!playerTeam[teamMemberIndex].unitAttribComponent.IsDead) {
						failed = false;
						if (!switchSuccess && switchPlayer (teamMemberIndex)) {
							switchSuccess = true;
						}
						if (switchSuccess) {
							playerTeam[teamMemberIndex].addProtectFurtherDamage (DIE_TEAMMATE_PROTECT_TIME);
						}
					}
				}
				
				// No living member remains. Offline this opens the paid revive prompt; online the
				// battle is lost and reported as finished.
				if (failed) {
					if(!GameConfig.OnlineMode){
						ShowReviveConfirmBox(true);
						break;
					}
					_isFinish = true;
					setInterfaceState(InterfaceState.LOSING);
					playMusic (losingAudioClip, false);
					Time.timeScale = 0.0f;
					break;
				}
			}

			// Victory sequence: onLastEnemyDie zeroed the accumulator, stage 2 begins after 1
			// second, and WINNING begins at PRE_WIN_BATTLE_TIME seconds.
			if (preWinBattle == 1 && battleDurationSubSec > 1.0f) {
				preWinBattle = 2; // 播完怪死亡动画
			}

			if (preWinBattle == 2 && battleDurationSubSec >= PRE_WIN_BATTLE_TIME) {
				setInterfaceState(InterfaceState.WINNING);
				playMusic (winningAudioClip, false);
				Time.timeScale = 0.0f;
			}
			
			// The mapped next and previous inputs cycle control. The VIP button opens the purchase
			// prompt only in rounds that are neither VIP nor helper rounds.
			if (InputMapper.GetButtonDown (teamMemberNextButtonName)) {
				switchPlayerNext (1);
			}
			else if (InputMapper.GetButtonDown (teamMemberPrevButtonName)) {
				switchPlayerNext (-1);
			}
			else if (vipButton.GetButtonPress() && !isVipInRound && !isHelperInRound){
				ShowVIPConfirmBox(true);
			}
			// When offline with the PAY_CM pay method and UnityCMPlugin.exitGameUI returns true,
			// the plugin handles Escape. Otherwise the quit dialog opens and remembers RUNNING as
			// the state to return to.
			if (Input.GetKeyDown (KeyCode.Escape)) {
				if (!GameConfig.OnlineMode
						&& GameConfig.androidPayMethod == ItemMallManager.AndroidPayMethod.PAY_CM
						&& UnityCMPlugin.exitGameUI ()) {
					break;
				}
				
				int popupNameID = 50;
				if (GameConfig.GameServerID == GameConfig.ServerID.SERVER_CM) {
					popupNameID = 115;
				}
				
				escapeDialogBackState = state;
				setInterfaceState(InterfaceState.CONFIRMING);
				DialogMenu.setDialogText (confirmDialogText, confirmDialogTestStr,
					textResInstance.defLang [POPUP_NAME_GROUP_ID] [popupNameID]);
                confirmNoButton.SetEnable (true);
				Time.timeScale = 0.0f;
				stateStep = CONFIRMING_APP_QUIT;
			}
            break;
        // Pause menu: Continue resumes, Retire asks for confirmation, the zoom button cycles
        // levels, and Escape opens the quit dialog as in RUNNING.
        case InterfaceState.PAUSED:
            if (continueButton.GetButtonPress())
            {
                setInterfaceState(InterfaceState.RUNNING);
                pauseButton.SwapUpDownTexture = pauseButton.ToggleButtonDown;
                Time.timeScale = 1.0f;
                if (GameConfig.EnableSoundEffect)
                {
                    audio.PlayOneShot(buttonSound);
                }
            }
            if (retireButton.GetButtonPress())
            {
                setInterfaceState(InterfaceState.CONFIRMING);
                DialogMenu.setDialogText(confirmDialogText, confirmDialogTestStr,
                    textResInstance.defLang[POPUP_NAME_GROUP_ID][66]);
                confirmNoButton.SetEnable(true);
                stateStep = CONFIRMING_RETIRE;
                if (GameConfig.EnableSoundEffect)
                {
                    audio.PlayOneShot(buttonSound);
                }
            }
            if (zoomLevelButton.GetButtonPress())
            {
                // With two zoom levels this toggles between 0 and 1 and saves the choice.
                setZoomLevel((CurZoomLevel + 1) % cameraPivotEulerX.Length, true);
                if (GameConfig.EnableSoundEffect)
                {
                    audio.PlayOneShot(buttonSound);
                }
            }
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                if (!GameConfig.OnlineMode
                        && GameConfig.androidPayMethod == ItemMallManager.AndroidPayMethod.PAY_CM
                        && UnityCMPlugin.exitGameUI())
                {
                    break;
                }
                
                escapeDialogBackState = state;
                setInterfaceState(InterfaceState.CONFIRMING);
                int popupNameID = 50;
                if (GameConfig.GameServerID == GameConfig.ServerID.SERVER_CM) {
                    popupNameID = 115;
                }
                DialogMenu.setDialogText(confirmDialogText, confirmDialogTestStr,
                    textResInstance.defLang [POPUP_NAME_GROUP_ID] [popupNameID]);
                confirmNoButton.SetEnable(true);
                stateStep = CONFIRMING_APP_QUIT;
                Time.timeScale = 0.0f;
            	if (GameConfig.EnableSoundEffect)
                {
                    audio.PlayOneShot(buttonSound);
                }
            }
            break;
        // stateStep holds one of the CONFIRMING_* codes, which chooses the action for Yes and for
        // No or Escape. Dialogs opened with the No button disabled can still be answered with
        // Escape, which does nothing for the logout and result-fail codes.
        case InterfaceState.CONFIRMING:
            if (confirmYesButton.GetButtonPress())
            {
                if (stateStep == CONFIRMING_RETIRE)
                {
                    // Retiring after the last enemy died counts as a win; otherwise it is a loss.
                    if (preWinBattle > 0) {
                        setInterfaceState(InterfaceState.WINNING);
                        playMusic(winningAudioClip, false);
                    } else {
                        setInterfaceState(InterfaceState.LOSING);
                        playMusic(losingAudioClip, false);
                    }
                    Time.timeScale = 0f;
                }
                else if (stateStep == CONFIRMING_APP_QUIT)
                {
                    // Kills the process right after requesting quit, flushing Umeng analytics
                    // first when enabled.
                    Application.Quit();
                    if(GameConfig.ENABLE_UMENG){
						Umeng.Analytics.onKillProcess();
					}
					System.Diagnostics.Process.GetCurrentProcess().Kill();
                }
                else if (stateStep == CONFIRMING_SERVER_LOGOUT)
                {
                    goReloginScene();
                }
                else if (stateStep == CONFIRMING_SERVER_RECONNECT)
                {
                    resumeGameConnection();
                }
                else if (stateStep == CONFIRMING_RESULT_FAIL)
                {
                    goReloginScene();
                }
                else if(stateStep == CONFIRMING_REPLAY)
				{
					// Hands payment to the LanriLio component by object name. The state stays
					// CONFIRMING until other code changes it.
					GameObject.Find ("LanriLioObject").GetComponent<LanriLio>().CallPaymentWithType("OnPayed2Coins");
				}
            }
            else if (confirmNoButton.GetButtonPress() || Input.GetKeyDown(KeyCode.Escape))
            {
                if (stateStep == CONFIRMING_RETIRE)
                {
                    setInterfaceState(InterfaceState.PAUSED);
                }
                else if (stateStep == CONFIRMING_APP_QUIT) {
                    // Returns to the state the dialog interrupted. Time resumes only if that state
                    // was RUNNING, because PAUSED keeps time frozen.
                    setInterfaceState(escapeDialogBackState);
					Time.timeScale = (escapeDialogBackState == InterfaceState.RUNNING)? 1.0f : 0.0f;
                }
                else if (stateStep == CONFIRMING_SERVER_LOGOUT)
                {
                }
                else if (stateStep == CONFIRMING_SERVER_RECONNECT)
                {
                    goReloginScene();
                }
                else if (stateStep == CONFIRMING_RESULT_FAIL)
                {
                }
				else if (stateStep == CONFIRMING_REPLAY)
				{
					// 即点击了否，也就表示失败了
					_isFinish = true;
					setInterfaceState(InterfaceState.LOSING);
					playMusic (losingAudioClip, false);
					Time.timeScale = 0.0f;
				}
            }
            break;
        // The VIP prompt: Yes hands payment to the LanriLio component; No or Escape closes the
        // prompt and resumes RUNNING.
        case InterfaceState.VIP_CONFIRMING:
            if(vipConfirmYesButton.GetButtonPress())
			{
				GameObject.Find ("LanriLioObject").GetComponent<LanriLio>().CallPaymentWithType("OnPayedVIPInPlaying");
			}
			else if (vipConfirmNoButton.GetButtonPress() || Input.GetKeyDown(KeyCode.Escape))
			{
				ShowVIPConfirmBox(false);
			}
            break;
		// The revive prompt: Yes hands payment to the LanriLio component; No or Escape ends the
		// battle as a finished loss.
		case InterfaceState.REVIVE_CONFIRMING:
			if(reviveConfirmYesButton.GetButtonPress())
			{
				GameObject.Find ("LanriLioObject").GetComponent<LanriLio>().CallPaymentWithType("OnPayed2Coins");
			}
			else if (reviveConfirmNoButton.GetButtonPress() || Input.GetKeyDown(KeyCode.Escape))
			{
				_isFinish = true;
				setInterfaceState(InterfaceState.LOSING);
				playMusic (losingAudioClip, false);
				Time.timeScale = 0f;
				ShowReviveConfirmBox(false);
			}
			break;
		case InterfaceState.WINNING:
            // Step 0 fills the report with first-clear or replay rewards, depending on whether the
            // stage was already cleared, and all amounts pass through the VIP doubling. Online, it
            // sends GameEndStageCmd and waits in step 1 until endStageResult moves it to step 2.
            // Offline, it goes straight to step 2.
            if (stateStep == 0)
            {
                rewardRandomItem = null;
                paidBoxRandomItem = null;
                vipRandomItem = null;
                reportMenu.battleMain = this;

                if (Inventory.mainInstance != null && Inventory.mainInstance.battleStageInfo != null) {
                    if (!Inventory.mainInstance.isStageCleared(Inventory.mainInstance.battleStageInfo.stageId)){
                        reportMenu.init (true, getTeamCharAttribArray (), TeamSupporter,
                               GetFameToAdd(Inventory.mainInstance.battleStageInfo.rewardFame), GetExpToAdd(Inventory.mainInstance.battleStageInfo.rewardExp), (GetCashToAdd(Inventory.mainInstance.battleStageInfo.rewardCash)),
                                     false, onReportMenuEnd);
                    }else{
                        reportMenu.init (true, getTeamCharAttribArray (), TeamSupporter,
                               GetFameToAdd(Inventory.mainInstance.battleStageInfo.replayRewardFame), GetExpToAdd(Inventory.mainInstance.battleStageInfo.replayRewardExp), (GetCashToAdd(Inventory.mainInstance.battleStageInfo.replayRewardCash)),
                                     false, onReportMenuEnd);
                    }
					if(GameConfig.ENABLE_UMENG){
						Umeng.GA.FinishLevel(Inventory.mainInstance.battleStageInfo.stageId.ToString());
					}
                } else {
                    reportMenu.init (true, getTeamCharAttribArray (), TeamSupporter,
                                     GetFameToAdd(0), GetExpToAdd(0), (GetCashToAdd(0)),
                                     false, onReportMenuEnd);
                }
					
                if (GameConfig.OnlineMode
                    	&& Inventory.mainInstance != null && Inventory.mainInstance.battleStageInfo != null) {
					GameEndStageCmd cmd = new GameEndStageCmd ();
					cmd.reset ();
					cmd._stageRecordId = Inventory.mainInstance.battleStageRecordId;
					cmd._stageInfoId = Inventory.mainInstance.battleStageInfo.stageId;
					cmd._killMobExpAdd = expToAdd;
					cmd._killMobCashAdd = cashToAdd;
					cmd._killMobFameAdd = fameToAdd;
					cmd._isFinish = 1;
					cmd._isWin = 1;
					cmd._clearTime = battleDuration;
					cmd._killCount = killCount;
					cmd._maxChainCount = maxChainCount;
					GameConnectionEvent.Instance.excuteCmd (cmd);
					
					_waitServerResult = true;
					stateStep = 1;
				} else {
					stateStep = 2;
				}
            }
            else if (stateStep == 2)
            {
                // Leaves after a tap or click once 0.5 real seconds have passed, or by itself
                // after 10 seconds, because && binds tighter than ||.
                if (Time.realtimeSinceStartup - stateStartTime >= 0.5f &&
                    (Input.GetMouseButtonDown(0)
                    || (Input.touchCount >= 1 && Input.GetTouch(0).phase == TouchPhase.Began))
				|| Time.realtimeSinceStartup - stateStartTime >= 10.0f)
                {
                    setInterfaceState(InterfaceState.WIN_REPORT);
                    playMusic(winReportAudioClip, true);
                    reportMenu.enabled = true;
                }
            }
            break;
        case InterfaceState.LOSING:
            if (stateStep == 0)
            {
                reportMenu.battleMain = this;
                
                // A loss reports only kill rewards; no stage reward is added.
                reportMenu.init(false, getTeamCharAttribArray(), TeamSupporter, GetFameToAdd(0), GetExpToAdd(), (GetCashToAdd(0)), false, onReportMenuEnd);
                
				if(Inventory.mainInstance != null && Inventory.mainInstance.battleStageInfo != null
				 && GameConfig.ENABLE_UMENG){
						Umeng.GA.FailLevel(Inventory.mainInstance.battleStageInfo.stageId.ToString());
				}
                if (GameConfig.OnlineMode
                    	&& Inventory.mainInstance != null && Inventory.mainInstance.battleStageInfo != null) {
					GameEndStageCmd cmd = new GameEndStageCmd ();
					cmd.reset ();
					cmd._stageRecordId = Inventory.mainInstance.battleStageRecordId;
					cmd._stageInfoId = Inventory.mainInstance.battleStageInfo.stageId;
					cmd._killMobExpAdd = expToAdd;
					cmd._killMobCashAdd = cashToAdd;
					cmd._killMobFameAdd = fameToAdd;
					// Reports _isFinish as given, with no win and zero clear time.
					cmd._isFinish = _isFinish? 1 : 0;
					cmd._isWin = 0;
					cmd._clearTime = 0;
					cmd._killCount = killCount;
					cmd._maxChainCount = maxChainCount;
					GameConnectionEvent.Instance.excuteCmd (cmd);
					
					_waitServerResult = true;
					stateStep = 1;
				} else {
					stateStep = 2;
				}
            }
            else if (stateStep == 2)
            {
                if (Time.realtimeSinceStartup - stateStartTime >= 0.5f &&
                    (Input.GetMouseButtonDown(0)
                    || (Input.touchCount >= 1 && Input.GetTouch(0).phase == TouchPhase.Began))
                	|| Time.realtimeSinceStartup - stateStartTime >= 10.0f)
                {
                    setInterfaceState(InterfaceState.LOSE_REPORT);
                    playMusic(loseReportAudioClip, true);
                    // setInterfaceState has just reset stateStep to 0. Setting 2 makes LOSE_REPORT
                    // skip the roulette and wait in step 2 for onChestBoxDialogOk.
                    stateStep = 2;
                    rewardRandomItem = null;
                    paidBoxRandomItem = null;
                    vipRandomItem = null;
                    reportMenu.enabled = true;
                }
            }
            break;

            case InterfaceState.WIN_REPORT:
            case InterfaceState.LOSE_REPORT:
            // Report steps: 0 starts the base roulette on a win, otherwise goes to 2, or to 10 for
            // an offline VIP win. 1 spins the base roulette. 100 waits for its dialog. 10 starts
            // the VIP roulette and 11 spins it. 2 waits for onChestBoxDialogOk to grant rewards. 3
            // offers the paid box, 4 spins it, and 5 is done. This block advances on a tap after
            // 0.5 seconds, after 5 seconds, or after 1 second in step 10.
            if (Time.realtimeSinceStartup - stateStartTime >= 0.5f &&
                (Input.GetMouseButtonDown(0)
                || (Input.touchCount >= 1 && Input.GetTouch(0).phase == TouchPhase.Began))
                || Time.realtimeSinceStartup - stateStartTime >= 5.0f
                || stateStep == 10 && Time.realtimeSinceStartup - stateStartTime >= 1.0f)
            {
                bool isWin = (state == InterfaceState.WIN_REPORT);
                // Online play, losses and offline rounds that are not VIP rounds use the base-only
                // flow. Only an offline VIP win reaches the else branch, which adds the VIP
                // roulette.
                if(GameConfig.OnlineMode || (!isWin) || (!GameConfig.OnlineMode && !isVipInRound))
                {
                    if (stateStep == 0)
                    {
                        if (Inventory.mainInstance != null && Inventory.mainInstance.battleStageInfo != null
                                && isWin) {
                            stateStep = 1;
                            reportMenu.baseBox.enabled = true;
                            if (!Inventory.mainInstance.isStageCleared (Inventory.mainInstance.battleStageInfo.stageId)){
                                reportMenu.BaseRouletteItemList = Inventory.mainInstance.battleStageInfo.rewardRandomItems;
                            } else {
                                reportMenu.BaseRouletteItemList = Inventory.mainInstance.battleStageInfo.replayRewardRandomItems;
                            }
                            reportMenu.startBaseRoulette(onChestBoxDialogOk);
                        } else {
                            stateStep = 2;
                        }
                        stateStartTime = Time.realtimeSinceStartup;
                    }
                    else if (stateStep == 2 && !isWin)
                    {
                        onChestBoxDialogOk ();
                    }
                }
                else
                {
                	//暂时改为关卡最后一次过手动关卡出奖
                    if (stateStep == 0)
                    {
                        if (Inventory.mainInstance != null && Inventory.mainInstance.battleStageInfo != null
                                && isWin) {
                            stateStep = 1;
                            reportMenu.baseBox.enabled = true;
                            if (!Inventory.mainInstance.isStageCleared (Inventory.mainInstance.battleStageInfo.stageId)){
                                reportMenu.BaseRouletteItemList = Inventory.mainInstance.battleStageInfo.rewardRandomItems;
                            } else {
                                reportMenu.BaseRouletteItemList = Inventory.mainInstance.battleStageInfo.replayRewardRandomItems;
                            }
                            reportMenu.startBaseRoulette(onChestBoxDialogOk);
                        } else {
                            stateStep = 10;
                        }
                        stateStartTime = Time.realtimeSinceStartup;
                    }
                    else if (stateStep == 10)
                    {
                        if (Inventory.mainInstance != null && Inventory.mainInstance.battleStageInfo != null
                                && isWin) {
                            stateStep = 11;
                            reportMenu.vipBox.enabled = true;
                            reportMenu.VIPRouletteItemList = Inventory.mainInstance.battleStageInfo.replayRewardRandomItems;
                            reportMenu.startVIPRoulette(onChestBoxDialogOk);
                        } else {
                            stateStep = 2;
                        }
                        stateStartTime = Time.realtimeSinceStartup;
                    }
                    else if (stateStep == 2 && !isWin)
                    {
                        onChestBoxDialogOk ();
                    }
                }
            }
            // Ends a roulette when its timer is up. Offline, a VIP roulette with at most one entry
            // ends at once.
            if ((stateStep == 1 && reportMenu.isBaseRouletteTimeup())
                || (stateStep == 11 && ((!GameConfig.OnlineMode && reportMenu.VIPRouletteItemList.Length <= 1) || reportMenu.isVIPRouletteTimeup())))
            {
                bool isBase = stateStep == 1;
                // The base roulette goes to step 2 in base-only flows. In an offline VIP round it
                // goes to 100, so onChestBoxDialogOk leads on to the VIP roulette.
                if (stateStep == 1 && (GameConfig.OnlineMode || (!GameConfig.OnlineMode && !isVipInRound)))
                {
                     stateStep = 2;
                     stateStartTime = Time.realtimeSinceStartup;
                     reportMenu.stopBaseRoulette ();
                }
                else if (!GameConfig.OnlineMode && stateStep == 1)
                {
                	stateStep = 100;
                    stateStartTime = Time.realtimeSinceStartup;
                    reportMenu.stopBaseRoulette ();
                }
                else if (stateStep == 11)
                {
                    stateStep = 2;
                    stateStartTime = Time.realtimeSinceStartup;
                    reportMenu.stopVIPRoulette ();
                }
                
                // Online, the base reward arrives through endStageResult. Offline, the reward is
                // rolled here from the same list the roulette used, first-clear or replay.
                if (GameConfig.OnlineMode) {
                } else {
                    if (isBase) {
                        RewardItemRec rewardItemRec;
                        if (!Inventory.mainInstance.isStageCleared ((Inventory.mainInstance.battleStageInfo.stageId))){
							rewardItemRec = RewardItemRec.randomRewardItem (Inventory.mainInstance.battleStageInfo.rewardRandomItems);
						}else{
							rewardItemRec = RewardItemRec.randomRewardItem (Inventory.mainInstance.battleStageInfo.replayRewardRandomItems);
						}
                        if (rewardItemRec != null) {
                            rewardRandomItem = new RewardItemReceived ();
                            rewardRandomItem.sourceRec = rewardItemRec;
                            rewardRandomItem.rewardItemQty = rewardItemRec.qtyRandom ();
                        }
                    }
                    if (!isBase) {
                        RewardItemRec vipRewardItemRec = RewardItemRec.randomRewardItem (Inventory.mainInstance.battleStageInfo.replayRewardRandomItems);
                        if (vipRewardItemRec != null) {
                            vipRandomItem = new RewardItemReceived ();
                            vipRandomItem.sourceRec = vipRewardItemRec;
                            vipRandomItem.rewardItemQty = vipRewardItemRec.qtyRandom ();
                        }
                    }
                }
                if(isBase && rewardRandomItem != null)
                {
                    reportMenu.setRewardItem (rewardRandomItem.sourceRec, rewardRandomItem.rewardItemQty);
                }
                if (!isBase && vipRandomItem != null)
                {
                    reportMenu.setVIPRewardItem (vipRandomItem.sourceRec, vipRandomItem.rewardItemQty);
                }
            }
            // Reveals the paid-box roll once its roulette time is up and no server reply is
            // pending.
            if (stateStep == 4 && !_waitServerResult && reportMenu.isPaidBoxRouletteTimeup ()) {
                stateStep = 5;
                stateStartTime = Time.realtimeSinceStartup;
                reportMenu.stopPaidBoxRoulette ();
                
                if (GameConfig.OnlineMode) {
                    if (paidBoxRandomItem != null) {
                        reportMenu.setPaidBoxRewardItemReceived (paidBoxRandomItem);
                    }
                } else {
                    RewardItemRec paidBoxNewItemRec = RewardItemRec.randomRewardItem (Inventory.mainInstance.battleStageInfo.paidBoxRandomItems);
                    if (paidBoxNewItemRec != null) {
                        // Offline, the paid-box item is granted at once. An EXP item also gives
                        // its quantity to every report character, and the game is saved.
                        paidBoxRandomItem = Inventory.mainInstance.gainStageReward(null, paidBoxNewItemRec, paidBoxNewItemRec.qtyRandom ());
                        reportMenu.setPaidBoxRewardItemReceived (paidBoxRandomItem);
                        
                        if (paidBoxRandomItem != null && paidBoxRandomItem.sourceRec.resourceType == Inventory.QuantityResourceEnum.EXP) {
                            foreach (CharAttrib charAttrib in reportCharAttribs) {
                                charAttrib.gainExp (paidBoxRandomItem.rewardItemQty);
                            }
                        }
                    }
                    Inventory.mainInstance.saveGame ();

					if (Inventory.mainInstance.battleStageInfo.paidBoxGoldCoin != 0 && GameConfig.ENABLE_UMENG) {
						Umeng.GA.Use ("battle-paidbox", 1, Inventory.mainInstance.battleStageInfo.paidBoxGoldCoin);
					}
                }

                // Refreshes the shown inventory and restores the back button, which
                // onPaidBoxPressed hid while the roulette ran.
                reportMenu.updateInventoryState ();
                reportMenu.showBackButton = true;
            }
            break;
        case InterfaceState.REPORT_END:
            // setInterfaceState left stateStep at 0, so the scene change happens on the second
            // Update after REPORT_END begins. That lets the closing dialog render first.
            stateStep++; // Decouple from graphic update loop
            if (stateStep == 2) {
                destroyTeamMember ();
                // An empty battleEndLevelName quits the app instead of loading a scene.
                if (!String.IsNullOrEmpty (Inventory.mainInstance.battleEndLevelName)) {
                    if (GameConfig.EnableLoadingScene) {
                        GUILoadindPageEventHandler.helpLoadLevel (Inventory.mainInstance.battleEndLevelName);
                    } else {
                        Application.LoadLevel (Inventory.mainInstance.battleEndLevelName);
                    }
                } else {
                    Application.Quit ();
                    if(GameConfig.ENABLE_UMENG){
						Umeng.Analytics.onKillProcess();
					}
					System.Diagnostics.Process.GetCurrentProcess().Kill();
                }
                // Time was frozen by the end-of-battle states, so it is restored before the next
                // scene runs.
                Time.timeScale = 1.0f;
            }
            break;
        }
    }
	
	void FixedUpdate ()
	{
		// Plays supporter skill events on the physics step: executeSkillEvent receives the elapsed
		// time and returns when the next event is due.
		if (supporterSkillInfo != null) {
			float supporterSkillElapseTime = Time.time - supporterSkillStartTime;
			if (supporterSkillElapseTime >= nextSkillEventTime) {
				if (playerUnit != null) {
					nextSkillEventTime = playerUnit.executeSkillEvent (supporterSkillInfo, nextSkillEventTime, supporterSkillElapseTime);
				} else {
					// With no controlled unit, the next event time moves up to now, so the skill
					// is checked again on the next step instead of advancing.
					nextSkillEventTime = supporterSkillElapseTime;
				}
				if (nextSkillEventTime >= float.MaxValue) {
					supporterSkillInfo = null;
				}
			}
		}
		
		// Inactive team members still get onUpdate, so their attributes keep ticking while hidden.
		if (playerTeam != null) {
            foreach (Unit teamMember in playerTeam) {
                if (!teamMember.gameObject.active) {
                    teamMember.unitAttribComponent.onUpdate ();
                }
            }
		}
	}
	
	/// <summary>
	/// Iterator stepped by Update during STARTING; it yields while character resources load. It
	/// picks a spawn point, finds the supporter and rank modifiers, spawns up to
	/// PLAYER_TEAM_MAX_SIZE roster units, and adds guests. It then re-spaces the team buttons,
	/// waits for hidden members to finish starting, and unloads unused assets.
	/// </summary>
	IEnumerator createTeamMembers ()
	{
		Transform startPosTransform = null;
		Transform startDirTransform = null;
		if (Inventory.mainInstance != null && Inventory.mainInstance.battleStageInfo != null) {
			startPosTransform = Inventory.mainInstance.battleStageInfo.transform;
		}
		// The stage transform is the preferred spawn point and the camera pivot is moved onto it.
		// Facing comes from the pivot, and units spawn rotated 180 degrees from it. Without a
		// pivot, this object supplies both.
		if (cameraPivot != null) {
			if (startPosTransform != null) {
				cameraPivot.position = startPosTransform.position;
			} else {
				startPosTransform = cameraPivot;
			}
			startDirTransform = cameraPivot;
		}
		if (startPosTransform == null) {
			startPosTransform = this.transform;
		}
		if (startDirTransform == null) {
			startDirTransform = this.transform;
		}
		
		// The supporter is matched by unique id. Its first skill sets the supporter button
		// texture, or the default texture when that skill has none.
		if (!String.IsNullOrEmpty (Inventory.mainInstance.battleSupporterUniqueId)) {
			foreach (SupporterAttrib supporterAttrib in Inventory.mainInstance.supporterAttribArray) {
				if (supporterAttrib.charUniqueId.Equals (Inventory.mainInstance.battleSupporterUniqueId)) {
					teamSupporter = supporterAttrib;
					if (teamSupporter.supporterSkills.Length > 0) {
						supporterButton.upTexture = (teamSupporter.supporterSkills[0].buttonTex != null)
								? teamSupporter.supporterSkills[0].buttonTex : defaultSupporterSkillButtonTex;
						supporterButton.disableTexture = supporterButton.upTexture;
						supporterButton.SetEnable (true);
					}
					break;
				}
			}
		}
		
		UnitAttribModifierInfo[] kingAttribModifierArray = null;
		if (Inventory.mainInstance != null) {
			// Rank-based modifiers given to every roster unit below.
			kingAttribModifierArray = Inventory.kingAttribModifierAtRank (Inventory.mainInstance.rank);
		}
		int teamIconIndex = 0;
		
		var teamCharUniqueIds = Inventory.mainInstance.battleCharUniqueIds;

		// Roster order follows battleCharUniqueIds. The inner loop stops at the first CharAttrib
		// with a matching id, and ids with no match are skipped.
		foreach (string charUniqueId in teamCharUniqueIds) {
			// Iterates CharAttrib that matches with nextPartnerId
			foreach (CharAttrib charAttrib in Inventory.mainInstance.charAttribArray) {
				if (!charAttrib.charUniqueId.Equals (charUniqueId)) {
					continue;
				}
				
				// The first matched character sets the player HUD. This happens before its
				// resources are checked below.
				if (playerTeam.Count == 0) { // Setting UI about BattleMain that only occure once.
					playerUnitCharAttrib = charAttrib;
					
					playerIcon.texture = playerUnitCharAttrib.charInfo.headIcon;
					playerLvText.text = playerUnitCharAttrib.level.ToString ();
                    lastPlayerLvDigits = playerUnitCharAttrib.level;
					if (GameConfig.OnlineMode) {
						playerExpBar.BarValue = GuiProgressBar.safeDiv (
								playerUnitCharAttrib.exp + GetExpToAdd(),
								(playerUnitCharAttrib.level < CharAttrib.expTable.Length) ? CharAttrib.expTable [playerUnitCharAttrib.level] : 999999);
					} else {
						playerExpBar.BarValue = 0f;
					}
					skillButton.SetEnable (false);
					if (playerUnitCharAttrib.charInfo.skillAttacks.Length > 0) {
						skillButton.upTexture = (playerUnitCharAttrib.charInfo.skillAttacks[0].buttonTex != null) 
								? playerUnitCharAttrib.charInfo.skillAttacks[0].buttonTex : defaultSkillButtonTex;
						skillButton.disableTexture = skillButton.upTexture;
					}
				}
				
				// Three cases: loading already in progress is logged and skipped; not yet loaded
				// is loaded here, re-yielding each value of loadRes; loaded successfully gets its
				// reference count raised. Only successful loads go to charAttribToFree, so each
				// freeRes pairs with a load or ref-count increment.
				if (charAttrib.isLoadResInProgress ()) {
					Debug.LogError (String.Format ("dynload charAttrib of charInfo {0} but in progress", charAttrib.charInfo.name));
					continue;
				}
				if (!charAttrib.isLoadResFinish ()) {
					IEnumerator charAttribEnumtor = charAttrib.loadRes();
					while (charAttribEnumtor.MoveNext ()) {
						yield return charAttribEnumtor.Current;
					}
				} else if (charAttrib.isLoadResSuccess ()) {
					charAttrib.addLoadResRefCount ();
				}
				if (!charAttrib.isLoadResSuccess ()) {
					Debug.LogError (String.Format ("dynload charAttrib of charInfo {0} but failed", charAttrib.charInfo.name));
					continue;
				}
				charAttribToFree.Add(charAttrib);
				
				Transform unitTransform = (Transform)Instantiate (playerUnitPrefab,
                    startPosTransform.position, Vector3B.EulerYQuaternion(startDirTransform.eulerAngles.y + 180));
				Unit spawnPlayerUnit = unitTransform.gameObject.GetComponent<Unit> ();
				CharAttribCPN charAttribCPN = unitTransform.gameObject.GetComponent<CharAttribCPN> ();
				charAttribCPN.charAttrib = charAttrib;
				charAttribCPN.Supporter = teamSupporter;
				charAttribCPN.KingAttribModifiers = kingAttribModifierArray;
				
				spawnPlayerUnit.killEvent += onPlayerKill;
				spawnPlayerUnit.damageHitEvent += onPlayerMakeDamage;
				spawnPlayerUnit.beingHitEvent += onPlayerBeingHit;
				
				spawnPlayerUnit.Team = playerTeam;
				playerTeam.Add (spawnPlayerUnit);
				reportCharAttribs.Add (charAttrib);

				// The first spawned unit becomes the controlled unit with input off until RUNNING.
				// Later ones hide themselves once their start finishes.
				if (playerTeam.Count == 1) {
					playerUnit = spawnPlayerUnit;
					playerUnitCharAttrib = charAttrib;
					playerUnit.GetComponent<UnitPlayer> ().enabled = false;
				} else {
					spawnPlayerUnit.setInactiveOnStartDone ();
				}
				
				// Button 0 marks the controlled member: it is disabled and drawn with its down
				// texture in white. The others are enabled and drawn gray with their up texture
				// when disabled.
				if (teamIconIndex < teamMemberButtonRoot.Length) {
					teamMemberButtons[teamIconIndex].DisableColor = ((teamIconIndex == 0) ? Color.white : Color.gray);
					teamMemberButtons[teamIconIndex].DisableTexture = (teamIconIndex == 0)
							? teamMemberButtons[teamIconIndex].DownTexture : teamMemberButtons[teamIconIndex].UpTexture;
					teamMemberButtons[teamIconIndex].SetEnable (teamIconIndex != 0);
					teamMemberIcon[teamIconIndex].texture = charAttrib.charInfo.headIcon;
				}
				++teamIconIndex;
				
				break;
			}
			if (playerTeam.Count >= PLAYER_TEAM_MAX_SIZE) {
				break;
			}
		}
		
        // Offline, the guest list is always replaced by one generated character. That character is
        // the VIP character at level 30, or in helper rounds the helper for this room at level 15.
        if(!GameConfig.OnlineMode){
			int charId =  VIP_CHAR_ID;
			int charLevel = 30;
			
			if (isHelperInRound) {
				charId = helper_char_id[Mathf.Max(0, roomId - 3)];
				charLevel = 15;
			}
			CharInfo charInfo = Inventory.mainInstance.charInfoRes.getCharInfo (charId);
			CharAttrib charAttrib = CharAttrib.createCharAttrib (charInfo, 1);
			charAttrib.level = charLevel;
			
			Inventory.mainInstance.battleGuestCharArray = new CharAttrib[ 1 ];
			Inventory.mainInstance.battleGuestCharArray[ 0 ] = charAttrib;
		}
		
		if (Inventory.mainInstance.battleGuestCharArray != null) {
			foreach (CharAttrib charAttrib in Inventory.mainInstance.battleGuestCharArray) {
				if (charAttrib.isLoadResInProgress ()) {
					Debug.LogError (String.Format ("dynload charAttrib of charInfo {0} but in progress", charAttrib.charInfo.name));
					continue;
				}
				if (!charAttrib.isLoadResFinish ()) {
					IEnumerator charAttribEnumtor = charAttrib.loadRes();
					while (charAttribEnumtor.MoveNext ()) {
						yield return charAttribEnumtor.Current;
					}
				} else if (charAttrib.isLoadResSuccess ()) {
					charAttrib.addLoadResRefCount ();
				}
				if (!charAttrib.isLoadResSuccess ()) {
					Debug.LogError (String.Format ("dynload charAttrib of charInfo {0} but failed", charAttrib.charInfo.name));
					continue;
				}
				charAttribToFree.Add(charAttrib);
				
				Transform unitTransform;
				if (!GameConfig.GuestCharControlable) {
					// The guest is placed one body diameter ahead along the start facing. A ray is
					// cast down from one diameter above over twice that length to land it on an
					// obstacle surface, then it is lifted 0.05. For example, body radius 0.5 gives
					// a 1-unit diameter, so the ray reaches from 1 unit above to 1 unit below.
					float distApart = charAttrib.charInfo.bodyRadius * 2; // assume parellel to forward axis
					Vector3 unitPos = startPosTransform.position + Vector3B.EulerYVector(startDirTransform.eulerAngles.y) * charAttrib.charInfo.bodyRadius * 2;
					int obstacleMask = (PathwayRoot.sceneInstance != null) ? PathwayRoot.sceneInstance.obstacleLayerMask.value : -5;
					RaycastHit hitInfo;
					if (Physics.Raycast (unitPos + Vector3.up * distApart, - Vector3.up,
							out hitInfo, distApart * 2, obstacleMask)) {
						unitPos = hitInfo.point;
					}
					unitPos.y += 0.05f;
					unitTransform = (Transform)Instantiate (guestUnitPrefab,
              unitPos, Vector3B.EulerYQuaternion(startDirTransform.eulerAngles.y + 180));
				} else {
					unitTransform = (Transform)Instantiate (playerUnitPrefab,
						startPosTransform.position, Vector3B.EulerYQuaternion(startDirTransform.eulerAngles.y + 180));
				}
				
				Unit spawnPlayerUnit = unitTransform.gameObject.GetComponent<Unit> ();
				CharAttribCPN charAttribCPN = unitTransform.gameObject.GetComponent<CharAttribCPN> ();
				charAttribCPN.charAttrib = charAttrib;
				charAttribCPN.Supporter = teamSupporter;
				//helper 未下场的helper先隐藏
                if (!isVipInRound && !isHelperInRound) {
                    unitTransform.gameObject.SetActiveRecursively (false);
                }
				
				spawnPlayerUnit.killEvent += onPlayerKill;
				if (!GameConfig.GuestCharControlable) {
					if (Inventory.mainInstance.battleStageInfo != null) {
						UnitAttribModifierInfo[] guestAttribModifiers = new UnitAttribModifierInfo[3];
						guestAttribModifiers[0] = new UnitAttribModifierInfo ();
						guestAttribModifiers[0].modifierType = UnitAttribModifierEnum.HP_MAX_ADD;
						// Extra max HP is 20 per level the guest is below reqKingLevel, counting
						// at most 20 levels. For example, a requirement of 25 and level 15 give 10
						// times 20, which is 200.
						guestAttribModifiers[0].modifierValue = Mathf.Clamp (
								(Inventory.mainInstance.battleStageInfo.reqKingLevel - charAttrib.level), 0, 20) * 20;
						guestAttribModifiers[1] = new UnitAttribModifierInfo ();
						guestAttribModifiers[1].modifierType = UnitAttribModifierEnum.HP_MAX_GAIN;
						guestAttribModifiers[1].modifierValue = 400;
						guestAttribModifiers[2] = new UnitAttribModifierInfo ();
						guestAttribModifiers[2].modifierType = UnitAttribModifierEnum.SUFFER_HEAL_GAIN;
						guestAttribModifiers[2].modifierValue = 400;
						charAttribCPN.KingAttribModifiers = guestAttribModifiers;
					}
					
					spawnPlayerUnit.unitControllerComponent.setFollowUnit (playerUnit);
					guestUnits.Add (spawnPlayerUnit);
					
					// Online, a guest gets a disabled team button after the roster. Offline, the
					// slot at teamIconIndex is disabled without advancing the index, its icon is
					// cleared, and the guest's head shows on vipIcon, which is visible only in VIP
					// or helper rounds.
					if (GameConfig.OnlineMode) {
						if (teamIconIndex < teamMemberButtonRoot.Length) {
							teamMemberButtons[teamIconIndex].DisableColor = Color.white;
							teamMemberButtons[teamIconIndex].DisableTexture = teamMemberButtons[teamIconIndex].UpTexture;
							teamMemberButtons[teamIconIndex].SetEnable (false);
							teamMemberIcon[teamIconIndex].texture = charAttrib.charInfo.headIcon;
						}
						++teamIconIndex;
					} else {
						teamMemberButtons[teamIconIndex].SetEnable (false);
						teamMemberIcon[teamIconIndex].texture = null;
						vipIcon.texture = charAttrib.charInfo.headIcon;
						vipIcon.enabled = isVipInRound || isHelperInRound;
					}
				} else {
					// A controllable guest joins playerTeam like a roster member but is not added
					// to reportCharAttribs.
					spawnPlayerUnit.damageHitEvent += onPlayerMakeDamage;
					spawnPlayerUnit.beingHitEvent += onPlayerBeingHit;
					
					spawnPlayerUnit.Team = playerTeam;
					playerTeam.Add (spawnPlayerUnit);
					spawnPlayerUnit.setInactiveOnStartDone ();
					
					if (teamIconIndex < teamMemberButtonRoot.Length) {
						teamMemberButtons[teamIconIndex].DisableColor = ((teamIconIndex == 0) ? Color.white : Color.gray);
						teamMemberButtons[teamIconIndex].DisableTexture = (teamIconIndex == 0)
								? teamMemberButtons[teamIconIndex].DownTexture : teamMemberButtons[teamIconIndex].UpTexture;
						teamMemberButtons[teamIconIndex].SetEnable (teamIconIndex != 0);
						teamMemberIcon[teamIconIndex].texture = charAttrib.charInfo.headIcon;
					}
					++teamIconIndex;
				}
			}
		}
		
		if (teamMemberButtonRoot.Length > 1) {
			// Spreads the used buttons evenly between the authored end positions. Example with 4
			// slots and 2 used: the pitch w is the span divided by 3 and the extra gap is w times
			// 2/3. The buttons land at 0.67w and 2.33w, centered in the 3w span. With all 4 used
			// the gap is 0, so the authored layout is kept.
			int buttonUsed = Mathf.Min (teamIconIndex, teamMemberButtonRoot.Length); //数据中加上了VIP角色，共计五个，出战4个，所以button最大4个
			// Changing the quantity of team member buttons and adjust its' position
			Vector3 buttonWidth = (lastTeamMemberButtonPos - firstTeamMemberButtonPos) / (teamMemberButtonRoot.Length - 1);
			Vector3 spaceVec = buttonWidth * ((float)(teamMemberButtonRoot.Length - buttonUsed) / (buttonUsed + 1));
			float rectXPitch = (lastTeamMemberButtonRect.x - firstTeamMemberButtonRect.x) / (teamMemberButtonRoot.Length - 1);
			float spaceRectX = rectXPitch * ((float)(teamMemberButtonRoot.Length - buttonUsed) / (buttonUsed + 1));
			float rectYPitch = (lastTeamMemberButtonRect.y - firstTeamMemberButtonRect.y) / (teamMemberButtonRoot.Length - 1);
			float spaceRectY = rectYPitch * ((float)(teamMemberButtonRoot.Length - buttonUsed) / (buttonUsed + 1));
			for (int i = 0; i < teamMemberButtonRoot.Length; ++i) {
				teamMemberButtonRoot[i].localPosition = firstTeamMemberButtonPos + spaceVec * (1 + i) + buttonWidth * i;
				teamMemberButtons[i].buttonRect.x = firstTeamMemberButtonRect.x + spaceRectX * (1 + i) + rectXPitch * i;
				teamMemberButtons[i].buttonRect.y = firstTeamMemberButtonRect.y + spaceRectY * (1 + i) + rectYPitch * i;
			}
		}
		
		// Marks each member's modifiers stale, so they are recomputed with the supporter and rank
		// modifiers assigned above.
		foreach (Unit teamMember in playerTeam) {
			teamMember.unitAttribComponent.setModifierVectorOutdate ();
		}
		
		// Members after the first were spawned to hide once started. Setup waits for each to
		// finish its start before unloading assets.
		for (int i = 1; i < playerTeam.Count; ++i) {
			while (!playerTeam[i].OnStartDone) {
				yield return new WaitForEndOfFrame ();
			}
		}
		
		AsyncOperation unloadOperation = Resources.UnloadUnusedAssets ();
		while (!unloadOperation.isDone) {
			yield return unloadOperation;
		}
	}
	
	/// <summary>
	/// Called from OnDestroy, REPORT_END and goReloginScene. Each list is cleared after use, so a
	/// repeated call finds nothing left to destroy or free.
	/// </summary>
	void destroyTeamMember ()
	{
		// Destroy Unit from guestUnits to ensure that the unit not be listed in Unit.livingUnits
		foreach (Unit guestUnit in guestUnits) {
			if (guestUnit != null) {
				DestroyObject (guestUnit.gameObject);
			}
		}
		guestUnits.Clear ();
		reportCharAttribs.Clear ();
		if (playerTeam != null) {
			playerUnit = null;
			foreach (Unit playerTeamMember in playerTeam) {
				if (playerTeamMember != null) {
					DestroyObject (playerTeamMember.gameObject);
				}
			}
			playerTeam.Clear ();
		}
		foreach (CharAttrib charAttrib in charAttribToFree) {
			charAttrib.freeRes();
		}
		charAttribToFree.Clear ();
	}
	
	/// <summary>
	/// Gives control to the member at the index and returns false when that is refused. The current
	/// unit must be idle or walking, or dead with its dying finished. The target must exist, be
	/// alive, and differ from it. Position, rotation and MP carry over, and enemies targeting the
	/// old unit retarget the new one. The new unit is activated before the old one is hidden, and
	/// guests follow the new unit.
	/// </summary>
	public bool switchPlayer (int teamMemberIndex)
	{
		if (teamMemberIndex < 0 || teamMemberIndex >= playerTeam.Count) {
			return false;
		}
		
		Unit fromUnit = playerUnit;
		if (fromUnit != null) {
			if ((fromUnit.LatestActionEnum != ActionEnum.IDLE) && (fromUnit.LatestActionEnum != ActionEnum.WALK)) {
				if ((fromUnit.LatestActionEnum != ActionEnum.DIE) || !fromUnit.isDyingFinish ()) {
					return false;
				}
			}
		}
		
		Unit toUnit = playerTeam[teamMemberIndex];
		if ((toUnit == null) || (fromUnit == toUnit) || toUnit.unitAttribComponent.IsDead) {
			return false;
		}
		
		toUnit.setPendingAction (ActionEnum.IDLE);
		if (fromUnit != null) {
		    // Copy attributes from oldUnit to newUnit
            UnitControllerBase[] byTargetUnits = fromUnit.TargetByList.ToArray();
			toUnit.transform.position = fromUnit.transform.position;
			toUnit.transform.rotation = fromUnit.transform.rotation;
			toUnit.unitAttribComponent.CurMp = fromUnit.unitAttribComponent.CurMp;

			foreach (UnitControllerBase byTargetUnit in byTargetUnits) {
				byTargetUnit.replaceTarget (toUnit); // For AI would not redirect tartget under a specific period
			}
		}
		
		toUnit.gameObject.SetActiveRecursively (true);
        playerUnit = toUnit;
        playerUnitCharAttrib = playerUnit.GetComponent<CharAttribCPN>().charAttrib;
		if (fromUnit != null) {
			fromUnit.gameObject.SetActiveRecursively (false);
		}
        foreach (Unit guestUnit in guestUnits) {
            guestUnit.unitControllerComponent.setFollowUnit(playerUnit);
        }

		playerIcon.texture = playerUnitCharAttrib.charInfo.headIcon;
		if (playerUnitCharAttrib.charInfo.skillAttacks.Length > 0) {
			skillButton.upTexture = (playerUnitCharAttrib.charInfo.skillAttacks[0].buttonTex != null) 
					? playerUnitCharAttrib.charInfo.skillAttacks[0].buttonTex : defaultSkillButtonTex;
			skillButton.disableTexture = skillButton.upTexture;
			skillButton.SetEnable (canUsePlayerSkill () && (enabledInputControls & InputControls.SKILL) != 0);
		} else {
			skillButton.upTexture = defaultSkillButtonTex;
			skillButton.disableTexture = skillButton.upTexture;
			skillButton.SetEnable (false);
		}

		// Re-marks the buttons: the new controlled member is white and disabled, and other living
		// members are enabled when TEAM_MEMBER input is allowed.
		for (int teamIconIndex = 0; teamIconIndex < playerTeam.Count && teamIconIndex < teamMemberButtons.Length; ++teamIconIndex) {
			teamMemberButtons[teamIconIndex].DisableColor = (teamIconIndex == teamMemberIndex) ? Color.white : Color.gray;
			teamMemberButtons[teamIconIndex].DisableTexture = (teamIconIndex == teamMemberIndex)
					? teamMemberButtons[teamIconIndex].DownTexture : teamMemberButtons[teamIconIndex].UpTexture;
			teamMemberButtons[teamIconIndex].SetEnable (
					teamIconIndex != teamMemberIndex && !playerTeam[teamIconIndex].unitAttribComponent.IsDead &&
					(enabledInputControls & InputControls.TEAM_MEMBER) != 0);
			teamMemberIcon[teamIconIndex].color = teamMemberButtons[teamIconIndex].guiTextureComponent.color;
		}
		return true;
	}
	
	public bool switchPlayerNext (int increment)
	{
		// Tries each other member once, wrapping around. With 3 members, index 0 and increment -1
		// try index 2, then index 1. If playerUnit is not in the team, IndexOf gives -1 and
		// increment 1 starts at index 0.
		int startTeamMemberIndex = playerTeam.IndexOf (playerUnit);
		int count = playerTeam.Count;
		for (int remainCount = count - 1; remainCount > 0; --remainCount) {
			startTeamMemberIndex = (startTeamMemberIndex + increment + count) % count;
			if (switchPlayer (startTeamMemberIndex)) {
				return true;
			}
		}
		return false;
	}
	
	/// <summary>
	/// Keeps the last inventory entry findItemData yields for the id, and returns false when there
	/// is none or no Inventory.
	/// </summary>
	public bool useItem (int itemId, int bagSlot)
	{
		if (Inventory.mainInstance == null) {
			return false;
		}
		
		InvItemData itemData = null;
		foreach (InvItemData invItemData in Inventory.mainInstance.findItemData (itemId)) {
			itemData = invItemData;
		}
		if (itemData == null) {
			return false;
		}
		
		return useItem (itemData, bagSlot);
	}

	/// <summary>
	/// Only FOOD items can be used. The effect is offered to every team member, with members other
	/// than the controlled one flagged, and to every guest. If no unit took an effect, nothing is
	/// consumed and the result is false. On success the slot cooldown starts, one unit is removed,
	/// and online the slot waits for the server reply.
	/// </summary>
	public bool useItem (InvItemData itemData, int bagSlot)
	{
		if (Inventory.mainInstance == null || playerTeam.Count <= 0) {
			return false;
		}
		
		if (itemData.itemInfo.itemClass != InvItemClass.FOOD) {
			return false;
		}
		
		bool haveEffect = false;
		foreach (Unit teamMember in playerTeam) {
			haveEffect |= teamMember.unitAttribComponent.applyItemEffect(itemData, (teamMember != playerUnit), true);
		}
		foreach (Unit guestMember in guestUnits) {
			haveEffect |= guestMember.unitAttribComponent.applyItemEffect(itemData, false, true);
		}
		if (!haveEffect) {
			return false;
		}
		
		InvItemInfo invItemInfo = itemData.itemInfo;
		if (invItemInfo.useParticleEffect != null) {
			Transform effectTransform = (Transform)Instantiate ((invItemInfo.useParticleEffect),
      playerUnit.transform.position, playerUnit.transform.rotation);
			effectTransform.parent = playerUnit.transform;
		}
		
		// The cooldown is set only for a valid slot index.
		if (0 <= bagSlot && bagSlot < bagItemGroups.Length) {
			bagItemGroups[bagSlot].availTime = Time.time + invItemInfo.itemCoolDown;
		}

		if (itemData.isQtyItem) {
			Inventory.mainInstance.removeInvItemQtyAtSlot(itemData, 1, false);//减
			if (GameConfig.OnlineMode) {
				bagItemGroups[bagSlot].waitingReply = true;
				GameSetUseBattleItemCmd cmd = new GameSetUseBattleItemCmd ();
				cmd._itemId = invItemInfo.itemId;
				GameConnectionEvent.Instance.excuteCmd (cmd);
			}
		}

		// Update the banner if itemInfo has SpecialImmediateEffectEnums.RAISE_DEAD
		if (invItemInfo.immediateEffects.Length > 0 && invItemInfo.immediateEffects [0].raiseDead) {
            // A revive item can bring members back, so every team button is recomputed: the
            // controlled member is white and disabled, living others are enabled. Guest buttons
            // stay disabled and turn gray when the guest is dead.
            int teamIconIndex = 0;
            for (int teamMemberIndex = 0; teamMemberIndex < playerTeam.Count && teamIconIndex < teamMemberButtons.Length; ++teamMemberIndex, ++teamIconIndex)
            {
                Unit teamMember = playerTeam [teamMemberIndex];
                teamMemberButtons [teamIconIndex].DisableColor = (teamMember == playerUnit) ? Color.white : Color.gray;
                teamMemberButtons [teamIconIndex].DisableTexture = (teamMember == playerUnit) ? teamMemberButtons [teamIconIndex].DownTexture : teamMemberButtons [teamIconIndex].UpTexture;
                teamMemberButtons [teamIconIndex].SetEnable (teamMember != playerUnit && !teamMember.unitAttribComponent.IsDead &&
                (enabledInputControls & InputControls.TEAM_MEMBER) != 0);
                teamMemberIcon [teamIconIndex].color = teamMemberButtons [teamIconIndex].guiTextureComponent.color;
            }

            for (int guestUnitIndex = 0; guestUnitIndex < guestUnits.Count && teamIconIndex < teamMemberButtons.Length; ++guestUnitIndex, ++teamIconIndex)
            {
                Unit guestMember = guestUnits [guestUnitIndex];
                teamMemberButtons [teamIconIndex].DisableColor = (guestMember.unitAttribComponent.IsDead) ? Color.gray : Color.white;
                teamMemberButtons [teamIconIndex].DisableTexture = teamMemberButtons [teamIconIndex].UpTexture;
                teamMemberButtons [teamIconIndex].SetEnable (false); //not switchable
                teamMemberIcon [teamIconIndex].color = teamMemberButtons [teamIconIndex].guiTextureComponent.color;
            }
		}

		return true;
	}
	
	public void setWaveNumber (int waveNum, int totalWaveNum)
	{
		// A negative argument keeps the previous value. For example, calling with 3 and -1 after a
		// total of 10 shows "03/10".
		if (waveNum >= 0) {
			lastWaveNum = waveNum;
		}
		if (totalWaveNum >= 0) {
			lastTotalWaveNum = totalWaveNum;
		}
		waveText.text = string.Format ("{0:00}/{1:00}", lastWaveNum, lastTotalWaveNum);
	}
	
	/// <summary>
	/// Sets the state, restarts its timer and resets stateStep to 0, then recomputes which HUD
	/// objects are visible and which accept input. It does not touch Time.timeScale; callers set
	/// that themselves.
	/// </summary>
	private void setInterfaceState (InterfaceState newState)
	{
		state = newState;
		stateStartTime = Time.realtimeSinceStartup;
		stateStep = 0;
		
		switch (state) {
        case InterfaceState.RUNNING:
            pauseButton.ToggleButtonDown = false;
			break;
        case InterfaceState.PAUSED:
            pauseButton.ToggleButtonDown = true;
			break;
		}

		startBattleLabel.gameObject.SetActiveRecursively (state == InterfaceState.STARTING);
		winBattleLabel.gameObject.SetActiveRecursively (state == InterfaceState.WINNING);
		loseBattleLabel.gameObject.SetActiveRecursively (state == InterfaceState.LOSING);
		reportMenu.gameObject.SetActiveRecursively (state == InterfaceState.WIN_REPORT || 
															 state == InterfaceState.LOSE_REPORT ||
															 state == InterfaceState.REPORT_END);
		
		// Relies on the enum order: visibility covers STARTING through RUNNING_LAST, which
		// includes PAUSED and the dialog states, while input is accepted only in RUNNING.
		bool isBattleInterfaceVisible = (state >= InterfaceState.STARTING && state <= InterfaceState.RUNNING_LAST);
		bool isPlayerControllable = (state == InterfaceState.RUNNING);

		moveJoystick.gameObject.SetActiveRecursively (isBattleInterfaceVisible);
		moveJoystick.SetInputEnable (isPlayerControllable);
		
		attackButton.gameObject.SetActiveRecursively (isBattleInterfaceVisible);
		attackButton.SetInputEnable (isPlayerControllable);
		attackButtonFg.gameObject.active = isBattleInterfaceVisible;
		
		skillButton.gameObject.SetActiveRecursively (isBattleInterfaceVisible);
		skillButton.SetInputEnable (isPlayerControllable);
		
		supporterButton.gameObject.SetActiveRecursively (isBattleInterfaceVisible);
		supporterButton.SetInputEnable (isPlayerControllable);
		
		dashButton.gameObject.SetActiveRecursively (isBattleInterfaceVisible);
		dashButton.SetInputEnable(isPlayerControllable);
		
		stepUpButton.gameObject.SetActiveRecursively(isBattleInterfaceVisible);
		stepUpButton.SetInputEnable(isPlayerControllable);
		
		stepDownButton.gameObject.SetActiveRecursively(isBattleInterfaceVisible);
		stepDownButton.SetInputEnable(isPlayerControllable);
		
		stepLeftButton.gameObject.SetActiveRecursively(isBattleInterfaceVisible);
		stepLeftButton.SetInputEnable(isPlayerControllable);
		
		stepRightButton.gameObject.SetActiveRecursively(isBattleInterfaceVisible);
		stepRightButton.SetInputEnable(isPlayerControllable);

		vipBtnBackground.gameObject.SetActiveRecursively(isBattleInterfaceVisible);
		vipButton.gameObject.SetActiveRecursively(isBattleInterfaceVisible);
		vipButton.SetInputEnable(isPlayerControllable);
		
		bagButton.gameObject.active = isBattleInterfaceVisible;
		bagButton.SetInputEnable (isPlayerControllable);
		foreach (ItemGroup itemGroup in bagItemGroups) {
			if (itemGroup.itemId == 0) {
				continue;
			}
			itemGroup.buttonBg.gameObject.SetActiveRecursively (isBattleInterfaceVisible && bagButton.ToggleButtonDown);
			itemGroup.useButton.SetInputEnable (isPlayerControllable);
		}

		int teamIndex = 0;
		for (int teamMemberIndex = 0; teamMemberIndex < playerTeam.Count && teamIndex < teamMemberButtonRoot.Length; ++teamMemberIndex, ++teamIndex) {
			// Team buttons appear only with two or more switchable members. Online guest buttons
			// after them are shown but never accept input.
			teamMemberButtonRoot[teamIndex].gameObject.SetActiveRecursively (playerTeam.Count > 1 && isBattleInterfaceVisible);
			teamMemberButtons[teamIndex].SetInputEnable (isPlayerControllable);
		}
		if (GameConfig.OnlineMode) {
			for (int guestUnitIndex = 0; guestUnitIndex < guestUnits.Count && teamIndex < teamMemberButtonRoot.Length; ++guestUnitIndex, ++teamIndex) {
				teamMemberButtonRoot[teamIndex].gameObject.SetActiveRecursively (isBattleInterfaceVisible);
				teamMemberButtons[teamIndex].SetInputEnable (false);
			}
		}

		pauseButton.gameObject.active = isBattleInterfaceVisible;
		// RUNNING through RUNNING_LAST includes PAUSED, so the same button also resumes.
		pauseButton.SetInputEnable (state >= InterfaceState.RUNNING && state <= InterfaceState.RUNNING_LAST);
		
		playerStatusRoot.gameObject.SetActiveRecursively (isBattleInterfaceVisible);
		timerText.gameObject.active = isBattleInterfaceVisible;
		waveLabel.gameObject.active = isBattleInterfaceVisible;
		waveText.gameObject.active = isBattleInterfaceVisible;
		// Money is shown only online.
		moneySymbol.gameObject.active = isBattleInterfaceVisible && GameConfig.OnlineMode;
		moneyText.gameObject.active = isBattleInterfaceVisible && GameConfig.OnlineMode;
		
		bool toggleKoCounter = state == InterfaceState.RUNNING && killCount > 0;
		koCounterParent.gameObject.SetActiveRecursively (toggleKoCounter);
		
		// The chain counter reappears only for a chain of at least 3 that was displayed recently.
		bool toggleChainCounter = state == InterfaceState.RUNNING && chainCount >= 3 && Time.time - lastDisplayChainTime < DISPLAY_CHAIN_DURATION;
		chainCounterParent.gameObject.SetActiveRecursively (toggleChainCounter);

		//appPause ad app quit scene dark menu
		menuDark.gameObject.active = state == InterfaceState.PAUSED || state == InterfaceState.CONFIRMING || state == InterfaceState.VIP_CONFIRMING;
		continueButton.gameObject.active = state == InterfaceState.PAUSED;
		retireButton.gameObject.active = state == InterfaceState.PAUSED;
		if (state > InterfaceState.RUNNING_LAST) {
			skillAlertLayer.gameObject.active = false;
		}

		// Offline, or without multi-touch, the zoom button is shown only while paused. Otherwise
		// it keeps the inactive state Awake gave it.
		if (!GameConfig.OnlineMode || !Input.multiTouchEnabled) {
			zoomLevelButton.gameObject.active = state == InterfaceState.PAUSED;
		}
		confirmBackground.gameObject.SetActiveRecursively (state == InterfaceState.CONFIRMING);
	}
	
	public InputControls EnabledInputControls { get { return enabledInputControls; } }
	/// <summary>
	/// Applies the mask to every control at once. Update re-evaluates skill, supporter, dash and
	/// item buttons each frame with the same mask, so a cleared bit keeps them disabled.
	/// </summary>
	public void setEnabledInputControls (InputControls newEnabledControls)
	{
		enabledInputControls = newEnabledControls;
		
		pauseButton.SetEnable ((enabledInputControls & InputControls.PAUSE) != 0);
		moveJoystick.SetEnable ((enabledInputControls & InputControls.JOYSTICK) != 0);
		attackButton.SetEnable ((enabledInputControls & InputControls.ATTACK) != 0);
		attackButtonFg.color = attackButton.guiTextureComponent.color;
		skillButton.SetEnable (canUsePlayerSkill () && (enabledInputControls & InputControls.SKILL) != 0);
		supporterButton.SetEnable (teamSupporter != null && teamSupporter.supporterSkills.Length > 0
				&& (enabledInputControls & InputControls.SUPPORTER) != 0);
		dashButton.SetEnable((enabledInputControls & InputControls.DASH) != 0);
		stepUpButton.SetEnable((enabledInputControls & InputControls.JOYSTICK)!= 0);
		stepDownButton.SetEnable((enabledInputControls & InputControls.JOYSTICK) != 0);
		stepLeftButton.SetEnable((enabledInputControls & InputControls.JOYSTICK) != 0);
		stepRightButton.SetEnable((enabledInputControls & InputControls.JOYSTICK) != 0);
		
		bool expandBagButton = false;
		foreach (ItemGroup itemGroup in bagItemGroups) {
			itemGroup.useButton.SetEnable (itemGroup.itemId != 0 && Time.time >= itemGroup.availTime &&
					Inventory.mainInstance.isItemExist (itemGroup.itemId) && (enabledInputControls & InputControls.ITEM) != 0);
			itemGroup.buttonBg.color = itemGroup.useButton.guiTextureComponent.color;
			// The bag button is enabled only when at least one slot holds an item.
			expandBagButton |= (itemGroup.itemId != 0);
		}
		bagButton.SetEnable (expandBagButton && (enabledInputControls & InputControls.BAG) != 0);
		
		for (int teamMemberIndex = 0; teamMemberIndex < playerTeam.Count && teamMemberIndex < teamMemberButtons.Length; teamMemberIndex++) {
			teamMemberButtons[teamMemberIndex].SetEnable (playerTeam[teamMemberIndex] != playerUnit &&
					!playerTeam[teamMemberIndex].unitAttribComponent.IsDead && (enabledInputControls & InputControls.TEAM_MEMBER) != 0);
			teamMemberIcon[teamMemberIndex].color = teamMemberButtons[teamMemberIndex].guiTextureComponent.color;
		}
	}
	
	/// <summary>
	/// Controls to twinkle. While it is not NONE, Update calls updateHighlightInputControls each
	/// frame.
	/// </summary>
	private InputControls highlightInputControls = InputControls.NONE;
	/// <summary>
	/// Every control whose bit is not set is drawn at half its current enable or disable color.
	/// Controls whose bit is set are left for updateHighlightInputControls to animate.
	/// </summary>
	public void setHighlightInputControls (InputControls newHighlightControls)
	{
		highlightInputControls = newHighlightControls;
		
		if ((highlightInputControls & InputControls.JOYSTICK) == 0) {
			moveJoystick.fgGUITexture.color = ((moveJoystick.enabled? moveJoystick.EnableColor : moveJoystick.DisableColor) * 0.5f);
		}
		if ((highlightInputControls & InputControls.ATTACK) == 0) {
			attackButton.guiTextureComponent.color = ((attackButton.enabled? attackButton.EnableColor : attackButton.DisableColor) * 0.5f);
			attackButtonFg.color = attackButton.guiTextureComponent.color;
		}
		if ((highlightInputControls & InputControls.SKILL) == 0) {
			skillButton.guiTextureComponent.color = ((skillButton.enabled? skillButton.EnableColor : skillButton.DisableColor) * 0.5f);
		}
		if ((highlightInputControls & InputControls.SUPPORTER) == 0) {
			supporterButton.guiTextureComponent.color = ((supporterButton.enabled? supporterButton.EnableColor : supporterButton.DisableColor) * 0.5f);
		}

		if ((highlightInputControls & InputControls.DASH) == 0) {
			dashButton.guiTextureComponent.color = ((dashButton.enabled ? dashButton.EnableColor : dashButton.DisableColor) * 0.5f);
		}
		if ((highlightInputControls & InputControls.STEPARROW) == 0) {

			stepUpButton.guiTextureComponent.color = ((stepUpButton.enabled ? stepUpButton.EnableColor : stepUpButton.DisableColor) *0.5f);
			stepDownButton.guiTextureComponent.color = ((stepDownButton.enabled ? stepDownButton.EnableColor : stepDownButton.DisableColor) *0.5f);
			stepLeftButton.guiTextureComponent.color = ((stepLeftButton.enabled ? stepLeftButton.EnableColor : stepLeftButton.DisableColor) *0.5f);
			stepRightButton.guiTextureComponent.color = ((stepRightButton.enabled ? stepRightButton.EnableColor : stepRightButton.DisableColor) *0.5f);
		}
		if ((highlightInputControls & InputControls.BAG) == 0) {
			bagButton.guiTextureComponent.color = ((bagButton.enabled? bagButton.EnableColor : bagButton.DisableColor) * 0.5f);
		}
		if ((highlightInputControls & InputControls.ITEM) == 0) {
			foreach (ItemGroup itemGroup in bagItemGroups) {
				if (itemGroup.itemId != 0) {
					itemGroup.useButton.guiTextureComponent.color =
							((itemGroup.useButton.enabled? itemGroup.useButton.EnableColor : itemGroup.useButton.DisableColor) * 0.5f);
					itemGroup.buttonBg.color = itemGroup.useButton.guiTextureComponent.color;
				}
			}
		}
		if ((highlightInputControls & InputControls.TEAM_MEMBER) == 0) {
			for (int teamMemberIndex = 0; teamMemberIndex < playerTeam.Count && teamMemberIndex < teamMemberButtons.Length; ++teamMemberIndex) {
				teamMemberButtons[teamMemberIndex].guiTextureComponent.color =
						((teamMemberButtons[teamMemberIndex].enabled? teamMemberButtons[teamMemberIndex].EnableColor :
						teamMemberButtons[teamMemberIndex].DisableColor) * 0.5f);
				teamMemberIcon[teamMemberIndex].color = teamMemberButtons[teamMemberIndex].guiTextureComponent.color;
			}
		}
		if ((highlightInputControls & InputControls.HP_BAR) == 0) {
			playerHpBar.fgPane.color = playerHpBar.fgColor * 0.5f;
		}
		if ((highlightInputControls & InputControls.MP_BAR) == 0) {
			for (int mpIconIndex = 0; mpIconIndex < playerMpIcons.Length; ++mpIconIndex) {
				playerMpIcons[mpIconIndex].color = Color.gray;
			}
		}
	}

	/// <summary>
	/// twinkleAlpha is a sawtooth from 1 down to 0 every real second. For example, realtime 12.25
	/// gives 0.75. Real time is used, so highlights still pulse while Time.timeScale is 0.
	/// </summary>
	public void updateHighlightInputControls ()
	{
		const float twinklePeriod = 1.0f;
		float twinkleAlpha = 1.0f - Mathf.Repeat (Time.realtimeSinceStartup, twinklePeriod) / twinklePeriod; // 0.0f ~ 1.0f
		
		if ((highlightInputControls & InputControls.JOYSTICK) != 0) {
			moveJoystick.fgGUITexture.color = Color.Lerp (moveJoystick.DisableColor * 0.5f, moveJoystick.EnableColor, twinkleAlpha);
		}
		if ((highlightInputControls & InputControls.ATTACK) != 0) {
			attackButton.guiTextureComponent.color = Color.Lerp (attackButton.DisableColor * 0.5f, attackButton.EnableColor, twinkleAlpha);
			attackButtonFg.color = attackButton.guiTextureComponent.color;
		}
		if ((highlightInputControls & InputControls.SKILL) != 0) {
			skillButton.guiTextureComponent.color = Color.Lerp (skillButton.DisableColor * 0.5f, skillButton.EnableColor, twinkleAlpha);
		}
		if ((highlightInputControls & InputControls.SUPPORTER) != 0) {
			supporterButton.guiTextureComponent.color = Color.Lerp (supporterButton.DisableColor * 0.5f, supporterButton.EnableColor, twinkleAlpha);
		}
		if ((highlightInputControls & InputControls.DASH) != 0)
		{
			dashButton.guiTextureComponent.color = Color.Lerp (dashButton.DisableColor * 0.5f, dashButton.EnableColor, twinkleAlpha);
		}
		if ((highlightInputControls & InputControls.STEPARROW) != 0) 
		{
			stepUpButton.guiTextureComponent.color = Color.Lerp (stepUpButton.DisableColor * 0.5f, stepUpButton.EnableColor, twinkleAlpha);
			stepDownButton.guiTextureComponent.color = Color.Lerp (stepDownButton.DisableColor * 0.5f, stepDownButton.EnableColor, twinkleAlpha);
			stepLeftButton.guiTextureComponent.color = Color.Lerp (stepLeftButton.DisableColor * 0.5f, stepLeftButton.EnableColor, twinkleAlpha);
			stepRightButton.guiTextureComponent.color = Color.Lerp (stepRightButton.DisableColor * 0.5f, stepRightButton.EnableColor, twinkleAlpha);
		}
		if ((highlightInputControls & InputControls.BAG) != 0) {
			bagButton.guiTextureComponent.color = Color.Lerp (bagButton.DisableColor * 0.5f, bagButton.EnableColor, twinkleAlpha);
		}
		if ((highlightInputControls & InputControls.ITEM) != 0) {
			foreach (ItemGroup itemGroup in bagItemGroups) {
				if (itemGroup.itemId != 0) {
					itemGroup.useButton.guiTextureComponent.color = Color.Lerp (
							itemGroup.useButton.DisableColor * 0.5f, itemGroup.useButton.EnableColor, twinkleAlpha);
					itemGroup.buttonBg.color = itemGroup.useButton.guiTextureComponent.color;
				}
			}
		}
		if ((highlightInputControls & InputControls.TEAM_MEMBER) != 0) {
			for (int teamMemberIndex = 0; teamMemberIndex < playerTeam.Count && teamMemberIndex < teamMemberButtons.Length; ++teamMemberIndex) {
				if (teamMemberButtons[teamMemberIndex].enabled) {
					teamMemberButtons[teamMemberIndex].guiTextureComponent.color =
							Color.Lerp (teamMemberButtons[teamMemberIndex].DisableColor * 0.5f, teamMemberButtons[teamMemberIndex].EnableColor, twinkleAlpha);
				} else {
					teamMemberButtons[teamMemberIndex].guiTextureComponent.color =
							teamMemberButtons[teamMemberIndex].DisableColor * 0.5f;
				}
				teamMemberIcon[teamMemberIndex].color = teamMemberButtons[teamMemberIndex].guiTextureComponent.color;	
			}
		}
		if ((highlightInputControls & InputControls.HP_BAR) != 0) {
			playerHpBar.fgPane.color = playerHpBar.fgColor * twinkleAlpha;
		}
		if ((highlightInputControls & InputControls.MP_BAR) != 0) {
			for (int mpIconIndex = 0; mpIconIndex < playerMpIcons.Length; ++mpIconIndex) {
				playerMpIcons[mpIconIndex].color = Color.gray * twinkleAlpha;
			}
		}
	}
	private void setReportStageStartValue ()
	{
		if (Inventory.mainInstance != null) {
		}
	}

	private void setReportStageEndValue ()
	{
		if (Inventory.mainInstance != null) {
		}
	}

	private IEnumerable<CharAttrib> getTeamCharAttribArray () {
	    // Returns the live list, so callers see later additions and the clear done by
	    // destroyTeamMember.
	    return reportCharAttribs;
	}

	/// <summary>
	/// Out-of-range levels are ignored. A valid level sets the pivot pitch, the camera's local
	/// position and its field of view from the three tables, and can save the choice.
	/// </summary>
	public void setZoomLevel (int zoomLevel, bool writePlayerPref)
	{
		if (0 <= zoomLevel && zoomLevel < cameraPivotEulerX.Length) {
			curZoomLevel = zoomLevel;
			
			Vector3 pivotEuler = cameraPivot.eulerAngles;
			pivotEuler.x = cameraPivotEulerX[curZoomLevel];
			cameraPivot.eulerAngles = pivotEuler;
			mainCamera.localPosition = cameraLocalPosition[curZoomLevel];
			mainCamera.camera.fieldOfView = cameraFov[curZoomLevel];
			
			if (writePlayerPref) {
				PlayerPrefs.SetInt (ZOOM_LEVEL_KEY, curZoomLevel);
			}
		}
	}
	
	/// <summary>
	/// Uses the clip and volume of the spawner's AudioSource, looped. Plays nothing if the spawner
	/// or its clip is missing.
	/// </summary>
	private void playStageBgMusic () {
		if (!GameConfig.EnableBackgroundMusic) {
			return;
		}
		
		audio.Stop ();
		if (enemySpawnerRoot != null && enemySpawnerRoot.audio.clip != null) {
			audio.clip = enemySpawnerRoot.audio.clip;
			audio.volume = enemySpawnerRoot.audio.volume;
			audio.loop = true;
			audio.Play ();
		}
	}
	
	/// <summary>
	/// Volume is reset to 1. A null clip leaves the music stopped.
	/// </summary>
	private void playMusic (AudioClip audioClip, bool loop) {
		if (!GameConfig.EnableBackgroundMusic) {
			return;
		}
		
		audio.Stop ();
		if (audioClip != null) {
			audio.clip = audioClip;
			audio.volume = 1.0f;
			audio.loop = loop;
			audio.Play ();
		}
	}
	
	/// <summary>
	/// Counts every Unit kill and adds NPC rewards. Experience is scaled by the controlled unit's
	/// EXP_GAIN modifier with integer division and a floor of 0. For example, NPC exp 50 with
	/// modifier 20 gives 50 times 120 divided by 100, which is 60.
	/// </summary>
	private void onPlayerKill (IAttacked target)
	{
		if (target is Unit) {
			Unit targetUnit = target as Unit;
			
			++killCount;
			if (Inventory.mainInstance != null) {
				++Inventory.mainInstance.totalKoCount;
			}

			if (targetUnit.unitAttribComponent is NPCAttribCPN) {
				NPCInfo npcInfo = (targetUnit.unitAttribComponent as NPCAttribCPN).npcInfo;
				expToAdd += npcInfo.exp * Mathf.Max ((100 + playerUnit.unitAttribComponent.getModifier (UnitAttribModifierEnum.EXP_GAIN)), 0) / 100;
				cashToAdd += npcInfo.cash;
				fameToAdd += npcInfo.fame;
			}
			
			// The K.O. counter shows only while RUNNING.
			bool toggleKoCounter = killCount > 0 && state == InterfaceState.RUNNING;
			killCounter.text = killCount.ToString ();
			koCounterParent.gameObject.SetActiveRecursively (toggleKoCounter);
		}
	}
	
	/// <summary>
	/// Every damaging hit extends the chain and updates the battle and lifetime best chain and the
	/// lifetime highest single hit.
	/// </summary>
	private void onPlayerMakeDamage (int damage)
	{
		++chainCount;
		if (chainCount > maxChainCount) {
			maxChainCount = chainCount;
			if (Inventory.mainInstance != null && maxChainCount > Inventory.mainInstance.maxChainCount) {
				Inventory.mainInstance.maxChainCount = maxChainCount;
			}
		}
		lostChainTime = 0;
		
		if (Inventory.mainInstance != null && damage > Inventory.mainInstance.maxDamage) {
			Inventory.mainInstance.maxDamage = damage;
		}
		
		if (chainCount >= 3) {
			lastDisplayChainTime = Time.time;
			// lastDisplayChainTime was just set, so the duration test passes and visibility here
			// depends on the state being RUNNING.
			bool toggleChainCounter = chainCount >= 3 &&
				Time.time - lastDisplayChainTime < DISPLAY_CHAIN_DURATION &&
				state == InterfaceState.RUNNING;
			chainCounter.text = chainCount.ToString ();
			chainCounterParent.gameObject.SetActiveRecursively (toggleChainCounter);
		}
		
		if (cameraPivot != null) {
			cameraPivot.animation.Play ("CameraEffectShake");
		}
	}
	
	/// <summary>
	/// Taking a hit always breaks the chain. Offline, every hit shakes the camera and flashes red.
	/// Online, these effects play only below half HP: CurHp times 2 must be under hpMax, so 49 of
	/// 100 qualifies and 50 does not.
	/// </summary>
	private void onPlayerBeingHit(IAttacker attacker)
	{
		chainCount = 0;
		if (playerUnit != null) {
            //modified : for performance issue, full-screen red alert when hp is almost Empty
            //reason -- for only one time of full-screen will cost so much performance...
            //unpleasating player...
            //give chances in order to increase gameplay (dynamic)
            if (!GameConfig.OnlineMode || playerUnit.unitAttribComponent.CurHp * 2 < playerUnit.unitAttribComponent.CurAttrib.hpMax)
            {
                if (cameraPivot != null)
                {
                    cameraPivot.animation.Play ("CameraEffectShake");
                }

                if (redAlertLayer != null)
                {
                    redAlertLayer.Play ();
                }
            }
		}
	}
	
	/// <summary>
	/// Acts only on the first call. It starts the victory countdown by zeroing the accumulator,
	/// disables every EnemySpawner under the root including the root itself, and makes each living
	/// AI drop its target.
	/// </summary>
	private void onLastEnemyDie ()
	{
        Debug.Log("LOL");
		if (preWinBattle == 0) {
			preWinBattle = 1;
			_isFinish = true;
			battleDurationSubSec = 0f;
			foreach (EnemySpawner spawner in enemySpawnerRoot.gameObject.GetComponentsInChildren<EnemySpawner>()) {
				spawner.enabled = false;
			}
			
			foreach (Unit unit in Unit.livingUnits) {
				UnitAI unitAI = unit.GetComponent <UnitAI> ();
				if (unitAI == null) {
					continue;
				}
				
				unitAI.aiClearTarget (false);
			}
		}
	}
	
	/// <summary>
	/// On press, RUNNING and PAUSED toggle into each other with time frozen or resumed. On release,
	/// the button texture is updated to match its toggle state.
	/// </summary>
	private void onPauseButton (GuiButton pauseButton)
	{
		if (this.state == InterfaceState.RUNNING) {
			if (pauseButton.GetButtonDown ()) {
				setInterfaceState(InterfaceState.PAUSED);
				Time.timeScale = 0.0f;
				if (GameConfig.EnableSoundEffect) {
					audio.PlayOneShot (buttonSound);
				}
			}
		} else if (this.state == InterfaceState.PAUSED) {
			if (pauseButton.GetButtonDown ()) {
				setInterfaceState(InterfaceState.RUNNING);
				Time.timeScale = 1.0f;
				if (GameConfig.EnableSoundEffect) {
					audio.PlayOneShot (buttonSound);
				}
			}
		}
		
		if (pauseButton.GetButtonUp ()) {
			pauseButton.SwapUpDownTexture = pauseButton.ToggleButtonDown;
		}
	}

	private void onTeamMemberButton (GuiButton memberButton)
	{
		// buttonCustomId is the team index set in Awake. A press switches control only while
		// RUNNING, to a living member other than the controlled one.
		int teamMemberIndex = memberButton.buttonCustomId;
		Unit teamMember = playerTeam [teamMemberIndex];
		if (this.state == InterfaceState.RUNNING && memberButton.GetButtonPress () &&
				!teamMember.unitAttribComponent.IsDead && teamMember != playerUnit) {
			switchPlayer (teamMemberIndex);
			if (GameConfig.EnableSoundEffect) {
				audio.PlayOneShot (buttonSound);
			}
		}
	}

	/// <summary>
	/// Opening the bag refreshes each slot's enable state and cooldown text at once. Opening or
	/// closing it shows or hides the slots. Setting checkBagItemTime to now makes Update refresh
	/// again on the next frame.
	/// </summary>
	private void onBagButton (GuiButton bagButton)
	{
		if (this.state == InterfaceState.RUNNING) {
			if (bagButton.GetButtonDown ()) {
				if (GameConfig.EnableSoundEffect) {
					audio.PlayOneShot (buttonSound);
				}
				
				foreach (ItemGroup itemGroup in bagItemGroups) {
					if (itemGroup.itemId == 0) {
						continue;
					}
					if (bagButton.ToggleButtonDown) {
						bool cooldown = (Time.time < itemGroup.availTime);
						bool useEnable = (!cooldown && !itemGroup.waitingReply && Inventory.mainInstance.isItemExist(itemGroup.itemId) &&
								(enabledInputControls & InputControls.ITEM) != 0);
						itemGroup.useButton.SetEnable (useEnable);
						if (cooldown) {
							int cooldownSec = Mathf.FloorToInt(itemGroup.availTime - Time.time);
							itemGroup.lastCooldownSec = cooldownSec;
							itemGroup.cooldownText.text = cooldownSec.ToString ();
						}
						else {
							itemGroup.lastCooldownSec = -1;
							itemGroup.cooldownText.text = string.Empty;
						}
					}
					itemGroup.buttonBg.gameObject.SetActiveRecursively (bagButton.ToggleButtonDown);
				}
				
				checkBagItemTime = Time.time;
			}
		}
		if (bagButton.GetButtonUp()) {
			bagButton.SwapUpDownTexture = bagButton.ToggleButtonDown;
		}
	}

	/// <summary>
	/// Uses the slot's item for a living controlled unit while RUNNING. The slot then updates its
	/// quantity, re-evaluates its button, and requests a bag refresh on the next frame.
	/// </summary>
	private void onItemButton (GuiButton itemButton)
	{
		int customId = itemButton.buttonCustomId;
		ItemGroup itemGroup = bagItemGroups [customId];
		if (this.state == InterfaceState.RUNNING && itemGroup.itemId != 0 && itemButton.GetButtonPress () &&
				playerUnit != null && !playerUnit.unitAttribComponent.IsDead) {
			if (useItem (itemGroup.itemId, customId)) {
				++itemGroup.usedCount;
				int itemQty = Mathf.Min(Inventory.mainInstance.getItemQtyX(itemGroup.itemId), 99);
				itemGroup.qtyText.text = itemQty.ToString ();
			}
			itemButton.SetEnable (Time.time >= itemGroup.availTime && !itemGroup.waitingReply &&
					Inventory.mainInstance.isItemExist (itemGroup.itemId));
			checkBagItemTime = Time.time;
			if (GameConfig.EnableSoundEffect) {
				audio.PlayOneShot (buttonSound);
			}
		}
	}
	
	/// <summary>
	/// Starts the first supporter skill: the cost is paid with slot -1, FixedUpdate plays its
	/// events from now on, and the cooldown runs from this moment.
	/// </summary>
	private void onSupporterButton (GuiButton supporterButton)
	{
		if (this.state == InterfaceState.RUNNING && supporterButton.GetButtonPress () && canUseSupporterSkill ()) {
			supporterSkillInfo = teamSupporter.supporterSkills[0];
			playerUnit.unitAttribComponent.paySkillCost (-1, supporterSkillInfo);
			
			supporterSkillStartTime = Time.time;
			nextUseSupporterSkillTime = Time.time + supporterSkillInfo.skillCoolDown;
			nextSkillEventTime = 0;
		}
	}
	
	/// <summary>
	/// Called when the report menu closes. It moves to REPORT_END, whose counter loads the next
	/// scene two frames later, and opens a closing dialog.
	/// </summary>
	private void onReportMenuEnd ()
	{
		stateStep = 6;
		setInterfaceState(InterfaceState.REPORT_END);
		
		if (GameConfig.EnableSoundEffect) {
			audio.PlayOneShot (buttonSound);
		}
		reportMenu.openDialog (null, 3, textResInstance.defLang [POPUP_NAME_GROUP_ID][11], null, null);
	}
	
	/// <summary>
	/// Requires both paidBoxCash and paidBoxGoldCoin. Both are deducted locally in either mode.
	/// Online, the roll is requested from the server and the reveal waits for its reply. The
	/// roulette starts only from WIN_REPORT step 3.
	/// </summary>
	private void onPaidBoxPressed ()
	{
		if (Inventory.mainInstance != null && Inventory.mainInstance.battleStageInfo != null &&
            Inventory.mainInstance.cash >= Inventory.mainInstance.battleStageInfo.paidBoxCash &&
            Inventory.mainInstance.goldcoin >= Inventory.mainInstance.battleStageInfo.paidBoxGoldCoin) {
            if (GameConfig.OnlineMode) {
                Inventory.mainInstance.cash -= Inventory.mainInstance.battleStageInfo.paidBoxCash;
                Inventory.mainInstance.goldcoin -= Inventory.mainInstance.battleStageInfo.paidBoxGoldCoin;
                reportMenu.updateInventoryState ();
                GameEndStagePaidBoxCmd cmd = new GameEndStagePaidBoxCmd ();
				cmd._stageRecordId = Inventory.mainInstance.battleStageRecordId;
				cmd._stageInfoId = Inventory.mainInstance.battleStageInfo.stageId;
				GameConnectionEvent.Instance.excuteCmd (cmd);
				
				_waitServerResult = true;
            } else {
				Inventory.mainInstance.cash -= Inventory.mainInstance.battleStageInfo.paidBoxCash;
				Inventory.mainInstance.goldcoin -= Inventory.mainInstance.battleStageInfo.paidBoxGoldCoin;
				reportMenu.updateInventoryState ();
			}

            if (state == InterfaceState.WIN_REPORT && stateStep == 3) {
                stateStep = 4;
                stateStartTime = Time.realtimeSinceStartup;
                reportMenu.ShowPaidBox = false;
                reportMenu.startPaidBoxRoulette (onChestBoxDialogOk);
                reportMenu.showBackButton = false;
            }
		}
	}

    /// <summary>
    /// Callback for the roulette dialogs and the loss report. Step 100 closes the base dialog and
    /// moves on to the VIP roulette. Step 2 closes the active dialog, grants rewards offline, then
    /// offers the paid box on a win whose stage has paid-box items (step 3), or shows the advice
    /// dialog (step 5). Calls in other steps do nothing.
    /// </summary>
    private void onChestBoxDialogOk()
    {
		if (state == InterfaceState.WIN_REPORT || state == InterfaceState.LOSE_REPORT) {
			bool isWin = (state == InterfaceState.WIN_REPORT);
			
			if (stateStep == 100)
			{
				reportMenu.closeBaseRouletteDialog ();
				stateStep = 10;
				return;
			}
			else if(stateStep == 2 && (GameConfig.OnlineMode || !isWin || (!GameConfig.OnlineMode && !isVipInRound)))
			{
			    reportMenu.closeBaseRouletteDialog ();
			}
			else if(stateStep == 2 && !GameConfig.OnlineMode)
			{
				// In the offline VIP flow, this returns without granting anything until a VIP item
				// has been rolled.
				if(vipRandomItem == null) return;
			    reportMenu.closeVIPRouletteDialog ();
			}
			
			if (stateStep == 2) {
				if (isWin || cashToAdd > 0) {
					if (GameConfig.EnableSoundEffect) {
						audio.PlayOneShot (cashSound);
					}
				}
				
				if (GameConfig.OnlineMode) {
					if (isWin && rewardRandomItem != null) {
						reportMenu.setRewardItemReceived (rewardRandomItem);
					}
				} else {
					// Outside a VIP buy-back the totals go through the VIP doubling. After a
					// buy-back, the raw kill totals are granted.
					if (Inventory.mainInstance != null && !isBuyBackVip) {
						Inventory.mainInstance.gainExp (GetExpToAdd());
						Inventory.mainInstance.cash += GetCashToAdd();
						Inventory.mainInstance.fame += GetFameToAdd();
					}
					if(isBuyBackVip){
						Inventory.mainInstance.gainExp (expToAdd);
						Inventory.mainInstance.cash += cashToAdd;
						Inventory.mainInstance.fame += fameToAdd; 
					}
					// Characters gain the kill experience, plus on a first win the stage
					// experience and any EXP item from the base or VIP roll. For example, 120 from
					// kills, 80 from the stage and an EXP item of 30 give 230 to each report
					// character.
					int rewardExp = GetExpToAdd();
					if (Inventory.mainInstance != null && Inventory.mainInstance.battleStageInfo != null) {
						if (isWin) {
							if(!isBuyBackVip){
								//The class responsible for add money exp fame is BattleMain.cs & RewardItemReceived.cs
								if (!Inventory.mainInstance.isStageCleared ((Inventory.mainInstance.battleStageInfo.stageId))){
									rewardExp += Inventory.mainInstance.battleStageInfo.rewardExp;
								}else{
									rewardExp += Inventory.mainInstance.battleStageInfo.replayRewardExp;
								}
								if (rewardRandomItem != null && rewardRandomItem.sourceRec.resourceType == Inventory.QuantityResourceEnum.EXP) {
									rewardExp += rewardRandomItem.rewardItemQty;
								}
								// gainStageReward is called even without a rolled item. It returns
								// the received reward, which replaces the rolled one.
								if (rewardRandomItem == null) {
									Inventory.mainInstance.gainStageReward(Inventory.mainInstance.battleStageInfo, null, 0);
								} else {
									rewardRandomItem = Inventory.mainInstance.gainStageReward(Inventory.mainInstance.battleStageInfo,
										rewardRandomItem.sourceRec, rewardRandomItem.rewardItemQty);
									reportMenu.setRewardItemReceived (rewardRandomItem);
								}
							}

							if (!GameConfig.OnlineMode && isVipInRound){
								if (vipRandomItem != null && vipRandomItem.sourceRec.resourceType == Inventory.QuantityResourceEnum.EXP) {
									rewardExp += vipRandomItem.rewardItemQty;
								}
								if (vipRandomItem == null) {
									Inventory.mainInstance.gainStageReward(Inventory.mainInstance.battleStageInfo, null, 0);
								} else {
									vipRandomItem = Inventory.mainInstance.gainStageReward(Inventory.mainInstance.battleStageInfo,
										vipRandomItem.sourceRec, vipRandomItem.rewardItemQty);
									reportMenu.setVIPItemReceived (vipRandomItem);
								}
							}
						}
						
						Inventory.mainInstance.updateStageProgress (Inventory.mainInstance.battleStageInfo.stageId, _isFinish, isWin, battleDuration, killCount, maxChainCount, false);
					}
					foreach (CharAttrib charAttrib in reportCharAttribs) {
						charAttrib.gainExp (rewardExp);
					}
					Inventory.mainInstance.saveGame ();
				}
				
				reportMenu.updateInventoryState ();
				
				if (isWin && Inventory.mainInstance != null
					    && Inventory.mainInstance.battleStageInfo != null && Inventory.mainInstance.battleStageInfo.paidBoxRandomItems.Length > 0) {
					stateStep = 3;
					stateStartTime = Time.realtimeSinceStartup;
					reportMenu.paidBox.enabled = true;
					reportMenu.setPaidBoxCost (Inventory.mainInstance.battleStageInfo.paidBoxCash, Inventory.mainInstance.battleStageInfo.paidBoxGoldCoin);
					reportMenu.PaidBoxRouletteItemList = Inventory.mainInstance.battleStageInfo.paidBoxRandomItems;
					reportMenu.paidBoxButtonCallback = onPaidBoxPressed;
					reportMenu.ShowPaidBox = true;
				} else {
					stateStep = 5;
					stateStartTime = Time.realtimeSinceStartup;
					reportMenu.showLoseAdviceDialog();
				}
				
				reportMenu.showBackButton = true;
			}
		}
	}
	
	/// <summary>
	/// Server reply to GameEndStageCmd. While WINNING or LOSING waits in step 1 or 11, it clears
	/// the wait, advances the step and drops any earlier reward. On success, a positive reward
	/// index for this stage becomes rewardRandomItem. On failure, a dialog opens with No disabled,
	/// and Yes goes back to the relogin scene.
	/// </summary>
	private void endStageResult (bool result, long stageRecordId, int stageInfoId, GameEndStageRewardData endStageReward) {
		if (state == InterfaceState.WINNING || state == InterfaceState.LOSING) {
			if (stateStep == 1 ||
			    stateStep == 11) {
				_waitServerResult = false;
				if (stateStep == 1) {
					if (GameConfig.OnlineMode || state == InterfaceState.LOSING || (!GameConfig.OnlineMode && !isVipInRound)) {
						stateStep = 2;
						rewardRandomItem = null;
					} else if (!GameConfig.OnlineMode) {
					    stateStep = 100;
						rewardRandomItem = null;
					}
				} else if (stateStep == 11) {
					stateStep = 2;
					vipRandomItem = null;
				}
			}
		}

		if (result) {
			StageInfo endStageInfo = Inventory.mainInstance.battleStageInfo;
			if (endStageInfo != null && endStageInfo.stageId == stageInfoId && endStageReward != null) {
				GameEndStageRewardData.Data endStageRewardData = endStageReward._data;
				if (endStageRewardData._rewardIndex > 0) {
					rewardRandomItem = Inventory.mainInstance.convertToRewardItemReceived (endStageRewardData, null);
				}
			}
		} else {
						
			escapeDialogBackState = state;
			DialogMenu.setDialogText (confirmDialogText, confirmDialogTestStr,
				textResInstance.defLang [POPUP_NAME_GROUP_ID] [5]);
			setInterfaceState(InterfaceState.CONFIRMING);
			confirmNoButton.SetEnable (false);
			stateStep = CONFIRMING_RESULT_FAIL;
			Time.timeScale = 0.0f;
		}
	}
	
	/// <summary>
	/// Checks only the first skill slot, using slot index 0 for the cost.
	/// </summary>
	private bool canUsePlayerSkill ()
	{
		return (playerUnit != null && playerUnitCharAttrib.charInfo.skillAttacks.Length > 0 &&
				playerUnit.unitAttribComponent.canPaySkillCost (
				0, playerUnitCharAttrib.charInfo.skillAttacks[0]));
	}
	
	/// <summary>
	/// Blocked while a supporter skill is still playing, during its cooldown, or when the
	/// controlled unit is dead or cannot pay.
	/// </summary>
	private bool canUseSupporterSkill ()
	{
		return (supporterSkillInfo == null && teamSupporter != null && teamSupporter.supporterSkills.Length > 0 &&
				playerUnit != null && !playerUnit.unitAttribComponent.IsDead &&
				Time.time >= nextUseSupporterSkillTime &&
				playerUnit.unitAttribComponent.canPaySkillCost (-1, teamSupporter.supporterSkills[0]));
	}
	
	/// <summary>
	/// Dash uses the controller's step skill and is allowed whenever its cost can be paid.
	/// </summary>
	private bool canPlayerDash() {
		return (playerUnit != null &&
				playerUnit.unitAttribComponent.canPaySkillCost(-1,
				playerUnit.unitControllerComponent.stepSkillInfo));
	}
	
	/// <summary>
	/// Server reply to the paid-box request. It clears the wait and keeps a reward only for a
	/// matching stage with a positive reward index, so a failure reveals no item.
	/// </summary>
	private void endStagePaidBoxResult (bool result, long stageRecordId, int stageInfoId, GameEndStageRewardData endStageReward) {
		_waitServerResult = false;
		paidBoxRandomItem = null;
		
		if (result) {
			StageInfo endStageInfo = Inventory.mainInstance.battleStageInfo;
			if (endStageInfo != null && endStageInfo.stageId == stageInfoId && endStageReward != null) {
				GameEndStageRewardData.Data endStageRewardData = endStageReward._data;
				if (endStageRewardData._rewardIndex > 0) {
					paidBoxRandomItem = Inventory.mainInstance.convertToRewardItemReceived (endStageRewardData, null);
				}
			}
		}
	}
	
	/// <summary>
	/// On success, clears the wait on every slot holding that item id. On a false result,
	/// waitingReply stays set and the slot's use button stays disabled.
	/// </summary>
	private void useBattleItemResult (bool result, string itemUniqueI, int itemId) {
		if (result) {
			foreach (ItemGroup itemGroup in bagItemGroups) {
				if (itemGroup.itemId == itemId) {
					itemGroup.waitingReply = false;
				}
			}
		}
	}
	
	/// <summary>
	/// Creates the popup iterator and runs its first step at once. If the dialog could not be shown
	/// yet, Update keeps stepping it each frame.
	/// </summary>
	private void onCheckGameStatus (bool result, string statusCode) {
		if (delayedPopupDialog == null) {
			delayedPopupDialog = checkGameStatusDialog (result, statusCode);
			if (!delayedPopupDialog.MoveNext ()) {
				delayedPopupDialog = null;
			}
		}
	}
	
	/// <summary>
	/// Each listed status code string picks its own message entry, and any other code uses a
	/// default entry. The loop shows the message inside the report menu when that is open.
	/// Otherwise, while RUNNING or past step 0 of WINNING or LOSING, it opens a logout confirm that
	/// freezes time, or replaces a result-fail dialog. In any other state it waits a frame and
	/// tries again.
	/// </summary>
	private IEnumerator checkGameStatusDialog (bool result, string statusCode) {
		string statusCodeText;
		if (statusCode == "-1") {
			statusCodeText = textResInstance.defLang [POPUP_NAME_GROUP_ID] [5];
		} else if (statusCode == "-2") {
			statusCodeText = textResInstance.defLang [POPUP_NAME_GROUP_ID] [4];
		} else if (statusCode == "-3") {
			statusCodeText = textResInstance.defLang [POPUP_NAME_GROUP_ID] [56];
		} else if (statusCode == "-4") {
			statusCodeText = textResInstance.defLang [POPUP_NAME_GROUP_ID] [57];
		} else if (statusCode == "-99") {
			statusCodeText = textResInstance.defLang [POPUP_NAME_GROUP_ID] [60];
		} else {
			statusCodeText = textResInstance.defLang [POPUP_NAME_GROUP_ID] [3];
		}
		
		while (true) {
			if (reportMenu.enabled) {
				reportMenu.connectionDialog = reportMenu.openDialog (reportMenu.connectionDialog, 1, statusCodeText, goReloginScene, null);
				break;
			} else if (this.state == InterfaceState.RUNNING ||
					((this.state == InterfaceState.WINNING || this.state == InterfaceState.LOSING) && this.stateStep >= 1)) {
				setInterfaceState (InterfaceState.CONFIRMING);
				DialogMenu.setDialogText (confirmDialogText, confirmDialogTestStr, statusCodeText);
				confirmNoButton.SetEnable (false);
				stateStep = CONFIRMING_SERVER_LOGOUT;
				Time.timeScale = 0.0f;
				break;
			} else if (this.state == InterfaceState.CONFIRMING && this.stateStep == CONFIRMING_RESULT_FAIL) {
				setInterfaceState(InterfaceState.CONFIRMING);
				DialogMenu.setDialogText (confirmDialogText, confirmDialogTestStr, statusCodeText);
				confirmNoButton.SetEnable (false);
				stateStep = CONFIRMING_SERVER_LOGOUT;
			} else {
				yield return null;
			}
		}
	}
	
	/// <summary>
	/// Restores time, asks the connection to log in again, destroys the spawned units, and loads
	/// the relogin scene.
	/// </summary>
	private void goReloginScene ()
	{
		Time.timeScale = 1.0f;
		GameConnectionEvent.Instance.relogin ();
		destroyTeamMember ();
		Application.LoadLevel ("Rfo_chi_begin");
	}
	
	/// <summary>
	/// Busy and finished states need no dialog; other states are queued as a popup when none is
	/// pending.
	/// </summary>
	private void onGameConnectionResultState (GameConnection.ResultState resultState) {
		if (resultState == GameConnection.ResultState.STATE_BUSY ||
            resultState == GameConnection.ResultState.STATE_FINISHED) {
            return;
        }
		if (delayedPopupDialog == null) {
			delayedPopupDialog = gameConnectionResultStateDialog (resultState);
			if (!delayedPopupDialog.MoveNext ()) {
				delayedPopupDialog = null;
			}
		}
	}
	
	/// <summary>
	/// A network error offers retry or relogin. Other states offer only relogin. Outside the report
	/// menu, a retry dialog records the interrupted state in escapeDialogBackState so
	/// resumeGameConnection can return to it.
	/// </summary>
	private IEnumerator gameConnectionResultStateDialog (GameConnection.ResultState resultState) {
		bool retryDialog = false;
		string statusCodeText;
		
		switch (resultState) {
            case GameConnection.ResultState.STATE_LOGIN_REQUIRE:
                statusCodeText = textResInstance.defLang[POPUP_NAME_GROUP_ID][5];
                break;
            case GameConnection.ResultState.STATE_BUSY:
            case GameConnection.ResultState.STATE_FINISHED:
                yield break;
            case GameConnection.ResultState.STATE_NETWORK_ERROR:
                statusCodeText = textResInstance.defLang[POPUP_NAME_GROUP_ID][6];
                retryDialog = true;
                break;
            default:
                statusCodeText = textResInstance.defLang[POPUP_NAME_GROUP_ID][3];
                break;
		}
		
		while (true) {
            if (reportMenu.enabled)
            {
				if (retryDialog) {
                    reportMenu.connectionDialog = reportMenu.openDialog(reportMenu.connectionDialog, 2, statusCodeText, resumeGameConnection, goReloginScene);
				} else {
                    reportMenu.connectionDialog = reportMenu.openDialog(reportMenu.connectionDialog, 1, statusCodeText, goReloginScene, null);
				}
				break;
            }
            else if (this.state == InterfaceState.RUNNING ||
					((this.state == InterfaceState.WINNING || this.state == InterfaceState.LOSING) && this.stateStep >= 1))
            {
				InterfaceState beforeState = this.state;
				setInterfaceState(InterfaceState.CONFIRMING);
                DialogMenu.setDialogText(confirmDialogText, confirmDialogTestStr, statusCodeText);
				if (retryDialog) {
					escapeDialogBackState = beforeState;
                    confirmNoButton.SetEnable(true);
                    stateStep = CONFIRMING_SERVER_RECONNECT;
				} else {
                    confirmNoButton.SetEnable(false);
                    stateStep = CONFIRMING_SERVER_LOGOUT;
				}
				Time.timeScale = 0.0f;
				break;
			} else if (this.state == InterfaceState.CONFIRMING && this.stateStep == CONFIRMING_RESULT_FAIL) {
				setInterfaceState(InterfaceState.CONFIRMING);
				DialogMenu.setDialogText(confirmDialogText, confirmDialogTestStr, statusCodeText);
				if (retryDialog) {
	                confirmNoButton.SetEnable(true);
	                stateStep = CONFIRMING_SERVER_RECONNECT;
				} else {
	                confirmNoButton.SetEnable(false);
	                stateStep = CONFIRMING_SERVER_LOGOUT;
				}
				break;
			} else {
				yield return null;
			}
		}
	}
	
	/// <summary>
	/// Reconnects. Outside the report menu it returns to the recorded state: RUNNING resumes time,
	/// while WINNING or LOSING are put back at step 1 to await the server result again.
	/// </summary>
	private void resumeGameConnection ()
	{
		GameConnectionEvent.Instance.reconnect ();
		
		if (reportMenu.enabled) {
		} else {
			InterfaceState beforeState = escapeDialogBackState;
			setInterfaceState(escapeDialogBackState);
			if (beforeState == InterfaceState.RUNNING) {
				Time.timeScale = 1.0f;
			} else {
				stateStep = 1;
			}
		}
	}
	
	// Editor Extension only
	[ContextMenu ("recalcScreenSize")]
	public void recalcScreenSize ()
	{
		// Calls recalcScreenSize on every active adjustGUIElementSize component found under this
		// object.
		foreach (adjustGUIElementSize guiElementSize in this.gameObject.GetComponentsInChildren<adjustGUIElementSize>()) {
			guiElementSize.recalcScreenSize ();
		}
	}
	
	public void OnApplicationQuit()
	{
		// On SERVER_CM builds, opens the URL held in text resource entry 73 of the Extra group
		// when the app quits.
		if (GameConfig.GameServerID == GameConfig.ServerID.SERVER_CM) {
			Application.OpenURL (TextResLang.get (GameConfig.TextResGroupEnum.Extra, 73));
		}
	}
	
	//REPLAY----------------------------------------

	public void Replay()
	{
		// Revives the team after a paid continue. It hides the revive prompt, heals and revives
		// every team member and guest, re-marks the team buttons, and calls aiClearTarget(5f) on
		// every living AI. It then re-applies control to the member at playerUnit's index, returns
		// to RUNNING with time running, raises doubleAttAndDef, and plays the replay animation.
		this.ShowReviveConfirmBox(false);		
		// 继续战斗
		Time.timeScale = 1f;
		if(playerTeam != null)
		{
			foreach(Unit teamMember in playerTeam)
			{
				teamMember.unitAttribComponent.replayHeal();
				teamMember.unitAttribComponent.IsDead = false;
				teamMember.Targetable = true;
				teamMember.onRevive ();
			}
		}
		
		for(int i = 0; i < guestUnits.Count; ++i)
		{
			guestUnits[i].unitAttribComponent.replayHeal();
			guestUnits[i].unitAttribComponent.IsDead = false;
			guestUnits[i].Targetable = true;
			guestUnits[i].onRevive ();
		}

		int teamIndex = playerTeam.IndexOf(playerUnit);
		for(int i = 0;i < playerTeam.Count && i < teamMemberButtons.Length; ++i)
		{
			teamMemberButtons[i].DisableColor = (i == teamIndex) ? Color.white : Color.gray;
			teamMemberButtons[i].DisableTexture = (i == teamIndex) ? teamMemberButtons[i].DownTexture : teamMemberButtons[i].UpTexture;
			teamMemberButtons[i].SetEnable(i != teamIndex && !playerTeam[i].unitAttribComponent.IsDead && (enabledInputControls & InputControls.TEAM_MEMBER) != 0);
			teamMemberIcon[i].color = teamMemberButtons[i].guiTextureComponent.color;
		}

		foreach (Unit unit in Unit.livingUnits) {
			UnitAI unitAI = unit.GetComponent <UnitAI> ();
			if (unitAI == null) {
				continue;
			}
			
			unitAI.aiClearTarget (5f);
		}
		
		Unit fromUnit = playerUnit;
		// toUnit is the member at playerUnit's own index, so this re-applies its pose and MP,
		// retargets its attackers to it, and reactivates it.
		Unit toUnit = playerTeam[teamIndex];
		
		toUnit.setPendingAction(ActionEnum.IDLE);
		if (fromUnit != null) 
		{
		    // Copy attributes from oldUnit to newUnit
			UnitControllerBase[] byTargetUnits = fromUnit.TargetByList.ToArray();
		    toUnit.transform.position = fromUnit.transform.position;
		    toUnit.transform.rotation = fromUnit.transform.rotation;
			toUnit.unitAttribComponent.CurMp = fromUnit.unitAttribComponent.CurMp;
			
			foreach (UnitControllerBase byTargetUnit in byTargetUnits) {
				byTargetUnit.replaceTarget (toUnit); // For AI would not redirect tartget under a specific period
		    }
		}
		toUnit.gameObject.SetActiveRecursively (true);
		playerUnit = toUnit;
		Time.timeScale = 1.0f;
		
		setInterfaceState(BattleMain.InterfaceState.RUNNING);
		
		doubleAttAndDef = true;
		PlayReplayAnimation();
		
		if(isVipInRound && GameConfig.ENABLE_UMENG) {
			StageInfo si = (Inventory.mainInstance != null)? Inventory.mainInstance.battleStageInfo : null;
			if (si != null) {
				Umeng.Analytics.Event("battle-continue", si.stageId.ToString());
			} else {
				Umeng.Analytics.Event("battle-continue");
			}
		}
	}
	
	public void ShowLoseConfirmBox()
	{
		// Opens the replay confirm: Yes hands payment to the LanriLio component, and No ends the
		// battle as a loss. The battle is marked finished either way.
		setInterfaceState(InterfaceState.CONFIRMING);
		DialogMenu.setDialogText(confirmDialogText, confirmDialogTestStr,
			textResInstance.defLang[POPUP_NAME_GROUP_ID][151]);
        confirmNoButton.SetEnable(true);
        stateStep = CONFIRMING_REPLAY;
        _isFinish = true;
        Time.timeScale = 0f;
	}
	
	public void ShowReviveConfirmBox(bool show)
	{
		// Showing freezes time and enters REVIVE_CONFIRMING. Hiding only removes the panel; the
		// caller chooses the next state.
		if(show)
		{
			Time.timeScale = 0f;
			setInterfaceState(InterfaceState.REVIVE_CONFIRMING);
			reviveCharGraphic.gameObject.active = true;
			reviveConfirmPanel.gameObject.SetActiveRecursively (true);
			reviveConfirmYesButton.SetEnable(true);
			reviveConfirmNoButton.SetEnable(true);
		}
		else
		{
			reviveCharGraphic.gameObject.active = false;
			reviveConfirmPanel.gameObject.SetActiveRecursively (false);
			reviveConfirmYesButton.SetEnable(false);
			reviveConfirmNoButton.SetEnable(false);
		}
	}
	
	public void ShowVIPConfirmBox(bool show)
	{
		// Showing freezes time and enters VIP_CONFIRMING. Hiding always returns to RUNNING with
		// time at normal speed.
		if(show)
		{
			// 依照延迟付款，弹出确认框时，Time变为0准备对话
			Time.timeScale = 0f;
			setInterfaceState(InterfaceState.VIP_CONFIRMING);
			vipConfirmBackground.gameObject.SetActiveRecursively (true);
			vipConfirmYesButton.SetEnable(true);
			vipConfirmNoButton.SetEnable(true);
		}
		else
		{
			setInterfaceState(InterfaceState.RUNNING);
			vipConfirmBackground.gameObject.SetActiveRecursively (false);
			vipConfirmYesButton.SetEnable(false);
			vipConfirmNoButton.SetEnable(false);
			Time.timeScale = 1;
		}
	}
	//----------------------------------------------
	
	//---------------------------------Vip
	
	public int GetExpToAdd(int _additional = 0)
	{
		// Adds the extra amount to the kill total and doubles the sum in VIP rounds. For example,
		// 120 from kills plus 80 gives 200, or 400 in a VIP round. The cash and fame versions
		// below follow the same rule.
		return !isVipInRound ? (expToAdd + _additional) : (expToAdd + _additional) * 2;
	}
	
	public int GetCashToAdd(int _additional = 0)
	{
		return !isVipInRound ? (cashToAdd + _additional) : (cashToAdd + _additional) * 2;
	}
	
	public int GetFameToAdd(int _additional = 0)
	{
		return !isVipInRound ? (fameToAdd + _additional) : (fameToAdd + _additional) * 2;
	}
	
	/// <summary>
	/// Marks the round as VIP, closes the prompt if it is open, and shows the VIP icon and every
	/// guest unit, which were hidden outside VIP and helper rounds.
	/// </summary>
	public void PayedVIP()
	{
		isVipInRound = true;
		if(state == InterfaceState.VIP_CONFIRMING)
		{
			ShowVIPConfirmBox(false);
		}
		if(isVipInRound && Inventory.mainInstance.battleGuestCharArray != null)
		{
			vipIcon.enabled = isVipInRound;
			for(int i = 0; i < guestUnits.Count; i++)
			{
				guestUnits[i].gameObject.SetActiveRecursively(true);
			}
		}
	}
	
	/// <summary>
	/// Turns a finished offline report into a VIP one: the report menu's amounts are doubled and
	/// the report jumps to step 10 to run the VIP roulette. isBuyBackVip makes onChestBoxDialogOk
	/// grant the raw kill totals and skip the base stage reward.
	/// </summary>
	public void BuyBackVip()
	{
		isVipInRound = true;
		isBuyBackVip = true;
		reportMenu.fameToAdd *= 2;
		reportMenu.expToAdd *= 2;
		reportMenu.cashToAdd *= 2;
		stateStep = 10;
		stateStartTime = Time.realtimeSinceStartup;
	}
	
	/// <summary>
	/// Plays the skill alert layer and the skill camera animation when each is present.
	/// </summary>
	public void onSkillButton() {
		if (skillAlertLayer != null) {
			skillAlertLayer.Play ();
		}
		if (cameraPivot != null) {
			cameraPivot.animation.Play ("CameraEffectSkill");
		}
    }
}

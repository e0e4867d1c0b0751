/*
 * Draws the end-of-battle result screen with Unity's immediate-mode GUI, laid out in a fixed
 * 960x640 space that OnGUI scales to the screen. It shows the player's rank, fame and experience
 * bars, money, the reward deltas, up to three team cards and three reward chests: base, VIP and
 * paid. Battle code calls init, or OnEnable falls back to the running battle, and then moves each
 * chest through start…Roulette, the …Timeup polls, stop…Roulette, the set…Item calls and
 * close…Dialog. Pop-ups sit on a list used as a stack, and OnGUI draws only its top entry through
 * drawDialog. When drawDialog returns 1 or 2, that entry's confirm or deny callback runs.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// 战斗结算界面的显示
/// </summary>
[AddComponentMenu("battle field/EndStageMenu")]
public class EndStageMenu : MonoBehaviour
{
    //****************************
    //通用GUI常数
    //****************************
    //GUI画面基准尺寸
    protected const int BASE_GUI_WIDTH = 960;
    /// <summary>
    /// Every Rect and Vector2 layout below is given in this 960x640 space. OnGUI scales them
    /// uniformly so the whole layout fits the screen, then fills the leftover strips with
    /// fillBlackTex.
    /// </summary>
    protected const int BASE_GUI_HEIGHT = 640;
    
    //4个界面的配置(坐标单位均为像素)
    //以下坐标都参照GUI画面基准尺寸
    //通用常数

    //所有弹出界面都显示在这个序号之后（小于这个数表示不是弹出界面）
    protected const int DIALOGTYPE_MIN = 100;
    /// <summary>
    /// Pop-up kinds that drawDialog routes on. 100 to 105 fall between DIALOGTYPE_MIN and
    /// DIALOGTYPE_MAX. Any other number, such as the 1 used for plain message boxes, goes to the
    /// default dialogMenu.drawGUI case.
    /// </summary>
    protected const int DIALOGTYPE_BASE_ROULETTE = 100;     //基本箱子滚动弹出界面

    protected const int DIALOGTYPE_PAID_ROULETTE = 101;     //付费箱子滚动弹出界面

    protected const int DIALOGTYPE_LOSE_ADVICE = 102;       //输时的提示界面

    protected const int DIALOGTYPE_CARD_VIEW = 103;         //卡片预览界面

    protected const int DIALOGTYPE_CONFIRM_PAID_BOX = 104;   //付费箱子确认界面

    protected const int DIALOGTYPE_VIP_ROULETTE = 105;     //VIP箱子滚动弹出界面

    //所有弹出界面都显示在这个序号之前
    protected const int DIALOGTYPE_MAX = 110;

    /// <summary>
    /// Sits above DIALOGTYPE_MAX, yet drawDialog still handles it with its own case that draws the
    /// VIP purchase picture and yes/no buttons.
    /// </summary>
    protected const int DIALOGTYPE_BUY_VIP = 120;     //VIP购买提醒

    //最多显示的角色卡片数
    protected const int charCardMax = 3;
    //等级提升闪烁的持续时间和频率
    protected const float LEVEL_UP_FLASH_DURATION = 5f;
    /// <summary>
    /// With two flash colors, (int)(time * 8) % 2 changes every 0.125 s. The level-up banner
    /// therefore alternates red and white for the first 5 s after a level rise, then stays red.
    /// </summary>
    protected const float LEVEL_UP_FLASH_FREQ = 8f;
    //文本资源分组
    protected const int EXTRA_NAME_GROUP_ID = 15;
    /// <summary>
    /// Group indexes into textResInstance.defLang. Group 15 supplies the paid-box confirmation, the
    /// not-enough-money message, the lose-advice title and the "received" status template. Group 16
    /// supplies the message shown when the bag has no free slot.
    /// </summary>
    protected const int POPUP_NAME_GROUP_ID = 16;
    //箱子滚动的时间和切换频率
    protected const float ROULETTE_TIME = 1f;
    /// <summary>
    /// A spin counts as finished once 1 s has passed, which is what the …Timeup methods check. The
    /// displayed entry switches 10 times a second, so about ten entries flash by before the stop.
    /// </summary>
    protected const float ROULETTE_FLASH_FREQ = 10f;

    //背景纹理和背景条的坐标
    public Texture2D fillBlackTex;
    public Texture2D bgTex;
    public Texture2D upLineTex;
    /// <summary>
    /// Only the sizes of these two rects stay unused: OnGUI replaces the background's position and
    /// size with the whole unscaled screen, and stretches the top strip to the full screen width
    /// while keeping its 23 px height.
    /// </summary>
    protected Rect bgRect = new Rect(0,0,BASE_GUI_WIDTH,BASE_GUI_HEIGHT);
    protected Rect upLineRect = new Rect(0,0,BASE_GUI_WIDTH,23);
    //等级头衔的坐标
    protected Rect rankBgRect = new Rect(223,50,154,39);
    protected Rect rankValueRect = new Rect(233,57,109,30);
    public GUIStyle nameStyle;
    public GUIStyle rankStyle;
    public Texture2D rankBgTex;
    public Texture2D userNameBgTex;
    //用户帐号名称坐标
    protected Rect userNameBgRect = new Rect(32,63,206,21);
    protected Rect userNameRect = new Rect(43,59,175,28);
    //声望进度条坐标
    protected Rect fameBarBgRect = new Rect(30,28,360,29);
    protected Rect fameBarFgRect = new Rect(33,34,351,14);
    protected Rect fameLabelRect = new Rect(24,14,52,30);
    protected Rect fameValueRect = new Rect(82,21,120,18);
    //作为声望进度条的纹理
    public Texture2D fameBarBgTex;
    public Texture2D fameBarFgTex;
    public Texture2D fameLabelTex;
    public GuiTextureFont fontSmallNum;
    //经验进度条坐标
    protected Rect expBarBgRect = new Rect(30,90,326,23);
    protected Rect expBarFgRect = new Rect(39,94,313,13);
    protected Rect expValueRect = new Rect(78,104,120,25);
    protected Rect levelLabelRect = new Rect(24,100,49,29);
    protected Rect levelBgRect = new Rect(375,25,90,112);
    protected Rect levelValueRect = new Rect(394,60,52,43);
    //作为经验进度条的纹理
    public Texture2D expBarBgTex;
    public Texture2D expBarFgTex;
    public Texture2D levelLabelTex;
    public Texture2D levelBgTex;
    public GuiTextureFont fontLevel;
    //这两个是显示现金和金币的坐标
    protected Rect cashIconRect = new Rect(604,0,24,24);
    protected Rect cashValueRect = new Rect(648,0,120,28);
    protected Rect goldCoinIconRect = new Rect(787,0,31,22);
    protected Rect goldCoinValueRect = new Rect(836,0,90,28);
    //金币界面的普通文本显示格式
    public GUIStyle moneyStyle;

    //付费箱子坐标
    //战斗结算界面：
    //左上角（0,0）右下（960,640）
    protected Rect bonusBgRect = new Rect(40,130,353,80);	//奖励的背景条

    /// <summary>
    /// Right-aligned slots for the fame, experience and cash deltas, each drawn with toAddNumFormat
    /// inside the bonus background strip.
    /// </summary>
    protected Rect fameToAddRect = new Rect(200,138,120,18);
    protected Rect expToAddRect = new Rect(200,163,120,18);
    protected Rect cashToAddRect = new Rect(200,188,120,18);
    //现金和金币的资源图
    public Texture2D cashIconTex;
    public Texture2D goldCoinIconTex;
    public Texture2D bonusBgTex;
    /// <summary>
    /// Besides placing the base chest, this rect's width and height (72x70) serve as the cell size
    /// for the item grid in the paid-box confirmation dialog.
    /// </summary>
    protected Rect itemReceivedRect = new Rect(465, 130, 72, 70);
    protected Rect itemReceivedBgRect = new Rect(450,98,98,114);

    protected Rect vipReceivedBgRect = new Rect(550,98,98,114);
    protected Rect vipReceivedRect = new Rect(565, 130, 72, 70);

    /// <summary>
    /// Buttons drawn with buyVipStyle in place of a chest when that chest's enabled flag is off.
    /// </summary>
    protected Rect itemReceivedBoxRect = new Rect(465, 130, 72, 70);
    protected Rect buyVipBoxRect = new Rect(565, 130, 72, 70);


    public Texture2D itemReceivedTex;	//箱子矩形装饰纹理
    public Texture2D itemReceivedBgTex;	//箱子矩形的背景装饰纹理

    public Texture2D vipBgTex;
    public Texture2D vipReceivedTex;

    public GUIStyle buyVipStyle;
    public Texture2D buyVipBgTex;
    /// <summary>
    /// Relative to confirmPaidBoxDialogRect, because the buy-VIP dialog draws inside a GUI group
    /// opened on that rect.
    /// </summary>
    private Rect buyVipBoxDialogInnerFrameRect = new Rect(95.5f,30,609,414);


    //付费箱子坐标
    private Rect itemGroupBgRect =  GameConfig.OnlineMode ? new Rect(480, 80, 446, 130) : new Rect(658,98,256,114);
    public GUIStyle itemGroupBgFrame;
    private Rect itemGroupLabel1Rect = GameConfig.OnlineMode ? new Rect(512,88,200,37) : new Rect(690,88,200,37);
    public Texture2D itemGroupLabel1Tex;
    private Rect itemGroupLabel2Rect = GameConfig.OnlineMode ? new Rect(512,130,260,54) :  new Rect(690,130,260,54);
    public Texture2D itemGroupLabel2Tex;
    private Rect payItemButtonRect = GameConfig.OnlineMode ? new Rect(760,90,135,118) : new Rect(810,132,72,70);
    public GUIStyle payItemButtonStyle;
    private Rect paidBoxItemReceivedRect = GameConfig.OnlineMode ? new Rect(790,112,72,70) : new Rect(810,132,72,70);
    /// <summary>
    /// Group that holds the cost labels. The four icon and value rects after it are relative to
    /// this group. When both costs are shown, the gold-coin group is shifted right by the group
    /// width: online, from x=578 to 686.
    /// </summary>
    private Rect paidBoxCostGroupRect = GameConfig.OnlineMode ? new Rect(578,168,108,30) : new Rect(688,150,135,118);
    private Rect paidBoxCashIconRect = new Rect(0, 2,24,24);
    private Rect paidBoxCashValueRect = new Rect(31,0,80,28);
    private Rect paidBoxGoldCoinIconRect = new Rect(0,2,31,24);
    private Rect paidBoxGoldCoinValueRect = new Rect(39,0,80,28);

    //确认钥匙开宝箱时显示的界面，箱子内纯随机部分，随机包括保底物品数量
    private Rect confirmPaidBoxDialogRect = new Rect(80f,30f,800f,580f);	//
    public GUIStyle confirmPaidBoxDialogInnerFrameStyle;
    private Rect confirmPaidBoxDialogInnerFrameRect = new Rect(30f,30f,740f,460f);	//
    //中间物品显示区域
    private Rect confirmPaidBoxItemsRect = new Rect(55f,107f,378f,368f);
    protected Vector2 confirmPaidBoxItemsScroll;
    /// <summary>
    /// Cell-to-cell step. 74 px per row means 368 px of height shows just under five rows before
    /// scrolling is needed.
    /// </summary>
    private Vector2 confirmPaidBoxItemsPitch = new Vector2(76,74);	//中间物品区域物品的横向纵向间距
    public GUIStyle confirmPaidBoxSlideStyle;
    public GUIStyle confirmPaidBoxThumbStyle;
    //确认宝箱内容时的卡片
    private Vector2 confirmPaidBoxCardPos = new Vector2(447,54);
    //确认按钮坐标
    private Rect confirmPaidBoxYesButtonRect = new Rect(210f,500f,131f,60f);	// 
    //取消按钮坐标
    private Rect confirmPaidBoxNoButtonRect = new Rect(459f,500f,131f,60f);	// 
    //确认宝箱内容时，滚动条的坐标 
    private Rect confirmPaidBoxSlideRect = new Rect(431,107,16,368);
    //箱子内卡片显示时，包括的物品格子包含在窗口内的绝对位置
    public Texture2D selectItemFrame;
    //所选物品的窗口
    private Rect selectItemFrameRect = new Rect(0,0,71,70);
    //返回按钮的坐标
    protected Rect backButtonRect = new Rect(870f,15f,95f,103f);	//
    /// <summary>
    /// Alternate tint for the blinking back button. OnGUI switches between white and this 75% gray
    /// every 0.4 s.
    /// </summary>
    private Color backButtonBColor = new Color(0.75f,0.75f,0.75f,1f);
    public GUIStyle backButtonStyle;
    public Texture2D backButtonTex;

    //复活显示的输时提示界面
    protected Rect loseAdviceBgRect = GameConfig.OnlineMode ? new Rect(280f,207f,400f,226f) : new Rect(282f,113f,400f,440f);
    public GUIStyle loseAdviceStyle;

    //输时界面按钮坐标
    protected Rect toEquipButtonRect = new Rect(40, 105,93,105);
    protected Rect toEnhanceButtonRect = new Rect(153, 105,93,105);
    protected Rect toShopButtonRect = new Rect(266, 105,93,105);
    public GUIStyle toEquipButtonStyle;
    public GUIStyle toEnhanceButtonStyle;
    public GUIStyle toShopButtonStyle;
    //VIP跳转按钮
    protected Rect toVIPButtonRect = new Rect(45,250,311,139);
    public GUIStyle toVIPButtonStyle;

    //卡片绘制和对话框绘制的对象
    public CardMenu cardMenu;
    public Texture2D vacantCardTex;
    public Texture2D charLevelupTex;
    public AudioClip levelupSound;
    public DialogMenu dialogMenu;
    
    /// <summary>
    /// Left edge of the first team card. Each further card moves right by cardMenu.cardSize.x plus
    /// charCardSpacingX.
    /// </summary>
    protected Vector2 charCardFirstPos = new Vector2(30,225);	//第一个头像卡片的位置
    protected int charCardSpacingX = 10;	// 显示角色卡片时，卡片与卡片之间的间隔有多大
    /// <summary>
    /// Flash palette for the level-up banner. Index 0 (red) is also the steady color after the
    /// flash period ends.
    /// </summary>
    protected Color[] charLevelupColors = new Color[]{Color.red,Color.white};
    //角色等级提升的矩形坐标
    protected Rect charLevelupRect = new Rect(62,303,208,57);
    //显示物品图片与数量组合的物品框坐标
    private Rect rewardQtyRect = new Rect(5,42,65,18);	// 
    private Rect rewardCharIconRect = new Rect(2,2,62,62);	//
    //显示卡片品质星
    private Rect cardQualityRect = new Rect(0,47,27,24);	// 
    private int cardQualityPitchX = 11;//卡片品质的横向间距
    //显示卡片稀有度的坐标
    private Rect cardRareRect = new Rect(25,0,48,28);	//
    public GUIStyle rewardQtyStyle;

    //品质星的贴图
    public Texture2D cardQualityOffTex;
    public Texture2D cardQualityOnTex;
    public Texture2D[] cardRareTex;
    //经验图标
    public Texture2D expIconTex;
    //宝箱详情界面的坐标
    protected Rect chestBoxTopBarRect = new Rect(303,48,363,128);	//顶部三角用纹理的坐标
    protected Rect chestBoxDialogRect = new Rect(237f,147f,495f,346f);	//对话框总体坐标
    public Texture2D chestBoxTopBarTex;

    public GUIStyle chestBoxDialogBgStyle;
    public GUIStyle chestBoxDialogBoxStyle;
    public GUIStyle chestBoxDialogStatusStyle;
    public GUIStyle chestBoxDialogNameStyle;
    public GUIStyle chestBoxDialogOkButtonStyle;

    protected Rect chestBoxDialogBoxRect = new Rect(20,100,455,140);
    protected Rect chestBoxDialogItemReceivedRect = new Rect(40,120,72,70);
    protected Rect chestBoxDialogStatusRect = new Rect(20,30,455,50);

    //显示已收到的卡片的坐标
    protected Rect chestBoxDialogCharIconRect = new Rect(42,122,62,62);	//
    protected Rect chestBoxDialogItemNameRect = new Rect(128,124,158,28);	//
    protected Rect chestBoxDialogQualityRect = new Rect(280,126,27,24);	//
    /// <summary>
    /// Horizontal step between quality stars in the chest detail pop-up, wider than the 11 px step
    /// in small reward cells.
    /// </summary>
    protected int chestBoxDialogQualityPitch = 27;
    protected Rect chestBoxDialogQtyRect = new Rect(280,124,135,28);	//
    protected Rect chestBoxDialogRareRect = new Rect(415,123,48,28);	//
    //组队界面确认按钮的坐标
    protected Rect chestBoxDialogOkRect = new Rect(158,256,170,78);	//

    //确认界面中已选中的项目的序号，小于0则表示没有选中
    protected int confirmPaidBoxActiveIndex = -1;
    //确认界面中，选中项目对应的卡片的正反面坐标贴图
    protected Vector2 cardFrontPos = new Vector2(192,117);
    protected Vector2 cardBackPos = new Vector2(480,117);
    /// <summary>
    /// Chooses which card face drawConfirmPaidDialogCard shows. openDialog sets it to true, the
    /// back face, each time the confirmation dialog opens.
    /// </summary>
    private bool confirmPaidBoxCardBack;
    /// <summary>
    /// Card data for the selected grid item, borrowed from cardViewTarget when a cell is clicked
    /// and cleared when the dialog is answered.
    /// </summary>
    private RewardItemReceived confirmPaidBoxCardViewTarget;

    public GUIStyle transparentStyle;

    /// <summary>
    /// 滚动界面的开始声音
    /// </summary>
    public AudioClip rouletteStartSound;
    /// <summary>
    /// 滚动界面的结束声音
    /// </summary>
    public AudioClip rouletteStopSound;

    //****************************
    //非配置参数：
    //被绘制的界面窗口对象
    public BattleMain battleMain;

    //============================
    //当前初始化情况，一般来说GUI显示的初始化值都应该从
    //Inventory.mainInstance 中得到，如果确有需要，进入战斗正式开始之后，也可以对这些变量进行修改来强制改变GUI显示
    //如果Inventory.mainInstance 没有，可以一次性导入例如战斗中的队伍动态属性，调用 init() 方法即可。
    public bool isInited = false;
    //玩家所属角色的动态属性
    protected IEnumerable<CharAttrib> charAttribArray;
    //上述变量用于补充charAttribArray，战斗开始之前的等级，用于提示等级提升
    protected int[] charAttribBeforeLevels;
    /// <summary>
    /// Time each member's level-up flash began. 0 means it has not started, and drawCharCards fills
    /// it on the first frame that member's level is found higher.
    /// </summary>
    protected float[] charLvUpStartTime;
    //玩家所属成员支援者的动态属性
    protected SupporterAttrib supporterAttrib;

    /// <summary>
    /// Ensures the level-up sound plays at most once, even when several members level up, because
    /// it is set after the first play.
    /// </summary>
    protected bool levelupSoundPlayed = false;
    //============================
    //战斗奖励参数在战斗结算界面里的赋值
    public int fameToAdd = 0;	//输赢的差距
    public int expToAdd = 0;	//经验的差距
    public int cashToAdd = 0;	//现金的差距

    /// <summary>
    /// Two-section custom format: non-negative values get a plus sign and at least one digit, and
    /// negatives print their magnitude after a minus. For example, 25 gives "+25", 0 gives "+0" and
    /// -7 gives "-7".
    /// </summary>
    protected static string toAddNumFormat = "+#0;-#";
    //============================
    //文本资源对象的访问实例
    protected LanguageString textResInstance;
    /// <summary>
    /// Event type captured at the start of OnGUI. Controls may mark the event used during the pass,
    /// and endFixMouseDrag still needs to know what it was.
    /// </summary>
    EventType beginEventType;
    /// <summary>
    /// Bit 0x01 is set while the left button is held, between a MouseDown or MouseDrag and the
    /// following MouseUp.
    /// </summary>
    protected int lastMouseDownButtonFlag = 0;
    Vector2 lastMouseDownScreenPos;
    /// <summary>
    /// Screen position where the current left-button press began. The confirmation grid only
    /// scrolls when this point lies inside its item area.
    /// </summary>
    protected Vector2 startMouseDownScreenPos;

    public DialogHandle connectionDialog;
    //基本宝箱、VIP宝箱和付费宝箱的状态
    public ChestBoxState baseBox;
    public ChestBoxState vipBox;
    public ChestBoxState paidBox;
    /// <summary>
    /// Runs when the player confirms the paid-box dialog. OnGUI passes it as that dialog's confirm
    /// callback.
    /// </summary>
    public OnButtonDelegate paidBoxButtonCallback;
    //界面显示的物品栏与货币状态
    protected InventoryState inventoryState;
    //是否是胜利的结算
    public bool isWinReport = true;

    public delegate void OnButtonDelegate();

    /// <summary>
    /// 界面物品栏与货币状态
    /// </summary>
    protected class InventoryState
    {
        /// <summary>
        /// Values copied from Inventory.mainInstance, plus cloned team and supporter attributes, so
        /// the screen shows a fixed state.
        /// </summary>
        public string playerName;
        public int fame;
        public int rank;
        public int kingLevel;
        public int exp;
        public int cash;
        public int goldcoin;
        public int battleEnergy;
        public int versusEnergy;
        public IEnumerable<CharAttrib> charAttribArray;
        public SupporterAttrib supporterAttrib;
    }
    /// <summary>
    /// 操作对话框的处理项
    /// </summary>
    public class DialogHandle
    {
        /// <summary>
        /// Handle kept by callers to reopen, close or check a pop-up. dialogClosed turns true only
        /// when closeDialog removes it from the stack.
        /// </summary>
        internal int dialogType;
        /// <summary>
        /// 这个对话框是否已被关闭
        /// </summary>
        public bool dialogClosed = false;
        internal string contentText;
        internal OnButtonDelegate confirmCallback;
        internal OnButtonDelegate denyCallback;
    }
    //****************************

    //============================
    private IEnumerable<SupporterAttrib> enumTeamSupporter()
    {
        // Yields the supporter once if set, otherwise nothing, so callers can loop over it like a
        // team list.
        if(supporterAttrib != null) yield return supporterAttrib;
    }

    //====================================
    void Start()
    {
        //自动绘制GUI的设置关闭，所有GUI绘制都通过调用GUI的方法直接绘制
		this.useGUILayout = false;
    }
    /// <summary>
    /// Hides the back button and blocks the buy-VIP prompt when false. init sets it from
    /// backButtonOn.
    /// </summary>
    public bool showBackButton=true;
    //做战斗结算的初始化，有哪个显示界面
    public void init(bool isWin, IEnumerable<CharAttrib> charAttribs, SupporterAttrib teamSupporter,
                    int fame, int exp, int cash, bool backButtonOn, OnButtonDelegate funcBackButton){
        //在 BattleMain里如果已有界面init完成则不必再次调用Init
        isInited = true;

        // Stores the outcome and reward deltas OnGUI displays. isInited was set first, so OnEnable
        // and OnDisable leave this data alone afterwards.
        isWinReport = isWin;
        fameToAdd = fame;
        expToAdd = exp;
        cashToAdd = cash;

        // The enumerable is kept as given and enumerated again later by updateInventoryState, so
        // it must give the same members in the same order each time.
        charAttribArray = charAttribs;
        if (charAttribs != null)
        {
            // Records each member's level now. A later updateInventoryState that clones raised
            // levels makes drawCharCards flash the level-up banner for that member.
            List<int> lvList = new List<int>();
            foreach (CharAttrib ca in charAttribArray)
            {
                lvList.Add(ca.level);
            }
            charAttribBeforeLevels = lvList.ToArray();
            // One zeroed start time per member, meaning no flash has begun yet.
            charLvUpStartTime = new float[charAttribBeforeLevels.Length];
        }
        else
        {
            // With no team, the level array is cleared. charLvUpStartTime keeps whatever it held,
            // and drawCharCards will not reach it because the cloned team list is null.
            charAttribBeforeLevels = null;
        }
        supporterAttrib = teamSupporter;

        //基本宝箱在初始化中设置为关闭
        baseBox.rouletteOn = false;
        // Clears spin and reward flags so OnGUI shows empty chests until a roulette starts. Item
        // lists and received items stay as they were.
        baseBox.hasRewardItem = false;

        vipBox.rouletteOn = false;
        vipBox.hasRewardItem = false;

        // The back-button callback also runs after any lose-advice action, through
        // onLoseAdviceAction.
        showBackButton = backButtonOn;
        backButtonCallback = funcBackButton;

        //付费宝箱在初始化中设置为关闭
        paidBox.showOpenButton = false;
        // The paid chest's open button stays hidden until the ShowPaidBox setter turns it on.
        paidBox.rouletteOn = false;
        paidBox.hasRewardItem = false;

        // Takes the display snapshot from the current inventory and the team just stored. Because
        // levels were recorded first, the snapshot starts equal to them.
        updateInventoryState();
        // Drops any pop-ups left from a previous battle without setting their handles'
        // dialogClosed flags.
        dialogStack.Clear();
    }

    /// <summary>
    /// Fallback setup when init was not called: builds the team from BattleMain.findInstance's
    /// units, then loads text resources and resets mouse tracking.
    /// </summary>
    void OnEnable()
    {
        //在 BattleMain里调用Init会更加好
        if (!isInited)
        {
            if (Inventory.mainInstance != null)
            {
            }

            BattleMain bm = BattleMain.findInstance;
            if (bm != null)
            {
                //队伍的初始化从战斗场景获取
                CharAttrib[] ca = new CharAttrib[bm.TeamUnits.Count];
                // Each unit must carry a CharAttribCPN component. Its attributes are used
                // directly, and the before-levels are read at this moment.
                charAttribBeforeLevels = new int[bm.TeamUnits.Count];
                int i = 0;
                foreach (Unit u in bm.TeamUnits)
                {
                    ca[i] = u.GetComponent<CharAttribCPN>().charAttrib;
                    charAttribBeforeLevels[i] = ca[i].level;
                    i++;
                }
                charAttribArray = ca;
                // Start times are sized to the team and zeroed, matching the rule that 0 means no
                // flash yet.
                charLvUpStartTime = new float[charAttribBeforeLevels.Length];
                supporterAttrib = bm.TeamSupporter;
            }

            // Runs only in the fallback path. After init, the snapshot taken there is kept.
            updateInventoryState();
        }

        // Text comes from BattleMain's shared instance and is fetched only once. Later enables
        // keep the first instance.
        if (textResInstance == null)
        {
            textResInstance = BattleMain.textResInstance;
        }

        // Forgets any button held before the screen was enabled, so a stale press can't drive
        // scroll drags.
        lastMouseDownButtonFlag = 0;
    }
    //=============================
    void OnDisable()
    {
        // Only data that OnEnable derived from the battle is cleared. Data given through init
        // survives disabling and re-enabling.
        if (!isInited)
        {
            charAttribArray = null;
            charAttribBeforeLevels = null;
            charLvUpStartTime = null;
        }
    }
    //开始基本宝箱的滚动方法
    [ContextMenu("startBaseRoulette")]
    public void startBaseRoulette(){
        // Parameterless form so the spin can be started from the inspector's context menu. It
        // passes no close callback.
        startBaseRoulette(null);
    }
    //开始基本宝箱的滚动方法
    public void startBaseRoulette(OnButtonDelegate closeDialogCallback){
        // The item list is filled only when empty: the first-clear random rewards if the current
        // stage has not been cleared yet, otherwise the replay rewards. A list already set through
        // BaseRouletteItemList wins.
        if(baseBox.rouletteItemList == null){
            if(Inventory.mainInstance != null
                && Inventory.mainInstance.battleStageInfo != null)
            {
                if (!Inventory.mainInstance.isStageCleared(Inventory.mainInstance.battleStageInfo.stageId)) {
                    baseBox.rouletteItemList = Inventory.mainInstance.battleStageInfo.rewardRandomItems;
                }
                else {
                    baseBox.rouletteItemList = Inventory.mainInstance.battleStageInfo.replayRewardRandomItems;
                }
            }
        }
        // While rouletteOn is true, OnGUI and drawChestBoxDialog flash entries from the list, so
        // the list must be non-null by the time this screen draws.
        baseBox.rouletteOn = true;
        // Reuses the chest's handle if it is still open and moves it to the top of the stack. The
        // chest's onRouletteDialogOk runs when the OK button in the finished pop-up is pressed.
        baseBox.dialogHandle = openDialog(baseBox.dialogHandle,
            DIALOGTYPE_BASE_ROULETTE, null, baseBox.onRouletteDialogOk);
        baseBox.closeDialogCallback = closeDialogCallback;
        // Unscaled real time, so the spin timing and flashing keep going even if Time.timeScale is
        // 0.
        baseBox.rouletteStartTime = Time.realtimeSinceStartup;
        // Captures the current global seed. Each flash step reseeds from this value plus the step
        // count, so every redraw within one step repeats the same random draws.
        baseBox.rouletteRandomSeed = Random.seed;
        // The start clip is assigned even with sound off, so stop…Roulette's Stop affects the same
        // source either way.
        this.audio.clip = rouletteStartSound;
        if(GameConfig.EnableSoundEffect){
            this.audio.Play();
        }
    }

    /// <summary>
    /// Same flow as the base chest, but the state, dialog type and VIP flag in drawChestBoxDialog
    /// differ. The VIP chest draws from the same stage reward lists as the base chest.
    /// </summary>
    public void startVIPRoulette(OnButtonDelegate closeDialogCallback)
    {
        if (vipBox.rouletteItemList == null)
        {
            if (Inventory.mainInstance != null
                && Inventory.mainInstance.battleStageInfo != null)
            {
                if (!Inventory.mainInstance.isStageCleared(Inventory.mainInstance.battleStageInfo.stageId))
                {
                    vipBox.rouletteItemList = Inventory.mainInstance.battleStageInfo.rewardRandomItems;
                }
                else
                {
                    vipBox.rouletteItemList = Inventory.mainInstance.battleStageInfo.replayRewardRandomItems;
                }
            }
        }
        vipBox.rouletteOn = true;
        vipBox.dialogHandle = openDialog(vipBox.dialogHandle,
            DIALOGTYPE_VIP_ROULETTE, null, vipBox.onRouletteDialogOk);
        vipBox.closeDialogCallback = closeDialogCallback;
        vipBox.rouletteStartTime = Time.realtimeSinceStartup;
        vipBox.rouletteRandomSeed = Random.seed;
        this.audio.clip = rouletteStartSound;
        if (GameConfig.EnableSoundEffect)
        {
            this.audio.Play();
        }
    }

    //结束基本宝箱滚动物品的
    public void stopBaseRoulette(){
        // Ends flashing, so the chest shows its received item next frame if one has been set. It
        // halts the looping start clip and plays the stop clip over it.
        baseBox.rouletteOn = false;
        this.audio.Stop();
        if(GameConfig.EnableSoundEffect){
            this.audio.PlayOneShot(rouletteStopSound);
        }
    }

    /// <summary>
    /// VIP counterpart of stopBaseRoulette. It shares the same audio source, so stopping one chest
    /// also silences another chest's start clip.
    /// </summary>
    public void stopVIPRoulette()
    {
        vipBox.rouletteOn = false;
        this.audio.Stop();
        if (GameConfig.EnableSoundEffect)
        {
            this.audio.PlayOneShot(rouletteStopSound);
        }
    }

    //
    public bool isBaseRouletteTimeup() {
        // Polled by the caller to know when to stop the spin. It is true only while rolling and at
        // least ROULETTE_TIME (1 s) has passed, for example 1.02 s after start.
        return baseBox.rouletteOn && Time.realtimeSinceStartup - baseBox.rouletteStartTime >= ROULETTE_TIME;
    }

    public bool isVIPRouletteTimeup()
    {
        return vipBox.rouletteOn && Time.realtimeSinceStartup - vipBox.rouletteStartTime >= ROULETTE_TIME;
    }
    //************************************************
    //绘制的方法
    #region GUI绘制相关
    public void setRewardItem(RewardItemRec rewardItem, int itemQty) {
        // Lazily creates the received-item holder and fills it from a reward record and count.
        // hasRewardItem then makes OnGUI and the pop-up show it.
        if(baseBox.itemReceived == null){
            baseBox.itemReceived = new RewardItemReceived();
        }
        baseBox.itemReceived.sourceRec = rewardItem;
        baseBox.itemReceived.rewardItemQty = itemQty;
        baseBox.hasRewardItem = true;
    }

    /// <summary>
    /// VIP counterpart of setRewardItem. The holder is reused when it already exists, so earlier
    /// fields not set here stay on it.
    /// </summary>
    public void setVIPRewardItem(RewardItemRec rewardItem, int itemQty)
    {
        if (vipBox.itemReceived == null)
        {
            vipBox.itemReceived = new RewardItemReceived();
        }
        vipBox.itemReceived.sourceRec = rewardItem;
        vipBox.itemReceived.rewardItemQty = itemQty;
        vipBox.hasRewardItem = true;
    }
    
    /// <summary>
    /// Overrides the stage-derived list. If set before startBaseRoulette, that list is used for the
    /// spin.
    /// </summary>
    public RewardItemRec[] BaseRouletteItemList {
        get { return baseBox.rouletteItemList; }
        set { baseBox.rouletteItemList = value; }
    }

    public RewardItemRec[] VIPRouletteItemList
    {
        get { return vipBox.rouletteItemList; }
        set { vipBox.rouletteItemList = value; }
    }
    /// <summary>
    /// Replaces the whole received-item object, including any item, character or supporter data
    /// that startCardViewDialog prefers over the bare record.
    /// </summary>
    public void setRewardItemReceived(RewardItemReceived rewardItem) {
        baseBox.itemReceived = rewardItem;
        baseBox.hasRewardItem = true;
    }

    /// <summary>
    /// Removes the chest pop-up and forgets its handle, so the next start opens a fresh handle.
    /// </summary>
    public void closeBaseRouletteDialog()
    {
        closeDialog(baseBox.dialogHandle);
        baseBox.dialogHandle = null;
    }

    public void setVIPItemReceived(RewardItemReceived rewardItem)
    {
        vipBox.itemReceived = rewardItem;
        vipBox.hasRewardItem = true;
    }
    /// <summary>
    /// Closing the VIP pop-up also lets OnGUI draw the VIP chest cell again, since the cell is
    /// hidden while the chest's dialog is on.
    /// </summary>
    public void closeVIPRouletteDialog()
    {
        closeDialog(vipBox.dialogHandle);
        vipBox.dialogHandle = null;
    }

    /// <summary>
    /// Items that can come out of the paid chest. The spin flashes them, and the confirmation
    /// dialog lists all of them in its grid.
    /// </summary>
    public RewardItemRec[] PaidBoxRouletteItemList {
        get { return paidBox.rouletteItemList; }
        set { paidBox.rouletteItemList = value; }
    }
    
    /// <summary>
    /// Shows or hides the paid chest's open button. The button also needs a non-empty item list
    /// before OnGUI draws it.
    /// </summary>
    public bool ShowPaidBox{
        get { return paidBox.showOpenButton; }
        set { paidBox.showOpenButton = value; }
    }

    //开启付费箱子的滚动
    [ContextMenu("startPaidBoxRoulette")]
    public void startPaidBoxRoulette(){
        // Inspector context-menu entry that passes no close callback.
        startPaidBoxRoulette(null);
    }
    //开启付费箱子的滚动
    public void startPaidBoxRoulette(OnButtonDelegate closeDialogCallback){
        // The paid chest only ever falls back to the stage's paid-box list, whether or not the
        // stage was cleared before.
        if(paidBox.rouletteItemList == null){
            if(Inventory.mainInstance != null
                && Inventory.mainInstance.battleStageInfo != null)
            {
                // Stays null if there is no inventory or stage info, and OnGUI's rolling branch
                // then reads it.
                paidBox.rouletteItemList = Inventory.mainInstance.battleStageInfo.paidBoxRandomItems;
            }
        }
        paidBox.rouletteOn = true;
        paidBox.dialogHandle = openDialog(paidBox.dialogHandle,
            DIALOGTYPE_PAID_ROULETTE, null, paidBox.onRouletteDialogOk);
        paidBox.closeDialogCallback = closeDialogCallback;
        paidBox.rouletteStartTime = Time.realtimeSinceStartup;
        paidBox.rouletteRandomSeed = Random.seed;
        this.audio.clip = rouletteStartSound;
        if(GameConfig.EnableSoundEffect){
            this.audio.Play();
        }
    }
    //结束付费宝箱滚动物品的
    public void stopPaidBoxRoulette(){
        // After this, OnGUI's paid-chest branch switches from flashing to showing the received
        // item, once one has been set.
        paidBox.rouletteOn = false;
        this.audio.Stop();
        if(GameConfig.EnableSoundEffect){
            this.audio.PlayOneShot(rouletteStopSound);
        }
    }
    //
    public bool isPaidBoxRouletteTimeup() {
        // Same 1 s rule as the other chests, measured from startPaidBoxRoulette's real-time stamp.
        return paidBox.rouletteOn && Time.realtimeSinceStartup - paidBox.rouletteStartTime >= ROULETTE_TIME;
    }
    /// <summary>
    /// Marks the paid chest as holding a reward. OnGUI shows it only when the button is hidden and
    /// no spin is running.
    /// </summary>
    public void setPaidBoxRewardItemReceived(RewardItemReceived rewardItem) {
        paidBox.itemReceived = rewardItem;
        paidBox.hasRewardItem = true;
    }

    /// <summary>
    /// Either cost may be zero. Each one is drawn and checked against the player's money only when
    /// it is greater than zero.
    /// </summary>
    public void setPaidBoxCost(int paidBoxCash, int paidBoxGoldCoin) {
        paidBox.costCash = paidBoxCash;
        paidBox.costGoldCoin = paidBoxGoldCoin;
    }

    /// <summary>
    /// Closes the paid chest's pop-up through the stack and forgets the handle.
    /// </summary>
    public void closePaidRouletteDialog()
    {
        closeDialog(paidBox.dialogHandle);
        paidBox.dialogHandle = null;
    }

    /// <summary>
    /// Called by Unity several times per frame, for layout, input and repaint. Each pass draws in a
    /// fixed order: letterbox, background, inventory, reward deltas, team cards, the three chests,
    /// the back button and finally the top pop-up. Mouse tracking is updated at both ends of each
    /// pass.
    /// </summary>
    void OnGUI() {
    	beginFixMouseDrag();
    	
        // The original matrix is restored at the end, so other OnGUI scripts are not affected by
        // this screen's scaling.
        Matrix4x4 origGuiMatrix = GUI.matrix;
        Vector3 guiScale = Vector3.one;
        Vector3 guiOffset = Vector3.zero;
       
        // Cross-multiplied aspect test. It is true when the screen is relatively taller than 3:2:
        // 960x720 gives 691200 ≥ 614400, so the layout fits the width with scale 1 and 40 px bars
        // above and below.
        if (Screen.height * BASE_GUI_WIDTH >= Screen.width * BASE_GUI_HEIGHT) {
            guiScale.x = guiScale.y = (float)Screen.width / BASE_GUI_WIDTH;
            guiOffset.y = (Screen.height - BASE_GUI_HEIGHT * guiScale.y) / 2;
            GUI.DrawTexture(new Rect(0,0,Screen.width, Mathf.CeilToInt(guiOffset.y)), fillBlackTex);
            GUI.DrawTexture(new Rect(0,Screen.height - guiOffset.y,Screen.width, guiOffset.y), fillBlackTex);
        }
        else {
            // Wider screens fit the height. For 1136x640, the scale is 640/640 = 1 and the offset
            // is (1136 − 960)/2 = 88, giving 88 px black bars left and right.
            guiScale.y = guiScale.x = (float)Screen.height / BASE_GUI_HEIGHT;
            guiOffset.x = (Screen.width - BASE_GUI_WIDTH * guiScale.x) / 2;
            GUI.DrawTexture(new Rect(0,0,Mathf.CeilToInt(guiOffset.x), Screen.height), fillBlackTex);
            GUI.DrawTexture(new Rect(Screen.width - guiOffset.x,0,guiOffset.x, Screen.height), fillBlackTex);
        }
        // All later layout rects are in 960x640 units and go through this offset-then-scale
        // matrix.
        GUI.matrix = Matrix4x4.TRS(guiOffset,Quaternion.identity,guiScale);

        Color origColor = GUI.color;
        // Color.gray halves RGB, so everything drawn under an open pop-up is darkened. The
        // original color is restored before drawDialogs.
        if (isDialogOpen()) {
            GUI.color = origColor * Color.gray;
        }
        // 画纯色背景图遮住游戏界面之外的背景。背景图需要绘制在一个不被缩放的区域上
        Color tmpColor = GUI.color;
        // The background must cover the whole physical screen, bars included, so it is drawn with
        // the identity matrix and the scaled matrix is put back after.
        Matrix4x4 tmpMatrix = GUI.matrix;
        GUI.matrix = Matrix4x4.identity;

        Rect rect = bgRect;
        rect.y = rect.x = 0;
        rect.width = Screen.width;
        rect.height = Screen.height;
        GUI.DrawTexture(rect,bgTex);
        rect = upLineRect;
        rect.x = 0;
        rect.width = Screen.width;
        GUI.DrawTexture(rect,upLineTex);
        GUI.matrix = tmpMatrix;
        //绘制物品栏与货币显示
        drawInventoryMain(inventoryState);
        //绘制奖励
        GUI.DrawTexture(bonusBgRect,bonusBgTex);
        // BattleMain.findInstance must exist while this screen draws. Positive deltas turn red in
        // VIP rounds, and zero or negative ones keep the normal color.
        if(BattleMain.findInstance.isVipInRound && fameToAdd > 0)
        {
            GUI.color = Color.red;
            fontSmallNum.drawString(fameToAddRect, fameToAdd.ToString(toAddNumFormat), 1, 1, TextAnchor.MiddleRight);
            GUI.color = tmpColor;
        }
        else
        {
            fontSmallNum.drawString(fameToAddRect, fameToAdd.ToString(toAddNumFormat), 1, 1, TextAnchor.MiddleRight);
        }

        if (BattleMain.findInstance.isVipInRound && expToAdd > 0)
        {
            GUI.color = Color.red;
            fontSmallNum.drawString(expToAddRect, expToAdd.ToString(toAddNumFormat), 1, 1, TextAnchor.MiddleRight);
            GUI.color = tmpColor;
        }
        else
        {
            fontSmallNum.drawString(expToAddRect, expToAdd.ToString(toAddNumFormat), 1, 1, TextAnchor.MiddleRight);
        }
        if (BattleMain.findInstance.isVipInRound && cashToAdd > 0)
        {
            GUI.color = Color.red;
            fontSmallNum.drawString(cashToAddRect, cashToAdd.ToString(toAddNumFormat), 1, 1, TextAnchor.MiddleRight);
            GUI.color = tmpColor;
        }
        else
        {
            fontSmallNum.drawString(cashToAddRect, cashToAdd.ToString(toAddNumFormat), 1, 1, TextAnchor.MiddleRight);
        }
        //显示队伍内容
        drawCharCards();

        //绘制基本宝箱
        GUI.DrawTexture(itemReceivedBgRect, itemReceivedBgTex);
        // if玩家获得了宝箱，else如果玩家没有获得宝箱（可能战斗还没有结束，战斗结束都应该会获得宝箱）就显示一个没有宝箱的绘制按钮
        if(baseBox.enabled){
            // Hides the cell while this chest's pop-up is open, so the flashing item isn't drawn
            // twice.
            if(!baseBox.dialogOn){// 滚动或获得物品界面如果开启，就不再重复显示这个物品
                GUI.DrawTexture(itemReceivedRect, itemReceivedTex);
                // The Length check keeps the modulo below from dividing by zero. The list itself
                // must not be null while rolling.
                if(baseBox.rouletteOn && baseBox.rouletteItemList.Length > 0){
                    // The global seed is saved here and restored after the draw, so the reseeding
                    // below doesn't disturb random numbers used elsewhere.
                    int randomSeed = Random.seed;	// 当前的随机数种子
                    // Counts 0.1 s steps since the spin started: at 0.35 s the count is 3, so
                    // entry 3 % Length is shown.
                    int rouletteSwitchCount = Mathf.FloorToInt(
                        (Time.realtimeSinceStartup - baseBox.rouletteStartTime) * ROULETTE_FLASH_FREQ);
                    // The same seed for the whole step means repeated OnGUI passes within one 0.1
                    // s step draw the same random values.
                    Random.seed = baseBox.rouletteRandomSeed + rouletteSwitchCount;
                    Random.Range(0,10);	// 获得值前拿到几个一样的随机数来摆设
                    Random.Range(0,10);	// 获得值前拿到几个一样的随机数来摆设
                    // Fades in from black: 0.5 s into a 1 s spin gives alpha 0.5, which scales RGB
                    // to half. It clamps at 1 once the spin time has passed.
                    float alpha = Mathf.Clamp((Time.realtimeSinceStartup - baseBox.rouletteStartTime) / ROULETTE_TIME,0,1);	// alpha值
                    GUI.color = tmpColor * new Color(alpha,alpha,alpha,1);
                    // Quantity comes from the entry's qtyRandom, drawn right after the reseed and
                    // the two discarded draws.
                    drawRewardItem(itemReceivedRect, 
                        baseBox.rouletteItemList[rouletteSwitchCount % baseBox.rouletteItemList.Length],
                        baseBox.rouletteItemList[rouletteSwitchCount
                                                 % baseBox.rouletteItemList.Length].qtyRandom());
                    GUI.color = tmpColor;
                    // Puts back the seed saved above.
                    Random.seed = randomSeed;
                }else if(baseBox.hasRewardItem){// else如果获得的物品的话直接显示得到的这个物品
                    // Once a reward is set and the spin is off, the cell shows the received item.
                    // The transparent button over it opens the card preview, but only while no
                    // other pop-up is open.
                    drawRewardItem(itemReceivedRect, baseBox.rewardItem, baseBox.rewardItemQty);
                    if (!isDialogOpen() && GUI.Button(itemReceivedRect, string.Empty, transparentStyle))
                    {
                        startCardViewDialog(baseBox.itemReceived);
                    }
                }
            }
        }
        else
        {
            if (GUI.Button(itemReceivedBoxRect, string.Empty, buyVipStyle))
            {
            }
        }

        // The VIP cell background is drawn whether or not the VIP chest is enabled.
        GUI.DrawTexture(vipReceivedBgRect, vipBgTex);
        //绘制VIP宝箱
        if (vipBox.enabled)
        {
            if (!vipBox.dialogOn)
            {// 滚动或获得物品界面如果开启，就不再重复显示这个物品
                GUI.DrawTexture(vipReceivedRect, itemReceivedTex);
                // Same step counting, reseeding and fade as the base chest, applied to vipBox and
                // its own start time and seed.
                if (vipBox.rouletteOn && vipBox.rouletteItemList.Length > 0)
                {
                    int randomSeed = Random.seed;	// 当前的随机数种子
                    int rouletteSwitchCount = Mathf.FloorToInt(
                        (Time.realtimeSinceStartup - vipBox.rouletteStartTime) * ROULETTE_FLASH_FREQ);
                    Random.seed = vipBox.rouletteRandomSeed + rouletteSwitchCount;
                    Random.Range(0, 10);	// 获得值前拿到几个一样的随机数来摆设
                    Random.Range(0, 10);	// 获得值前拿到几个一样的随机数来摆设
                    float alpha = Mathf.Clamp((Time.realtimeSinceStartup - vipBox.rouletteStartTime) / ROULETTE_TIME, 0, 1);	// alpha值
                    GUI.color = tmpColor * new Color(alpha, alpha, alpha, 1);
                    drawRewardItem(vipReceivedRect,
                        vipBox.rouletteItemList[rouletteSwitchCount % vipBox.rouletteItemList.Length],
                        vipBox.rouletteItemList[rouletteSwitchCount
                                                 % vipBox.rouletteItemList.Length].qtyRandom());
                    GUI.color = tmpColor;
                    Random.seed = randomSeed;
                }
                else if (vipBox.hasRewardItem)
                {// else如果获得的物品的话直接显示得到的这个物品
                    drawRewardItem(vipReceivedRect, vipBox.rewardItem, vipBox.rewardItemQty);
                    // The card preview is reachable only when nothing else is open, keeping a
                    // single pop-up on top.
                    if (!isDialogOpen() && GUI.Button(vipReceivedRect, string.Empty, transparentStyle))
                    {
                        startCardViewDialog(vipBox.itemReceived);
                    }
                }
            }
        }
        else
        {
            // A disabled VIP chest becomes a purchase button.
            if (GUI.Button(buyVipBoxRect, string.Empty, buyVipStyle))
            {
                // The purchase prompt opens only after a win, when no pop-up is open, when the
                // round was not already a VIP round and when the back button is shown.
                if (isWinReport && !isDialogOpen() && !(BattleMain.findInstance.isVipInRound) && showBackButton)
                {
                    Debug.Log("click");
                    // The "vip" text is stored on the handle, but the BUY_VIP case in drawDialog
                    // draws only its picture and buttons. Confirming runs onVipDialogOk, and
                    // denying only closes.
                    vipBoxDialog = openDialog(null, DIALOGTYPE_BUY_VIP, "vip", onVipDialogOk, null);
                }
            }
        }

        //绘制付费箱子
        if(paidBox.enabled){
            // Frame and cost labels are drawn whenever the paid chest is enabled, regardless of
            // which of the three button states follows.
            GUI.Label(itemGroupBgRect,string.Empty,itemGroupBgFrame);
            // Copy of the group rect that moves right after each drawn cost, so a single gold-coin
            // cost takes the first slot.
            Rect tmpRect = paidBoxCostGroupRect;
            if(paidBox.costCash > 0){
                GUI.BeginGroup(tmpRect);
                GUI.DrawTexture(paidBoxCashIconRect,cashIconTex);
                GUI.Box(paidBoxCashValueRect,paidBox.costCash.ToString(),moneyStyle);
                tmpRect.x += tmpRect.width;
                GUI.EndGroup();
            }
            if(paidBox.costGoldCoin > 0){
                GUI.BeginGroup(tmpRect);
                GUI.DrawTexture(paidBoxGoldCoinIconRect,goldCoinIconTex);
                GUI.Box(paidBoxGoldCoinValueRect,paidBox.costGoldCoin.ToString(),moneyStyle);
                tmpRect.x += tmpRect.width;
                GUI.EndGroup();
            }
            // State 1: the open button is clickable. State 2: the spin shows a pressed button with
            // flashing items. State 3: a pressed button with the received item. The open button
            // needs a non-null, non-empty item list.
            if(paidBox.showOpenButton && paidBox.rouletteItemList.Length > 0){
                // GUI.Button runs first so IMGUI still handles the click, and the && then ignores
                // it while a pop-up is open.
                if(GUI.Button(payItemButtonRect,string.Empty,payItemButtonStyle)
                    && !isDialogOpen())
                {
                    // Checked in order: no inventory or a full bag shows a message, then
                    // insufficient money shows a message, and only after both pass does the
                    // confirmation dialog open.
                    if(Inventory.mainInstance == null || Inventory.mainInstance.isInvBagSizeFull(1))
                    {
                        // Type 1 is below DIALOGTYPE_MIN and has no drawDialog case, so
                        // dialogMenu.drawGUI draws it as a plain message. Its result closes it
                        // with no callback.
                        openDialog(null,1,
                            textResInstance.defLang[POPUP_NAME_GROUP_ID][64], null);
                    }
                    else if((paidBox.costCash > 0 && Inventory.mainInstance.cash < paidBox.costCash)
                        || (paidBox.costGoldCoin > 0 && Inventory.mainInstance.goldcoin < paidBox.costGoldCoin))
                    {
                        //现金或者金币金额不足
                        openDialog(null,1,
                            textResInstance.defLang[EXTRA_NAME_GROUP_ID][8], null);
                    }
                    else{
                        // Opening with DIALOGTYPE_CONFIRM_PAID_BOX resets the grid scroll, clears
                        // the selection and shows the card back. Confirming calls
                        // paidBoxButtonCallback, and denying just closes.
                        openDialog(null,DIALOGTYPE_CONFIRM_PAID_BOX,
                            textResInstance.defLang[EXTRA_NAME_GROUP_ID][7], paidBoxButtonCallback, null);
                    }
                }
                // While a pop-up is up, the button is drawn during Repaint only as a plain image
                // in its normal state, without taking input.
                if(isDialogOpen() && Event.current.type == EventType.Repaint){
                    payItemButtonStyle.Draw(payItemButtonRect,string.Empty,
                        false, false, false, false); //绘制按钮背景，但不接受鼠标点击
                }
            }
            else if(paidBox.rouletteOn){
                // Drawn as hovered and active, so the button looks pressed for the whole spin.
                if(Event.current.type == EventType.Repaint){
                    payItemButtonStyle.Draw(payItemButtonRect,string.Empty,
                        true, true, false, false);//绘制按钮背景，但不接受鼠标点击
                }
                // Same 0.1 s step, reseeding and fade as the other chests, using the paid chest's
                // own start time and seed.
                if(!paidBox.dialogOn){// 如果还没有弹出获得物品的对话框，就绘制箱子滚动的纹理
                    GUI.DrawTexture(paidBoxItemReceivedRect, itemReceivedTex);
                    int randomSeed = Random.seed;	// 当前的随机数种子
                    int rouletteSwitchCount = Mathf.FloorToInt(
                        (Time.realtimeSinceStartup - paidBox.rouletteStartTime) * ROULETTE_FLASH_FREQ);
                    Random.seed = paidBox.rouletteRandomSeed + rouletteSwitchCount;
                    Random.Range(0,10);	// 获得值前拿到几个一样的随机数来摆设
                    Random.Range(0,10);	// 获得值前拿到几个一样的随机数来摆设
                    float alpha = Mathf.Clamp((Time.realtimeSinceStartup - paidBox.rouletteStartTime) / ROULETTE_TIME,0,1);	// alpha值
                    GUI.color = tmpColor * new Color(alpha,alpha,alpha,1);
                    drawRewardItem(paidBoxItemReceivedRect, 
                        paidBox.rouletteItemList[rouletteSwitchCount % paidBox.rouletteItemList.Length],
                        paidBox.rouletteItemList[rouletteSwitchCount
                                                 % paidBox.rouletteItemList.Length].qtyRandom());
                    GUI.color = tmpColor;
                    Random.seed = randomSeed;
                }
            }else if(paidBox.hasRewardItem){
                // After the spin, the button keeps its pressed look. The received item can be
                // clicked for a preview once its pop-up has closed.
                if(Event.current.type == EventType.Repaint){
                    payItemButtonStyle.Draw(payItemButtonRect,string.Empty,true, true, false, false);//绘制按钮背景，但不接受鼠标点击
                }
                // 如果还没有弹出获得物品的对话框，就绘制箱子的纹理和箱子中获得的物品
                if(!paidBox.dialogOn){
                    GUI.DrawTexture(paidBoxItemReceivedRect, itemReceivedTex);
                    drawRewardItem(paidBoxItemReceivedRect,paidBox.rewardItem,
                        paidBox.rewardItemQty);
                    if(!isDialogOpen() && GUI.Button(paidBoxItemReceivedRect, string.Empty, transparentStyle))
                    {
                        startCardViewDialog(paidBox.itemReceived);
                    }
                }
            }
        }

        // When a pop-up is open, the button is drawn as a static image during Repaint so it can't
        // be clicked.
        if (showBackButton) {
            //绘制返回按钮
            if(!isDialogOpen()){
                Color tmpBackColor = GUI.color;
                // Blinks on a 0.8 s cycle: at 3.3 s, 3.3 % 0.8 = 0.1 ≤ 0.4 gives white, and at 3.7
                // s the remainder is 0.5, giving the gray tint.
                GUI.color = 
                    Time.realtimeSinceStartup % (0.8f) <= 0.4f 
                        ? Color.white : backButtonBColor;
                GUI.DrawTexture(backButtonRect, backButtonTex);
                GUI.color = tmpBackColor;
                // Leaves the blinking texture as the only visible image, while the invisible style
                // button on the same rect takes the click.
                backButtonStyle.normal.background = null;
                if (GUI.Button(backButtonRect, string.Empty, backButtonStyle)
                    && backButtonCallback != null) {
                    backButtonCallback();
                }
            }else if(Event.current.type == EventType.Repaint){
                // Static draw of the style with every interaction state off.
                backButtonStyle.Draw(backButtonRect, false, false, false, false);
            }
		}
        // 画绘制外部对话框。
        GUI.color = origColor;
        // Drawn after GUI.color is restored, so pop-ups appear at full brightness over the
        // darkened screen.
        if (isDialogOpen()) {
            drawDialogs();
        }
        GUI.matrix = origGuiMatrix;
        // Must run last, because it reads the event after all controls have handled it, to track
        // the left button.
        endFixMouseDrag();
    }
    
    /// <summary>
    /// Rebuilds missing drag movement. A left-button MouseDrag that arrives with zero delta while
    /// the button is held gets a delta equal to the pointer's GUI position minus the last recorded
    /// position. The last recorded position is a screen point converted back into the current GUI
    /// space.
    /// </summary>
    protected void beginFixMouseDrag(){
    	beginEventType = Event.current.type;
    	if(Event.current.type == EventType.MouseDrag){
    		if(Event.current.delta.x == 0){
    			if(Event.current.delta.y == 0 && Event.current.button == 0 && lastMouseDownButtonFlag != 0){
    				Event.current.delta = Event.current.mousePosition - GUIUtility.ScreenToGUIPoint(lastMouseDownScreenPos);
    			}
    		}
    	}
    }
    /// <summary>
    /// Records the left button's screen position after each MouseDown or MouseDrag, and the press's
    /// start point only on the first such event. MouseUp clears the held bit. Using the captured
    /// beginEventType keeps this working after a control has marked the event used.
    /// </summary>
    protected void endFixMouseDrag(){
    	if((beginEventType == EventType.MouseDown || beginEventType == EventType.MouseDrag)
    		&& Event.current.button == 0){
    		// Stored in screen space, so it stays valid even though GUI.matrix and groups change
    		// between passes.
    		lastMouseDownScreenPos = GUIUtility.GUIToScreenPoint(Event.current.mousePosition);
    		// Only the first event of a press sets the start point. Later drags keep it, so the
    		// grid scroll test uses where the press began.
    		if((lastMouseDownButtonFlag & 0x01) == 0){
    			startMouseDownScreenPos = lastMouseDownScreenPos;
    		}
    		lastMouseDownButtonFlag |= 0x01;
    	}else if(beginEventType == EventType.MouseUp){
    		if(Event.current.button == 0){
    			// Clears only the left-button bit.
    			lastMouseDownButtonFlag &= ~0x01;
    		}
    	}
    }
    
    /// <summary>
    /// Same rebuilt delta as beginFixMouseDrag, but returned instead of written into the event. It
    /// falls back to the real delta when that is non-zero or no left-button press is tracked.
    /// </summary>
    protected Vector2 getFixMouseDrag(){
    	if(beginEventType == EventType.MouseDrag && lastMouseDownButtonFlag != 0){
    		if(Event.current.delta.x == 0){
    			if(Event.current.delta.y == 0){
    				return Event.current.mousePosition - GUIUtility.ScreenToGUIPoint(lastMouseDownScreenPos);
    			}
    		}
    	}
    	return Event.current.delta;
    }
    
    /// <summary>
    /// Available from the context menu so the snapshot can be refreshed while testing.
    /// </summary>
    [ContextMenu("updateInventoryState")]
    public void updateInventoryState(){
        // The holder is created on the first call even without an inventory, so drawInventoryMain
        // always has an object, though its fields stay at defaults until an inventory exists.
        if (inventoryState == null) {
            inventoryState = new InventoryState();
        }
        // With no Inventory.mainInstance, the previous snapshot is left untouched.
        if (Inventory.mainInstance != null) {
            inventoryState.playerName = Inventory.mainInstance.playerName;
            inventoryState.fame = Inventory.mainInstance.fame;
            inventoryState.rank = Inventory.mainInstance.rank;
            inventoryState.kingLevel = Inventory.mainInstance.kingLevel;
            inventoryState.exp = Inventory.mainInstance.exp;
            inventoryState.cash = Inventory.mainInstance.cash;
            inventoryState.goldcoin = Inventory.mainInstance.goldcoin;
            inventoryState.battleEnergy = Inventory.mainInstance.battleEnergy;
            inventoryState.versusEnergy = Inventory.mainInstance.versusEnergy;

            // Each member is cloned, so the snapshot keeps the levels of this moment. Comparing
            // them with charAttribBeforeLevels is what reveals a level rise.
            if (charAttribArray != null) {
                List<CharAttrib> tmpList = new List<CharAttrib>();
                foreach(CharAttrib ca in charAttribArray){
                    tmpList.Add(ca.Clone());
                }
                inventoryState.charAttribArray = tmpList;
            }else {
                inventoryState.charAttribArray = null;
            }
            if (supporterAttrib != null) {
                inventoryState.supporterAttrib = supporterAttrib.Clone();
            }else {
                inventoryState.supporterAttrib = null;
            }
        }
    }

    /// <summary>
    /// Draws the top bar from the snapshot: rank title, name, fame bar, experience bar, level
    /// number, and cash and gold coins.
    /// </summary>
    protected void drawInventoryMain(InventoryState inventory) {
        GUI.DrawTexture(rankBgRect, rankBgTex);
        // Text group 13 is indexed by the rank number, so every rank value needs an entry there.
        GUI.Box(rankValueRect, textResInstance.defLang[13 //"玩家头衔"
            ][inventory.rank], rankStyle);
        GUI.DrawTexture(userNameBgRect, userNameBgTex);
        GUI.Label(userNameRect, inventory.playerName, nameStyle);
        //绘制声望进度条
        GUI.DrawTexture(fameBarBgRect, fameBarBgTex);
        Rect tmpRect = fameBarFgRect;
        // Fame is measured against the current rank's threshold, or the last table entry once rank
        // runs past the table. For example, fame 300 with a threshold of 1000 gives 0.3.
        float per = GuiProgressBar.safeDiv(inventory.fame, 
            inventory.rank < Inventory.fameTable.Length
                ? Inventory.fameTable[inventory.rank]
                : Inventory.fameTable[Inventory.fameTable.Length-1]);
        // The group is cut to width × ratio, and the texture inside keeps its full width, so the
        // bar is cropped rather than stretched: 351 × 0.3 ≈ 105 px.
        GUI.BeginGroup(new Rect(tmpRect.x, tmpRect.y, tmpRect.width * per, tmpRect.height));
        GUI.DrawTexture(new Rect(0,0,tmpRect.width, tmpRect.height),fameBarFgTex);
        GUI.EndGroup();
        // The percentage is floored, so 0.299 shows as "29%".
        fontSmallNum.drawString(fameValueRect, 
            (Mathf.FloorToInt(per*100)).ToString()+"%",1,1,TextAnchor.MiddleCenter);
        //绘制经验进度条
        GUI.DrawTexture(expBarBgRect, expBarBgTex);
        // Past the last entry of the experience table, no bar or percentage is drawn, but the
        // level number still is.
        if (inventory.kingLevel < CharAttrib.expTable.Length) {
            per = GuiProgressBar.safeDiv(inventory.exp, CharAttrib.expTable[inventory.kingLevel]);
            GUI.BeginGroup(new Rect(expBarFgRect.x, expBarFgRect.y, expBarFgRect.width * per, expBarFgRect.height));
            GUI.DrawTexture(new Rect(0,0,expBarFgRect.width, expBarFgRect.height),expBarFgTex);
            GUI.EndGroup();
            fontSmallNum.drawString(expValueRect,
                (Mathf.FloorToInt(per*100)).ToString()+"%",1,1,TextAnchor.MiddleCenter);
        }
        //绘制经验计量
        GUI.DrawTexture(levelBgRect,levelBgTex);
        // The level shown is the player's kingLevel, not any team member's.
        fontLevel.drawString(levelValueRect,
            inventory.kingLevel.ToString(),1,1,TextAnchor.MiddleCenter);
        //绘制经验计量的框框
        GUI.DrawTexture(levelLabelRect,levelLabelTex);
        GUI.DrawTexture(fameLabelRect,fameLabelTex);
        //绘制现金和金币
        GUI.DrawTexture(cashIconRect,cashIconTex);
        GUI.Box(cashValueRect, inventory.cash.ToString(),moneyStyle);
        GUI.DrawTexture(goldCoinIconRect,goldCoinIconTex);
        GUI.Box(goldCoinValueRect, inventory.goldcoin.ToString(),moneyStyle);
    }

    /// <summary>
    /// Draws at most charCardMax cards from the snapshot, left to right, and fills the remaining
    /// slots with vacant cards. Members whose level rose since the before-levels were recorded get
    /// the flashing banner.
    /// </summary>
    protected void drawCharCards(){
        Color origGuiColor = GUI.color;
        Vector2 cardPos = charCardFirstPos;
        // Runs only for Repaint events, so the start-time stamp and sound below happen during
        // drawing passes only.
        if(inventoryState.charAttribArray != null && Event.current.type == EventType.Repaint){//只在刷新模式下绘制卡片
            int charCnt = 0;
            foreach(CharAttrib ca in inventoryState.charAttribArray){
                // Members past the third are skipped. The team list and charAttribBeforeLevels
                // must be in the same order for the per-index comparison to hold.
                if(charCnt >= charCardMax) break;
                cardMenu.drawCharCard(cardPos,ca,true);
                // Compares the cloned current level with the level recorded at init or OnEnable.
                // Equal or lower levels get no banner.
                if(ca.level > charAttribBeforeLevels[charCnt]){
                    // 0 means the flash has not started, so the first frame that sees the rise
                    // stamps it with real time.
                    if(charLvUpStartTime[charCnt] == 0.0f){	// 如果还没设置过角色升级的开始时间
                        charLvUpStartTime[charCnt] = Time.realtimeSinceStartup;	// 在此设置上
                    }
                    float timeChanged = Time.realtimeSinceStartup 
                        - charLvUpStartTime[charCnt];	// 升级过去的时间
                    if(timeChanged <= LEVEL_UP_FLASH_DURATION){		// 如果等级提升时间没有到
                        // Two colors at 8 per second: at t = 10.3 s, (int)(82.4) = 82, and 82 % 2
                        // = 0 picks red.
                        GUI.color = origGuiColor * charLevelupColors[
                                                                     (int)(Time.realtimeSinceStartup * LEVEL_UP_FLASH_FREQ)
                                                                     % charLevelupColors.Length];
                    }
                    else{		// 如果等级提升时间到了
                        // After the 5 s flash period, the banner stays in the first color.
                        GUI.color = origGuiColor * charLevelupColors[0];
                    }
                    GUI.DrawTexture(new Rect(
                        cardPos.x + charLevelupRect.x,
                        cardPos.y + charLevelupRect.y,
                        charLevelupRect.width,
                        charLevelupRect.height),
                        charLevelupTex);
                    GUI.color = origGuiColor;	// 还原颜色
                    // The first member found with a level rise triggers the sound, and the flag
                    // blocks it for the others and later frames.
                    if(!levelupSoundPlayed){
                        if(GameConfig.EnableSoundEffect){
                            this.audio.PlayOneShot(levelupSound);
                        }
                        levelupSoundPlayed = true;	// 播放过一次就算了哈哈
                    }
                }
                charCnt ++;
                // Advances by card width plus the 10 px gap, and the vacant fill below continues
                // from this position.
                cardPos.x += cardMenu.cardSize.x + charCardSpacingX;
            }
            //绘制空卡片
            while(charCnt < charCardMax){
                // Vacant cards are drawn only when the team list exists, because this loop is
                // inside the same check.
                GUI.DrawTexture(new Rect(
                    cardPos.x, cardPos.y,
                    cardMenu.cardSize.x, cardMenu.cardSize.y),
                    vacantCardTex);
                charCnt ++;
                cardPos.x += cardMenu.cardSize.x + charCardSpacingX;
            }
        }
    }

    //显式的绘制一个RewardItemRec
    protected virtual void drawRewardItem(Rect baseRect, RewardItemRec randomItem, int qty) {
        // Everything inside is drawn relative to baseRect, so the same cell layout works in any
        // chest cell or grid slot.
        GUI.BeginGroup(baseRect);
        // Currency-type rewards show an icon and the quantity. Items and characters show an icon
        // plus quality stars or a count.
        if(randomItem.resourceType != Inventory.QuantityResourceEnum.ITEM) {
            switch(randomItem.resourceType){
            case Inventory.QuantityResourceEnum.CASH:
                GUI.Box(rewardCharIconRect, cashIconTex, rewardQtyStyle);
                break;
            case Inventory.QuantityResourceEnum.GOLDCOIN:
                GUI.Box(rewardCharIconRect, goldCoinIconTex, rewardQtyStyle);
                break;
            case Inventory.QuantityResourceEnum.FAME:
                GUI.Box(rewardCharIconRect, fameLabelTex, rewardQtyStyle);
                break;
            // Both energy types draw no icon, but their quantity is still printed below.
            case Inventory.QuantityResourceEnum.BATTLE_ENERGY:
                break;
            case Inventory.QuantityResourceEnum.VERSUS_ENERGY:
                break;
            case Inventory.QuantityResourceEnum.EXP:
                GUI.Box(rewardCharIconRect, expIconTex, rewardQtyStyle);
                break;
            }
            // The quantity is printed centered along the bottom strip of the cell.
            fontSmallNum.drawString(rewardQtyRect, qty.ToString(), 1, 1, TextAnchor.MiddleCenter);
        }
        else if(randomItem.itemInfo != null) {
            // Item rewards are checked before character rewards. A record with itemInfo set is
            // always drawn as an item.
            GUI.DrawTexture(rewardCharIconRect, randomItem.itemInfo.iconTexture);
            // Slot items show maxQuality + 1 stars, because the loop runs from 0 through
            // maxQuality inclusive, and the quantity is not drawn.
            if(randomItem.itemInfo.itemClass == InvItemClass.SLOT_ITEM) {	// 如果是卡片的话
                Rect tmpRect = cardQualityRect;
                // Stars step right by cardQualityPitchX, 11 px each.
                for(int i = 0;i<= randomItem.itemInfo.maxQuality;i++){
                    GUI.DrawTexture(tmpRect, cardQualityOnTex);
                    tmpRect.x += cardQualityPitchX;
                }
            }
            else if (InvItemInfo.isQtyItem(randomItem.itemInfo.itemClass)) {	// 如果是拥有多个数量的物品的话
                fontSmallNum.drawString(rewardQtyRect, qty.ToString(), 1, 1, TextAnchor.MiddleCenter);
            }
            else {	// 非卡片、饰品物品的话
                // Other items use qty as a quality level and draw qty + 1 stars: qty 2 puts stars
                // at x = 0, 11 and 22.
                Rect tmpRect = cardQualityRect;
                for(int i = 0;i <= qty;i++){
                    GUI.DrawTexture(tmpRect, cardQualityOnTex);
                    tmpRect.x += cardQualityPitchX;
                }
            }
        }
        else if(randomItem.charBaseInfo != null) {	//卡片奖励以CharBaseInfo显示
            // Character or supporter rewards show the head icon, qty + 1 stars and a rarity badge.
            GUI.DrawTexture(rewardCharIconRect, randomItem.charBaseInfo.headIcon);
            Rect tmpRect = cardQualityRect;
            for(int i = 0;i <= qty;i++){
                GUI.DrawTexture(tmpRect, cardQualityOnTex);
                tmpRect.x += cardQualityPitchX;
            }
            // Rarity stays 0 for any other CharBaseInfo type. The rare value indexes cardRareTex,
            // so it must be within that array.
            int rare = 0;
            if (randomItem.charBaseInfo is CharInfo) {
                rare = (randomItem.charBaseInfo as CharInfo).rare;
            }
            else if (randomItem.charBaseInfo is SupporterInfo) {
                rare = (randomItem.charBaseInfo as SupporterInfo).rare;
            }
            GUI.DrawTexture(cardRareRect, cardRareTex[rare]);
        }
        GUI.EndGroup();
    }

    //绘制宝箱详情界面
    protected bool drawChestBoxDialog(ChestBoxState boxState, bool vip = false) {
        // Returns true only when a reward is shown and its OK button is clicked. drawDialog turns
        // that into result 1, which runs the chest's onRouletteDialogOk.
        bool isDialogOk = false;
        GUI.Box(chestBoxDialogRect, string.Empty, chestBoxDialogBgStyle);
        //顶部贴图
        if (!GameConfig.OnlineMode && vip) {
            // The top bar is shown only for the VIP chest in offline mode.
            GUI.DrawTexture(chestBoxTopBarRect, chestBoxTopBarTex);
        }
        //绘制背景
        GUI.BeginGroup(chestBoxDialogRect);
        // Draws the detail box inside a group at chestBoxDialogRect, so the rects below are
        // relative to it.
        GUI.Box(chestBoxDialogBoxRect, string.Empty, chestBoxDialogBoxStyle);
        //绘制状态框文字
        GUI.Box(chestBoxDialogStatusRect, string.Empty, chestBoxDialogStatusStyle);
        //绘制具体物品
        GUI.DrawTexture(chestBoxDialogItemReceivedRect, itemReceivedTex);
        if (boxState.rouletteOn) {
            // Offline, when the chest's list holds exactly one entry, the flashing cycles through
            // the stage's replay rewards instead. This needs Inventory.mainInstance and its stage
            // info.
            if (!GameConfig.OnlineMode && boxState.rouletteItemList.Length == 1) {
                // The flashed entries come from this list, but the chest's reward itself still
                // comes from whoever calls set…Item.
                RewardItemRec[] drops = Inventory.mainInstance.battleStageInfo.replayRewardRandomItems;
                int randomSeed = Random.seed;	// 当前的随机数种子
                int rouletteSwitchCount = Mathf.FloorToInt(
                    (Time.realtimeSinceStartup - boxState.rouletteStartTime) * ROULETTE_FLASH_FREQ);
                Random.seed = boxState.rouletteRandomSeed + rouletteSwitchCount;
                Random.Range(0,10);	// 获得值前拿到几个一样的随机数来摆设
                Random.Range(0,10);	// 获得值前拿到几个一样的随机数来摆设
                // Unlike OnGUI's cells, the index adds the seed. The uint cast keeps the remainder
                // non-negative: a sum of −7 becomes 4294967289, and % 5 gives 4.
                RewardItemRec rouletteRec = drops[(uint)(boxState.rouletteRandomSeed + rouletteSwitchCount) % drops.Length];
                drawChestBoxDialogItem(rouletteRec, rouletteRec.qtyRandom(), false);
                Random.seed = randomSeed;
            }
            else if (boxState.rouletteItemList.Length > 0) {
                // Same reseeding and index scheme for the chest's own list. Its Length must be
                // above 0, which this branch checks.
                int randomSeed = Random.seed;	// 当前的随机数种子
                int rouletteSwitchCount = Mathf.FloorToInt(
                    (Time.realtimeSinceStartup - boxState.rouletteStartTime) * ROULETTE_FLASH_FREQ);
                Random.seed = boxState.rouletteRandomSeed + rouletteSwitchCount;
                Random.Range(0,10);	// 获得值前拿到几个一样的随机数来摆设
                Random.Range(0,10);	// 获得值前拿到几个一样的随机数来摆设
                // Both the pop-up and the small chest cell are driven by the same step count, but
                // they pick different entries because of the seed term.
                RewardItemRec rouletteRec =
                    boxState.rouletteItemList[
                        (uint)(boxState.rouletteRandomSeed + rouletteSwitchCount) % boxState.rouletteItemList.Length];
                drawChestBoxDialogItem(rouletteRec,
                    rouletteRec.qtyRandom(),false);
                Random.seed = randomSeed;
            }
        } else if (boxState.hasRewardItem) {
            // Passing true adds the "received" status line with the item's name.
            drawChestBoxDialogItem(boxState.rewardItem, boxState.rewardItemQty, true);
            // The OK button appears only once the reward is known.
            isDialogOk = GUI.Button(chestBoxDialogOkRect, string.Empty, chestBoxDialogOkButtonStyle);
        } else {
            // Before a reward is set and with no spin running, only the empty status box is shown.
            GUI.Box(chestBoxDialogStatusRect, string.Empty, chestBoxDialogStatusStyle);
        }
        GUI.EndGroup();
        
        // false during a spin or while waiting, so the pop-up stays open.
        return isDialogOk;
    }

    /// <summary>
    /// Fills the detail pop-up's item row: icon, name, quantity or stars, rarity, and optionally
    /// the status line. Its coordinates are relative to the group opened by drawChestBoxDialog.
    /// </summary>
    protected virtual void drawChestBoxDialogItem(RewardItemRec randomItem, int qty, bool drawStatusLine) {
        // Currency-type rewards take their names from text group 0 by fixed index.
        if(randomItem.resourceType != Inventory.QuantityResourceEnum.ITEM) {
            //只绘制键入项目的物品的图片和品质
            string itemName = string.Empty;
            switch(randomItem.resourceType){
            case Inventory.QuantityResourceEnum.CASH:
                GUI.Box(chestBoxDialogCharIconRect, cashIconTex, rewardQtyStyle);
                itemName = textResInstance.defLang[0][8];//"现金";
                break;
            case Inventory.QuantityResourceEnum.GOLDCOIN:
                GUI.Box(chestBoxDialogCharIconRect, goldCoinIconTex, rewardQtyStyle);
                itemName = textResInstance.defLang[0][9];//"金币";
                break;
            case Inventory.QuantityResourceEnum.FAME:
                GUI.Box(chestBoxDialogCharIconRect, fameLabelTex, rewardQtyStyle);
                itemName = textResInstance.defLang[0][4];//"声望";
                break;
            // Energy rewards get a name but no icon.
            case Inventory.QuantityResourceEnum.BATTLE_ENERGY:
                itemName = textResInstance.defLang[0][10];
                break;
            case Inventory.QuantityResourceEnum.VERSUS_ENERGY:
                itemName = textResInstance.defLang[0][11];
                break;
            case Inventory.QuantityResourceEnum.EXP:
                GUI.Box(chestBoxDialogCharIconRect, expIconTex, rewardQtyStyle);
                itemName = textResInstance.defLang[0][7];//"经验";
                break;
            }
            //绘制奖励获得状态栏
            if (drawStatusLine) {
                // Template 52 of group 15 has the reward name inserted by string.Format, so it
                // must contain a {0} placeholder.
                GUI.Box(chestBoxDialogStatusRect,
                    string.Format(textResInstance.defLang[EXTRA_NAME_GROUP_ID][52],itemName),
                    chestBoxDialogStatusStyle);	// 在状态栏中显示物品名称
            }
            //物品的名称
            GUI.Label(chestBoxDialogItemNameRect, itemName, chestBoxDialogNameStyle);
            // For currencies the plain quantity is drawn in the quantity slot, with no prefix.
            GUI.Label(chestBoxDialogQtyRect, qty.ToString(),chestBoxDialogNameStyle);
        }
        else if(randomItem.itemInfo != null) {
            //绘制奖励获得状态栏
            if (drawStatusLine) {
                // Item names come from text group 11, indexed by the item's itemNameId.
                GUI.Box(chestBoxDialogStatusRect,//"恭喜你获得：" +
                    string.Format(textResInstance.defLang[EXTRA_NAME_GROUP_ID][52],textResInstance.defLang[11][
                            randomItem.itemInfo.itemNameId]),
                    chestBoxDialogStatusStyle);	// 在状态栏中显示物品名称
            }
            //物品的图片
            GUI.DrawTexture(chestBoxDialogCharIconRect, randomItem.itemInfo.iconTexture);
            //物品的名称
            GUI.Label(chestBoxDialogItemNameRect, textResInstance.defLang[11][randomItem.itemInfo.itemNameId], chestBoxDialogNameStyle);
            //物品品质显示
            if(randomItem.itemInfo.itemClass == InvItemClass.SLOT_ITEM) {	// 如果是卡片的话
                // Slot items draw maxQuality + 1 filled stars, 27 px apart.
                Rect tmpRect = chestBoxDialogQualityRect;
                for(int i = 0;i<= randomItem.itemInfo.maxQuality;i++){
                    GUI.DrawTexture(tmpRect, cardQualityOnTex);
                    tmpRect.x += chestBoxDialogQualityPitch;
                }
            }else if (InvItemInfo.isQtyItem(randomItem.itemInfo.itemClass)) {	// 如果是拥有多个数量的物品的话
                // Stackable items show the count as "X 3" instead of stars.
                GUI.Label(chestBoxDialogQtyRect, "X " + qty.ToString(), chestBoxDialogNameStyle);
            }else {	// 非卡片、饰品物品的话
                // Other items show qty + 1 filled stars and then empty stars up to maxQuality.
                // With qty 1 and maxQuality 4, that is 2 filled and 3 empty, 5 in all.
                Rect tmpRect = chestBoxDialogQualityRect;
                int maxQuality = randomItem.itemInfo.maxQuality;
                for(int i = 0;i <= qty;i++){
                    GUI.DrawTexture(tmpRect, cardQualityOnTex);
                    tmpRect.x += chestBoxDialogQualityPitch;
                }
                for(int i = qty + 1;i <= maxQuality;i++){
                    GUI.DrawTexture(tmpRect, cardQualityOffTex);
                    tmpRect.x += chestBoxDialogQualityPitch;
                }
            }
            //稀有度是统一的，绘制绘制卡片稀有度
            GUI.DrawTexture(chestBoxDialogRareRect,cardRareTex[randomItem.itemInfo.rare]);
        }else if(randomItem.charBaseInfo != null) {	//卡片奖励以CharBaseInfo显示
            // Character and supporter names come from text group 7, indexed by charUniqueNameId.
            if (drawStatusLine) {
                GUI.Box(chestBoxDialogStatusRect,//"恭喜你获得：" +
                    string.Format(textResInstance.defLang[EXTRA_NAME_GROUP_ID][52],
                        textResInstance.defLang[7][
                            randomItem.charBaseInfo.charUniqueNameId]),
                    chestBoxDialogStatusStyle);	// 在状态栏中显示物品名称
            }
            //物品的图片
            GUI.DrawTexture(chestBoxDialogCharIconRect, randomItem.charBaseInfo.headIcon);
            //物品的名称
            GUI.Label(chestBoxDialogItemNameRect,
                textResInstance.defLang[7][randomItem.charBaseInfo.charUniqueNameId], chestBoxDialogNameStyle);
            //物品品质显示
            int maxQuality = qty;
            // maxQuality starts at qty, so for an unknown CharBaseInfo type no empty stars follow
            // the filled ones.
            int rare = 0;
            // For characters and supporters, the type's MaxQuality decides how many empty stars
            // pad the row, and its rare picks the badge.
            if (randomItem.charBaseInfo is CharInfo) {
                maxQuality = (randomItem.charBaseInfo as CharInfo).MaxQuality;
                rare = (randomItem.charBaseInfo as CharInfo).rare;
            }
            else if (randomItem.charBaseInfo is SupporterInfo) {
                maxQuality = (randomItem.charBaseInfo as SupporterInfo).MaxQuality;
                rare = (randomItem.charBaseInfo as SupporterInfo).rare;
            }
            // Filled stars for levels 0 through qty, then empty ones through maxQuality, stepping
            // 27 px each.
            Rect tmpRect = chestBoxDialogQualityRect;
            for(int i = 0;i <= qty;i++){
                GUI.DrawTexture(tmpRect, cardQualityOnTex);
                tmpRect.x += chestBoxDialogQualityPitch;
            }
            for(int i = qty + 1;i <= maxQuality;i++){
                GUI.DrawTexture(tmpRect, cardQualityOffTex);
                tmpRect.x += chestBoxDialogQualityPitch;
            }
            GUI.DrawTexture(chestBoxDialogRareRect,cardRareTex[rare]);
        }
    }
    /// <summary>
    /// 开始卡片预览对话框
    /// </summary>
    /// <returns></returns>
    public bool startCardViewDialog(RewardItemReceived itemReceived) {
        // Builds the preview target from a received reward and opens the card-view pop-up. It
        // returns false, opening nothing, for null input, non-item resources, or rewards with no
        // item, character or supporter to show.
        if (itemReceived == null || itemReceived.sourceRec.resourceType != Inventory.QuantityResourceEnum.ITEM) {
            return false;
        }
        bool cardTargetFound = false;
        // Data already attached to the received item is used as-is.
        if (itemReceived.itemData != null 
            ||(itemReceived.charData != null && itemReceived.charData.charInfo != null)
            ||(itemReceived.supporterData != null && itemReceived.supporterData.supporterInfo != null)) 
        {
            cardTargetFound = true;
            // The preview works on a Clone of the received item.
            cardViewTarget = (RewardItemReceived) itemReceived.Clone();
            // For stackable items, the preview's itemData.qty is set to the rewarded count, so the
            // card shows that amount.
            if (itemReceived.itemData != null && itemReceived.itemData.isQtyItem) {
                cardViewTarget.itemData.qty = itemReceived.rewardItemQty;
            }
        }else if (itemReceived.sourceRec.itemInfo != null) {
            //创建一个临时物品数据
            cardTargetFound = true;
            // Without attached data, a temporary InvItemData is built from the record's item info.
            cardViewTarget = (RewardItemReceived) itemReceived.Clone();
            // Stackable items get the reward count as their quantity. Other items get quantity 1,
            // and the reward count is passed as the third argument.
            if (InvItemInfo.isQtyItem(itemReceived.sourceRec.itemInfo.itemClass)) {	// 如果是拥有多个数量的物品的话
                cardViewTarget.itemData = InvItemData.createItemData(itemReceived.sourceRec.itemInfo, itemReceived.rewardItemQty, 0);
            }else {
                cardViewTarget.itemData = InvItemData.createItemData(itemReceived.sourceRec.itemInfo, 1, itemReceived.rewardItemQty);
            }
        }else if (itemReceived.sourceRec.charBaseInfo != null) {
            // A character reward becomes a fresh CharAttrib at the character's initial level with
            // 0 experience, the rewarded quality and five empty equipment slots.
            if (itemReceived.sourceRec.charBaseInfo is CharInfo) {
                CharInfo ci = itemReceived.sourceRec.charBaseInfo as CharInfo;
                CharAttrib ca = new CharAttrib();
                ca.charInfo = ci;
                ca.kingdomNameId = ci.kingdomNameId;
                ca.quality = itemReceived.rewardItemQty;
                ca.level = ci.initLevel;
                ca.exp = 0;
                ca.addCharPrimaryAttrib = new CharPrimaryAttrib();
                ca.addUnitAttrib = new UnitAttrib();
                ca.equipment = new InvItemData[5];
                cardTargetFound = true;
                cardViewTarget = (RewardItemReceived) itemReceived.Clone();
                cardViewTarget.charData = ca;
            }
            else if (itemReceived.sourceRec.charBaseInfo is SupporterInfo) {
                // A supporter reward becomes a fresh SupporterAttrib with the rewarded quality and
                // two empty equipment slots.
                SupporterInfo si = itemReceived.sourceRec.charBaseInfo as SupporterInfo;
                SupporterAttrib sa = new SupporterAttrib();
                sa.supporterInfo = si;
                sa.kingdomNameId = si.kingdomNameId;
                sa.quality = itemReceived.rewardItemQty;
                sa.equipment = new InvItemData[2];
                cardTargetFound = true;
                cardViewTarget = (RewardItemReceived) itemReceived.Clone();
                cardViewTarget.supporterData = sa;
            }
        }
        // Reached when charBaseInfo is neither CharInfo nor SupporterInfo.
        if (!cardTargetFound) {
            return false;
        }
        // Reuses the preview handle if it is still open. onCardViewDialogOk clears the target when
        // the preview closes.
        cardViewDialog = openDialog(cardViewDialog, DIALOGTYPE_CARD_VIEW, null, onCardViewDialogOk);
        return cardTargetFound;
    }

    /// <summary>
    /// Same as the other overload but starts from a bare record and count, always building new
    /// data. The paid-box grid uses it with the record's qtyMin.
    /// </summary>
    public bool startCardViewDialog(RewardItemRec itemRec, int itemQty) {
        if (itemRec == null || itemRec.resourceType != Inventory.QuantityResourceEnum.ITEM) {
            return false;
        }
        bool cardTargetFound = false;
        // The item case wins over the character case when a record has both.
        if (itemRec.itemInfo != null) {
            cardTargetFound = true;
            cardViewTarget = new RewardItemReceived();
            cardViewTarget.sourceRec = itemRec;
            cardViewTarget.rewardItemQty = itemQty;
            if (InvItemInfo.isQtyItem(itemRec.itemInfo.itemClass)) {	// 如果是拥有多个数量的物品的话
                cardViewTarget.itemData = InvItemData.createItemData(itemRec.itemInfo, itemQty, 0);
            }else {
                cardViewTarget.itemData = InvItemData.createItemData(itemRec.itemInfo, 1, itemQty);
            }
        }else if (itemRec.charBaseInfo != null) {
            if (itemRec.charBaseInfo is CharInfo) {
                CharInfo ci = itemRec.charBaseInfo as CharInfo;
                CharAttrib ca = new CharAttrib();
                ca.charInfo = ci;
                ca.kingdomNameId = ci.kingdomNameId;
                ca.quality = itemQty;
                ca.level = ci.initLevel;
                ca.exp = 0;
                ca.addCharPrimaryAttrib = new CharPrimaryAttrib();
                ca.addUnitAttrib = new UnitAttrib();
                ca.equipment = new InvItemData[5];
                cardTargetFound = true;
                cardViewTarget = new RewardItemReceived();
                cardViewTarget.sourceRec = itemRec;
                cardViewTarget.rewardItemQty = itemQty;
                cardViewTarget.charData = ca;
            }else if (itemRec.charBaseInfo is SupporterInfo) {
                SupporterInfo si = itemRec.charBaseInfo as SupporterInfo;
                SupporterAttrib sa = new SupporterAttrib();
                sa.supporterInfo = si;
                sa.kingdomNameId = si.kingdomNameId;
                sa.quality = itemQty;
                sa.equipment = new InvItemData[2];
                cardTargetFound = true;
                cardViewTarget = new RewardItemReceived();
                cardViewTarget.sourceRec = itemRec;
                cardViewTarget.rewardItemQty = itemQty;
                cardViewTarget.supporterData = sa;
            }
        }
        if (!cardTargetFound) {
            return false;
        }
        // The paid-box grid calls this and then closes the preview at once, using only
        // cardViewTarget as the confirmation card.
        cardViewDialog = openDialog(cardViewDialog, DIALOGTYPE_CARD_VIEW, null, onCardViewDialogOk);
        return cardTargetFound;
    }
    /// <summary>
    /// 状态为 CARD_VIEW 时预览的卡片对象，点击后执行回调 onCardViewDialogOk
    /// </summary>
    protected RewardItemReceived cardViewTarget;
    /// <summary>
    /// Handle of the open preview, kept so a repeated request reuses it. onCardViewDialogOk clears
    /// it.
    /// </summary>
    protected DialogHandle cardViewDialog;

    /// <summary>
    /// Draws the preview's front and back faces. It returns true to close when there is nothing
    /// drawable, or on any mouse-down while a card is shown, so a click anywhere dismisses it.
    /// </summary>
    protected bool drawCardViewDialog() {
        bool stateChanged = false;
        if (cardViewTarget.sourceRec.itemInfo != null) {
            if (cardViewTarget.itemData != null) {
                // Only equipment and slot items get a front face. Every item gets the back face.
                if(cardViewTarget.itemData.itemInfo.itemClass == InvItemClass.EQUIP
                    || cardViewTarget.itemData.itemInfo.itemClass == InvItemClass.SLOT_ITEM){
                    cardMenu.drawItemCard(cardFrontPos, cardViewTarget.itemData, textResInstance);
                }
                cardMenu.drawItemBackCard(cardBackPos, cardViewTarget.itemData, textResInstance);
                stateChanged = true;
            }
        }
        else if (cardViewTarget.sourceRec.charBaseInfo != null
                 && cardViewTarget.sourceRec.charBaseInfo is CharInfo) {
            if (cardViewTarget.charData != null) {
                cardMenu.drawCharCard(cardFrontPos, cardViewTarget.charData, textResInstance);
                cardMenu.drawCharCardBack(cardBackPos, cardViewTarget.charData, textResInstance);
                stateChanged = true;
            }
        }
        else if (cardViewTarget.sourceRec.charBaseInfo != null
                 && cardViewTarget.sourceRec.charBaseInfo is SupporterInfo
                 && cardViewTarget.supporterData != null) {
            cardMenu.drawSupporterCard(cardFrontPos, cardViewTarget.supporterData, textResInstance);
            cardMenu.drawSupporterCardBack(cardBackPos, cardViewTarget.supporterData, textResInstance);
            stateChanged = true;
        }
        // Returning true at once when nothing was drawn closes a preview that has no card, instead
        // of leaving an empty pop-up.
        return !stateChanged || Event.current.type == EventType.MouseDown;
    }

    /// <summary>
    /// Confirm callback of the preview: drops the handle and target, so the next preview opens a
    /// fresh pop-up.
    /// </summary>
    protected void onCardViewDialogOk() {
        cardViewDialog = null;
        cardViewTarget = null;
    }


    /// <summary>
    /// Confirm callback of the buy-VIP prompt.
    /// </summary>
    protected void onVipDialogOk()
    {
        // drawDialogs has already removed this handle before calling back, so this close finds
        // nothing to remove and does nothing.
        closeDialog(vipBoxDialog);
        vipBoxDialog = null;
        // Only players with VIP level 0 or below start a purchase. The request goes to a component
        // on a scene object found by name, with a tag string naming where the purchase came from.
        if (Inventory.mainInstance.getVIP() <= 0)
        {
            GameObject.Find("LanriLioObject").GetComponent<LanriLio>().CallPaymentWithType("OnPayedVIPInWinning");
        }
    }

    /// <summary>
    /// 用于付费箱子确认对话框，绘制卡片时的专用方法，没有卡片时绘制空卡片。
    /// </summary>
    protected bool drawConfirmPaidDialogCard() {
        // Draws the selected grid item's card at confirmPaidBoxCardPos, front or back depending on
        // confirmPaidBoxCardBack, and the vacant card when no card could be drawn.
        bool cardFound = false;
        bool drawDefCard = true;
        RewardItemReceived viewTarget = confirmPaidBoxCardViewTarget;
        if (viewTarget != null) {
            if (viewTarget.sourceRec.itemInfo != null) {
                if (viewTarget.itemData != null) {
                    // Items that are neither equipment nor slot items always show their back face,
                    // whatever the flag says.
                    if (confirmPaidBoxCardBack == false
                        && (viewTarget.itemData.itemInfo.itemClass == InvItemClass.EQUIP
                            || viewTarget.itemData.itemInfo.itemClass == InvItemClass.SLOT_ITEM)) {
                        cardMenu.drawItemCard(confirmPaidBoxCardPos, viewTarget.itemData, textResInstance);
                    }
                    else {
                        cardMenu.drawItemBackCard(confirmPaidBoxCardPos, viewTarget.itemData, textResInstance);
                    }
                    drawDefCard = false;
                }
            }
            else if (viewTarget.sourceRec.charBaseInfo != null
                     && viewTarget.sourceRec.charBaseInfo is CharInfo) {
                if (viewTarget.charData != null) {
                    if (confirmPaidBoxCardBack == false) {
                        cardMenu.drawCharCard(confirmPaidBoxCardPos, viewTarget.charData, textResInstance);
                        drawDefCard = false;
                    }
                    else {
                        //这种卡不绘制当前等级，品质编辑等功能
                        cardMenu.drawCharCardBack(confirmPaidBoxCardPos, viewTarget.charData, textResInstance);
                        drawDefCard = false;
                    }
                }
            }
            else if (viewTarget.sourceRec.charBaseInfo != null
                     && viewTarget.sourceRec.charBaseInfo is SupporterInfo
                     && viewTarget.supporterData != null) {
                if (confirmPaidBoxCardBack == false) {
                    cardMenu.drawSupporterCard(confirmPaidBoxCardPos, viewTarget.supporterData, textResInstance);
                    drawDefCard = false;
                }
                else {
                    cardMenu.drawSupporterCardBack(confirmPaidBoxCardPos, viewTarget.supporterData, textResInstance);
                    drawDefCard = false;
                }
            }
        }
        // Also covers a selected reward whose data is missing, so the slot never appears empty.
        if(drawDefCard) {
            GUI.DrawTexture(new Rect(
                confirmPaidBoxCardPos.x,
                confirmPaidBoxCardPos.y,
                cardMenu.cardSize.x,
                cardMenu.cardSize.y), vacantCardTex);
        }
        return cardFound;
    }

    /// <summary>
    /// Opens the defeat advice pop-up, or brings an existing one to the top, with the title from
    /// text group 15. onLoseAdviceAction runs after any of its buttons.
    /// </summary>
    public void showLoseAdviceDialog() {
        this.loseAdviceDialogHandle = openDialog(this.loseAdviceDialogHandle,
            DIALOGTYPE_LOSE_ADVICE, textResInstance.defLang[EXTRA_NAME_GROUP_ID][55], onLoseAdviceAction);
    }
    /// <summary>
    /// Kept so showLoseAdviceDialog reuses the same handle. onLoseAdviceAction clears it.
    /// </summary>
    public DialogHandle loseAdviceDialogHandle;
    /// <summary>
    /// Runs from the back button in OnGUI and again after any lose-advice action.
    /// </summary>
    public OnButtonDelegate backButtonCallback;
    public void onLoseAdviceAction() {
        Debug.Log("onLoseAdviceAction");
        // The handle is cleared before the back callback runs, so the callback can open the advice
        // again with a new handle.
        loseAdviceDialogHandle = null;
        if (backButtonCallback != null) {
            backButtonCallback();
        }
    }
    /// <summary>
    /// Draws the advice box with shortcut buttons to other screens. It returns true if any button,
    /// including the back button, was pressed, which closes the pop-up through drawDialogs.
    /// </summary>
    public bool drawLoseAdviceDialog() {
        // VIP players always get the compact rect. The field keeps that value for later draws.
        if (Inventory.mainInstance.getVIP() > 0)
        {
            loseAdviceBgRect = new Rect(280f, 207f, 400f, 226f);
        }
        bool Functioning = false;
        // The box shows the title from text group 15, and the buttons inside are placed relative
        // to it through the group.
        GUI.Box(loseAdviceBgRect,textResInstance.defLang[EXTRA_NAME_GROUP_ID][55], loseAdviceStyle);
        GUI.BeginGroup(loseAdviceBgRect);
        // Each shortcut asks GUIMainEventHandler.DefaultState for a named screen state and marks
        // the pop-up to close.
        if (GUI.Button(toEquipButtonRect, string.Empty, toEquipButtonStyle)) {
            GUIMainEventHandler.DefaultState("BuZheng");
            Functioning = true;
        }
        if (GUI.Button(toEnhanceButtonRect, string.Empty, toEnhanceButtonStyle)) {
            GUIMainEventHandler.DefaultState("QiangFa");
            Functioning = true;
        }
        if (GUI.Button(toShopButtonRect, string.Empty, toShopButtonStyle)) {
            GUIMainEventHandler.DefaultState("ShangCheng");
            Functioning = true;
        }
        // The VIP shortcut is offered only offline, to players with VIP level exactly 0.
        if (!GameConfig.OnlineMode)
        {
            if (Inventory.mainInstance.getVIP() == 0 && GUI.Button(toVIPButtonRect, string.Empty, toVIPButtonStyle))
            {
                GUIMainEventHandler.DefaultState("VIP");
                Functioning = true;
            }
        }

        GUI.EndGroup();
        // Drawn after the group ends, so it sits at the back button's screen layout position, not
        // inside the box.
        if (GUI.Button(backButtonRect, string.Empty, backButtonStyle)) {
            Functioning = true;
        }
        return Functioning;
    }

    #endregion GUI绘制相关

    #region 界面弹出框管理
    /// <summary>
    /// Handle of the buy-VIP prompt. onVipDialogOk clears it.
    /// </summary>
    protected DialogHandle vipBoxDialog;

    /// <summary>
    /// Open pop-ups in opening order. The last entry is the top one, and it is the only one drawn
    /// and answered.
    /// </summary>
    protected List<DialogHandle> dialogStack = new List<DialogHandle>();
    /// <summary>
    /// Set by openDialog and closeDialog. It stops drawDialogs' loop once the stack changes during
    /// a draw.
    /// </summary>
    bool dialogStackBreakTraverse = false;

    /// <summary>
    /// The top pop-up, or null when none is open.
    /// </summary>
    public DialogHandle TopDialog
    {
        get { return dialogStack.Count > 0 ? dialogStack[dialogStack.Count-1] : null; }
    }

    /// <summary>
    /// Pushes a pop-up onto the top of the stack. An existing handle is reused only if it is still
    /// open. A null handle, or one that was already closed, gets a new handle, so callers must keep
    /// the return value.
    /// </summary>
    public DialogHandle openDialog(DialogHandle existingHandle, int diaType,
                                string diaText, OnButtonDelegate confirmCallback,
                                OnButtonDelegate denyCallback = null) {
        // Remove both tests and takes out an open handle, so reopening moves it to the top instead
        // of adding a duplicate.
        if (existingHandle == null || !dialogStack.Remove(existingHandle)) {
            existingHandle = new DialogHandle();
        }
        existingHandle.dialogType = diaType;
        existingHandle.contentText = diaText;
        existingHandle.confirmCallback = confirmCallback;
        existingHandle.denyCallback = denyCallback;
        // Added before dialogClosed is cleared and the break flag set, so the new entry is the top
        // one for the next draw.
        dialogStack.Add(existingHandle);
        existingHandle.dialogClosed = false;
        dialogStackBreakTraverse = true;
        // Each time the paid-box confirmation opens, the grid scroll goes back to the top, the
        // selection is cleared and the card back is shown.
        if(diaType == DIALOGTYPE_CONFIRM_PAID_BOX) {
            confirmPaidBoxItemsScroll = Vector2.zero;
            confirmPaidBoxActiveIndex = -1;
            confirmPaidBoxCardBack = true;
        }
        return existingHandle;
    }

    /// <summary>
    /// Removes a pop-up if it is open and marks its handle closed. Null handles and handles not on
    /// the stack are ignored, so closing twice is harmless.
    /// </summary>
    public void closeDialog(DialogHandle existingHandle){
        if (existingHandle != null && dialogStack.Remove(existingHandle)) {
            existingHandle.dialogClosed = true;
            dialogStackBreakTraverse = true;
        }
    }

    /// <summary>
    /// Many checks in OnGUI use this to block input on the main screen while any pop-up is up.
    /// </summary>
    public bool isDialogOpen() {
        return dialogStack.Count > 0;
    }

    /// <summary>
    /// Draws the top pop-up and acts on its result: 1 runs confirm, 2 runs deny, and 0 leaves it
    /// open.
    /// </summary>
    public void drawDialogs() {
        // Reset before drawing, so only a stack change made during this draw ends the loop.
        dialogStackBreakTraverse = false;
        // Starts at the last index, and i++ leaves the range after one pass, so at most the top
        // pop-up is drawn each call.
        for (int i = dialogStack.Count - 1; i < dialogStack.Count && !dialogStackBreakTraverse; i++) {
            DialogHandle diaHandle = dialogStack[i];
            int res = drawDialog(dialogStack[i]);
            if (res == 1) {
                // The callback is read before the close, and the close happens before the call.
                // The callback can therefore open another pop-up, including one reusing this
                // handle.
                OnButtonDelegate confirmCall = diaHandle.confirmCallback;
                closeDialog(diaHandle);
                if (confirmCall != null) {
                    confirmCall();
                }
                break;
            }else if (res == 2) {
                OnButtonDelegate denyCall = diaHandle.denyCallback;
                closeDialog(diaHandle);
                if (denyCall != null) {
                    denyCall();
                }
                break;
            }
            // An unhandled mouse-down is marked used, so no GUI code later in this pass reacts to
            // it.
            if (Event.current.type == EventType.MouseDown) {
                Event.current.Use();
            }
        }
    }

    /// <summary>
    /// Draws one pop-up by type and returns 0 to keep it open, 1 to confirm or 2 to deny. Only the
    /// paid-box confirmation and the buy-VIP prompt can return 2. Unknown types use dialogMenu's
    /// generic box.
    /// </summary>
    protected virtual int drawDialog(DialogHandle dialog) {
        int res = 0;
        switch (dialog.dialogType) {
        case DIALOGTYPE_BASE_ROULETTE:
            // The chest pop-ups only ever return 1, when OK is pressed after the reward appears.
            res = drawChestBoxDialog(baseBox) ? 1 : 0;
            break;
        case DIALOGTYPE_VIP_ROULETTE:
            res = drawChestBoxDialog(vipBox, true) ? 1 : 0;
            break;
        case DIALOGTYPE_PAID_ROULETTE:
            res = drawChestBoxDialog(paidBox) ? 1 : 0;
            break;
        case DIALOGTYPE_LOSE_ADVICE:
            res = drawLoseAdviceDialog() ? 1 : 0;
            break;
        case DIALOGTYPE_CARD_VIEW:
            res = drawCardViewDialog() ? 1 : 0;
            break;
        // The paid-box confirmation draws a scrollable, clipped grid of every paid-chest item.
        // Clicking an item highlights it and shows its card. Yes and No return 1 and 2 and clear
        // the selection.
        case DIALOGTYPE_CONFIRM_PAID_BOX:
            //绘制弹出框
            //这个对话框是特殊的，需要支持滚动布局，因此需要借助GUI.BeginGroup(rect)形成被裁剪的滚动显示区域
            //，其他的对话框类型完全不需要
            int itemsPerLine = Mathf.FloorToInt(
                (confirmPaidBoxItemsRect.width - itemReceivedRect.width)
                / confirmPaidBoxItemsPitch.x) + 1;
            // Rows rounded up: 27 items at 5 per row gives (27 + 4) / 5 = 6 rows.
            int maxRowOfItems = (paidBox.rouletteItemList.Length + itemsPerLine - 1) / itemsPerLine;
            // The space left under the last row. For 6 rows, 368 − 5 × 74 − 70 = −72, so the grid
            // can scroll up by 72 px. For 12 items (3 rows), it is +150 and no scrolling is
            // needed.
            float maxScrollY = confirmPaidBoxItemsRect.height
                - (maxRowOfItems - 1) * confirmPaidBoxItemsPitch.y
                - itemReceivedRect.height;
            // Scrolling takes place only when the rows overflow. Otherwise the offset is pinned to
            // 0 below.
            if (maxScrollY < 0) {
                //允许滚动的总物品内容大于可见高度，计算在物品放置区域的滚动值
                //仅当GUI.enabled的时候，鼠标滚动的位移才能拖动滚动条呢
                //仅当用户第一次按下鼠标是在滚动区域的时侯，才能拖动
                if (GUI.enabled && Event.current.type == EventType.MouseDrag
                    && confirmPaidBoxItemsRect.Contains(
                        GUIUtility.ScreenToGUIPoint(startMouseDownScreenPos))) {
                    // Moves by the drag's vertical delta, which can be rebuilt by getFixMouseDrag,
                    // clamped between maxScrollY and 0. It only moves while GUI is enabled and the
                    // press began inside the item area.
                    confirmPaidBoxItemsScroll.y = Mathf.Clamp(confirmPaidBoxItemsScroll.y + getFixMouseDrag().y,
                        maxScrollY, 0.0f);
                }
            }
            else {
                // Content that fits resets any earlier offset.
                confirmPaidBoxItemsScroll.y = 0.0f;
            }
            //绘制对话框
            GUI.Box(confirmPaidBoxDialogRect, string.Empty, dialogMenu.dialogStyle);
            // Inner rects are relative to the dialog frame from here until the matching EndGroup.
            GUI.BeginGroup(confirmPaidBoxDialogRect);
            GUI.Box(confirmPaidBoxDialogInnerFrameRect,
                dialog.contentText, confirmPaidBoxDialogInnerFrameStyle);
            //绘制对话框中，核心物品放置区域
            GUI.BeginGroup(confirmPaidBoxItemsRect);
            // Skips rows scrolled fully out above: a scroll of −150 with a 74 px pitch gives row
            // 2, so drawing starts at item index 10 with 5 per row.
            int startLineInPool = Mathf.FloorToInt(-confirmPaidBoxItemsScroll.y / confirmPaidBoxItemsPitch.y);
            int countEachLine = 0;
            // The first drawn row's y is its normal y plus the negative scroll, so partly hidden
            // rows get clipped by the items group.
            Rect drawItemRect = new Rect(confirmPaidBoxItemsScroll.x,
                confirmPaidBoxItemsScroll.y + confirmPaidBoxItemsPitch.y * startLineInPool,
                itemReceivedRect.width,
                itemReceivedRect.height);
            // Each cell shows the item at its minimum quantity, and the cell of the selected index
            // gets the highlight frame instead of a button.
            for (int i = startLineInPool * itemsPerLine; i < paidBox.rouletteItemList.Length; i++) {
                RewardItemRec rec = paidBox.rouletteItemList[i];
                GUI.DrawTexture(drawItemRect, itemReceivedTex);//绘制物品底板
                //每个物品自己的入口，按下之后会弹出这个物品的详情窗口
                drawRewardItem(drawItemRect, rec, rec.qtyMin);
                // The selected cell is drawn with the highlight frame, and because no button is
                // drawn for it, clicking it again does nothing.
                if (confirmPaidBoxActiveIndex == i) {//绘制选中物品边框
                    Rect selectItemFrameAbsRect = new Rect(
                        drawItemRect.x + selectItemFrameRect.x, drawItemRect.y + selectItemFrameRect.y,
                        selectItemFrameRect.width,
                        selectItemFrameRect.height);
                    GUI.DrawTexture(selectItemFrameAbsRect, selectItemFrame);
                }else if (GUI.Button(drawItemRect, string.Empty, transparentStyle)) {
                    // Clicking a cell selects it and builds a preview through startCardViewDialog
                    // on a clone of its record.
                    confirmPaidBoxActiveIndex = i;
                    // On success, the just-opened preview pop-up is closed at once and its target
                    // kept as the confirmation card. onCardViewDialogOk then clears the preview
                    // fields.
                    if (startCardViewDialog((RewardItemRec) rec.Clone(), rec.qtyMin)) {
                        // Opening the preview raised dialogStackBreakTraverse, but drawDialogs has
                        // already drawn this pass, so the confirmation stays on top without
                        // flicker.
                        closeDialog(cardViewDialog);
                        confirmPaidBoxCardViewTarget = cardViewTarget;
                        onCardViewDialogOk();
                    }else {
                        confirmPaidBoxCardViewTarget = null;
                    }
                }
                // Moves to the next column, and after itemsPerLine cells wraps to the start of the
                // next row 74 px down.
                drawItemRect.x += confirmPaidBoxItemsPitch.x;
                countEachLine++;
                if (countEachLine >= itemsPerLine) {
                    drawItemRect.x = confirmPaidBoxItemsScroll.x;
                    drawItemRect.y += confirmPaidBoxItemsPitch.y;
                    countEachLine = 0;
                    
                    //超出可见区域的行不再绘制
                    if(drawItemRect.y >= confirmPaidBoxItemsRect.height){
                        // Stops once the next row would start below the visible height of 368 px,
                        // so off-screen rows cost nothing.
                        break;
                    }
                }
            }
            GUI.EndGroup();

            //绘制滚动条
            if (maxScrollY < 0) {
                // Drawn only when scrolling applies. Its value is the negated scroll over the
                // range 0 to −maxScrollY, and its return value is not read, so the grid scrolls
                // only by dragging.
                GUI.VerticalSlider(confirmPaidBoxSlideRect,
                    -confirmPaidBoxItemsScroll.y, 0, -maxScrollY,
                                    confirmPaidBoxSlideStyle, confirmPaidBoxThumbStyle);
            }
            //绘制卡片
            drawConfirmPaidDialogCard();
            // Both answers clear the selection and borrowed card, so the next opening starts clean
            // even before openDialog's own reset.
            if (GUI.Button(confirmPaidBoxYesButtonRect, string.Empty, dialogMenu.dialogYesButtonStyle)) {
                res = 1;
                confirmPaidBoxActiveIndex = -1;
                confirmPaidBoxCardViewTarget = null;
            }
            // Result 2 runs the deny callback, which the paid-box open button leaves null, so the
            // dialog just closes.
            if (GUI.Button(confirmPaidBoxNoButtonRect, string.Empty, dialogMenu.dialogNoButtonStyle)) {
                res = 2;
                confirmPaidBoxActiveIndex = -1;
                confirmPaidBoxCardViewTarget = null;
            }
            GUI.EndGroup();
            break;
        // Shares the confirmation dialog's frame and yes/no button positions but draws only the
        // purchase picture inside.
        case DIALOGTYPE_BUY_VIP:
            GUI.Box(confirmPaidBoxDialogRect, string.Empty, dialogMenu.dialogStyle);
            GUI.BeginGroup(confirmPaidBoxDialogRect);
            GUI.DrawTexture(buyVipBoxDialogInnerFrameRect, buyVipBgTex);
            if (GUI.Button(confirmPaidBoxYesButtonRect, string.Empty, dialogMenu.dialogYesButtonStyle))
            {
                // Yes returns 1, which runs onVipDialogOk, and No returns 2, which just closes.
                res = 1;
            }
            if (GUI.Button(confirmPaidBoxNoButtonRect, string.Empty, dialogMenu.dialogNoButtonStyle))
            {
                res = 2;
            }
            GUI.EndGroup();
            break;
        default:
            // Used for message boxes such as type 1. dialogMenu decides the result from its own
            // buttons, and dialog.dialogType is passed on to it.
            res = dialogMenu.drawGUI(DialogMenu.defaultPos, dialog.contentText, dialog.dialogType);
            break;
        }
        return res;
    }
    #endregion 界面弹出框管理
}

/*
 * Runs the in-game store screen. It loads the store catalogue, egg-pool table and box-group table,
 * from the server when online or from OfflineManager otherwise, and turns catalogue rows into
 * display slots filtered by the selected tab. The dummy-draw callbacks draw those slots, and the
 * button and popup callbacks drive purchases. Currency buys pass a confirm popup and then a server
 * command or an offline purchase; real-money buys go through ItemMallManager, whose events call
 * back here to place orders, validate them and apply the returned balances. Event handlers are
 * attached in enterState and detached in leaveState, and changeMode rebuilds the slots whenever
 * the catalogue arrives or the tab changes.
 */
using UnityEngine;
using System.Collections.Generic;

using System;
using System.Globalization;
using System.Text.RegularExpressions;

/// <summary>
/// Also serves as the PopupHandler for the confirm popups it creates with itself as owner;
/// onPopupButtonPressed dispatches on the popup id strings used throughout this class.
/// </summary>
public class GUIShangChengStateHandler : GUIStateHandler, PopupHandler {

    /// <summary>
    /// Store tabs. Every tab except KEYCODE shows slots taken from the same catalogue by
    /// changeMode; KEYCODE shows the code entry field and the rewards from the last code used.
    /// </summary>
    public enum Mode { EGG_POOL, ITEM, FOOD, CASH, PROMOTE, SHOP, KEYCODE }
    /// <summary>
    /// One displayable catalogue entry: the row, a preview object built for item/char/supporter
    /// rows, an icon found by texture name, and whether the promotion price applies at the time the
    /// slot was built.
    /// </summary>
    public class ItemmallSlot {
        public GameItemmallData.Data _itemmallData;
        public ItemCharSupporterInfo _itemCharSupporter;
        public Texture2D _icon;
        public bool _promotePrice;
    }

    /// <summary>
    /// Scroll offset of the keycode reward list, copied from the group's _scrolledY every frame the
    /// list is drawn.
    /// </summary>
    private Vector2 _scrollPos = Vector2.zero;
    /// <summary>
    /// Rewards shown after a successful keycode; useKeycodeProductResult replaces the whole list
    /// rather than adding to it.
    /// </summary>
    private List<ItemCharSupporterInfo> _keycodeProductList;
    /// <summary>
    /// Raw catalogue rows; null until loadItemmallResult succeeds, and changeMode builds no slots
    /// while it is null.
    /// </summary>
    private List<GameItemmallData.Data> _itemmallDataList;
    /// <summary>
    /// Egg pool contents and box group contents share one row type and are filtered by group id
    /// when a slot's contents are opened.
    /// </summary>
    private List<GameItemmallEggPoolData.Data> _itemmallEggPoolDataList;
    private List<GameItemmallEggPoolData.Data> _itemmallBoxGroupDataList;
    /// <summary>
    /// _allItemmallSlotList holds every slot built by changeMode; _itemmallSlotList holds the same
    /// slots filtered for the current tab, and every slot index used by the draw and button code
    /// indexes into it.
    /// </summary>
    private List<ItemmallSlot> _itemmallSlotList, _allItemmallSlotList;
    private GUIMain.GUIComponentGroup _scrollGroup, _keycodeGroup, _keycodeGroupScrollList, _shangChengA, _shangChengRad, _charInfo, _charEnergyInfo, _shangChengOffline,
                                      _eggpoolOffline, _charCashGold, _shangChengVip;
    /// <summary>
    /// Icon textures searched by texture name in findIconByName.
    /// </summary>
    private Texture2D[] _iconList;
    private string _keycode = string.Empty;
    /// <summary>
    /// _btnBuyListIndex is set by a draw callback to the slot under a pressed button and consumed,
    /// then reset to -1, by the button handlers; _tutorDrawListIndex of -1 draws every slot, any
    /// other value draws only that slot.
    /// </summary>
    private int _btnBuyListIndex = -1, _tutorDrawListIndex = -1;
    private Mode _selectedMode;


    /// <summary>
    /// Horizontal offset of the second slot in each scroll row, since each row holds two slots.
    /// </summary>
    public int _item2DeltaX = 462;
    /// <summary>
    /// Reused buy command; its item id is read back later by the multi-buy and the result handlers,
    /// so it must keep the id of the buy in progress.
    /// </summary>
    private GameBuyItemmallCmd _buyItemmallCmd;
    /// <summary>
    /// Set once the SHOP tab has filled ItemMallManager's static product request lists, so they are
    /// filled at most once per handler instance.
    /// </summary>
    private bool _isInitedItemmallManager;
    ItemMallManager _itemmallManager;
    /// <summary>
    /// Slot chosen for a real-money purchase, held until the confirm popup or the game-status check
    /// resolves it; changeMode also clears it.
    /// </summary>
    ItemmallSlot _pendingItemmallSlot;
    /// <summary>
    /// Track whether the purchasing and validating wait popups are shown, so Update adds and
    /// removes each popup once per state change instead of every frame.
    /// </summary>
    private bool _purchasing, _validating, _connectingToStore;
    /// <summary>
    /// Order id waiting for a delayed validation retry; null when no retry is scheduled.
    /// </summary>
    private string _retryValidateOrderGuid;
    /// <summary>
    /// Validation retries already run for the current order; MAX_VALIDATE_COUNT caps how many
    /// retries follow failed validations.
    /// </summary>
    private int _validateCount, MAX_VALIDATE_COUNT = 2;
    /// <summary>
    /// Time on the realtimeSinceStartup clock after which Update sends the retry; set to now plus
    /// RETRY_VALIDATE_DELAY_TIME seconds.
    /// </summary>
    private float _retryValidateTime, RETRY_VALIDATE_DELAY_TIME = 5f;
    // keycode
    float _maxScrollY;
    private bool _displayKeycodeProductResult;
    /// <summary>
    /// Resource totals summed from the last keycode result and shown as one text line above the
    /// reward grid.
    /// </summary>
    private int _keycodeProductAddFame;
    private int _keycodeProductAddCash;
    private int _keycodeProductAddExp;
    private int _keycodeProductAddGoldcoin;
    /// <summary>
    /// Marks a multi-buy in progress: buyItemmallResult then collects each result instead of
    /// showing one popup per purchase.
    /// </summary>
    private bool _buyItemmallCountFlag;
    private bool _buyItemmallCountIgnorePay;
    /// <summary>
    /// Number of purchases in the current multi-buy; the collected results are displayed once their
    /// count reaches this value.
    /// </summary>
    private int _buyItemmallCount;
    /// <summary>
    /// Total costs removed once, up front, when a multi-buy is paid offline.
    /// </summary>
    private int _buyItemmallCountReqGoldcoin;
    private int _buyItemmallCountReqCash;
    /// <summary>
    /// Results gathered during a multi-buy, cleared when a new multi-buy starts.
    /// </summary>
    private List<ItemCharSupporterInfo> _buyItemmallCountResultArray;
    /// <summary>
    /// Passed to the offline purchase of a single buy; reset after the buyItemmall popup is
    /// answered.
    /// </summary>
    private bool _buyItemmallIgnorePay;

    /// <summary>
    /// When set, the next buyItemmall call skips the confirm popup and clears the flag, so it
    /// affects one purchase only.
    /// </summary>
    public static bool _tutorForceIgnoreBuyConfirm = false;

#region STATE_HANDLER
    public override string getName() {
        return "ShangCheng";
    }

    /// <summary>
    /// Caches the GUI groups, starts loading the three store tables and adjusts the layout for the
    /// server ID and mode. The group lookups come before the loads because loadItemmallResult calls
    /// changeMode, which writes to these groups.
    /// </summary>
    public override void init() {
        _keycodeProductList = new List<ItemCharSupporterInfo>();
        _itemmallSlotList = new List<ItemmallSlot>();
        _allItemmallSlotList = new List<ItemmallSlot>();
        _buyItemmallCountResultArray = new List<ItemCharSupporterInfo>();

        _keycodeGroup = GUIMain.Instance.getGUIComponentGroup("shangChengKeycode");
        _keycodeGroupScrollList = GUIMain.Instance.getGUIComponentGroup("shangChengKeycodeList");
        _scrollGroup = GUIMain.Instance.getGUIComponentGroup("shangChengScroll");
        // Icon textures come from the scroll group's icon component, whose texture list
        // findIconByName searches by name.
        _iconList = GUIMain.Instance.getGUIComponent(_scrollGroup, "icon")._texture2DList;
        _shangChengA = GUIMain.Instance.getGUIComponentGroup("shangChengA");
        _shangChengRad = GUIMain.Instance.getGUIComponentGroup("shangChengRad");

        _charInfo = GUIMain.Instance.getGUIComponentGroup("charInfo");
        _charEnergyInfo = GUIMain.Instance.getGUIComponentGroup("charEnergyInfo");
        _shangChengOffline = GUIMain.Instance.getGUIComponentGroup("shangChengOffline");
        _eggpoolOffline = GUIMain.Instance.getGUIComponentGroup("eggpoolOffline");
        _charCashGold = GUIMain.Instance.getGUIComponentGroup("charCashGold");
        _shangChengVip = GUIMain.Instance.getGUIComponentGroup("shangChengVip");

        // Egg tab is the default until enterState or a tab button picks another one.
        _selectedMode = Mode.EGG_POOL;
        _itemmallManager = ItemMallManager.Instance;

        // Each load either sends a server command, whose reply arrives through the GameConnection
        // events, or asks the offline loader with the matching result method as callback.
        loadItemmall();
        loadItemmallEggPool();
        loadItemmallBoxGroup();

        // The 91icon component is hidden on every server ID except one.
        if(GameConfig.GameServerID != GameConfig.ServerID.IOS_91PAY) {
            GUIMain.GUIComponentGroup a = GUIMain.Instance.getGUIComponentGroup("shangChengA");
            GUIMain.GUIComponent b = GUIMain.Instance.getGUIComponent(a, "91icon");
            b._visible = false;
        }
        // The keycode tab button is hidden when offline and on the listed server IDs.
        if(!GameConfig.OnlineMode || GameConfig.GameServerID == GameConfig.ServerID.DEMO ||
           GameConfig.GameServerID == GameConfig.ServerID.SERVER_CHS_GOOGLE_PLAY ||
           GameConfig.GameServerID == GameConfig.ServerID.SERVER_CHT_GOOGLE_PLAY ||
           GameConfig.GameServerID == GameConfig.ServerID.APPLE_STORE_CHT ||
           GameConfig.GameServerID == GameConfig.ServerID.SERVER_ZALROVIK_APPSTORE) {
            GUIMain.GUIComponentGroup a = GUIMain.Instance.getGUIComponentGroup("shangChengRad");
            GUIMain.GUIComponent b = GUIMain.Instance.getGUIComponent(a, "radKeycode");
            b._visible = false;
        }
        // Offline layout: the radShop tab moves 20 right and 30 up, every other tab button moves
        // 100 up, and the background and scroll area get fixed positions and heights. These edits
        // change the shared component rects in place.
        if(!GameConfig.OnlineMode) {
            GUIMain.GUIComponentGroup a = GUIMain.Instance.getGUIComponentGroup("shangChengRad");
            foreach(GUIMain.GUIComponent comp in a._guiComponentList) {
                if(comp._name == "radShop") {
                    comp._rect.x += 20.0f;
                    comp._rect.y -= 30.0f;
                } else {
                    comp._rect.y -= 100.0f;
                }
            }
            GUIMain.GUIComponentGroup b = GUIMain.Instance.getGUIComponentGroup("shangChengA");
            b._guiComponentList[0]._rect.y = 90.4f;
            b._guiComponentList[0]._rect.height = 444.0f;
            GUIMain.GUIComponentGroup c = GUIMain.Instance.getGUIComponentGroup("shangChengScroll");
            c._groupRect.y = 126.0f;
            c._groupRect.height = 380.0f;

            // Sets the width of the sixth component of the tab group by list position rather than
            // by name, so reordering that group changes which component is resized.
            _shangChengRad._guiComponentList[5]._rect.width = 118.0f;
        }
    }

    /// <summary>
    /// Attaches every callback this screen needs when flag is true and detaches them when it is
    /// false. Server-result events are used only online; ItemMallManager events are attached in
    /// both modes. Detaching with a new delegate works because delegates for the same method and
    /// target compare equal, so -= removes the one added on entry.
    /// </summary>
    private void setGameConnectionEventHandler(bool flag) {
        if(flag) {
            if(GameConfig.OnlineMode) {
                GameConnection.loadItemmallEvent += new GameConnection.OnloadItemmallDelegate(loadItemmallResult);
                GameConnection.loadItemmallEggPoolEvent += new GameConnection.OnloadItemmallEggPoolDelegate(loadItemmallEggPoolResult);
                GameConnection.loadItemmallBoxGroupEvent += new GameConnection.OnloadItemmallBoxGroupDelegate(loadItemmallBoxGroupResult);
                GameConnection.orderProductEvent += new GameConnection.OnOrderProductDelegate(orderProductResult);
                GameConnection.validateOrderProductEvent += new GameConnection.OnValidateOrderProductDelegate(validateOrderProductResult);
                GameConnection.order360ProductEvent += new GameConnection.OnOrder360ProductDelegate(order360ProductResult);
                GameConnection.validateOrderGoogleProductEvent += new GameConnection.OnValidateOrderGoogleProductDelegate(validateOrderGoogleProductResult);

                // When the event object does not exist, its four handlers are simply not attached
                // or detached.
                if(GameConnectionEvent.Instance != null) {
                    GameConnectionEvent.Instance.buyItemmallEvent += new GameConnectionEvent.OnBuyItemmallDelegate(buyItemmallResult);
                    GameConnectionEvent.Instance.validateItemmallEvent += new GameConnectionEvent.OnValidateItemmallDelegate(validateItemmallResult);
                    GameConnectionEvent.Instance.checkGameStatusEvent += new GameConnectionEvent.OnCheckGameStatusDelegate(checkGameStatusResult);
                    GameConnectionEvent.Instance.useKeycodeProductEvent += new GameConnectionEvent.OnUseKeycodeProductDelegate(useKeycodeProductResult);
                }
            }

            // Store-side callbacks: a finished purchase, and requests to place an order or to
            // validate one with the server.
            ItemMallManager.purchasedEvent += new ItemMallManager.MsgProductPurchasedDelegate(purchasedResult);
            ItemMallManager.requestOrderProductEvent += new ItemMallManager.MsgRequestOrderProductDelegate(requestOrderProduct);
            ItemMallManager.requestValidateOrderProductEvent += new ItemMallManager.MsgRequestValidateOrderProductDelegate(requestValidateOrderProduct);
            ItemMallManager.requestValidateGoogleOrderProductEvent += new ItemMallManager.MsgRequestValidateGoogleOrderProductDelegate(requestValidateGoogleOrderProduct);
        } else {
            if(GameConfig.OnlineMode) {
                GameConnection.loadItemmallEvent -= new GameConnection.OnloadItemmallDelegate(loadItemmallResult);
                GameConnection.loadItemmallEggPoolEvent -= new GameConnection.OnloadItemmallEggPoolDelegate(loadItemmallEggPoolResult);
                GameConnection.loadItemmallBoxGroupEvent -= new GameConnection.OnloadItemmallBoxGroupDelegate(loadItemmallBoxGroupResult);
                GameConnection.orderProductEvent -= new GameConnection.OnOrderProductDelegate(orderProductResult);
                GameConnection.validateOrderProductEvent -= new GameConnection.OnValidateOrderProductDelegate(validateOrderProductResult);
                GameConnection.order360ProductEvent -= new GameConnection.OnOrder360ProductDelegate(order360ProductResult);
                GameConnection.validateOrderGoogleProductEvent -= new GameConnection.OnValidateOrderGoogleProductDelegate(validateOrderGoogleProductResult);

                if(GameConnectionEvent.Instance != null) {
                    GameConnectionEvent.Instance.buyItemmallEvent -= new GameConnectionEvent.OnBuyItemmallDelegate(buyItemmallResult);
                    GameConnectionEvent.Instance.validateItemmallEvent -= new GameConnectionEvent.OnValidateItemmallDelegate(validateItemmallResult);
                    GameConnectionEvent.Instance.checkGameStatusEvent -= new GameConnectionEvent.OnCheckGameStatusDelegate(checkGameStatusResult);
                    GameConnectionEvent.Instance.useKeycodeProductEvent -= new GameConnectionEvent.OnUseKeycodeProductDelegate(useKeycodeProductResult);
                }
            }
            
            ItemMallManager.purchasedEvent -= new ItemMallManager.MsgProductPurchasedDelegate(purchasedResult);
            ItemMallManager.requestOrderProductEvent -= new ItemMallManager.MsgRequestOrderProductDelegate(requestOrderProduct);
            ItemMallManager.requestValidateOrderProductEvent -= new ItemMallManager.MsgRequestValidateOrderProductDelegate(requestValidateOrderProduct);
            ItemMallManager.requestValidateGoogleOrderProductEvent -= new ItemMallManager.MsgRequestValidateGoogleOrderProductDelegate(requestValidateGoogleOrderProduct);
        }
    }

    /// <summary>
    /// Detaches handlers so results arriving after leaving do not update this screen, turns off the
    /// GUILayout mode that the keycode tab turns on, and hides the last keycode result.
    /// </summary>
    public override void leaveState() {
        setGameConnectionEventHandler(false);
        if(GUIMain.Instance != null) {
            GUIMain.Instance.EnableGUILayout = false;
        }
        _displayKeycodeProductResult = false;
    }

    /// <summary>
    /// Attaches handlers, then picks the tab: a string parameter jumps to the matching tab and
    /// selects its radio button; unknown strings keep the last tab.
    /// </summary>
    public override void enterState(EnterStateParam param) {
        setGameConnectionEventHandler(true);

        if(param is EnterStateStringParam) {
            EnterStateStringParam stringParam = (EnterStateStringParam)param;
            if(stringParam._stringParam == "chargeEnergy") {
                GUIMain.GUIComponentGroup radGroup = GUIMain.Instance.getGUIComponentGroup("shangChengRad");
                GUIMain.Instance.selectGUIComponent(radGroup, "radItem");
                _selectedMode = Mode.ITEM;
            } else if(stringParam._stringParam == "chargeCash") {
                GUIMain.GUIComponentGroup radGroup = GUIMain.Instance.getGUIComponentGroup("shangChengRad");
                GUIMain.Instance.selectGUIComponent(radGroup, "radCash");
                _selectedMode = Mode.CASH;
            } else if(stringParam._stringParam == "chargeGoldcoin") {
                GUIMain.GUIComponentGroup radGroup = GUIMain.Instance.getGUIComponentGroup("shangChengRad");
                GUIMain.Instance.selectGUIComponent(radGroup, "radShop");
                _selectedMode = Mode.SHOP;
            } else if(stringParam._stringParam == "promote") {
                GUIMain.GUIComponentGroup radGroup = GUIMain.Instance.getGUIComponentGroup("shangChengRad");
                GUIMain.Instance.selectGUIComponent(radGroup, "radPromote");
                _selectedMode = Mode.PROMOTE;
            }
        }
        // Re-entering without a parameter while the last tab was SHOP returns to the egg tab
        // instead.
        if(param == null && _selectedMode == Mode.SHOP) {
            GUIMain.GUIComponentGroup radGroup = GUIMain.Instance.getGUIComponentGroup("shangChengRad");
            GUIMain.Instance.selectGUIComponent(radGroup, "radEgg");
            _selectedMode = Mode.EGG_POOL;
        }
        // Builds the slots with whatever catalogue is loaded; if it is still loading,
        // loadItemmallResult calls changeMode again when it arrives.
        changeMode(_selectedMode);
    }
#endregion // STATE_HANDLER

    /// <summary>
    /// Switches tab: sets group visibility, rebuilds both slot lists from the catalogue, filters
    /// them for the tab and sets the scroll list row count. It also drops any pending real-money
    /// slot.
    /// </summary>
    private void changeMode(Mode mode) {
        GUIMain.Instance.resetScrollPos(_scrollGroup);

        // Under the two listed Android pay methods, SHOP opens an external top-up page in the
        // browser with the login token and server id, and the screen stays on the previous tab by
        // setting mode back to _selectedMode and reselecting that tab's radio button.
        if(mode == Mode.SHOP) {
            if(GameConfig.androidPayMethod == ItemMallManager.AndroidPayMethod.PAY_ZALROVIK || GameConfig.androidPayMethod == ItemMallManager.AndroidPayMethod.PAY_ZALROVIK_MYCARD) {
                string urlFormat = string.Empty;
                if(GameConfig.androidPayMethod == ItemMallManager.AndroidPayMethod.PAY_ZALROVIK) {
                    urlFormat = "http://www.zalrovik.com/account/login/token?token={0}&fwd=http%3A%2F%2Fm.zalrovik.com%2Fpayment%2Ftopup%3Fgame_key%3Dws%26server_id%3D{1}";
                } else if(GameConfig.androidPayMethod == ItemMallManager.AndroidPayMethod.PAY_ZALROVIK_MYCARD) {
                    urlFormat = "http://www.zalrovik.com/account/login/token?token={0}&fwd=http%3A%2F%2Fm.zalrovik.com%2Fpayment%2Ftopup%3Fgame_key%3Dws%26server_id%3D{1}%26version%3Dmycard";
                }
                Application.OpenURL(string.Format(urlFormat, LoginDialog.instance().zalrovikToken, LoginDialog.instance().zalrovikServerID));
                mode = _selectedMode;
                GUIMain.GUIComponentGroup radGroup = GUIMain.Instance.getGUIComponentGroup("shangChengRad");
                switch(mode) {
                    case Mode.EGG_POOL: GUIMain.Instance.selectGUIComponent(radGroup, "radEgg"); break;
                    case Mode.ITEM: GUIMain.Instance.selectGUIComponent(radGroup, "radItem"); break;
                    case Mode.FOOD: GUIMain.Instance.selectGUIComponent(radGroup, "radFood"); break;
                    case Mode.CASH: GUIMain.Instance.selectGUIComponent(radGroup, "radCash"); break;
                    case Mode.PROMOTE: GUIMain.Instance.selectGUIComponent(radGroup, "radPromote"); break;
                    case Mode.KEYCODE: GUIMain.Instance.selectGUIComponent(radGroup, "radKeycode"); break;
                }
            }
        }


		// Starts with the list and keycode groups hidden; the branches below turn on what the tab
		// needs.
		_scrollGroup._visible = false;
        _keycodeGroup._visible = false;
        _keycodeGroupScrollList._visible = false;

		// Slots are rebuilt from scratch on every tab change, so filtering never works on an
		// already filtered list.
		_itemmallSlotList.Clear();
        _allItemmallSlotList.Clear();
        _pendingItemmallSlot = null;
        
        // SHOP shows only the fixed offline store panel; offline EGG_POOL and PROMOTE show their
        // own fixed panels; every other case shows the scroll list, with the character and
        // currency panels only online.
        if(mode == Mode.SHOP) {
            _scrollGroup._visible = false;
            _shangChengA._visible = false;
            _shangChengRad._visible = false;
            _charInfo._visible = false;
            _charEnergyInfo._visible = false;
            _shangChengOffline._visible = true;
            _eggpoolOffline._visible = false;
            _charCashGold._visible = false;
            _shangChengVip._visible = false;
        } else if(mode == Mode.EGG_POOL && !GameConfig.OnlineMode) {
            _scrollGroup._visible = false;
            _shangChengA._visible = true;
            _shangChengRad._visible = true;
            _charInfo._visible = false;
            _charEnergyInfo._visible = false;
            _shangChengOffline._visible = false;
            _eggpoolOffline._visible = true;
            _charCashGold._visible = false;
            _shangChengVip._visible = false;
        } else if(mode == Mode.PROMOTE && !GameConfig.OnlineMode) {
            _scrollGroup._visible = false;
            _shangChengA._visible = true;
            _shangChengRad._visible = true;
            _charInfo._visible = false;
            _charEnergyInfo._visible = false;
            _shangChengOffline._visible = false;
            _eggpoolOffline._visible = false;
            _charCashGold._visible = false;
            _shangChengVip._visible = true;
        } else {
            _scrollGroup._visible = true;
            _shangChengA._visible = true;
            _shangChengRad._visible = true;
            _charInfo._visible = GameConfig.OnlineMode;
            _charEnergyInfo._visible = GameConfig.OnlineMode;
            _shangChengOffline._visible = false;
            _eggpoolOffline._visible = false;
            _charCashGold._visible = GameConfig.OnlineMode;
            _shangChengVip._visible = false;
        }

        // KEYCODE needs GUILayout for the text field; every other tab marks the scroll list
        // visible, and for offline SHOP, PROMOTE and EGG_POOL the scroll group's draw callback
        // returns early, so nothing is drawn there.
        if(mode == Mode.KEYCODE) {
            GUIMain.Instance.EnableGUILayout = true;
            _keycodeGroup._visible = true;
            _keycodeGroupScrollList._visible = true;
        } else {
            _scrollGroup._visible = true;
        
		    // Without a loaded catalogue both lists stay empty and only the row count below is
		    // reset.
		    if(_itemmallDataList != null) {
			    foreach(GameItemmallData.Data itemmallData in _itemmallDataList) {
                    // A row is in promotion when now lies between its begin and end dates, both
                    // ends included.
                    bool promotePrice = itemmallData._promoteDateBegin <= DateTime.Now && DateTime.Now <= itemmallData._promoteDateEnd;
                    // Online, a row sold only during promotion is skipped outside its promotion
                    // window.
                    if(itemmallData._sellOnlyPromote > 0 && GameConfig.OnlineMode && promotePrice == false) {
                        continue;
                    }
                    // Offline, the promotion window compares month and day only, ignoring the
                    // year. The format M0dd writes the month, a literal 0 and a two-digit day,
                    // which equals month times 1000 plus day: 15 January gives 1015 and 3 October
                    // gives 10003, so numeric order follows calendar order within one year.
                    if(itemmallData._sellOnlyPromote > 0 && !GameConfig.OnlineMode) {
                        int curMMdd = int.Parse(DateTime.Now.ToString("M0dd"));
                        int startMMdd = int.Parse(itemmallData._promoteDateBegin.ToString("M0dd"));
                        int endMMdd = int.Parse(itemmallData._promoteDateEnd.ToString("M0dd"));
                        if(curMMdd >= startMMdd && curMMdd <= endMMdd) {
                            promotePrice = true;
                        } else {
                            continue;
                        }
                    }
				    // Every kept row becomes one slot added to both lists; the tab filter below
				    // removes from _itemmallSlotList only.
				    ItemmallSlot itemmallSlot = new ItemmallSlot();
				    itemmallSlot._itemmallData = itemmallData;
				    itemmallSlot._itemCharSupporter = null;
				    itemmallSlot._icon = findIconByName(itemmallData._iconName);
                    itemmallSlot._promotePrice = promotePrice;

				    // Rows that point at an item, character or supporter get a preview object
				    // built from the inventory info tables with the row's quantity and quality, so
				    // the slot can draw its icon, name, stars and attributes; other rows keep a
				    // null preview and use the named icon.
				    if(itemmallData._itemOrCharInfoId > 0) {
					    switch(itemmallData._type) {
						    case "item": {
							    InvItemInfo itemInfo = Inventory.mainInstance.invItemInfoRes.getItemInfo(itemmallData._itemOrCharInfoId);
							    InvItemData invItemData = InvItemData.createItemData(itemInfo, itemmallData._qty, itemmallData._quality);
							    itemmallSlot._itemCharSupporter = new ItemCharSupporterInfo();
							    itemmallSlot._itemCharSupporter.ItemData = invItemData;
							    break;
						    }
						    // Preview character at its initial level with empty bonus attributes
						    // and five empty equipment slots.
						    case "char": {
							    CharInfo charInfo = Inventory.mainInstance.charInfoRes.getCharInfo(itemmallData._itemOrCharInfoId);
							    CharAttrib charAttrib = new CharAttrib();
							    charAttrib.charInfo = charInfo;
							    charAttrib.kingdomNameId = charInfo.kingdomNameId;
							    charAttrib.quality = itemmallData._quality;
							    charAttrib.level = charInfo.initLevel;
							    charAttrib.addCharPrimaryAttrib = new CharPrimaryAttrib();
							    charAttrib.addUnitAttrib = new UnitAttrib();
							    charAttrib.equipment = new InvItemData[5];
							    itemmallSlot._itemCharSupporter = new ItemCharSupporterInfo();
							    itemmallSlot._itemCharSupporter.CharAttrib = charAttrib;
							    break;
						    }
						    // Preview supporter with two empty equipment slots.
						    case "supporter": {
							    SupporterInfo supporterInfo = Inventory.mainInstance.supporterInfoRes.getSupporterInfo(itemmallData._itemOrCharInfoId);
							    SupporterAttrib supporterAttrib = new SupporterAttrib();
							    supporterAttrib.supporterInfo = supporterInfo;
							    supporterAttrib.kingdomNameId = supporterInfo.kingdomNameId;
							    supporterAttrib.quality = itemmallData._quality;
							    supporterAttrib.equipment = new InvItemData[2];
							    itemmallSlot._itemCharSupporter = new ItemCharSupporterInfo();
							    itemmallSlot._itemCharSupporter.SupporterAttrib = supporterAttrib;
							    break;
						    }
					    }
				    }

                    _itemmallSlotList.Add(itemmallSlot);
                    _allItemmallSlotList.Add(itemmallSlot);
			    }
			    // Each filter walks the list from the end, so RemoveAt never shifts an entry that
			    // has not been checked yet.
			    switch(mode) {
				    // EGG_POOL keeps egg rows only.
				    case Mode.EGG_POOL:
					    for(int i = _itemmallSlotList.Count - 1; i >= 0; --i) {
						    GameItemmallData.Data itemmallData = _itemmallSlotList[i]._itemmallData;
						    if(itemmallData._type != "egg") {
							    _itemmallSlotList.RemoveAt(i);
						    }
					    }
					    break;
				    // ITEM keeps item, char and supporter rows with a positive info id, plus box
				    // rows and addValue rows that add no cash; food items are then dropped because
				    // the FOOD tab lists them.
				    case Mode.ITEM:
					    for(int i = _itemmallSlotList.Count - 1; i >= 0; --i) {
						    GameItemmallData.Data itemmallData = _itemmallSlotList[i]._itemmallData;
						    if(itemmallData._itemOrCharInfoId <= 0 ||
                               (itemmallData._type != "item" && itemmallData._type != "char" && itemmallData._type != "supporter") ) {
                                   if(itemmallData._type == "box") {
                                       // 封包是道具
                                   } else if(itemmallData._type == "addValue" && itemmallData._addCash == 0) {
                                       // 體力
                                   } else {
                                       _itemmallSlotList.RemoveAt(i);
                                       // After RemoveAt, index i no longer holds this slot and may
                                       // be past the end, so the food check below must not run for
                                       // it.
                                       continue;
                                   }
						    }
                            if(_itemmallSlotList[i]._itemCharSupporter != null &&
                               _itemmallSlotList[i]._itemCharSupporter._isItem &&
                               _itemmallSlotList[i]._itemCharSupporter.ItemData.itemInfo.itemClass == InvItemClass.FOOD) {
                                _itemmallSlotList.RemoveAt(i);
                            }
					    }
					    break;
				    // FOOD keeps item rows with a positive info id whose preview item class is
				    // FOOD.
				    case Mode.FOOD:
					    for(int i = _itemmallSlotList.Count - 1; i >= 0; --i) {
						    GameItemmallData.Data itemmallData = _itemmallSlotList[i]._itemmallData;
						    if(itemmallData._itemOrCharInfoId <= 0 || itemmallData._type != "item") {
							    _itemmallSlotList.RemoveAt(i);
						    } else if(_itemmallSlotList[i]._itemCharSupporter != null &&
                               _itemmallSlotList[i]._itemCharSupporter._isItem &&
                               _itemmallSlotList[i]._itemCharSupporter.ItemData.itemInfo.itemClass != InvItemClass.FOOD) {
                            _itemmallSlotList.RemoveAt(i);
                        }
					    }
					    break;
				    // CASH keeps addValue rows that add a positive amount of cash.
				    case Mode.CASH:
					    for(int i = _itemmallSlotList.Count - 1; i >= 0; --i) {
						    GameItemmallData.Data itemmallData = _itemmallSlotList[i]._itemmallData;
						    if(itemmallData._type != "addValue" ||
						       itemmallData._addCash <= 0) {
							    _itemmallSlotList.RemoveAt(i);
						    }
					    }
					    break;
                    // PROMOTE keeps rows of any type whose promotion price applies now.
                    case Mode.PROMOTE:
					    for(int i = _itemmallSlotList.Count - 1; i >= 0; --i) {
                            if(!_itemmallSlotList[i]._promotePrice) {
							    _itemmallSlotList.RemoveAt(i);
						    }
					    }
                        break;
				    // SHOP keeps shop rows, the real-money products.
				    case Mode.SHOP:
					    for(int i = _itemmallSlotList.Count - 1; i >= 0; --i) {
						    GameItemmallData.Data itemmallData = _itemmallSlotList[i]._itemmallData;
						    if(itemmallData._type != "shop") {
							    _itemmallSlotList.RemoveAt(i);
						    }
					    }
                        // The first time SHOP has products, ItemMallManager's static request lists
                        // are filled in slot order so the store can be asked for them. The title
                        // drops the first productPrefix.Length characters: with prefix "a.b." the
                        // identifier "a.b.gold100" gives "gold100".
                        if(_isInitedItemmallManager == false && _itemmallSlotList.Count > 0) {
                            _isInitedItemmallManager = true;
                            int productCount = _itemmallSlotList.Count;
                            if(productCount > 0) {
                                ItemMallManager.requestProductTitle = new List<string>(productCount);
                                ItemMallManager.requestProductIdentifiers = new List<string>(productCount);
                                ItemMallManager.requestProductIsConsumable = new List<bool>(productCount);
                                for(int i = 0; i < _itemmallSlotList.Count; ++i) {
                                    GameItemmallData.Data itemmallData = _itemmallSlotList[i]._itemmallData;
                                    ItemMallManager.requestProductTitle.Add(itemmallData._productIdentifier.Substring(ItemMallManager.productPrefix.Length));
                                    ItemMallManager.requestProductIdentifiers.Add(itemmallData._productIdentifier);
                                    // A product counts as consumable when its _consumable value is
                                    // positive.
                                    ItemMallManager.requestProductIsConsumable.Add(itemmallData._consumable > 0);
                                    if(GameConfig.DebugMode) Debug.Log(ItemMallManager.requestProductTitle[i] + " " + ItemMallManager.requestProductIdentifiers[i] + " " + ItemMallManager.requestProductIsConsumable[i]);
                                }
                            }
                        }
					    break;
			    }
                sort();
		    }
            // Two slots per row, so rows equal the slot count divided by 2, rounded up: 5 slots
            // give 3 rows, the last holding one slot; no slots give 0 rows.
            _scrollGroup._listItemDetail._curItemCount = 0;
            if(_itemmallSlotList.Count > 0) {
                _scrollGroup._listItemDetail._curItemCount = (int)Mathf.Ceil(_itemmallSlotList.Count / 2.0f);
            }
        }
        // Stored last so the browser redirect case above keeps the previous tab selected.
        _selectedMode = mode;
    }

    private void sort() {
    }

    /// <summary>
    /// Unity calls this every frame. It sends a scheduled validation retry once its time has
    /// passed, and shows or removes the validating and purchasing wait popups to match
    /// ItemMallManager's current step.
    /// </summary>
    private void Update() {
        if(_itemmallManager != null) {
            // The counter is raised before the request so validateOrderProductResult sees the new
            // count if this retry fails too; clearing the order id makes the retry fire once.
            if(_retryValidateOrderGuid != null && _retryValidateTime < Time.realtimeSinceStartup) {
                ++_validateCount;
                _itemmallManager.LogMessage(TextResLang.get(GameConfig.TextResGroupEnum.LogMessage, 2));
                requestValidateOrderProduct(_retryValidateOrderGuid);
                _retryValidateOrderGuid = null;
            }
            // Any of the three validation steps counts as validating; the flag makes the popup be
            // added when validation starts and removed when it ends.
            if(_itemmallManager.shopStep == ItemMallManager.ShopStepEnum.VALIDATE_PURCHASE || 
               _itemmallManager.shopStep == ItemMallManager.ShopStepEnum.WAIT_VALIDATE_PURCHASE || 
               _itemmallManager.shopStep == ItemMallManager.ShopStepEnum.FINISH_VALIDATE_PURCHASE)  {
                if(_validating == false) {
                    PopupInfo popup = PopupInfo.Create(null, "waitValidating", TextResLang.get(GameConfig.TextResGroupEnum.Popup, 126), PopupType.MANUAL_CANCEL, PopupButtonType.NONE, PopupButtonType.NONE, 1.0f);
                    GUIPopupStateHandler.Instance.addPopup(popup);
                    _validating = true;
                }
            } else {
                if(_validating == true) {
                    _validating = false;
                    GUIPopupStateHandler.Instance.removePopup("waitValidating");
                }
            }
            if(_itemmallManager.IsWaitingPurchase()) {
                if(_purchasing == false) {
                    PopupInfo popup = PopupInfo.Create(null, "waitPurchasing", TextResLang.get(GameConfig.TextResGroupEnum.Popup, 58), PopupType.MANUAL_CANCEL, PopupButtonType.NONE, PopupButtonType.NONE, 1.0f);
                    GUIPopupStateHandler.Instance.addPopup(popup);
                    _purchasing = true;
                }
            } else {
                if(_purchasing == true) {
                    _purchasing = false;
                    GUIPopupStateHandler.Instance.removePopup("waitPurchasing");
                }
            }
        }
    }

    /// <summary>
    /// Handles buttons of popups created with this handler as owner, keyed by popup id, and returns
    /// true when the id is one of its own. buyItemmall and buyItemmallEggCount also call it
    /// directly with OK to skip the confirmation.
    /// </summary>
    public bool onPopupButtonPressed(string popupId, PopupButtonType buttonType) {
        // Single buy: online, the egg list popup opens first for egg pool slots, then the stored
        // command is sent and its reply reaches buyItemmallResult; offline, OfflineManager
        // performs the buy with the loaded tables and reports to buyItemmallResult.
        if(popupId == "buyItemmall") {
            if(buttonType == PopupButtonType.OK) {
                if(GameConfig.OnlineMode) {
                    if(_buyItemmallCmd != null) {
                        startEggPoolPopup(_buyItemmallCmd._itemmallId);
						GameConnectionEvent.Instance.excuteCmd(_buyItemmallCmd);
					}
                } else {
                    startEggPoolPopup(_buyItemmallCmd._itemmallId);
					OfflineManager.Instance.buyItemmall(_buyItemmallCmd._itemmallId, 
                                                        _itemmallDataList,
                                                        _itemmallEggPoolDataList,
                                                        _itemmallBoxGroupDataList,
                                                        buyItemmallResult,
                                                        _buyItemmallIgnorePay);
                }
			}
            // Cleared whatever button was pressed, so the next buy starts with payment required.
            _buyItemmallIgnorePay = false;
            return true;
        } else if(popupId == "buyItemmallCount") {
            // Multi-buy is carried out only offline: the total cost is removed once up front, then
            // each purchase runs with ignorePay true so it is not charged again. With a count of
            // 10 the loop makes 9 buys and the call after it the tenth, giving the 10 results
            // buyItemmallResult waits for.
            if(buttonType == PopupButtonType.OK) {
                if(GameConfig.OnlineMode == false) { // 離線模式時
                    if(_buyItemmallCountIgnorePay == false) {
                        if(_buyItemmallCountReqCash > 0) {
                            Inventory.mainInstance.removeQuantityResource(Inventory.QuantityResourceEnum.CASH, _buyItemmallCountReqCash);
                        }
                        if(_buyItemmallCountReqGoldcoin > 0) {
                            Inventory.mainInstance.removeQuantityResource(Inventory.QuantityResourceEnum.GOLDCOIN, _buyItemmallCountReqGoldcoin);
                        }
                    }
                    for(int i = 0; i < _buyItemmallCount - 1; ++i) {
                        OfflineManager.Instance.buyItemmall(_buyItemmallCmd._itemmallId, 
                                                            _itemmallDataList,
                                                            _itemmallEggPoolDataList,
                                                            _itemmallBoxGroupDataList,
                                                            buyItemmallResult,
                                                            true);
                    }
                    // The last purchase of a multi-buy of the base character egg uses the 5-star
                    // egg id instead when that slot is on the current tab; otherwise it repeats
                    // the same id.
                    ItemmallSlot f2005Slot = null;
                    if(_buyItemmallCmd._itemmallId == GameConfig.ITEMMALL_ID_EGG_CHAR && (f2005Slot = getItemmallSlotFormItemmallId(GameConfig.ITEMMALL_ID_EGG_CHAR_5_STAR)) != null) {
                        OfflineManager.Instance.buyItemmall(GameConfig.ITEMMALL_ID_EGG_CHAR_5_STAR, 
                                                            _itemmallDataList,
                                                            _itemmallEggPoolDataList,
                                                            _itemmallBoxGroupDataList,
                                                            buyItemmallResult,
                                                            true);
                    } else {
                        OfflineManager.Instance.buyItemmall(_buyItemmallCmd._itemmallId, 
                                                            _itemmallDataList,
                                                            _itemmallEggPoolDataList,
                                                            _itemmallBoxGroupDataList,
                                                            buyItemmallResult,
                                                            true);
                    }
                    // Reports the goldcoin spend to the analytics library when that is enabled and
                    // the multi-buy was paid.
                    if(_buyItemmallCountIgnorePay == false && _buyItemmallCountReqGoldcoin > 0 && GameConfig.ENABLE_UMENG) {
                        Umeng.GA.Use(_buyItemmallCmd._itemmallId, _buyItemmallCount, _buyItemmallCountReqGoldcoin);
                    }
                }
            }
            return true;
        } else if(popupId == "chargeCash") {
            // Top-up prompt: from another screen this state is entered with a parameter that
            // enterState maps to the cash tab; already here, the tab is selected directly.
            if(buttonType == PopupButtonType.OK) {
                if(GUIMainEventHandler.Instance.CurStateHandler != this) {
                    EnterStateStringParam param = new EnterStateStringParam();
                    param._stringParam = "chargeCash";
                    GUIMainEventHandler.Instance.updateState(this, param);
                } else {
                    GUIMain.GUIComponentGroup radGroup = GUIMain.Instance.getGUIComponentGroup("shangChengRad");
                    GUIMain.Instance.selectGUIComponent(radGroup, "radCash");
                    changeMode(Mode.CASH);
                }
            }
            return true;
        } else if(popupId == "chargeGoldcoin") {
            if(buttonType == PopupButtonType.OK) {
                if(GUIMainEventHandler.Instance.CurStateHandler != this) {
                    EnterStateStringParam param = new EnterStateStringParam();
                    param._stringParam = "chargeGoldcoin";
                    GUIMainEventHandler.Instance.updateState(this, param);
                } else {
                    GUIMain.GUIComponentGroup radGroup = GUIMain.Instance.getGUIComponentGroup("shangChengRad");
                    GUIMain.Instance.selectGUIComponent(radGroup, "radShop");
                    changeMode(Mode.SHOP);
                }
            }
            return true;
        } else if(popupId == "confirmPurchase") {
            // Real-money confirm: online, a game-status check is sent and checkGameStatusResult
            // then starts the purchase; offline, the store's offline purchase starts at once and
            // the slot is consumed. Cancel drops the pending slot.
            if(buttonType == PopupButtonType.OK) {
                if(GameConfig.OnlineMode) {
                    GameCheckGameStatusCmd cmd = new GameCheckGameStatusCmd();
                    GameConnectionEvent.Instance.excuteCmd(cmd);
                } else if ((_pendingItemmallSlot != null)) {
                    _itemmallManager.MsgRequestOfflinePurchase(_pendingItemmallSlot._itemmallData._productIdentifier, _pendingItemmallSlot._itemmallData._name, _pendingItemmallSlot._itemmallData._costPay);
                    _pendingItemmallSlot = null;
                }
            } else {
                _pendingItemmallSlot = null;
            }
            return true;
        } else if(popupId == "confirmPurchaseVip") {
            if(buttonType == PopupButtonType.OK) {
                // Hands VIP payment to a component found on a scene object looked up by name.
                GameObject.Find("LanriLioObject").GetComponent<LanriLio>().CallPaymentWithType("OnPayedVIP");
            }
            return true;
        }
        return false;
    }

    /// <summary>
    /// Dispatches presses by group and component name and returns true when handled here. Tab
    /// buttons only call changeMode.
    /// </summary>
    public override bool onButtonPressed(GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component) {
        string groupName = componentGroup._groupName;
        string componentName = component._name;
		if(groupName == "shangChengRad") {
            if(componentName == "radActivity") {
                return true;
			} else if(componentName == "radEgg") {
				changeMode(Mode.EGG_POOL);
				return true;
			} else if(componentName == "radItem") {
				changeMode(Mode.ITEM);
				return true;
			} else if(componentName == "radFood") {
				changeMode(Mode.FOOD);
				return true;
			} else if(componentName == "radCash") {
				changeMode(Mode.CASH);
                return true;
			} else if(componentName == "radPromote") {
				changeMode(Mode.PROMOTE);
				return true;
			} else if(componentName == "radShop") {
				changeMode(Mode.SHOP);
				return true;
            } else if(componentName == "radKeycode") {
                changeMode(Mode.KEYCODE);
                return true;
            }
        } else if (groupName == "shangChengA") {
            if(componentName == "91icon") {
            }
            return true;
        } else if(groupName == "shangChengKeycode") {
            // Sends the typed code; this branch then falls through to the final return false.
            if(componentName == "btnKeycode") {
                useKeycode();
            }
        } else if(groupName == "shangChengScroll" ||
                  groupName == "shangChengOffline" ||
                  groupName == "eggpoolOffline") {
            // Buy buttons read the slot index recorded by the draw callback just before it
            // forwarded the press; -1 means no draw pass recorded one, and the press is ignored.
            if(componentName == "btnBuy" ||
               componentName == "btn1" ||
               componentName == "btn2" ||
               componentName == "btn3" ||
               componentName == "btn4" ||
               componentName == "btn5") {
                if(_btnBuyListIndex != -1) {
                    ItemmallSlot itemmallSlot = _itemmallSlotList[_btnBuyListIndex];
                    buyItemmall(itemmallSlot);
                    _btnBuyListIndex = -1;
                }
                return true;
            } else if(componentName == "btnContent") {
                // Opens the egg pool or box group contents for the recorded slot; the egg pool
                // wins when both group ids are set.
                if(_btnBuyListIndex != -1) {
                    ItemmallSlot itemmallSlot = _itemmallSlotList[_btnBuyListIndex];
                    Debug.Log(itemmallSlot._itemmallData._name);
                    Debug.Log(itemmallSlot._itemmallData._eggPoolGroupId);
                    if(itemmallSlot._itemmallData._eggPoolGroupId > 0) {
                        popupEggPoolData(itemmallSlot);
                    } else if(itemmallSlot._itemmallData._boxGroupId > 0) {
                        popupBoxGroupData(itemmallSlot);
                    }   
                    _btnBuyListIndex = -1;
                }
                return true;
            }
        } else if(groupName == "shangChengVip") {
            // Only players at VIP level 0 get the confirm popup.
            if (componentName == "btnPayVip") {
                int vipLevel = Inventory.mainInstance.getVIP();
                if (vipLevel == 0) {
                    PopupInfo popup = PopupInfo.Create(this, "confirmPurchaseVip", TextResLang.get(GameConfig.TextResGroupEnum.Popup, 54), PopupType.MANUAL_CANCEL, PopupButtonType.OK, PopupButtonType.CANCEL, 1.0f);
                    GUIPopupStateHandler.Instance.addPopup(popup);
                }
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Custom drawing of store components by group and name, returning true when drawn here. For
    /// the scroll list it is called once per row index and draws two slots per row, with slot index
    /// equal to row times 2 plus column.
    /// </summary>
    public override bool onDummyDrawComponent(GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component) {
        string groupName = componentGroup._groupName;
        string componentName = component._name;
        Rect rect = component._rect;
        if(groupName == "shangChengScroll") {
            // Offline SHOP, PROMOTE and EGG_POOL use their own fixed panels, so the list draws
            // nothing.
            if(GameConfig.OnlineMode == false && 
               (_selectedMode == Mode.SHOP || _selectedMode == Mode.PROMOTE || _selectedMode == Mode.EGG_POOL)) {
                return true;
            }
            // Row offset is the row index times the group's per-row step.
            rect.x += listItemIndex * componentGroup._listItemDetail._nextItemDeltaX;
            rect.y += listItemIndex * componentGroup._listItemDetail._nextItemDeltaY;
            Rect orgRect = rect;
            for(int j = 0; j < 2; ++j) {
                // Skips the empty second column of the last row: with 5 slots, row 2 column 1
                // would be slot 5, past the end.
                if(listItemIndex * 2 + j >= _itemmallSlotList.Count) {
                    continue;
                }
                // While a tutorial slot is set, every other slot is skipped.
                if(_tutorDrawListIndex != -1 && listItemIndex * 2 + j != _tutorDrawListIndex) {
                    continue;
                }
                ItemmallSlot itemmallSlot = _itemmallSlotList[listItemIndex * 2 + j];
                rect = orgRect;
                // The second column is shifted right by _item2DeltaX.
                rect.x += j * _item2DeltaX;
                if(componentName == "bg") {
                    GUIMain.Instance.drawScaleTexture(rect, component._texture2DList[1]);
                } else if (componentName == "btnBuy") {
                    GUIStyle buyStyle = GUIMain.Instance.getGUIStyle();
                    // SHOP buy buttons use the third and fourth textures, other tabs the first and
                    // second.
                    if(_selectedMode == Mode.SHOP) {
                        buyStyle.normal.background = component._texture2DList[2];
                        buyStyle.active.background = component._texture2DList[3];
                    } else {
                        buyStyle.normal.background = component._texture2DList[0];
                        buyStyle.active.background = component._texture2DList[1];
                    }
                    // A click records the slot and forwards the press to GUIMain, which calls back
                    // onButtonPressed with the same group and component.
                    if(GUI.Button(rect, string.Empty, buyStyle)) {
                        _btnBuyListIndex = listItemIndex * 2 + j;
                        GUIMain.Instance.onButtonPressed(componentGroup, listItemIndex, component);
                    }
                } else if(componentName == "icon") {
                    // Offline CASH draws the slot's own icon without a frame. OnlineMode is false
                    // in this branch, so the promotion badge always gets the offline size of 43 by
                    // 23.
                    if(GameConfig.OnlineMode == false && _selectedMode == Mode.CASH) {
                        ItemCharSupporterInfo _itemCharSupporter = itemmallSlot._itemCharSupporter;
                        if(itemmallSlot._icon != null) {
                            GUI.DrawTexture(rect, itemmallSlot._icon);
                        }
                        if(itemmallSlot._promotePrice) {
                            rect.x += 45.0f;
                            rect.y -= GameConfig.OnlineMode ? 3 : 10;
                            rect.width = GameConfig.OnlineMode ? 34 : 43;
                            rect.height = GameConfig.OnlineMode ? 34 : 23;
                            GUI.DrawTexture(rect, component._texture2DList[20]);
                        }
                    } else {
                        // Other tabs draw the frame, then a 62 by 62 icon inset by 3; a preview
                        // object's icon wins over the named icon.
                        GUI.DrawTexture(rect, component._texture2DList[0]);
                        rect.x += 3.0f;
                        rect.y += 3.0f;
                        rect.width = 62;
                        rect.height = 62;
                        ItemCharSupporterInfo _itemCharSupporter = itemmallSlot._itemCharSupporter;
                        if(_itemCharSupporter != null) {
                            GUI.DrawTexture(rect, _itemCharSupporter.getDisplayIcon());
                        } else if(itemmallSlot._icon != null) {
                            GUI.DrawTexture(rect, itemmallSlot._icon);
                        }
                        // Promotion badge near the top right of the icon: 45 to the right, and
                        // online 34 by 34 raised 3, offline 43 by 23 raised 10.
                        if(itemmallSlot._promotePrice) {
                            rect.x += 45.0f;
                            rect.y -= GameConfig.OnlineMode ? 3 : 10;
                            rect.width = GameConfig.OnlineMode ? 34 : 43;
                            rect.height = GameConfig.OnlineMode ? 34 : 23;
                            GUI.DrawTexture(rect, component._texture2DList[20]);
                        }
                    }
                } else if (componentName == "btnIcon") {
                    // Icon clicks open contents only in the EGG_POOL, ITEM and PROMOTE tabs, and
                    // only for egg and box rows.
                    switch(_selectedMode) {
                    case Mode.EGG_POOL:
                    case Mode.ITEM:
                    case Mode.PROMOTE:
                        if(itemmallSlot._itemmallData._type == "egg" ||
                           itemmallSlot._itemmallData._type == "box") {
                            if(GUIMain.Instance.drawDummyButton(rect)) {
                                if(itemmallSlot._itemmallData._type == "egg") {
                                    popupEggPoolData(itemmallSlot);
                                } else if(itemmallSlot._itemmallData._type == "box") {
                                    popupBoxGroupData(itemmallSlot);
                                }
                            }
                        }
                        break;
                    }
                } else if(componentName == "btnContent") {
                    // Same tabs and row types as btnIcon, but the press goes through
                    // onButtonPressed, which opens the contents.
                    switch(_selectedMode) {
                    case Mode.EGG_POOL:
                    case Mode.ITEM:
                    case Mode.PROMOTE:
                        if(itemmallSlot._itemmallData._type == "egg" ||
                           itemmallSlot._itemmallData._type == "box") {
                            GUIStyle itemStyle = GUIMain.Instance.getGUIStyle();
                            itemStyle.normal.background = component._texture2DList[0];
                            itemStyle.active.background = component._texture2DList[1];
                            if(GUI.Button(rect, string.Empty, itemStyle)) {
                                _btnBuyListIndex = listItemIndex * 2 + j;
                                GUIMain.Instance.onButtonPressed(componentGroup, listItemIndex, component);
                            }
                        }
                        break;
                    }
                } else if(componentName == "doubleGain") {
                    // The double-gain badge shows on SHOP products whose _enableDoubleGain is
                    // positive; a validated doubled purchase sets it to 0.
                    switch(_selectedMode) {
                    case Mode.SHOP:
                        if(itemmallSlot._itemmallData._enableDoubleGain > 0) {
                            GUI.DrawTexture(rect, component._texture2DList[0]);
                        }
                        break;
                    }
                } else if(componentName == "name") {
                    // The row name wins; the preview's localised name is the fallback, and with
                    // neither nothing is drawn.
                    if(itemmallSlot._itemmallData._name != null) {
                        GUI.Label(rect, itemmallSlot._itemmallData._name, GUIMain._middleLeftLabel);
                    } else {
                        ItemCharSupporterInfo _itemCharSupporter = itemmallSlot._itemCharSupporter;
                        if(_itemCharSupporter != null) {
				            GUI.Label(rect, _itemCharSupporter.getDisplayName(TextResLang.textResInstance), GUIMain._middleLeftLabel);
                        }
                    }
                } else if(componentName == "star") {
                    // Draws quality plus 1 filled stars, then empty stars up to the maximum, each
                    // one texture width apart: quality 2 with maximum 4 draws 3 filled and 2
                    // empty.
                    ItemCharSupporterInfo _itemCharSupporter = itemmallSlot._itemCharSupporter;
                    if(_itemCharSupporter != null && _itemCharSupporter.canDisplayQuality()) {
                        int quality = _itemCharSupporter.getQuality();
                        int starNum = _itemCharSupporter.getMaxQuality();
                        for(int i = 0; i <= quality; ++i) {
                            GUI.DrawTexture(rect, component._texture2DList[1]);
                            rect.x += component._texture2DList[1].width;
                        }
                        for(int i = quality + 1; i <= starNum; ++i) {
                            GUI.DrawTexture(rect, component._texture2DList[0]);
                            rect.x += component._texture2DList[0].width;
                        }
                    }
                } else if(componentName == "level") {
                    // Level or quantity text from the preview; for previews that are not quantity
                    // items, a row quantity above 1 is added 30 lower.
                    ItemCharSupporterInfo _itemCharSupporter = itemmallSlot._itemCharSupporter;
                    if(_itemCharSupporter != null) {
                        string strLevel;
                        int level;
				        if(_itemCharSupporter.getLevelOrQuantity(TextResLang.textResInstance, out strLevel, out level)) {
                            GUI.Label(rect, strLevel + level.ToString(), GUIMain._middleLeftLabel);
                        }
                        if(_itemCharSupporter.isQtyItem() == false) {
                            int qty = itemmallSlot._itemmallData._qty;
                            if(qty > 1) {
                                rect.y += 30.0f;
                                GUI.Label(rect, string.Format("{0}: {1}", TextResLang.get(GameConfig.TextResGroupEnum.Extra, 9), qty), GUIMain._middleLeftLabel);
                            }
                        }
                    }
                } else if(componentName == "promote") {
                    // The shared label style is turned red and restored afterwards, since other
                    // labels use the same style.
                    Color orgColor = GUIMain._middleLeftLabel.normal.textColor;
                    GUIMain._middleLeftLabel.normal.textColor = Color.red;
                    if(itemmallSlot._promotePrice) {
                        // Remaining time shows whole days when at least one day is left, otherwise
                        // hours and minutes: 1 day 5 hours shows the day text with 1, and 20 hours
                        // 15 minutes shows 20 and 15. Past the end it shows 0 and 0.
                        if(itemmallSlot._itemmallData._promoteDateEnd >= System.DateTime.Now) {
                            TimeSpan timeSpan = itemmallSlot._itemmallData._promoteDateEnd - System.DateTime.Now;
                            if(timeSpan.Days > 0) {
                                GUI.Label(rect, string.Format(TextResLang.get(GameConfig.TextResGroupEnum.Extra, 18), timeSpan.Days), GUIMain._middleLeftLabel);
                            } else {
                                GUI.Label(rect, string.Format(TextResLang.get(GameConfig.TextResGroupEnum.Extra, 19), timeSpan.Hours, timeSpan.Minutes), GUIMain._middleLeftLabel);
                            }
                        } else {
                            GUI.Label(rect, string.Format(TextResLang.get(GameConfig.TextResGroupEnum.Extra, 19), 0, 0), GUIMain._middleLeftLabel);
                        }
                    }
                    GUIMain._middleLeftLabel.normal.textColor = orgColor;
                } else if(componentName == "costDisplay") {
                    Color orgColor = GUIMain._middleLeftLabel.normal.textColor;
                    GUIMain._middleLeftLabel.normal.textColor = Color.red;
                    // A row with display price text shows that text instead of cash and goldcoin
                    // prices; the icon and amount components below draw only when it is null.
                    if(itemmallSlot._itemmallData._costDisplay != null) {
                        GUI.Label(rect, itemmallSlot._itemmallData._costDisplay, GUIMain._middleLeftLabel);
                    }
                    GUIMain._middleLeftLabel.normal.textColor = orgColor;
                } else if(componentName == "cashIcon") {
                    if(itemmallSlot._itemmallData._costDisplay == null) {
                        GUI.DrawTexture(rect, component._texture2DList[0]);
                    }
                } else if(componentName == "cash") {
                    if(itemmallSlot._itemmallData._costDisplay == null) {
                        // During promotion the promotion cash price is shown in red; otherwise the
                        // normal cash price.
                        if(itemmallSlot._promotePrice) {
                            Color orgColor = GUIMain._middleLeftLabel.normal.textColor;
                            GUIMain._middleLeftLabel.normal.textColor = Color.red;
                            GUI.Label(rect, itemmallSlot._itemmallData._promoteCostCash.ToString(), GUIMain._middleLeftLabel);
                            GUIMain._middleLeftLabel.normal.textColor = orgColor;
                        } else {
                            GUI.Label(rect, itemmallSlot._itemmallData._costCash.ToString(), GUIMain._middleLeftLabel);
                        }
                    }
                } else if(componentName == "goldcoinIcon") {
                    if(itemmallSlot._itemmallData._costDisplay == null) {
                        GUI.DrawTexture(rect, component._texture2DList[0]);
                    }
                } else if(componentName == "goldcoin") {
                    if(itemmallSlot._itemmallData._costDisplay == null) {
                        if(itemmallSlot._promotePrice) {
                            Color orgColor = GUIMain._middleLeftLabel.normal.textColor;
                            GUIMain._middleLeftLabel.normal.textColor = Color.red;
                            GUI.Label(rect, itemmallSlot._itemmallData._promoteCostGoldcoin.ToString(), GUIMain._middleLeftLabel);
                            GUIMain._middleLeftLabel.normal.textColor = orgColor;
                        } else {
                            GUI.Label(rect, itemmallSlot._itemmallData._costGoldcoin.ToString(), GUIMain._middleLeftLabel);
                        }
                    }
                } else if(componentName == "attr") {
                    // Four attributes laid out in a 2 by 2 grid at offsets (0,0), (160,0), (0,30)
                    // and (160,30).
                    int[] deltaX = new int[] {
                        0,
                        160,
                        0,
                        160
                    };
                    int[] deltaY = new int[] {
                        0,
                        0,
                        30,
                        30
                    };
                    ItemCharSupporterInfo _itemCharSupporter = itemmallSlot._itemCharSupporter;
                    if(_itemCharSupporter != null) {
                        Rect attrRect = rect;
                        for(int i = 0; i < 4; ++i) {
                            attrRect.x = rect.x + deltaX[i];
                            attrRect.y = rect.y + deltaY[i];
                            string subName, valueString;
                            int value;
                            int kind;
                            // Kind 1 shows the text, the value and a percent sign, kind 2 the text
                            // only, any other kind the text and the value. Without a preview, the
                            // row description is shown instead.
                            if(_itemCharSupporter.getAttr(TextResLang.textResInstance, i, out subName, out valueString, out value, out kind, false)) {
                                if(kind == 1) {
                                    GUI.Label(attrRect, valueString + value + "%", GUIMain._upperLeftLabel);
                                } else if (kind == 2) {
                                    GUI.Label(attrRect, valueString, GUIMain._upperLeftLabel);
                                } else {
                                    GUI.Label(attrRect, valueString + value, GUIMain._upperLeftLabel);
                                }
                            }
                        }
                    } else if(itemmallSlot._itemmallData._desc != null) {
                        GUI.Label(rect, itemmallSlot._itemmallData._desc, GUIMain._middleLeftLabel);
                    }
                }
            }
            return true;
        } else if(groupName == "shangChengKeycode") {
            if(componentName == "keycode") {
                 // Text field limited to 16 characters.
                 _keycode = GUI.TextField(rect, _keycode, 16, GUIMain._middleLeftLabel);
                return true;
            } else if(componentName == "thumb") {
                // The thumb moves by the scroll fraction times 240 minus the thumb height, never
                // below 0: at the bottom, fraction 1, a 40 high thumb moves 200. It is skipped
                // when nothing can scroll, which also avoids dividing by zero.
                if(_maxScrollY > 0.001f) {
                    rect.y += (int)Mathf.Max(0.0f, ((_scrollPos.y / _maxScrollY) * 240.0f) - component._texture2DList[0].height);
                }
                GUI.DrawTexture(rect, component._texture2DList[0]);
                return true;
            }
        } else if(groupName == "shangChengKeycodeList") {
            if(componentName == "list") {
                // Reward grid with three per row and rows 85 high below an 80 high header: 7
                // rewards need 3 rows, content height is the larger of the group height and 3
                // times 85 plus 80, which is 335, and the maximum scroll is that minus the group
                // height, never negative.
                if(_displayKeycodeProductResult) {
                    int col = 80;
                    int rowNum = 3;
                    int listItemUIMinNum = 0;
                    int listItemHeight = 85;
                    int col2 = 280;
                    int listItemNum = _keycodeProductList.Count;
                    int listItemRowNum = Mathf.Max(listItemUIMinNum, (int)Mathf.Ceil(listItemNum * 1.0f / rowNum));
                    Rect newRect = rect;
                    newRect.height = Mathf.Max(componentGroup._groupRect.height, (listItemRowNum * listItemHeight) + col);
                    _maxScrollY = Mathf.Max(0, newRect.height - componentGroup._groupRect.height);
                    // The group's scrolled offset is clamped to the new range and copied into the
                    // scroll view position every frame.
                    componentGroup._listItemDetail._scrolledY = Mathf.Clamp(componentGroup._listItemDetail._scrolledY, 0, _maxScrollY);
                    _scrollPos.x = 0.0f;
                    _scrollPos.y = componentGroup._listItemDetail._scrolledY;
                    _scrollPos = GUI.BeginScrollView(rect, _scrollPos, newRect, true, true);
                    rect.y = 10.0f;
                    GUI.Label(rect, TextResLang.get(GameConfig.TextResGroupEnum.Extra, 54), GUIMain._upperLeftLabel);
                    // Each positive total is added as "name: amount " with the attribute text id
                    // at the same position in nameIdList, in this order.
                    int[] addValueList = new int[] {
                        _keycodeProductAddFame,
                        _keycodeProductAddCash,
                        _keycodeProductAddExp,
                        _keycodeProductAddGoldcoin
                    };
                    int[] nameIdList = new int[] {
                        4,// 兵農
                        8,// 現金
                        7,// 經驗
                        9,// 金幣
                    };
                    string addValueString = string.Empty;
                    for(int i = 0; i < addValueList.Length; ++i) {
                        if(addValueList[i] > 0) {
                            addValueString += string.Format("{0}: {1}", TextResLang.get(GameConfig.TextResGroupEnum.Attribute, nameIdList[i]), addValueList[i].ToString());
                            addValueString += " ";
                        }
                    }
                    rect.y = 40.0f;
                    if(string.IsNullOrEmpty(addValueString) == false) {
                        GUI.Label(rect, addValueString, GUIMain._upperLeftLabel);
                    }
                    rect.y = col;
                    for(int i = 0; i < listItemRowNum; ++i) {
                        for(int j = 0; j < rowNum; ++j) {
                            // Item index is row times 3 plus column; columns are 280 apart.
                            int itemIndex = i * rowNum + j;
                            if(itemIndex >= _keycodeProductList.Count) {
                                break;
                            }                        
                            Rect floorRect = rect;
                            floorRect.x += (j * col2);
                            floorRect.y += (i * listItemHeight);

                            floorRect.width = 276.0f;
                            floorRect.height = col;

                            GUIMain.Instance.drawScaleTexture(floorRect, component._texture2DList[3]);
                            Rect itemRect = floorRect;
                            itemRect.x += 8.0f;
                            itemRect.y += 5.0f;

                            itemRect.width = 72.0f;
                            itemRect.height = 70.0f;
                            ItemCharSupporterInfo _itemCharSupporter = _keycodeProductList[itemIndex];
                            GUI.DrawTexture(itemRect, component._texture2DList[1]);
                            itemRect.x += 3.0f;
                            itemRect.y += 3.0f;
                            itemRect.width = 62.0f;
                            itemRect.height = 62.0f;
                            GUI.DrawTexture(itemRect, _itemCharSupporter.getDisplayIcon());
                            // Clicking a reward icon opens the card popup for that reward.
                            if(GUIMain.Instance.drawDummyButton(itemRect)) {
                                GUIPopupCardStateHandler.Instance.display(_itemCharSupporter);
                            }

                            Rect nameRect = floorRect;
                            nameRect.x += 85.0f;
                            nameRect.y += 5.0f;
                            nameRect.width = 172.0f;
                            nameRect.height = 26.0f;
                            GUI.Label(nameRect, _itemCharSupporter.getDisplayName(TextResLang.textResInstance), GUIMain._middleLeftLabel);

                            // Rarity texture index is 4 plus the reward's rarity.
                            if(_itemCharSupporter.canDisplayRare()) {
                                Rect rareRect = floorRect;
                                rareRect.x += 210.0f;
                                rareRect.y += 5.0f;
                                rareRect.width = component._texture2DList[4].width;
                                rareRect.height = component._texture2DList[4].height;
                                GUI.DrawTexture(rareRect, component._texture2DList[4 + _itemCharSupporter.getRare()]);
                            }

                            // Stars run from 0 to the maximum and are filled while the index is at
                            // most the quality, so maximum plus 1 stars are drawn; rewards without
                            // quality show level or quantity text instead.
                            if(_itemCharSupporter.canDisplayQuality()) {
                                Rect starRect = floorRect;
                                starRect.x += 85.0f;
                                starRect.y += 45.0f;
                                starRect.width = component._texture2DList[10].width;
                                starRect.height = component._texture2DList[10].height;
                                int maxNum = _itemCharSupporter.getMaxQuality();
                                int num = _itemCharSupporter.getQuality();
                                for(int k  = 0; k <= maxNum; ++k) {
                                    if(num >= k) {
                                        GUI.DrawTexture(starRect, component._texture2DList[11]);
                                    } else {
                                        GUI.DrawTexture(starRect, component._texture2DList[10]);
                                    }
                                    starRect.x += component._texture2DList[10].width;
                                }
				            } else {
                                Rect levelRect = floorRect;
                                levelRect.x += 85.0f;
                                levelRect.y += 45.0f;
                                levelRect.width = 120.0f;
                                levelRect.height = 26.0f;
				                string strLevel;
                                int level;
				                if(_itemCharSupporter.getLevelOrQuantity(TextResLang.textResInstance, out strLevel, out level)) {
                                    GUI.Label(levelRect, strLevel + level.ToString(), GUIMain._middleLeftLabel);
                                }
                            }
                        }
                    }
                    GUI.EndScrollView();
                }
                return true;
            }
        } else if (groupName == "eggpoolOffline") {
            return onDummyDrawComponentEggPoolOffline(componentGroup, listItemIndex, component);
        } else if (groupName == "shangChengOffline") {
            return onDummyDrawComponentOffline(componentGroup, listItemIndex, component);
        } else if (groupName == "shangChengVip") {
            // With VIP above 0 the button shows its pressed texture and a click does nothing.
            if (componentName == "btnPayVip") {
                GUIStyle itemStyle = GUIMain.Instance.getGUIStyle();
                int vipLevel = Inventory.mainInstance.vip;
                if (vipLevel == 0) {
                    itemStyle.normal.background = component._texture2DList[0];
                    itemStyle.active.background = component._texture2DList[1];
                } else {
                    itemStyle.normal.background = component._texture2DList[1];
                    itemStyle.active.background = component._texture2DList[1];
                }
                if(GUI.Button(rect, string.Empty, itemStyle) && vipLevel == 0) {
                    GUIMain.Instance.onButtonPressed(componentGroup, listItemIndex, component);
                }
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Draws the fixed offline store panel, whose five product spots map by name to slots 0 to 4 of
    /// the filtered list.
    /// </summary>
    public bool onDummyDrawComponentOffline(GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component) {
        string groupName = componentGroup._groupName;
        string componentName = component._name;
        Rect rect = component._rect;
        if (componentName == "btn1" || componentName == "btn2" || componentName == "btn3" || componentName == "btn4" || componentName == "btn5") {
            GUIStyle itemStyle = GUIMain.Instance.getGUIStyle();
            itemStyle.normal.background = component._texture2DList[0];
            itemStyle.active.background = component._texture2DList[0];
            if (GUI.Button(rect, string.Empty, itemStyle)) {
                // "btn3" becomes 3 and then slot index 2; buttons past the end of the list do
                // nothing.
                int slotIndex = int.Parse(componentName.Replace("btn", string.Empty)) - 1;
                if (_itemmallSlotList.Count > slotIndex) {
                    ItemmallSlot itemmallSlot = _itemmallSlotList[slotIndex];
                    Debug.Log(itemmallSlot._itemmallData._name);
                    _btnBuyListIndex = slotIndex;
                    GUIMain.Instance.onButtonPressed(componentGroup, slotIndex, component);
                }
            }
        } else if (componentName == "promote1" || componentName == "promote2" || componentName == "promote3" || componentName == "promote4" || componentName == "promote5") {
            // The promote markers draw only for slots with double gain.
            int slotIndex = int.Parse(componentName.Replace("box", string.Empty).Replace("promote", string.Empty)) - 1;
            if (_itemmallSlotList.Count > slotIndex) {
                ItemmallSlot itemmallSlot = _itemmallSlotList[slotIndex];
                if (itemmallSlot._itemmallData._enableDoubleGain > 0) {
                    GUI.DrawTexture(rect, component._texture2DList[0]);
                }
            }
        } else if (componentName == "double1" || componentName == "box1" || componentName == "box2" || componentName == "box3" || componentName == "box4" || componentName == "box5") {
            // box1 to box5 map to slots 0 to 4 and double1 to slot 0; double-gain slots draw the
            // first texture and others the second, each at its texture's own size.
            int slotIndex = int.Parse(componentName.Replace("box", string.Empty).Replace("promote", string.Empty).Replace("double", string.Empty)) - 1;
            if (_itemmallSlotList.Count > slotIndex) {
                ItemmallSlot itemmallSlot = _itemmallSlotList[slotIndex];
                if (itemmallSlot._itemmallData._enableDoubleGain > 0) {
                    rect.width = component._texture2DList[0].width;
                    rect.height = component._texture2DList[0].height;
                    GUI.DrawTexture(rect, component._texture2DList[0]);
                } else {
                    rect.width = component._texture2DList[1].width;
                    rect.height = component._texture2DList[1].height;
                    GUI.DrawTexture(rect, component._texture2DList[1]);
                }
            }
        } else {
            // Any other component simply draws its first texture.
            Texture2D tex = component._texture2DList[0];
            if (tex == null) { Debug.Log(componentName); }
            GUI.DrawTexture(rect, tex);
        }
        return true;
    }

    /// <summary>
    /// Draws the offline egg panel: four egg boxes, each with a single-buy and a ten-buy button,
    /// where box i maps to slot i of the filtered egg list.
    /// </summary>
    public bool onDummyDrawComponentEggPoolOffline(GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component) {
        string groupName = componentGroup._groupName;
        string componentName = component._name;
        Rect rect = component._rect;
        // Boxes are placed one box width plus 20 apart.
        if (componentName == "box") {
            for (int i = 0; i < 4; ++i) {
                GUI.DrawTexture(rect, component._texture2DList[i]);
                rect.x += rect.width + 20;
            }
        } else if (componentName == "btn") {
            // Single-buy buttons are 210 apart; ten-buy buttons start 92 further right, are 212
            // apart and use textures 4 to 7.
            Rect firstRect = rect;
            for (int i = 0; i < 4; ++i) {
                GUIStyle itemStyle = GUIMain.Instance.getGUIStyle();
                itemStyle.normal.background = component._texture2DList[i];
                itemStyle.active.background = component._texture2DList[i];
                if (GUI.Button(rect, string.Empty, itemStyle)) {
                    _btnBuyListIndex = i;
                    ItemmallSlot itemmallSlot = _itemmallSlotList[_btnBuyListIndex];
                    buyItemmall(itemmallSlot);
                    _btnBuyListIndex = -1;
                }
                rect.x += 210.0f;
            }
            rect = firstRect;
            rect.x += 92.0f;
            for (int i = 0; i < 4; ++i) {
                GUIStyle itemStyle = GUIMain.Instance.getGUIStyle();
                itemStyle.normal.background = component._texture2DList[i+4];
                itemStyle.active.background = component._texture2DList[i+4];
                if (GUI.Button(rect, string.Empty, itemStyle)) {
                    _btnBuyListIndex = i;
                    ItemmallSlot itemmallSlot = _itemmallSlotList[_btnBuyListIndex];
                    buyItemmallEggCount(itemmallSlot);
                    _btnBuyListIndex = -1;
                }
                rect.x += 212.0f;
            }
        } else if (componentName == "btnContent") {
            // Content buttons record slot i and forward the press; onButtonPressed then reads
            // _btnBuyListIndex to find the slot.
            for (int i = 0; i < 4; ++i) {
                GUIStyle itemStyle = GUIMain.Instance.getGUIStyle();
                itemStyle.normal.background = component._texture2DList[0];
                itemStyle.active.background = component._texture2DList[1];
                if (GUI.Button(rect, string.Empty, itemStyle)) {
                    _btnBuyListIndex = i;
                    GUIMain.Instance.onButtonPressed(componentGroup, listItemIndex, component);
                }
                rect.x += rect.width + 20;
            }
        }
        return true;
    }
    /// <summary>
    /// Returns the first icon whose texture name equals iconName, or null when the name or icon
    /// list is null or nothing matches.
    /// </summary>
    private Texture2D findIconByName(string iconName) {
        if(iconName == null || _iconList == null) {
            return null;
        }
        foreach(Texture2D tex in _iconList) {
            if(tex.name == iconName) {
                return tex;
            }
        }
        return null;
    }

    /// <summary>
    /// Online, the reply arrives through the load event attached in enterState; offline, the loader
    /// calls loadItemmallResult with the table.
    /// </summary>
    private void loadItemmall() {
        if(GameConfig.OnlineMode) {
            GameLoadItemmallCmd cmd = new GameLoadItemmallCmd();
            GameConnectionEvent.Instance.excuteCmd(cmd);
        } else {
            OfflineManager.Instance.ResourceLoader.loadItemmall(loadItemmallResult);
        }
    }

    private void loadItemmallEggPool() {
        if(GameConfig.OnlineMode) {
            GameLoadItemmallEggPoolCmd cmd = new GameLoadItemmallEggPoolCmd();
            GameConnectionEvent.Instance.excuteCmd(cmd);
        } else {
            OfflineManager.Instance.ResourceLoader.loadItemmallEggPool(loadItemmallEggPoolResult);
        }
    }

    private void loadItemmallBoxGroup() {
        if(GameConfig.OnlineMode) {
            GameLoadItemmallBoxGroupCmd cmd = new GameLoadItemmallBoxGroupCmd();
            GameConnectionEvent.Instance.excuteCmd(cmd);
        } else {
            OfflineManager.Instance.ResourceLoader.loadItemmallBoxGroup(loadItemmallBoxGroupResult);
        }
    }

	/// <summary>
	/// Stores the catalogue and rebuilds the current tab. A failed load keeps the old list, null at
	/// first, so the tabs stay empty.
	/// </summary>
	public void loadItemmallResult(bool result, GameConnectionData loadItemmallData) {
		if(result) {
            _itemmallDataList = ((GameItemmallData)loadItemmallData)._dataList;
            changeMode(_selectedMode);
		}
	}

    /// <summary>
    /// Egg pool and box group tables are read only when contents are opened or a result is shown,
    /// so no rebuild is triggered here.
    /// </summary>
    private void loadItemmallEggPoolResult(bool result, GameConnectionData loadItemmallEggPoolData) {
        if(result) {
            _itemmallEggPoolDataList = ((GameItemmallEggPoolData)loadItemmallEggPoolData)._dataList;
		}
    }

    private void loadItemmallBoxGroupResult(bool result, GameConnectionData loadItemmallBoxGroupData) {
        if(result) {
            _itemmallBoxGroupDataList = ((GameItemmallBoxGroupData)loadItemmallBoxGroupData)._dataList;
        }
    }
    
    /// <summary>
    /// Starts a real-money purchase for a SHOP slot. Nothing happens while ItemMallManager is not
    /// idle, so a second press during a purchase is dropped.
    /// </summary>
    private void chargeGoldcoin(ItemmallSlot itemmallSlot) {
        if(_itemmallManager == null) {
            return;
        }
        if(GameConfig.OnlineMode) {
            if(_itemmallManager.GetShopIdle() ) {
                _pendingItemmallSlot = itemmallSlot;
                // One server ID shows a confirm popup with the name and display price first;
                // others go straight to the game-status check, and checkGameStatusResult then
                // starts the purchase.
                if(GameConfig.GameServerID == GameConfig.ServerID.SERVER_CM) {
                    PopupInfo popup = PopupInfo.Create(this, "confirmPurchase", string.Format(TextResLang.get(GameConfig.TextResGroupEnum.Popup, 114), _pendingItemmallSlot._itemmallData._name, _pendingItemmallSlot._itemmallData._name, _pendingItemmallSlot._itemmallData._costDisplay), PopupType.MANUAL_CANCEL, PopupButtonType.OK, PopupButtonType.CANCEL, 1.0f);
                    GUIPopupStateHandler.Instance.addPopup(popup);
                } else {
                    GameCheckGameStatusCmd cmd = new GameCheckGameStatusCmd();
                    GameConnectionEvent.Instance.excuteCmd(cmd);
                }
            }
        } else {
            // Offline, catalogue id 20 shows a not-available popup under the two listed pay
            // methods.
            if((GameConfig.elvivexPayMethod == GameConfig.ELVIVEXPayMethod.EGAMEPAY ||
                GameConfig.elvivexPayMethod == GameConfig.ELVIVEXPayMethod.XIAO_MI) && 
               itemmallSlot._itemmallData._id == "20") {
                PopupInfo popup = PopupInfo.Create(null, "notOpen", TextResLang.get(GameConfig.TextResGroupEnum.Popup, 160), PopupType.MANUAL_CANCEL, PopupButtonType.OK, PopupButtonType.NONE, 1.0f);
                GUIPopupStateHandler.Instance.addPopup(popup);
                return;
            }
            if(_itemmallManager.GetShopIdle()) {
                _pendingItemmallSlot = itemmallSlot;
                PopupInfo popup = PopupInfo.Create(this, "confirmPurchase", TextResLang.get(GameConfig.TextResGroupEnum.Popup, 54),
                                                   PopupType.MANUAL_CANCEL, PopupButtonType.OK, PopupButtonType.CANCEL, 1.0f);
                GUIPopupStateHandler.Instance.addPopup(popup);
            }
        }
    }

    /// <summary>
    /// Buys an egg ten times. Cash cost is 10 times the unit cash price; goldcoin cost is 10 times
    /// the unit goldcoin price less 20 percent, truncated, so a unit price of 150 gives 1200. It
    /// checks bag space and funds, stores the multi-buy state, then shows the confirm popup or
    /// carries out the buy at once.
    /// </summary>
    public void buyItemmallEggCount(ItemmallSlot itemmallSlot, bool ignorePopupStep = false, bool ignorePay = false) {
        if(itemmallSlot == null) {
            Debug.LogError("Error buyItemmallEggCount");
            return;
        }
        int count = 10;
        string itemmallId = itemmallSlot._itemmallData._id;
        int costCash = itemmallSlot._itemmallData._costCash > 0 ? itemmallSlot._itemmallData._costCash * count : 0;
        int costGoldcoin = itemmallSlot._itemmallData._costGoldcoin > 0 ? (int)(itemmallSlot._itemmallData._costGoldcoin * count * 0.8f) : 0;

        PopupInfo popup;
        if(itemmallSlot._itemmallData._itemOrCharInfoId > 0 || itemmallSlot._itemmallData._eggPoolGroupId > 0) {
            // Needs room for all ten results in the bag.
            if(Inventory.mainInstance.isInvBagSizeFull(count)) {
                popup = PopupInfo.Create(null, "invSizeFull", TextResLang.get(GameConfig.TextResGroupEnum.Popup, 61),
                                         PopupType.MANUAL_CANCEL, PopupButtonType.OK, PopupButtonType.NONE, 1.0f);
                GUIPopupStateHandler.Instance.addPopup(popup);
                return;
            }
        }
        if(ignorePay == false) {
            // Cash is checked before goldcoin, so only one prompt appears. Short of cash, id 2004
            // goes to the external payment call and other ids open the top-up page with the
            // shortfall.
            if(costCash > 0 && costCash > Inventory.mainInstance.cash) {
                if(itemmallId == "2004") {
                    GameObject.Find("LanriLioObject").GetComponent<LanriLio>().CallPaymentWithType("OnPayedItemmallEggCount2004");
                } else {
                    GUIMainEventHandler.Instance.ShowPopUpSellPage("chargeCash", costCash - Inventory.mainInstance.cash);
                }
                return;
            } else if(costGoldcoin > 0 && costGoldcoin > Inventory.mainInstance.goldcoin) {
                GUIMainEventHandler.Instance.ShowPopUpSellPage("chargeGoldcoin", costGoldcoin - Inventory.mainInstance.goldcoin);
                return;
            }
        }
        if(_buyItemmallCmd == null) {
            _buyItemmallCmd = new GameBuyItemmallCmd();
        }
        // Multi-buys always use the normal price.
        _buyItemmallCmd._itemmallId = itemmallId;
        _buyItemmallCmd._promotePrice = 0;

        // Clearing the result list here makes buyItemmallResult count from zero for this
        // multi-buy.
        _buyItemmallCountFlag = true;
        _buyItemmallCount = count;
        _buyItemmallCountReqGoldcoin = costGoldcoin;
        _buyItemmallCountReqCash = costCash;
        _buyItemmallCountResultArray.Clear();

        _buyItemmallCountIgnorePay = ignorePay;
        if(ignorePopupStep == false) {
            popup = PopupInfo.Create(this, "buyItemmallCount", TextResLang.get(GameConfig.TextResGroupEnum.Popup, 54),
                                     PopupType.MANUAL_CANCEL, PopupButtonType.OK, PopupButtonType.CANCEL, 1.0f);
            GUIPopupStateHandler.Instance.addPopup(popup);
        } else {
            onPopupButtonPressed("buyItemmallCount", PopupButtonType.OK);
        }
    }

    /// <summary>
    /// Single purchase of a slot. SHOP slots go to chargeGoldcoin when goldcoin charging is enabled
    /// and otherwise do nothing. Other slots check funds, with the promotion price when active, and
    /// bag space, then fill the shared command and confirm or carry out the buy directly.
    /// </summary>
    public void buyItemmall(ItemmallSlot itemmallSlot, bool ignorePopupStep = false, bool ignorePay = false) {
        // Ends any multi-buy so buyItemmallResult treats the next result as a single purchase.
        _buyItemmallCountFlag = false;
        if(_tutorForceIgnoreBuyConfirm) {
            _tutorForceIgnoreBuyConfirm = false;
            ignorePopupStep = true;
        }
        if(_selectedMode == Mode.SHOP) {
            if(GameConfig.EnableChargeGoldcoin) {
                chargeGoldcoin(itemmallSlot);
            }
            return;
        }
        string itemmallId = itemmallSlot._itemmallData._id;
        bool promotePrice = itemmallSlot._promotePrice;

        PopupInfo popup;
        if(ignorePay == false) {
            if(itemmallSlot._itemmallData._costCash > 0) {
                // Compares cash with the promotion price while promotion applies, otherwise with
                // the normal price; a shortage on id 2004 under pay methods other than the two
                // listed goes to the external payment call.
                if(promotePrice == false && itemmallSlot._itemmallData._costCash > Inventory.mainInstance.cash ||
                   promotePrice == true && itemmallSlot._itemmallData._promoteCostCash > Inventory.mainInstance.cash) {
                    if(!(GameConfig.elvivexPayMethod == GameConfig.ELVIVEXPayMethod.EGAMEPAY ||
                        GameConfig.elvivexPayMethod == GameConfig.ELVIVEXPayMethod.XIAO_MI) && itemmallId == "2004") {
                        GameObject.Find("LanriLioObject").GetComponent<LanriLio>().CallPaymentWithType("OnPayedItemmallEgg2004");
                    } else {
                        GUIMainEventHandler.Instance.ShowPopUpSellPage("chargeCash", itemmallSlot._itemmallData._costCash - Inventory.mainInstance.cash);
                    }
                    return;
                }
            }
            if(itemmallSlot._itemmallData._costGoldcoin > 0) {
                if(promotePrice == false && itemmallSlot._itemmallData._costGoldcoin > Inventory.mainInstance.goldcoin ||
                   promotePrice == true && itemmallSlot._itemmallData._promoteCostGoldcoin > Inventory.mainInstance.goldcoin) {
                    GUIMainEventHandler.Instance.ShowPopUpSellPage("chargeGoldcoin", itemmallSlot._itemmallData._costGoldcoin - Inventory.mainInstance.goldcoin);
                    return;
                }
            }
        }
        // Only purchases that add an item, character, supporter or egg need one free bag space.
        if(itemmallSlot._itemmallData._itemOrCharInfoId > 0 || itemmallSlot._itemmallData._eggPoolGroupId > 0) {
            if(Inventory.mainInstance.isInvBagSizeFull(1)) {
                popup = PopupInfo.Create(null, "invSizeFull", TextResLang.get(GameConfig.TextResGroupEnum.Popup, 61),
                                         PopupType.MANUAL_CANCEL, PopupButtonType.OK, PopupButtonType.NONE, 1.0f);
                GUIPopupStateHandler.Instance.addPopup(popup);
                return;
            }
        }
        if(_buyItemmallCmd == null) {
            _buyItemmallCmd = new GameBuyItemmallCmd();
        }
        _buyItemmallCmd._itemmallId = itemmallId;
        // The server is told whether the promotion price applies, as 1 or 0.
        _buyItemmallCmd._promotePrice = promotePrice ? 1 : 0;

        // Kept for the offline purchase that onPopupButtonPressed makes when OK is pressed.
        _buyItemmallIgnorePay = ignorePay;
        if(ignorePopupStep == false) {
            popup = PopupInfo.Create(this, "buyItemmall", TextResLang.get(GameConfig.TextResGroupEnum.Popup, 54),
                                     PopupType.MANUAL_CANCEL, PopupButtonType.OK, PopupButtonType.CANCEL, 1.0f);
            GUIPopupStateHandler.Instance.addPopup(popup);
        } else {
            onPopupButtonPressed("buyItemmall", PopupButtonType.OK);
        }
    }

    /// <summary>
    /// Receives each purchase result from the server event or from OfflineManager. During a
    /// multi-buy it only collects results; otherwise it builds a reward message from the new unit
    /// ids and the catalogue row, or passes the result to the egg list popup.
    /// </summary>
    public void buyItemmallResult(bool result, string statusCode, GameBuyItemmallData buyItemmallData) {
        if(_buyItemmallCountFlag) {
            if(result) {
                GameBuyItemmallData.Data data = buyItemmallData._data;
                string itemmallId = data._id;
                ItemCharSupporterInfo newData = new ItemCharSupporterInfo();
                Inventory inv = Inventory.mainInstance;
                // A unit id of "0" means no unit of that kind was created.
                if(data._newItemUID != "0") {
                    newData.ItemData = inv.getItemData(data._newItemUID);
                }
                if(data._newCharUID != "0") {
                    newData.CharAttrib = inv.getCharAttrib(data._newCharUID);
                }
                if(data._newSupporterUID != "0") {
                    newData.SupporterAttrib = inv.getSupporterAttrib(data._newSupporterUID);
                }
                _buyItemmallCountResultArray.Add(newData);
                // When the expected number of results has arrived, the flag is cleared and, for an
                // egg pool slot, the group result popup opens with buyItemmallEggCount as the
                // buy-again callback.
                if(_buyItemmallCountResultArray.Count == _buyItemmallCount) {
                    _buyItemmallCountFlag = false;
                    ItemmallSlot itemmallSlot = getItemmallSlotFormItemmallId(_buyItemmallCmd._itemmallId);
                    if(itemmallSlot != null && itemmallSlot._itemmallData._eggPoolGroupId > 0) {
                        GUIPopupEggListGroupStateHandler.Instance.display(itemmallSlot, _buyItemmallCountResultArray, buyItemmallEggCount);
                    }
                }
            } else {
                Debug.LogError("cant buy");
            }
            return;
        }

        string resultString = string.Empty;
        if(result) {
            GameBuyItemmallData.Data data = buyItemmallData._data;
            string itemmallId = data._id;
            int resultNum = 0;

            Inventory inv = Inventory.mainInstance;
            if(data._newItemUID != "0") {
                InvItemData itemmallData = inv.getItemData(data._newItemUID);
                if(itemmallData != null) {
                    resultString += string.Format(TextResLang.get(GameConfig.TextResGroupEnum.Popup, 51),
                                                  TextResLang.get(GameConfig.TextResGroupEnum.Item, itemmallData.itemInfo.itemNameId),
                                                  data._newQty);
                    resultString += ( (resultNum ++) > 0 ? "\n" : string.Empty);
                }
            }
            if(data._newCharUID != "0") {
                CharAttrib itemmallData = inv.getCharAttrib(data._newCharUID);
                if(itemmallData != null) {
                    resultString += string.Format(TextResLang.get(GameConfig.TextResGroupEnum.Popup, 51),
                                                  TextResLang.get(GameConfig.TextResGroupEnum.Char, itemmallData.charInfo.charUniqueNameId),
                                                  data._newQty);
                    resultString += ( (resultNum ++) > 0 ? "\n" : string.Empty);
                }
            }
            if(data._newSupporterUID != "0") {
                SupporterAttrib itemmallData = inv.getSupporterAttrib(data._newSupporterUID);
                if(itemmallData != null) {
                    resultString += string.Format(TextResLang.get(GameConfig.TextResGroupEnum.Popup, 51),
                                                  TextResLang.get(GameConfig.TextResGroupEnum.Char, itemmallData.supporterInfo.charUniqueNameId),
                                                  data._newQty);
                    resultString += ( (resultNum ++) > 0 ? "\n" : string.Empty);
                }
            }

            // Looks up the bought row to choose the popup and to add lines for energy, cash,
            // goldcoin and bag size.
            bool bHasEggPoolPopup = false;
            bool bHasBoxGroupPopup = false;
            GameItemmallData.Data resultItemmallData = null;
            foreach(GameItemmallData.Data elem in _itemmallDataList) {
                if(elem._id == itemmallId) {
                    resultItemmallData = elem;
                    if(elem._eggPoolGroupId > 0) {
                        bHasEggPoolPopup = true;
                    }
                    if(elem._boxGroupId > 0) {
                        bHasBoxGroupPopup = true;
                    }
                    if(elem._addBattleEnergy > 0) {
                        resultString += TextResLang.get(GameConfig.TextResGroupEnum.Popup, 52);
                        resultString += ((resultNum ++) > 0 ? "\n" : string.Empty);
                    }
                    if(elem._addVersusEnergy > 0) {
                        resultString += TextResLang.get(GameConfig.TextResGroupEnum.Popup, 53);
                        resultString += ((resultNum ++) > 0 ? "\n" : string.Empty);
                    }
                    if(elem._addCash > 0) {
                        resultString += string.Format(TextResLang.get(GameConfig.TextResGroupEnum.Popup, 51),
                                                      TextResLang.get(GameConfig.TextResGroupEnum.Attribute, 8), 
                                                      elem._addCash);
                        resultString += ((resultNum ++) > 0 ? "\n" : string.Empty);
                    }
                    if(elem._addGoldcoin > 0) {
                        resultString += string.Format(TextResLang.get(GameConfig.TextResGroupEnum.Popup, 51),
                                                      TextResLang.get(GameConfig.TextResGroupEnum.Attribute, 9), 
                                                      elem._addGoldcoin);
                        resultString += ((resultNum ++) > 0 ? "\n" : string.Empty);
                    }
                    if(elem._addInvSize > 0) {
                        resultString += string.Format(TextResLang.get(GameConfig.TextResGroupEnum.Popup, 51),
                                                      TextResLang.get(GameConfig.TextResGroupEnum.Attribute, 12), 
                                                      elem._addInvSize);
                        resultString += ((resultNum ++) > 0 ? "\n" : string.Empty);
                    }
                    break;
                }
            }
            // No egg pool or box group: a plain reward popup. Egg pool: the egg list popup shows
            // the new unit. Box group: the message is rebuilt from the box contents.
            if(bHasEggPoolPopup == false && bHasBoxGroupPopup == false) {
                PopupInfo popup = PopupInfo.Create(null, "buyItemmallResult", resultString, PopupType.MANUAL_CANCEL, PopupButtonType.OK, PopupButtonType.NONE, 1.0f);
                GUIPopupStateHandler.Instance.addPopup(popup);
            } else if(bHasEggPoolPopup == true) {
                setEggPoolPopupResult(itemmallId, data._newItemUID, data._newCharUID, data._newSupporterUID, data._newQty);
            } else if(bHasBoxGroupPopup == true && resultItemmallData != null) {
                resultString = string.Empty;
                List<ItemCharSupporterInfo> charSuppoterList = getItemCharSupporterListFromItemmallSlotBoxGroup(resultItemmallData);
                foreach(ItemCharSupporterInfo elem in charSuppoterList) {
                    // Box group entries are always built as QtyItemCharSupporterInfo, so this cast
                    // holds for lists made by this class.
                    QtyItemCharSupporterInfo qtyData = (QtyItemCharSupporterInfo)elem;
                    if(qtyData._isItem) {
                        resultString += string.Format(TextResLang.get(GameConfig.TextResGroupEnum.Popup, 51),
                                                     TextResLang.get(GameConfig.TextResGroupEnum.Item, qtyData.ItemData.itemInfo.itemNameId),
                                                     qtyData._qty);
                        resultString += ( (resultNum ++) > 0 ? "\n" : string.Empty);
                    } else if(qtyData._isChar) {
                        resultString += string.Format(TextResLang.get(GameConfig.TextResGroupEnum.Popup, 51),
                                                     TextResLang.get(GameConfig.TextResGroupEnum.Char, qtyData.CharAttrib.charInfo.charUniqueNameId),
                                                     qtyData._qty);
                        resultString += ( (resultNum ++) > 0 ? "\n" : string.Empty);
                    } else if(qtyData._isSupporter) {
                        resultString += string.Format(TextResLang.get(GameConfig.TextResGroupEnum.Popup, 51),
                                                     TextResLang.get(GameConfig.TextResGroupEnum.Char, qtyData.SupporterAttrib.supporterInfo.charUniqueNameId),
                                                     qtyData._qty);
                        resultString += ( (resultNum ++) > 0 ? "\n" : string.Empty);
                    }
                }
                PopupInfo popup = PopupInfo.Create(null, "buyItemmallResult", resultString, PopupType.MANUAL_CANCEL, PopupButtonType.OK, PopupButtonType.NONE, 1.0f);
                GUIPopupStateHandler.Instance.addPopup(popup);
            }
        } else {
            // On failure the egg list popup is told there is no result, then the error text is
            // picked from the status code, with a default for other codes.
            GUIPopupEggListStateHandler.Instance.buyItemmallResult(null, 1);

            int kindOfError = 131;
            if(statusCode == "-7") {
                kindOfError = 61;
            } else if (statusCode == "-8") {
                kindOfError = 147;
            } else if (statusCode == "-9") {
                kindOfError = 149;
            }
            resultString = TextResLang.get(GameConfig.TextResGroupEnum.Popup, kindOfError);
            PopupInfo popup = PopupInfo.Create(null, "buyItemmallResult", resultString, PopupType.MANUAL_CANCEL, PopupButtonType.OK, PopupButtonType.NONE, 1.0f);
            GUIPopupStateHandler.Instance.addPopup(popup);
        }
    }

	private void purchaseFailResult(string param) {
	}

	private void purchaseCancelResult(string param) {
	}

	/// <summary>
	/// Called by ItemMallManager when the store reports a purchase. Online, the receipt goes to the
	/// server for validation, with the sandbox flag from config, and the reply reaches
	/// validateItemmallResult; offline, OfflineManager grants it and calls the same method.
	/// </summary>
	private void purchasedResult(string productIdentifier, string receipt, int quantity) {
		GUIPopupStateHandler.Instance.removePopup("waitPurchasing");
		if(GameConfig.OnlineMode) {
			GameValidateItemmallCmd cmd = new GameValidateItemmallCmd();
			cmd._productIdentifier = productIdentifier;
			cmd._receipt = receipt;
			cmd._sandbox = GameConfig.ValidateInSandBox ? 1 : 0;
			GameConnectionEvent.Instance.excuteCmd(cmd);
			_itemmallManager.LogMessage(TextResLang.get(GameConfig.TextResGroupEnum.LogMessage, 2));
		} else {
			OfflineManager.Instance.purchaseResult(productIdentifier, _itemmallDataList, validateItemmallResult);
		}
	}

    /// <summary>
    /// Reply to the game-status check sent before a real-money purchase; only on success with a
    /// pending slot is the store purchase started, and the slot is consumed so it runs once.
    /// </summary>
    private void checkGameStatusResult(bool result, string statusCode) {
        if(result && _pendingItemmallSlot != null) {
            Debug.Log("check result");
            _itemmallManager.MsgRequestPurchase(_pendingItemmallSlot._itemmallData._productIdentifier);
			_pendingItemmallSlot = null;
        }
    }

    /// <summary>
    /// After receipt validation, a successful doubled purchase clears the product's double-gain
    /// flag so the badge disappears. Online searches the current tab's slots, offline every slot.
    /// Passing -1 for goldcoin and cash makes the popup use catalogue amounts.
    /// </summary>
    private void validateItemmallResult(bool result, string productIdentifier, int doubleGain) {
		_itemmallManager.LogMessage(string.Format(TextResLang.get(GameConfig.TextResGroupEnum.LogMessage, 3), result));
        if(GameConfig.OnlineMode) {
            if(result && doubleGain > 0) {
                for(int i = _itemmallSlotList.Count - 1; i >= 0; i--) {
                    GameItemmallData.Data itemmallData = _itemmallSlotList[i]._itemmallData;
                    if(itemmallData._productIdentifier == productIdentifier) {
                        itemmallData._enableDoubleGain = 0;
                        break;
                    }
                }
            }
        } else {
            if(result && doubleGain > 0) {
                for(int i = _allItemmallSlotList.Count - 1; i >= 0; i--) {
                    GameItemmallData.Data itemmallData = _allItemmallSlotList[i]._itemmallData;
                    if(itemmallData._productIdentifier == productIdentifier) {
                        Debug.Log("X2");
                        itemmallData._enableDoubleGain = 0;
                        break;
                    }
                }
            }
        }
		popupValidateOrderProductResult(result, productIdentifier, doubleGain, -1, -1);
	}

	/// <summary>
	/// Builds the success message for a validated purchase. A goldcoin or cash delta of -1 means
	/// unknown, and the catalogue amount is used, doubled when doubleGain is positive: 100 goldcoin
	/// with double gain shows 200. One server ID shows the actual delta when known. If a product
	/// adds both, the cash message replaces the goldcoin one; no matching product means no popup.
	/// </summary>
	private void popupValidateOrderProductResult(bool result, string productIdentifier, int doubleGain, int goldcoin, int cash) {
		string popupMsg = null;
		if(result) {
            // The offline server searches all slots because the product may not be on the current
            // tab.
            bool bIsOfflineServer = GameConfig.GameServerID == GameConfig.ServerID.SERVER_OFFLINE;
            int slotListLength = bIsOfflineServer ? _allItemmallSlotList.Count : _itemmallSlotList.Count;
			for(int i = slotListLength - 1; i >= 0; i--) {
				GameItemmallData.Data itemmallData;
                if(bIsOfflineServer) {
                    itemmallData = _allItemmallSlotList[i]._itemmallData;
                } else {
                    itemmallData = _itemmallSlotList[i]._itemmallData;
                }
				if(itemmallData._productIdentifier == productIdentifier) {
					if(itemmallData._addGoldcoin > 0) {
                        if(GameConfig.GameServerID == GameConfig.ServerID.SERVER_DALDARIO && goldcoin != -1) {
                            popupMsg = string.Format(TextResLang.get(GameConfig.TextResGroupEnum.Popup, 51), TextResLang.get(GameConfig.TextResGroupEnum.Attribute, 9), goldcoin);
                        } else {
						    popupMsg = string.Format(TextResLang.get(GameConfig.TextResGroupEnum.Popup, 51), TextResLang.get(GameConfig.TextResGroupEnum.Attribute, 9), (itemmallData._addGoldcoin * (doubleGain > 0 ? 2 : 1)));
                        }
					}
					if(itemmallData._addCash > 0) {
                        if(GameConfig.GameServerID == GameConfig.ServerID.SERVER_DALDARIO && cash != -1) {
                            popupMsg = string.Format(TextResLang.get(GameConfig.TextResGroupEnum.Popup, 51), TextResLang.get(GameConfig.TextResGroupEnum.Attribute, 8), cash);
                        } else {
						    popupMsg = string.Format(TextResLang.get(GameConfig.TextResGroupEnum.Popup, 51), TextResLang.get(GameConfig.TextResGroupEnum.Attribute, 8), (itemmallData._addCash * (doubleGain > 0 ? 2 : 1)));
                        }
					}
					break;
				}
			}
		} else {
			popupMsg = TextResLang.get(GameConfig.TextResGroupEnum.Popup, 55);
		}
		if(popupMsg != null) {
			PopupInfo popup = PopupInfo.Create(null, "validateItemmall", popupMsg, PopupType.MANUAL_CANCEL, PopupButtonType.OK, PopupButtonType.NONE, 1.0f);
			GUIPopupStateHandler.Instance.addPopup(popup);
		}
	} 

	/// <summary>
	/// Called by ItemMallManager to place an order for a pay method; a new order resets the retry
	/// state. Most methods send an order command whose reply comes through orderProductResult or
	/// order360ProductResult, and one of them also sends an author code.
	/// </summary>
	private void requestOrderProduct(string payMethod, string productIdentifier, string extraFlag) {
		_validateCount = 0;
		_retryValidateOrderGuid = null;
        if(payMethod == "91Pay") {
            GameOrderProductCmd cmd = new GameOrderProductCmd();
            cmd._payMethod = payMethod;
            cmd._productIdentifier = productIdentifier;
            GameConnectionEvent.Instance.excuteCmd(cmd);
		} else if(payMethod == "360Pay") {
			GameOrder360ProductCmd cmd = new GameOrder360ProductCmd();
			cmd._authorCode = extraFlag;
			cmd._payMethod = payMethod;
			cmd._productIdentifier = productIdentifier;
			GameConnectionEvent.Instance.excuteCmd(cmd);
        } else if(payMethod == "CMPay") {
            GameOrderProductCmd cmd = new GameOrderProductCmd();
            cmd._payMethod = payMethod;
            cmd._productIdentifier = productIdentifier;
            GameConnectionEvent.Instance.excuteCmd(cmd);
		} else if(payMethod == "GIAP") {
            GameOrderProductCmd cmd = new GameOrderProductCmd();
            cmd._payMethod = payMethod;
            cmd._productIdentifier = productIdentifier;
            GameConnectionEvent.Instance.excuteCmd(cmd);
		} else if(payMethod == "VACPay") {
            foreach(ItemmallSlot itemmallSlot in _itemmallSlotList) {
                if(itemmallSlot._itemmallData._productIdentifier == productIdentifier) {
                    string orderGuid = itemmallSlot._itemmallData._paycode.ToString();
                    string price = Regex.Match(itemmallSlot._itemmallData._costDisplay, @"[\d\.]+").Value;
                    orderProductResult(true, payMethod, productIdentifier, itemmallSlot._itemmallData._name, orderGuid, 0.0f, float.Parse(price, CultureInfo.InvariantCulture));
                    break;
                }
            }
		} else if(payMethod == "GVONE") {
            GameOrderProductCmd cmd = new GameOrderProductCmd();
            cmd._payMethod = payMethod;
            cmd._productIdentifier = productIdentifier;
            GameConnectionEvent.Instance.excuteCmd(cmd);
		}
	}

    /// <summary>
    /// Asks the server to validate an order; the reply comes through validateOrderProductResult.
    /// </summary>
    private void requestValidateOrderProduct(string orderGuid) {
        GameValidateOrderProductCmd cmd = new GameValidateOrderProductCmd();
        cmd._orderGuid = orderGuid;
        GameConnectionEvent.Instance.excuteCmd(cmd);
    }

	/// <summary>
	/// Forwards an order reply to ItemMallManager; for one pay method the product identifier is
	/// first replaced by the matching slot's paycode.
	/// </summary>
	public void orderProductResult(bool result, string payMethod, string productIdentifier, string productName, string orderGuid, float priceUSD, float priceRMB) {
		if(_itemmallManager != null) {
            if(payMethod == "CMPay") {
                foreach(ItemmallSlot itemmallSlot in _itemmallSlotList) {
                    if(itemmallSlot._itemmallData._productIdentifier == productIdentifier) {
                        productIdentifier = itemmallSlot._itemmallData._paycode.ToString();
                        break;
                    }
                }
            }
            _itemmallManager.orderProductResult(result, payMethod, productIdentifier, productName, orderGuid, priceUSD, priceRMB);
		}
	}

	public void order360ProductResult(bool result, string payMethod, string productIdentifier, GameOrder360Data order360Data) {
		if(_itemmallManager != null) {
			_itemmallManager.order360ProductResult(result, payMethod, productIdentifier, order360Data);
		}
	}

    /// <summary>
    /// A failed validation schedules a retry after RETRY_VALIDATE_DELAY_TIME while fewer than
    /// MAX_VALIDATE_COUNT retries have run, and Update sends it. With 2 allowed, the first and
    /// second failures retry and the third is final, so an order is validated at most three times.
    /// The final outcome resets the retry state and goes to ItemMallManager.
    /// </summary>
    public void validateOrderProductResult(bool result, string orderGuid, string productIdentifier, int goldcoin, int cash, int doubleGain) {
        if(result == false && _validateCount < MAX_VALIDATE_COUNT) {
            _retryValidateOrderGuid = orderGuid;
            _retryValidateTime = Time.realtimeSinceStartup + RETRY_VALIDATE_DELAY_TIME;
            return;
        }
		_validateCount = 0;
		_retryValidateOrderGuid = null;
		if(_itemmallManager != null) {
			_itemmallManager.validateOrderProductResult(result, productIdentifier);
		}
		// The server sends new totals, not amounts added; the inventory takes them and the
		// difference goes to the popup, so goldcoin going from 500 to 800 shows 300.
		if(result) {
            int oldGoldcoin = Inventory.mainInstance.goldcoin;
            int oldCash = Inventory.mainInstance.cash;
            Inventory.mainInstance.goldcoin = goldcoin;
            Inventory.mainInstance.cash = cash;
			if(doubleGain > 0) {
				for(int i = _itemmallSlotList.Count - 1; i >= 0; i--) {
					GameItemmallData.Data itemmallData = _itemmallSlotList[i]._itemmallData;
					if(itemmallData._productIdentifier == productIdentifier) {
						itemmallData._enableDoubleGain = 0;
						break;
					}
				}
			}
			popupValidateOrderProductResult(result, productIdentifier, doubleGain, goldcoin - oldGoldcoin, cash - oldCash);
		} else {
			// The error text depends on the server ID.
			int kindOfError = 74;
            if(GameConfig.GameServerID == GameConfig.ServerID.SERVER_CM) {
                kindOfError = 116;
            }
			PopupInfo popup = PopupInfo.Create(null, "validateOrderProduct", TextResLang.get(GameConfig.TextResGroupEnum.Popup, kindOfError), PopupType.MANUAL_CANCEL, PopupButtonType.OK, PopupButtonType.NONE, 1.0f);
			GUIPopupStateHandler.Instance.addPopup(popup);
		}
    }

    /// <summary>
    /// Builds a preview object for every egg pool entry with the row's group id, each with quantity
    /// 1. Returns null when the egg pool table is not loaded and an empty list when nothing
    /// matches; entries with unknown info ids are skipped.
    /// </summary>
    private List<ItemCharSupporterInfo> getItemCharSupporterListFromItemmallSlot(GameItemmallData.Data itemmallData) {
        if(_itemmallEggPoolDataList == null) {
            return null;
        }
        int groupId = itemmallData._eggPoolGroupId;
        List<ItemCharSupporterInfo> resultList = new List<ItemCharSupporterInfo>();
        foreach(GameItemmallEggPoolData.Data elem in _itemmallEggPoolDataList) {
            if(elem._groupId != groupId) {
                continue;
            }
            QtyItemCharSupporterInfo newData = new QtyItemCharSupporterInfo();
            newData._qty = 1;
            if(elem._type == "item") {
                InvItemInfo itemInfo = Inventory.mainInstance.invItemInfoRes.getItemInfo(elem._itemOrCharInfoId);
                if(itemInfo != null) {
					InvItemData invItemData = InvItemData.createItemData(itemInfo, 1, elem._quality);
					newData.ItemData = invItemData;
					resultList.Add(newData);
                }
            } else if(elem._type == "char") {
                CharInfo charInfo = Inventory.mainInstance.charInfoRes.getCharInfo(elem._itemOrCharInfoId);
                if(charInfo != null) {
                    CharAttrib charAttrib = new CharAttrib();
                    charAttrib.charInfo = charInfo;
                    charAttrib.kingdomNameId = charInfo.kingdomNameId;
                    charAttrib.quality = elem._quality;
                    charAttrib.level = charInfo.initLevel;
                    charAttrib.addCharPrimaryAttrib = new CharPrimaryAttrib();
                    charAttrib.addUnitAttrib = new UnitAttrib();
                    charAttrib.equipment = new InvItemData[5];
					newData.CharAttrib = charAttrib;
					resultList.Add(newData);
                }
            } else if(elem._type == "supporter") {
                SupporterInfo supporterInfo = Inventory.mainInstance.supporterInfoRes.getSupporterInfo(elem._itemOrCharInfoId);
                if(supporterInfo != null) {
                    SupporterAttrib supporterAttrib = new SupporterAttrib();
                    supporterAttrib.supporterInfo = supporterInfo;
                    supporterAttrib.kingdomNameId = supporterInfo.kingdomNameId;
                    supporterAttrib.quality = elem._quality;
                    supporterAttrib.equipment = new InvItemData[2];
					newData.SupporterAttrib = supporterAttrib;
					resultList.Add(newData);
                }
            }
        }
        return resultList;
    }

    /// <summary>
    /// Same as the egg pool version, but reads the box group table, keeps each entry's quantity and
    /// builds characters and supporters with the factory methods.
    /// </summary>
    private List<ItemCharSupporterInfo> getItemCharSupporterListFromItemmallSlotBoxGroup(GameItemmallData.Data itemmallData) {
        if(_itemmallBoxGroupDataList == null) {
            return null;
        }
        int groupId = itemmallData._boxGroupId;
        List<ItemCharSupporterInfo> resultList = new List<ItemCharSupporterInfo>();
        foreach(GameItemmallEggPoolData.Data elem in _itemmallBoxGroupDataList) {
            if(elem._groupId != groupId) {
                continue;
            }
            QtyItemCharSupporterInfo newData = new QtyItemCharSupporterInfo();
            newData._qty = elem._qty;
            if(elem._type == "item") {
                InvItemInfo itemInfo = Inventory.mainInstance.invItemInfoRes.getItemInfo(elem._itemOrCharInfoId);
                if(itemInfo != null) {
					InvItemData invItemData = InvItemData.createItemData(itemInfo, 1, elem._quality);
					newData.ItemData = invItemData;
					resultList.Add(newData);
                }
            } else if(elem._type == "char") {
                CharInfo charInfo = Inventory.mainInstance.charInfoRes.getCharInfo(elem._itemOrCharInfoId);
                if(charInfo != null) {
                    CharAttrib charAttrib = CharAttrib.createCharAttrib(charInfo, elem._quality);
					newData.CharAttrib = charAttrib;
					resultList.Add(newData);
                }
            } else if(elem._type == "supporter") {
                SupporterInfo supporterInfo = Inventory.mainInstance.supporterInfoRes.getSupporterInfo(elem._itemOrCharInfoId);
                if(supporterInfo != null) {
                    SupporterAttrib supporterAttrib = SupporterAttrib.createSupporterAttrib(supporterInfo, elem._quality);
					newData.SupporterAttrib = supporterAttrib;
					resultList.Add(newData);
                }
            }
        }
        return resultList;
    }

    /// <summary>
    /// Opens the egg pool contents screen by attaching GUIEggPoolStateHandler to this object and
    /// switching to it with the contents, the slot, this screen's name to return to, and the buy
    /// callbacks. An empty pool does nothing.
    /// </summary>
    private void popupEggPoolData(ItemmallSlot itemmallSlot) {
        List<ItemCharSupporterInfo> charSuppoterList = getItemCharSupporterListFromItemmallSlot(itemmallSlot._itemmallData);
        if(charSuppoterList == null) {
            Debug.LogError("EggPool not found");
            return;
        }
        if(charSuppoterList.Count > 0) {
            GUIStateHandler eggState = GUIStateHandler.attachComponentTo<GUIEggPoolStateHandler>(gameObject);
			EnterStateEggPoolListParam enterParam = new EnterStateEggPoolListParam();
			enterParam._backToStateHandler = "ShangCheng";
            enterParam._eggPoolList = charSuppoterList;
            enterParam._itemmallSlot = itemmallSlot;
            enterParam._buyItemmallResultCallBack = buyItemmallResult;
            enterParam._buyItemmallDegate = buyItemmall;
			GUIMainEventHandler.Instance.updateState(eggState, enterParam);
        }
    }

    /// <summary>
    /// Same as popupEggPoolData for a box group, without the error log when the table is missing.
    /// </summary>
    private void popupBoxGroupData(ItemmallSlot itemmallSlot) {
        List<ItemCharSupporterInfo> charSuppoterList = getItemCharSupporterListFromItemmallSlotBoxGroup(itemmallSlot._itemmallData);
        if(charSuppoterList == null) {
            return;
        }
        if(charSuppoterList.Count > 0) {
            GUIStateHandler eggState = GUIStateHandler.attachComponentTo<GUIEggPoolStateHandler>(gameObject);
            EnterStateBoxGroupListParam enterParam = new EnterStateBoxGroupListParam();
            enterParam._backToStateHandler = "ShangCheng";
            enterParam._boxGroupList = charSuppoterList;
            enterParam._itemmallSlot = itemmallSlot;
            enterParam._buyItemmallResultCallBack = buyItemmallResult;
            enterParam._buyItemmallDegate = buyItemmall;
            GUIMainEventHandler.Instance.updateState(eggState, enterParam);
        }
    }

    /// <summary>
    /// Finds a slot on the current tab by catalogue id, only among slots with an egg pool; returns
    /// null otherwise.
    /// </summary>
    public ItemmallSlot getItemmallSlotFormItemmallId(string itemmallId) {
        ItemmallSlot ret = null;
        foreach(ItemmallSlot itemmallSlot in _itemmallSlotList) {
            if(itemmallSlot._itemmallData._id == itemmallId && itemmallSlot._itemmallData._eggPoolGroupId > 0) {
                ret = itemmallSlot;
                break;
            }
        }
        return ret;
    }

    /// <summary>
    /// Before a single buy is sent, an egg pool slot opens the egg list popup with its contents;
    /// setEggPoolPopupResult later passes it the unit obtained.
    /// </summary>
    private void startEggPoolPopup(string itemmallId) {
        ItemmallSlot itemmallSlot = getItemmallSlotFormItemmallId(itemmallId);
        if(itemmallSlot == null || itemmallSlot._itemmallData._eggPoolGroupId == 0) {
            return;
        }
        List<ItemCharSupporterInfo> charSuppoterList = getItemCharSupporterListFromItemmallSlot(itemmallSlot._itemmallData);
        GUIPopupEggListStateHandler.Instance.display(itemmallSlot, charSuppoterList, buyItemmall);
    }

    /// <summary>
    /// Wraps the new unit for the egg list popup, taking the item first, then the character, then
    /// the supporter; when every id is "0" it passes null with the quantity.
    /// </summary>
    private void setEggPoolPopupResult(string itemmallId, string newItemUID, string newCharUID, string newSupporterUID, int newQty) {
        ItemmallSlot itemmallSlot = getItemmallSlotFormItemmallId(itemmallId);
        if(itemmallSlot == null || itemmallSlot._itemmallData._eggPoolGroupId == 0) {
            return;
        }
		ItemCharSupporterInfo newCharSuppoterInfo = new ItemCharSupporterInfo();
		if(newItemUID != "0") {
			newCharSuppoterInfo.ItemData = Inventory.mainInstance.getItemData(newItemUID);
		} else if(newCharUID != "0") {
			newCharSuppoterInfo.CharAttrib = Inventory.mainInstance.getCharAttrib(newCharUID);
		} else if(newSupporterUID != "0") {
			newCharSuppoterInfo.SupporterAttrib = Inventory.mainInstance.getSupporterAttrib(newSupporterUID);
		} else {
			newCharSuppoterInfo = null;
		}
        GUIPopupEggListStateHandler.Instance.buyItemmallResult(newCharSuppoterInfo, newQty);
    }

    /// <summary>
    /// Sends the typed code in upper case; an empty code does nothing, and the previous result is
    /// hidden until the reply arrives.
    /// </summary>
    private void useKeycode() {
        if(string.IsNullOrEmpty(_keycode)) {
            return;
        }
        _displayKeycodeProductResult = false;

        GameUseKeycodeProductCmd cmd = new GameUseKeycodeProductCmd();
        cmd._keycode = _keycode.ToUpper();
        GameConnectionEvent.Instance.excuteCmd(cmd);
    }

    /// <summary>
    /// Failure maps the status code to a popup text, with a default for unknown codes, and keeps
    /// the previous reward list. Success shows a confirmation, sums resource rewards into the four
    /// totals and rebuilds the reward list.
    /// </summary>
    private void useKeycodeProductResult(bool result, string statusCode, GameKeycodeProductData keycodeProductData) {
        PopupInfo popup = null;
        if(result == false) {
            int popupTextId = -1;
            if(statusCode == "-32") {
                popupTextId = 104;
            } else if (statusCode == "-33") {
                popupTextId = 105;
            } else if(statusCode == "-34") {
                popupTextId = 106;
            } else if(statusCode == "-5") {
                popupTextId = 111;
			} else if(statusCode == "-6") {
				popupTextId = 125;
            } else if(statusCode == "WRONG_KEYCODE") {
                popupTextId = 107;
			} else {
                popupTextId = 103;
			}
    		popup = PopupInfo.Create(null, "KeycodeError", TextResLang.get(GameConfig.TextResGroupEnum.Popup, popupTextId), PopupType.MANUAL_CANCEL, PopupButtonType.OK, PopupButtonType.NONE, 1.0f);
            GUIPopupStateHandler.Instance.addPopup(popup);
            return;
        }
        popup = PopupInfo.Create(null, "KeycodeOK", TextResLang.get(GameConfig.TextResGroupEnum.Popup, 110), PopupType.MANUAL_CANCEL, PopupButtonType.OK, PopupButtonType.NONE, 1.0f);
        GUIPopupStateHandler.Instance.addPopup(popup);

        _displayKeycodeProductResult = true;
        _keycodeProductAddFame = 0;
        _keycodeProductAddCash = 0;
        _keycodeProductAddExp = 0;
        _keycodeProductAddGoldcoin = 0;
        List<ItemCharSupporterInfo> newSupporterInfoList = new List<ItemCharSupporterInfo>();
        foreach(GameKeycodeProductData.Data elem in keycodeProductData._dataList) {
            // A new wrapper per entry, added only for item, character or supporter entries with
            // known info; resource entries only add to the totals.
            ItemCharSupporterInfo charSupporterInfo = new ItemCharSupporterInfo();
            if(elem._resourceType == "fame") {
                _keycodeProductAddFame += elem._qty;
            } else if(elem._resourceType == "cash") {
                _keycodeProductAddCash += elem._qty;
            } else if(elem._resourceType == "exp") {
                _keycodeProductAddExp += elem._qty;
            } else if(elem._resourceType == "goldcoin") {
                _keycodeProductAddGoldcoin += elem._qty;
            } else if(elem._resourceType == "item") {
                InvItemInfo itemInfo = Inventory.mainInstance.invItemInfoRes.getItemInfo(elem._itemOrCharInfoId);
                if(itemInfo != null) {
                    InvItemData invItemData = InvItemData.createItemData(itemInfo, elem._qty, elem._quality);
                    charSupporterInfo.ItemData = invItemData;
                    newSupporterInfoList.Add(charSupporterInfo);
                }
            } else if(elem._resourceType == "char") {
                CharInfo charInfo = Inventory.mainInstance.charInfoRes.getCharInfo(elem._itemOrCharInfoId);
                if(charInfo != null) {
                    CharAttrib charAttrib = new CharAttrib();
                    charAttrib.charInfo = charInfo;
                    charAttrib.kingdomNameId = charInfo.kingdomNameId;
                    charAttrib.quality = elem._quality;
                    charAttrib.level = charInfo.initLevel;
                    charAttrib.addCharPrimaryAttrib = new CharPrimaryAttrib();
                    charAttrib.addUnitAttrib = new UnitAttrib();
                    charAttrib.equipment = new InvItemData[5];
                    charSupporterInfo.CharAttrib = charAttrib;
                    newSupporterInfoList.Add(charSupporterInfo);
                }
            } else if(elem._resourceType == "supporter") {
                SupporterInfo supporterInfo = Inventory.mainInstance.supporterInfoRes.getSupporterInfo(elem._itemOrCharInfoId);
                if(supporterInfo != null) {
                    SupporterAttrib supporterAttrib = new SupporterAttrib();
                    supporterAttrib.supporterInfo = supporterInfo;
                    supporterAttrib.kingdomNameId = supporterInfo.kingdomNameId;
                    supporterAttrib.quality = elem._quality;
                    supporterAttrib.equipment = new InvItemData[2];
                    charSupporterInfo.SupporterAttrib = supporterAttrib;
                    newSupporterInfoList.Add(charSupporterInfo);
                }
            }
        }
        _keycodeProductList = newSupporterInfoList;
    }

    /// <summary>
    /// Returns the index of the last slot on the current tab whose info id equals itemId, or -1
    /// when none does.
    /// </summary>
    public int findItemmallSlotIndex(int itemId) {
        int ret = -1;
        for(int i = _itemmallSlotList.Count - 1; i >= 0; i--) {
            GameItemmallData.Data itemmallData = _itemmallSlotList[i]._itemmallData;
            if(itemmallData._itemOrCharInfoId == itemId) {
                ret = i;
                break;
            }
        }
        return ret;
    }

    /// <summary>
    /// Scrolls the list to the given row: resets to the top, then scrolls by minus the row index
    /// times the row step, so row 3 with a step of 100 scrolls by -300.
    /// </summary>
    public void scrollPos(int index) {
        GUIMain.Instance.resetScrollPos(_scrollGroup);
		GUIMain.Instance.onScroll(_scrollGroup, 0, -index * _scrollGroup._listItemDetail._nextItemDeltaY);
    }

    /// <summary>
    /// -1 draws every slot; any other value draws only that slot index.
    /// </summary>
    public void tutorDrawComponent(int tutorDrawListIndex) {
        _tutorDrawListIndex = tutorDrawListIndex;
    }

    /// <summary>
    /// Sends a purchase record and its signature to the server for validation; the reply comes
    /// through validateOrderGoogleProductResult.
    /// </summary>
    private void requestValidateGoogleOrderProduct(string purchaseInfo, string signature) {
        Debug.Log("requestValidateGoogleOrderProduct: " + purchaseInfo + " " + signature);
        GameValidateOrderGoogleProductCmd cmd = new GameValidateOrderGoogleProductCmd();
        cmd._purchaseInfo = purchaseInfo;
        cmd._signature = signature;
        GameConnectionEvent.Instance.excuteCmd(cmd);
    }

    /// <summary>
    /// Like validateOrderProductResult without retries: success applies the new totals and shows
    /// the difference, failure shows a fixed error text.
    /// </summary>
    private void validateOrderGoogleProductResult(bool result, string statusCode, string orderGuid, string productIdentifier, int goldcoin, int cash, int doubleGain) {
        Debug.Log("validateOrderGoogleProductResult: " + result + " " + statusCode + " " + orderGuid);
        if(_itemmallManager != null) {
            _itemmallManager.validateOrderGoogleProductResult(result, productIdentifier);
        }
        if(result) {
            int oldGoldcoin = Inventory.mainInstance.goldcoin;
            int oldCash = Inventory.mainInstance.cash;
            Inventory.mainInstance.goldcoin = goldcoin;
            Inventory.mainInstance.cash = cash;
            if(doubleGain > 0) {
                for(int i = _itemmallSlotList.Count - 1; i >= 0; i--) {
                    GameItemmallData.Data itemmallData = _itemmallSlotList[i]._itemmallData;
                    if(itemmallData._productIdentifier == productIdentifier) {
                        itemmallData._enableDoubleGain = 0;
                        break;
                    }
                }
            }
            popupValidateOrderProductResult(result, productIdentifier, doubleGain, goldcoin - oldGoldcoin, cash - oldCash);
        } else {
            int kindOfError = 55;
            PopupInfo popup = PopupInfo.Create(null, "validateOrderProduct", TextResLang.get(GameConfig.TextResGroupEnum.Popup, kindOfError), PopupType.MANUAL_CANCEL, PopupButtonType.OK, PopupButtonType.NONE, 1.0f);
            GUIPopupStateHandler.Instance.addPopup(popup);
        }
    }

    /// <summary>
    /// Same steps as validateOrderGoogleProductResult.
    /// </summary>
    private void validateOrderOfflineProductResult(bool result, string statusCode, string orderGuid, string productIdentifier, int goldcoin, int cash, int doubleGain) {
        Debug.Log("validateOrderGoogleProductResult: " + result + " " + statusCode + " " + orderGuid);
        if(_itemmallManager != null) {
            _itemmallManager.validateOrderGoogleProductResult(result, productIdentifier);
        }
        if(result) {
            int oldGoldcoin = Inventory.mainInstance.goldcoin;
            int oldCash = Inventory.mainInstance.cash;
            Inventory.mainInstance.goldcoin = goldcoin;
            Inventory.mainInstance.cash = cash;
            if(doubleGain > 0) {
                for(int i = _itemmallSlotList.Count - 1; i >= 0; i--) {
                    GameItemmallData.Data itemmallData = _itemmallSlotList[i]._itemmallData;
                    if(itemmallData._productIdentifier == productIdentifier) {
                        itemmallData._enableDoubleGain = 0;
                        break;
                    }
                }
            }
            popupValidateOrderProductResult(result, productIdentifier, doubleGain, goldcoin - oldGoldcoin, cash - oldCash);
        } else {
            int kindOfError = 55;
            PopupInfo popup = PopupInfo.Create(null, "validateOrderProduct", TextResLang.get(GameConfig.TextResGroupEnum.Popup, kindOfError), PopupType.MANUAL_CANCEL, PopupButtonType.OK, PopupButtonType.NONE, 1.0f);
            GUIPopupStateHandler.Instance.addPopup(popup);
        }
    }

    /// <summary>
    /// Editor test run from the component's context menu: logs catalogue rows sold only during
    /// promotion, on the offline server ID, whose month-day window contains Test_SystemTime, using
    /// the same M0dd encoding as changeMode.
    /// </summary>
    [ContextMenu("Test_ShowEggListWithMMDD")]
    public void Test_ShowEggListWithMMDD() {
        Debug.Log("test...");
        if(_itemmallDataList != null) {
            foreach(GameItemmallData.Data elem in _itemmallDataList) {
                if(elem._sellOnlyPromote > 0 && GameConfig.GameServerID == GameConfig.ServerID.SERVER_OFFLINE) {
                    int curMMdd = Test_SystemTime;
                    int startMMdd = int.Parse(elem._promoteDateBegin.ToString("M0dd"));
                    int endMMdd = int.Parse(elem._promoteDateEnd.ToString("M0dd"));
                    if(curMMdd >= startMMdd && curMMdd <= endMMdd) {
                        Debug.Log(elem._id + ") " + elem._name + " " + elem._desc + " " + elem._promoteDateBegin.ToString("MM-dd") +
                                  " " + elem._promoteDateEnd.ToString("MM-dd"));
                    }
                }
            }
        } else {
            Debug.Log("null");
        }
    }
    /// <summary>
    /// Month-day value in the month times 1000 plus day encoding read by the test above.
    /// </summary>
    public int Test_SystemTime = 1001;

    public bool SelectedModeIsShop() {
        return _selectedMode == Mode.SHOP;
    }

}

/*
 * Runs the main-scene GUI with a single live instance. Start attaches a fixed set of sub-handlers
 * to this game object, enters the main state, and then may enter a follow-up state chosen by the
 * static string set through DefaultState. Button presses go first to the tutor handler when tutor
 * mode is on, then to each sub-handler in a fixed order until one returns true, and finally to the
 * base class. Dummy draws ask the base class first and then the sub-handlers. Each frame handles
 * Escape, regenerates energy and, when online, sends a message-flag check at most once a minute;
 * the class also opens the sell popup page and forwards purchase results to it.
 */
using System;
using System.Diagnostics;
using UnityEngine;

public class GUIMainEventHandler : GUIStateHandler, PopupHandler
{
    public enum FocusOnGUIComponentGroup { ENABLE_FOCUS_BUTTON }
    /// <summary>
    /// The live instance. It is set by the first Awake and cleared in OnDestroy, but only by that
    /// same instance.
    /// </summary>
    static GUIMainEventHandler _instance;

    /// <summary>
    /// Every sub-handler field is filled in Start and stays null before then, which is why the
    /// event methods null-check each one before forwarding.
    /// </summary>
    private GUIStateHandler _menuHandler;
    private GUICharInfoHandler _charInfoHandler;
    private GUICharMoneyGoldHandler _charMoneyGoldHandler;
    private GUICharEnergyInfoHandler _charEnergyHandler;
    private GUIPopupCardStateHandler _popupCardHandler;
    private GUIPopupEggListStateHandler _popupEggListHandler;
    private GUIPopupEggListGroupStateHandler _popupEggListGroupHandler;
    private GUIPopupEggListTeamStateHandler _popupEggListTeamHandler;
    private GUIPopupWaitServerStateHandler _popupWaitServerHandler;
    private GUIPopupSettingStateHandler _popupSettingHandler;
    private GUIPopupSortStateHandler _popupSortHandler;
    private GUITutorStateHandler _tutorHandler;
    private GUIPopupStateHandler _popupHandler;

    private GUILevelGiftStateHandler _levelGiftHandler;
    private GUIVIPGiftStateHandler _vipGiftHandler;

    private GUIPopUpSellHandler _popupSellHandler;

    // Default Texture Font
    public CardMenu _carMenu;
    /// <summary>
    /// Returned by getGUITextureFont when no entry in _guiFontList has a matching name.
    /// </summary>
    public GuiTextureFont _defaultFont;
    public GUIFontInfo[] _guiFontList;
    public UnitPreviewer[] _unitPreviewer;

    // Sound
    public AudioClip _audioStartSlotMachine;
    public AudioClip _audioStopSlotMachine;

    // 斷線重觀戰重新登陸都偷用這邊Ping，先讀完
    private float _nextCheckMessageFlagTime = 0.0F;

    /// <summary>
    /// Keeps the first instance as Instance. Any later copy destroys its own game object.
    /// </summary>
    void Awake()
    {
        if (_instance != null) // This will happen when trying to use GUIDesigner.
        {
            UnityEngine.Object.Destroy(gameObject);
        }
        else
        {
            _instance = this;
        }
    }

    /// <summary>
    /// Only the registered instance leaves its current state and clears the static reference, so
    /// destroying a rejected copy leaves the live instance untouched.
    /// </summary>
    void OnDestroy()
    {
        if (_instance == this)
        {
            if (_curStateHandler != null)
            {
                _curStateHandler.leaveState();
            }

            _instance = null;
        }
    }

    public static GUIMainEventHandler Instance
    { get { return _instance; } }

    /// <summary>
    /// initGUIStateHandler runs before any sub-handler is attached. The main state is entered
    /// before any state selected by _defaultState.
    /// </summary>
    void Start()
    {
        initGUIStateHandler();

        _menuHandler = GUIStateHandler.attachComponentTo<GUIMenuHandler>(gameObject);
        _charInfoHandler = GUIStateHandler.attachComponentTo<GUICharInfoHandler>(gameObject);
        _charMoneyGoldHandler = GUIStateHandler.attachComponentTo<GUICharMoneyGoldHandler>(gameObject);
        _charEnergyHandler = GUIStateHandler.attachComponentTo<GUICharEnergyInfoHandler>(gameObject);
        _popupCardHandler = GUIStateHandler.attachComponentTo<GUIPopupCardStateHandler>(gameObject);
        _tutorHandler = GUIStateHandler.attachComponentTo<GUITutorStateHandler>(gameObject);
        _popupHandler = GUIStateHandler.attachComponentTo<GUIPopupStateHandler>(gameObject);
        _popupEggListHandler = GUIStateHandler.attachComponentTo<GUIPopupEggListStateHandler>(gameObject);
        _popupEggListGroupHandler = GUIStateHandler.attachComponentTo<GUIPopupEggListGroupStateHandler>(gameObject);
        _popupEggListTeamHandler = GUIStateHandler.attachComponentTo<GUIPopupEggListTeamStateHandler>(gameObject);
        _popupWaitServerHandler = GUIStateHandler.attachComponentTo<GUIPopupWaitServerStateHandler>(gameObject);
        _popupSettingHandler = GUIStateHandler.attachComponentTo<GUIPopupSettingStateHandler>(gameObject);
        _popupSortHandler = GUIStateHandler.attachComponentTo<GUIPopupSortStateHandler>(gameObject);
        _levelGiftHandler = GUIStateHandler.attachComponentTo<GUILevelGiftStateHandler>(gameObject);
        _vipGiftHandler = GUIStateHandler.attachComponentTo<GUIVIPGiftStateHandler>(gameObject);
        _popupSellHandler = GUIStateHandler.attachComponentTo<GUIPopUpSellHandler>(gameObject);

        GUIStateHandler.attachComponentTo<GUIGameConnectionEventHandler>(gameObject);

        GUIStateHandler gsh = GUIStateHandler.attachComponentTo<GUIMainStateHandler>(gameObject);
        updateState(gsh, null);

        // _defaultState picks a follow-up state. A null value or any string not listed here enters
        // nothing beyond the main state.
        if (_defaultState == "AllyBacking")
        {
            // Goes to the add-ally state only when the guest player id is non-empty, is not "0",
            // and battleGuestPlayerIsAlly is 0. Otherwise the ZhengTao state is entered with
            // "PreStage".
            if ((false == string.IsNullOrEmpty(Inventory.mainInstance.battleGuestPlayerId)) &&
                ("0" != Inventory.mainInstance.battleGuestPlayerId) &&
                (0 == Inventory.mainInstance.battleGuestPlayerIsAlly))
            {
                GUIStateHandler gshAddAlly = GUIStateHandler.attachComponentTo<GUIAddAllyStateHandler>(gameObject);
                updateState(gshAddAlly, null);
            }
            else
            {
                GUIStateHandler gshZhengTao = GUIStateHandler.attachComponentTo<GUIZhengTaoStateHandler>(gameObject);
                EnterStateStringParam param = new EnterStateStringParam();
                param._stringParam = "PreStage";
                updateState(gshZhengTao, param);
            }
        }

        else if (_defaultState == "ZhengTao")
        {
            GUIStateHandler gshStateHandler = GUIStateHandler.attachComponentTo<GUIZhengTaoStateHandler>(gameObject);
            EnterStateStringParam param = new EnterStateStringParam();
            param._stringParam = "progressStage";
            updateState(gshStateHandler, param);
        }
        else if (_defaultState == "TaoFa")
        {
            GUIStateHandler gshTaoFa = GUIStateHandler.attachComponentTo<GUITaoFaStateHandler>(gameObject);
            updateState(gshTaoFa, null);
        }
        else if (_defaultState == "BuZheng")
        {
            GUIStateHandler gshBuZheng = GUIStateHandler.attachComponentTo<GUIBuZhengStateHandler>(gameObject);
            updateState(gshBuZheng, null);
        }
        else if (_defaultState == "QiangFa")
        {
            GUIStateHandler gshQiangFa = GUIStateHandler.attachComponentTo<GUIQiangFaStateHandler>(gameObject);
            updateState(gshQiangFa, null);
        }
        else if (_defaultState == "ShangCheng")
        {
            GUIStateHandler gshQiangFa = GUIStateHandler.attachComponentTo<GUIShangChengStateHandler>(gameObject);
            updateState(gshQiangFa, null);
        }
        else if (_defaultState == "VIP")
        {
            // Reuses the ShangCheng handler: it is entered first with the "promote" parameter and
            // then again with no parameter.
            GUIStateHandler gshQiangFa = GUIStateHandler.attachComponentTo<GUIShangChengStateHandler>(gameObject);
            EnterStateStringParam param = new EnterStateStringParam();
            param._stringParam = "promote";
            updateState(gshQiangFa, param);
            updateState(gshQiangFa, null);
        }

        // Cleared so the choice applies to one Start only. The next load enters just the main
        // state unless DefaultState is called again.
        _defaultState = null;

        if (GameConfig.EnableBackgroundMusic)
        {
            playMusic(true);
        }
    }

    /// <summary>
    /// Static, so DefaultState can set it while no instance exists; the next Start reads it and
    /// then resets it.
    /// </summary>
    static string _defaultState = null;

    public static void DefaultState(string defaultState)
    {
        _defaultState = defaultState;
    }

    /// <summary>
    /// Only OK on the "exitGame" popup acts: it asks Unity to quit, reports the process kill to
    /// analytics when enabled, then kills the process outright. Every popup id and button returns
    /// true.
    /// </summary>
    public bool onPopupButtonPressed(string popupId, PopupButtonType popupButton)
    {
        if (popupId == "exitGame")
        {
            if (popupButton == PopupButtonType.OK)
            {
                Application.Quit();

                if (GameConfig.ENABLE_UMENG)
                {
                    Umeng.Analytics.onKillProcess();
                }
                
                Process.GetCurrentProcess().Kill();
            }
        }

        return true;
    }

    /// <summary>
    /// Escape is handled only when the popup handler allows replacing the current popup. That frame
    /// then returns early, so energy regeneration and the online check are skipped for it.
    /// </summary>
    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape) && GUIPopupStateHandler.Instance.canReplacePopup())
        {
            // Offline with the PAY_CM pay method, exitGameUI is called, and if it returns true
            // nothing more happens here. In every other case the exit confirmation popup is shown.
            // Because of short-circuit evaluation, exitGameUI is not called at all unless the
            // first two conditions hold.
            if (GameConfig.OnlineMode == false && 
                GameConfig.androidPayMethod == ItemMallManager.AndroidPayMethod.PAY_CM &&
                UnityCMPlugin.exitGameUI())
            {
                ;
            }
            else
            {
                // Text index 50 by default, 115 on SERVER_CM. The answer comes back to this
                // handler through onPopupButtonPressed with the id "exitGame".
                int msgIdx = 50; // 是否確定要結束遊戲
                if (GameConfig.GameServerID == GameConfig.ServerID.SERVER_CM)
                {
                    msgIdx = 115;
                }

                PopupInfo popupInfo = PopupInfo.Create(this, "exitGame", TextResLang.get(GameConfig.TextResGroupEnum.Popup, msgIdx),
                                                     PopupType.MANUAL_CANCEL, PopupButtonType.OK, PopupButtonType.CANCEL, 1.0F);

                GUIPopupStateHandler.Instance.addPopup(popupInfo);
            }

            return;
        }

        if (Inventory.mainInstance != null)
        {
            Inventory.mainInstance.generateEnergy();
        }

        // 斷線重觀戰重新登陸都偷用這邊Ping，先讀完
        if (GameConfig.OnlineMode)
        {
            // The deadline field starts at 0, so the first online frame sends the command at once;
            // each send moves the deadline 60 seconds ahead. Realtime is used, so changes to the
            // time scale do not stretch the interval.
            if (_nextCheckMessageFlagTime < Time.realtimeSinceStartup)
            {
                GameCheckMessageFlagCmd cmd = new GameCheckMessageFlagCmd();
                GameConnectionEvent.Instance.excuteCmd(cmd);

                _nextCheckMessageFlagTime = Time.realtimeSinceStartup + 60.0F; // 1分鐘檢查
            }
        }
    }

    /// <summary>
    /// Scans from the end of the list, so when names repeat the later entry wins. For example, with
    /// entries A, B, A, the name "A" returns the font at index 2. No match returns _defaultFont.
    /// </summary>
    public GuiTextureFont getGUITextureFont(string fontName)
    {
        for (int i = _guiFontList.Length - 1; i >= 0; --i)
        {
            if (fontName == _guiFontList[i]._fontName)
            {
                return _guiFontList[i]._font;
            }
        }

        return _defaultFont;
    }

    /// <summary>
    /// In tutor mode the tutor handler sees the press first, and a true result consumes it.
    /// Otherwise the base class handles it.
    /// </summary>
    public override bool onListItemPressed(GUIMain.GUIComponentGroup componentGroup, int listItemIndex,
            GUIMain.GUIComponent component)
    {
        if (GUITutorStateHandler.Instance != null && GUITutorStateHandler.Instance.inTutorMode())
        {
            if (GUITutorStateHandler.Instance.onListItemPressed(componentGroup, listItemIndex, component))
            {
                return true;
            }
        }

        return base.onListItemPressed(componentGroup, listItemIndex, component);
    }

    /// <summary>
    /// Order is tutor (only in tutor mode), menu, char info, card popup, generic popup, the three
    /// egg list popups, setting, sort, level gift, sell, VIP gift, then the base class. The first
    /// handler that returns true ends the chain. The money, energy and wait-server handlers are not
    /// asked for button presses.
    /// </summary>
    public override bool onButtonPressed(GUIMain.GUIComponentGroup componentGroup, int listItemIndex,
            GUIMain.GUIComponent component)
    {
        if (GUITutorStateHandler.Instance != null && GUITutorStateHandler.Instance.inTutorMode())
        {
            if (GUITutorStateHandler.Instance.onButtonPressed(componentGroup, listItemIndex, component))
            {
                return true;
            }
        }

        if (_menuHandler != null)
        {
            if (_menuHandler.onButtonPressed(componentGroup, listItemIndex, component))
            {
                return true;
            }
        }

        if (_charInfoHandler != null)
        {
            if (_charInfoHandler.onButtonPressed(componentGroup, listItemIndex, component))
            {
                return true;
            }
        }

        if (_popupCardHandler != null)
        {
            if (_popupCardHandler.onButtonPressed(componentGroup, listItemIndex, component))
            {
                return true;
            }
        }

        if (_popupHandler != null)
        {
            if (_popupHandler.onButtonPressed(componentGroup, listItemIndex, component))
            {
                return true;
            }
        }

        if (_popupEggListHandler != null)
        {
            if (_popupEggListHandler.onButtonPressed(componentGroup, listItemIndex, component))
            {
                return true;
            }
        }


        if (_popupEggListGroupHandler != null)
        {
            if (_popupEggListGroupHandler.onButtonPressed(componentGroup, listItemIndex, component))
            {
                return true;
            }
        }

        if (_popupEggListTeamHandler != null)
        {
            if (_popupEggListTeamHandler.onButtonPressed(componentGroup, listItemIndex, component))
            {
                return true;
            }
        }

        if (_popupSettingHandler != null)
        {
            if (_popupSettingHandler.onButtonPressed(componentGroup, listItemIndex, component))
            {
                return true;
            }
        }

        if (_popupSortHandler != null)
        {
            if (_popupSortHandler.onButtonPressed(componentGroup, listItemIndex, component))
            {
                return true;
            }
        }

        if (_levelGiftHandler != null)
        {
            if (_levelGiftHandler.onButtonPressed(componentGroup, listItemIndex, component))
            {
                return true;
            }
        }

        if (_popupSellHandler != null)
        {
            if (_popupSellHandler.onButtonPressed(componentGroup, listItemIndex, component))
            {
                return true;
            }
        }

        if (_vipGiftHandler != null)
        {
            if (_vipGiftHandler.onButtonPressed(componentGroup, listItemIndex, component))
            {
                return true;
            }
        }

        return base.onButtonPressed(componentGroup, listItemIndex, component);
    }

    /// <summary>
    /// Unlike button presses, the base class is asked first. Then every attached sub-handler,
    /// including wait-server, money, energy and tutor, is offered the component in turn. A false
    /// result means no handler drew it.
    /// </summary>
    public override bool onDummyDrawComponent(GUIMain.GUIComponentGroup componentGroup, int listItemIndex,
            GUIMain.GUIComponent component)
    {
        if (base.onDummyDrawComponent(componentGroup, listItemIndex, component))
        {
            return true;
        }

        if (_popupWaitServerHandler != null)
        {
            if (_popupWaitServerHandler.onDummyDrawComponent(componentGroup, listItemIndex, component))
            {
                return true;
            }
        }

        if (_charMoneyGoldHandler != null)
        {
            if (_charMoneyGoldHandler.onDummyDrawComponent(componentGroup, listItemIndex, component))
            {
                return true;
            }
        }

        if (_menuHandler != null)
        {
            if (_menuHandler.onDummyDrawComponent(componentGroup, listItemIndex, component))
            {
                return true;
            }
        }

        if (_charInfoHandler != null)
        {
            if (_charInfoHandler.onDummyDrawComponent(componentGroup, listItemIndex, component))
            {
                return true;
            }
        }

        if (_charEnergyHandler != null)
        {
            if (_charEnergyHandler.onDummyDrawComponent(componentGroup, listItemIndex, component))
            {
                return true;
            }
        }

        if (_popupCardHandler != null)
        {
            if (_popupCardHandler.onDummyDrawComponent(componentGroup, listItemIndex, component))
            {
                return true;
            }
        }

        if (_tutorHandler != null)
        {
            if (_tutorHandler.onDummyDrawComponent(componentGroup, listItemIndex, component))
            {
                return true;
            }
        }

        if (_popupHandler != null)
        {
            if (_popupHandler.onDummyDrawComponent(componentGroup, listItemIndex, component))
            {
                return true;
            }
        }

        if (_popupEggListHandler != null)
        {
            if (_popupEggListHandler.onDummyDrawComponent(componentGroup, listItemIndex, component))
            {
                return true;
            }
        }

        if (_popupEggListGroupHandler != null)
        {
            if (_popupEggListGroupHandler.onDummyDrawComponent(componentGroup, listItemIndex, component))
            {
                return true;
            }
        }

        if (_popupEggListTeamHandler != null)
        {
            if (_popupEggListTeamHandler.onDummyDrawComponent(componentGroup, listItemIndex, component))
            {
                return true;
            }
        }

        if (_popupSettingHandler != null)
        {
            if (_popupSettingHandler.onDummyDrawComponent(componentGroup, listItemIndex, component))
            {
                return true;
            }
        }

        if (_popupSortHandler != null)
        {
            if (_popupSortHandler.onDummyDrawComponent(componentGroup, listItemIndex, component))
            {
                return true;
            }
        }

        if (_levelGiftHandler != null)
        {
            if (_levelGiftHandler.onDummyDrawComponent(componentGroup, listItemIndex, component))
            {
                return true;
            }
        }

        if (_popupSellHandler != null)
        {
            if (_popupSellHandler.onDummyDrawComponent(componentGroup, listItemIndex, component))
            {
                return true;
            }
        }

        if (_vipGiftHandler != null)
        {
            if (_vipGiftHandler.onDummyDrawComponent(componentGroup, listItemIndex, component))
            {
                return true;
            }
        }

        return false;
    }


    /// <summary>
    /// Uses the AudioSource on this game object. Without one, the call does nothing.
    /// </summary>
    public void playMusic(bool flag)
    {
        if (audio != null)
        {
            if (flag == true)
            {
                audio.Play();
            }
            else
            {
                audio.Stop();
            }
        }
    }

    /// <summary>
    /// On SERVER_CM, text entry 73 of the Extra group is opened as a URL when the application
    /// quits.
    /// </summary>
    public void OnApplicationQuit()
    {
        if (GameConfig.GameServerID == GameConfig.ServerID.SERVER_CM)
        {
            Application.OpenURL(TextResLang.get(GameConfig.TextResGroupEnum.Extra, 73)); // 遊戲網站
        }
    }
    /// <summary>
    /// Context-menu entry that opens the sell page with index 0 and coin value 0.
    /// </summary>
    [ContextMenu("Test_Call")]
    public void TestShowPopUpSellPage()
    {
        ShowPopUpSellPage(0, 0);
    }

    /// <summary>
    /// Maps "chargeCash" to page index 0 and "chargeGoldcoin" to index 1. Any other type, including
    /// null, does nothing.
    /// </summary>
    public void ShowPopUpSellPage(string _type, int _itemCoin)
    {
        if (_type == "chargeCash") 
        {
            ShowPopUpSellPage(0, _itemCoin);
        }else
        if (_type == "chargeGoldcoin")
        {
            ShowPopUpSellPage(1, _itemCoin);
        }
    }

    /// <summary>
    /// Does nothing before Start has attached the sell handler. The handler is initialised and its
    /// item mall reloaded before the popup group is shown.
    /// </summary>
    public void ShowPopUpSellPage(int _index, int _itemCoin)
    {
        if (_popupSellHandler != null)
        {
            _popupSellHandler.initValue(_index, _itemCoin);
            _popupSellHandler.reloadItemmall();

            // Index 0 shows child group 1 and hides group 2, and index 1 does the reverse. Any
            // other index leaves both as they were. The "PopUpSell" group must have at least three
            // child groups.
            GUIMain.NonFreezableGUIComponentGroup group1 = GUIMain.Instance.getNonFreezableGUIComponentGroup("PopUpSell");
            GUIComponentGroupData data = group1._guiComponentGroupData;
            GUIMain.GUIComponentGroup[] groups = data._componentGroupdList;
            if (_index == 0)
            {
                groups[1]._visible = true;
                groups[2]._visible = false;
            }
            else if(_index == 1)
            {
                groups[1]._visible = false;
                groups[2]._visible = true;
            }

            // Marks PopUpSell as the non-freezable group first, then turns the GUI freeze on.
            GUIMain.Instance.setNonFreezableComponentGroup("PopUpSell");
            GUIMain.Instance.setFreezeGUI(true);
        }
    }

    /// <summary>
    /// Start must have run, because _popupSellHandler is used here without a null check.
    /// </summary>
    public void successPayWithPopupSell(string productIdentifier)
    {
        _popupSellHandler.purchasedResult(productIdentifier);
    }
}

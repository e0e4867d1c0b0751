/*
 * Drives the main menu screen as one GUI state. init wires up the shared unit previewers, the
 * character icon helper and one-off popups. enterState refreshes the cached team totals and starts
 * loading the 3D unit previews, and leaveState switches those previews off. Button presses and
 * custom drawing arrive as a component group plus a component name, so the large methods are name
 * switches that either draw something and return true, or attach another state handler to the same
 * GameObject and switch to it through GUIMainEventHandler. One blink timer is shared by every
 * flashing badge; Update advances it and the draw code reads it.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;

/// GUI main menu うぃんどー状態
public class GUIMainStateHandler : GUIStateHandler,PopupHandler
{
    /// <summary>
    /// Built once in init from the pooled server message data; it stays null when no data was
    /// pooled, and the server message panel then draws nothing.
    /// </summary>
    private SystemMessage _systemMessage;
    /// <summary>
    /// Scroll offset handed to GUI.BeginScrollView. Its y is overwritten from the group's
    /// _scrolledY every draw, so scrolling is driven by the list group rather than by this field.
    /// </summary>
    private Vector2 _serverMsgScrollPos = Vector2.zero;

    private GUICharIconHandler _charIconHandler;
    /// <summary>
    /// Slot 0 to 3 of the selected head icon; it picks which card the mainCard group draws and
    /// which head icon gets the highlight frame.
    /// </summary>
    private int _selectedHeadIconIndex;
    /// <summary>
    /// Toggled by btnCard and forced back to true whenever a head icon is selected, so a newly
    /// chosen card always starts face up.
    /// </summary>
    private bool _cardDisplayFront;
    
    /// <summary>
    /// Cached in enterState by calcTeamTotalAtkDef and only drawn afterwards, so the labels show
    /// the values from when the state was entered.
    /// </summary>
    private int _totalAtk;
    private int _totalDef;
    private int _totalPower;
    
    /// <summary>
    /// Shared by every blinking texture, so all badges flash in step: the texture shows while
    /// Time.time is past this value.
    /// </summary>
    protected float _nextDrawBlinkTextureTime;
    protected bool _drawBlink;
    /// <summary>
    /// Length of the hidden phase of a blink, in seconds; the visible phase is the fixed 1.0 second
    /// checked in updateBlinkTime.
    /// </summary>
    protected float _drawBlinkTextureInterval = 0.4f;
    
    /// <summary>
    /// Three previewers owned by GUIMainEventHandler; slots 0 to 2 match the first three character
    /// card slots loaded by updateModel.
    /// </summary>
    private UnitPreviewer[] _unitPreviewer;
    private GUIMain.GUIComponentGroup _charInfo;

    private GUIMain.GUIComponent _btnBuyRevive;

    public override void init()
    {
        // The previewer array is borrowed, not created, so leaveState and updateModel toggle the
        // same objects other states may see.
        _unitPreviewer = GUIMainEventHandler.Instance._unitPreviewer;
        
        _charIconHandler = attachComponentTo<GUICharIconHandler>(gameObject);

        GUIMain.GUIComponentGroup cg = GUIMain.Instance.getGUIComponentGroup("mainOffline");
        _btnBuyRevive = GUIMain.Instance.getGUIComponent(cg, "btnBuyRevive");
        // Any nonzero pay method hides the revive purchase button for the whole lifetime of this
        // handler, since init runs once.
        if(GameConfig.elvivexPayMethod != 0) {
           _btnBuyRevive._visible = false;
        }

        GameSystemMessageData smd = GameConnectionDataPool.Instance._systemMessageData;
        if(smd != null)
        {
            _systemMessage = SystemMessage.CreateNew(smd);
        }

        // Starts on slot 0 with the card face up before anything is drawn.
        selectHeadIcon(0);

        if (!GameConfig.OnlineMode)
        {
            // Offline play has no daily login button, so it is hidden in the mainA group here.
            GUIMain.GUIComponentGroup cgA = GUIMain.Instance.getGUIComponentGroup("mainA");
            GUIMain.GUIComponent btnDayLogin = GUIMain.Instance.getGUIComponent(cgA, "btnDayLogin");
            btnDayLogin._visible = false;
        }

        // 挂机奖励
        if (Inventory.mainInstance.lastBackingAllyPoint > 0)
        {
            // The three counters are formatted into the popup text before they are cleared below,
            // so the award is reported once and not shown again on the next init.
            PopupInfo pinfo = PopupInfo.Create(null, "allyPoint",
                string.Format(TextResLang.get(GameConfig.TextResGroupEnum.Popup, (int)TextResID_Popup.ALLY_BACKING_AWARD_INFO),
                Inventory.mainInstance.lastBackingAllyCount, Inventory.mainInstance.lastBackingNonAllyCount, Inventory.mainInstance.lastBackingAllyPoint),
                PopupType.MANUAL_CANCEL,
                PopupButtonType.OK,
                PopupButtonType.NONE);
            GUIPopupStateHandler.Instance.addPopup(pinfo);
            Inventory.mainInstance.lastBackingAllyCount = 0;
            Inventory.mainInstance.lastBackingNonAllyCount = 0;
            Inventory.mainInstance.lastBackingAllyPoint = 0;
        }
    }

    public override void enterState(EnterStateParam param)
    {
        if (!GameConfig.OnlineMode)
        {
            // Offline only; achievements are reloaded from the local inventory on every entry to
            // this state.
            Inventory.mainInstance.loadAchievement();
        }

        _charInfo = GUIMain.Instance.getGUIComponentGroup("charInfo");
        if (!GameConfig.OnlineMode)
        {
            // Offline layout moves the charInfo group to y = 30; online keeps whatever position
            // the layout data gives it.
            _charInfo._groupRect.y = 30f;
        }
        _charIconHandler.enterState(param);
        
        // Totals are computed here rather than per frame, and the draw code reads the cached
        // fields.
        Inventory.mainInstance.calcTeamTotalAtkDef(out _totalAtk,out _totalDef);
        Inventory.mainInstance.calcTeamTotalPower(out _totalPower);
        

        // Runs as a coroutine because each preview model loads over several frames.
        StartCoroutine(updateModel());
        /// 初始指引
        if (!GameConfig.OnlineMode && !GUITutorStateHandler.Instance.isTutorFinished(GUITutorStateHandler.TutorFlag.MAIN) && !GUITutorStateHandler.Instance.enableTutor())
        {
            // Starts the MAIN tutorial only offline, only while that tutorial is unfinished, and
            // only when enableTutor() reports false.
            GUITutorStateHandler.Instance.startTutorWithFlag(GUITutorStateHandler.TutorFlag.MAIN);
        }
    }

    public override void leaveState()
    {
        // Disabling the previewers also ends the wait loop in updateModel, which keeps polling a
        // slot only while its previewer stays enabled.
        for (int i = 0; i < 3; ++i)
        {
            if (_unitPreviewer[i] != null)
                _unitPreviewer[i].enabled = false;
        }
    }

    public override string getName()
    {
        // Returns "Offline" only for the offline server ID; every other server is reported as
        // "Main".
        if(GameConfig.GameServerID == GameConfig.ServerID.SERVER_OFFLINE)
        {
            return "Offline";
        }
        return "Main";
    }

    /// <summary>
    /// Returns true when the press was handled. Buttons in the mainOffline group are checked first,
    /// and a name not matched there falls through to the checks shared by every group.
    /// </summary>
    public override bool onButtonPressed(GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component)
    {
        string groupName = componentGroup._groupName;
        string componentName = component._name;

        if (groupName == "mainOffline")
        {
            //  goto gift state
            if (componentName == "btnGift")
            {
                // On any other server btnGift is not handled in this block and falls through to
                // the shared checks, which have no btnGift case, so the method returns false.
                if (GameConfig.GameServerID == GameConfig.ServerID.SERVER_OFFLINE)
                {
                    GUIStateHandler handler = attachComponentTo<GUIGiftStateHandler>(gameObject);

                    EnterStateStringParam param = new EnterStateStringParam();
                    // Picks the gift tab by priority: a pending level gift first, then a claimable
                    // daily login gift, and VIPGift otherwise.
                    if (Inventory.mainInstance.LevelGiftFlag())
                    {
                        param._stringParam = "LevelGift";
                    }
                    else if (Inventory.mainInstance.canGetDayLoginGift())
                    {
                        param._stringParam = "PayDayLogin";
                    }
                    else
                    {
                        param._stringParam = "VIPGift";
                    }

                    GUIMainEventHandler.Instance.updateState(handler, param);
                    return true;
                }
            }
            else if (componentName == "btnChengJiu")
            {
                //  go to achievement state
                GUIStateHandler handler = attachComponentTo<GUIChengJiuStateHandler>(gameObject);
                if (handler != null)
                    GUIMainEventHandler.Instance.updateState(handler, null);
                return true;
            }
            else if (componentName == "btnSetting")
            {
                GUIPopupSettingStateHandler.Instance.display(GUIPopupSettingStateHandler.Mode.OFFLINE);
                return true;
            }
            else if (componentName == "btnBuyRevive")
            {
                // Looks up the payment object by scene name every press and hands it the callback
                // name for the revive item purchase.
                GameObject.Find("LanriLioObject").GetComponent<LanriLio>().CallPaymentWithType("OnPayedReviveItem");
                return true;
            }
        }


        //  冲战状态
        if (componentName == "btnZhengTao")
        {
            // Entering with "progressStage" consumes the one-time flag as well, so a later
            // btnRenWu press opens its state without a parameter.
            GUIStateHandler handler = attachComponentTo<GUIZhengTaoStateHandler>(gameObject);
            if (handler != null)
            {
                EnterStateStringParam param = new EnterStateStringParam();
                param._stringParam = "progressStage";
                GUIMainEventHandler.Instance.updateState(handler, param);
                _zhengTaoSelectProgressStage = false;
            }
            return true;
        }
        //  任务
        if (componentName == "btnRenWu")
        {
            GUIStateHandler handler = attachComponentTo<GUIRenWuStateHandler>(gameObject);
            if (handler != null)
            {
                // The static flag starts true, so only the first btnRenWu press since startup
                // passes "progressStage", unless btnZhengTao or btnRight cleared it first.
                if (_zhengTaoSelectProgressStage)
                {
                    EnterStateStringParam param = new EnterStateStringParam();
                    param._stringParam = "progressStage";
                    GUIMainEventHandler.Instance.updateState(handler, param);
                    _zhengTaoSelectProgressStage = false;
                }
                else
                {
                    GUIMainEventHandler.Instance.updateState(handler, null);
                }
            }
            return true;
        }
        if (componentName == "btnRight" || componentName == "btnRightFont")
        {
            GUIStateHandler handler = attachComponentTo<GUIShangChengStateHandler>(gameObject);
            if (handler != null)
            {
                EnterStateStringParam param = new EnterStateStringParam();
                param._stringParam = "chargeGoldcoin";
                GUIMainEventHandler.Instance.updateState(handler, param);
                _zhengTaoSelectProgressStage = false;
            }
            return true;
        }
        // 桃发赛状态
        if (componentName == "btnTaoFa")
        {
            // The checks run in a fixed order: offline mode, then versus energy, then king level,
            // and each failure shows its own popup and stops.
            if (!GameConfig.OnlineMode)
            {
                PopupInfo pinfo = PopupInfo.Create(null, "notOpen",
                TextResLang.get(GameConfig.TextResGroupEnum.Popup, (int)TextResID_Popup.TAO_FA_NOT_AVAILABLE_OFFLINE),
                PopupType.MANUAL_CANCEL,
                PopupButtonType.OK,
                PopupButtonType.NONE);
                GUIPopupStateHandler.Instance.addPopup(pinfo);
                return true;
            }
            if (Inventory.mainInstance.versusEnergy < 1)
            {
                // Only this popup passes this handler as its owner, so its OK answer reaches
                // onPopupButtonPressed and opens the shop.
                PopupInfo pinfo = PopupInfo.Create(this, "chargeEnergy",TextResLang.get(GameConfig.TextResGroupEnum.Popup, 
                (int)TextResID_Popup.ENERGY_NOT_AVAILABLE),
                PopupType.MANUAL_CANCEL,
                PopupButtonType.OK,
                PopupButtonType.CANCEL);
                GUIPopupStateHandler.Instance.addPopup(pinfo);
                return true;
            }
            // Players below king level 5 cannot enter; level 5 and above passes.
            if (Inventory.mainInstance.kingLevel < 5)
            {
                PopupInfo pinfo = PopupInfo.Create(null, "error",
                TextResLang.get(GameConfig.TextResGroupEnum.Popup, (int)TextResID_Popup.TAO_FA_NOT_ENTER_LV5),
                PopupType.MANUAL_CANCEL,
                PopupButtonType.OK,
                PopupButtonType.NONE);
                GUIPopupStateHandler.Instance.addPopup(pinfo);
                return true;
            }
            GUIStateHandler handler = attachComponentTo<GUITaoFaStateHandler>(gameObject);
            if (handler != null)
            {
                GUIMainEventHandler.Instance.updateState(handler, null);
            }
            return true;
        }
        // 选头像
        if (componentName == "headIcon1")
        {
            // headIcon1 to headIcon4 map to slots 0 to 3; selecting also turns the card face up.
            selectHeadIcon(0);
            return true;
        }
        else if (componentName == "headIcon2")
        {
            selectHeadIcon(1);
            return true;
        }
        else if (componentName == "headIcon3")
        {
            selectHeadIcon(2);
            return true;
        }
        else if (componentName == "headIcon4")
        {
            selectHeadIcon(3);
            return true;
        }
        else if (componentName == "btnSetting")
        {
            // This generic branch picks the settings mode by server ID: OFFLINE for the offline
            // server, ALL for SERVER_CM, NORMAL for every other server.
            if(GameConfig.GameServerID == GameConfig.ServerID.SERVER_OFFLINE)
            {
                GUIPopupSettingStateHandler.Instance.display(GUIPopupSettingStateHandler.Mode.OFFLINE);
            }
            else if (GameConfig.GameServerID == GameConfig.ServerID.SERVER_CM)
            {
                GUIPopupSettingStateHandler.Instance.display(GUIPopupSettingStateHandler.Mode.ALL);
            }
            else
            {
                GUIPopupSettingStateHandler.Instance.display(GUIPopupSettingStateHandler.Mode.NORMAL);
            }
            return true;
        }
        else if (componentName == "btnCard")
        {
            // Only flips the face; drawing the card later in the mainCard group reads this flag.
            _cardDisplayFront = !_cardDisplayFront;
        }
        else if (componentName == "btnDayLogin")
        {
            GUIStateHandler handler = attachComponentTo<GUIGiftStateHandler>(gameObject);
            EnterStateStringParam param = new EnterStateStringParam();
            param._stringParam = "DayLogin";
            GUIMainEventHandler.Instance.updateState(handler, param);
            return true;
        }
        else if (componentName == "btnPayDayLogin")
        {
            GUIStateHandler handler = attachComponentTo<GUIGiftStateHandler>(gameObject);
            EnterStateStringParam param = new EnterStateStringParam();
            param._stringParam = "PayDayLogin";
            GUIMainEventHandler.Instance.updateState(handler, param);

            GUIMainEventHandler.Instance.updateState(handler, null);
            return true;
        }
        else if (componentName == "btnCharge")
        {
            PopupInfo pinfo = PopupInfo.Create(null, "notOpen",
                TextResLang.get(GameConfig.TextResGroupEnum.Popup, (int)TextResID_Popup.NOT_OPEN),
                PopupType.MANUAL_CANCEL,
                PopupButtonType.OK,
                PopupButtonType.NONE);
            GUIPopupStateHandler.Instance.addPopup(pinfo);
        }
        else if (componentName == "btn360Friend")
        {
            GUIStateHandler handler = attachComponentTo<GUI360FriendStateHandler>(gameObject);
            GUIMainEventHandler.Instance.updateState(handler, null);
        }
        else if (componentName == "btnBingFu")
        {
            // Opens the shop on its energy tab, the same destination the chargeEnergy popup leads
            // to.
            GUIStateHandler handler = attachComponentTo<GUIShangChengStateHandler>(gameObject);
            if (handler != null)
            {
                EnterStateStringParam param = new EnterStateStringParam();
                param._stringParam = "chargeEnergy";
                GUIMainEventHandler.Instance.updateState(handler, param);
            }
            return true;
        }

        return false;
    }

    /// <summary>
    /// Custom drawing for components laid out with a dummy type. It returns true when this handler
    /// drew the component, and false when the component is not handled here or no inventory exists.
    /// </summary>
    public override bool onDummyDrawComponent(GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component)
    {
        string groupName = componentGroup._groupName;
        string componentName = component._name;

        Rect myRect = component._rect;
        Inventory inv = Inventory.mainInstance;
        if (inv == null)
            return false;

        if (groupName == "background")
        {
            if (componentName == "bg")
            {
                // Closes the current group and resets GUI.matrix to identity so the background
                // covers the real screen in pixels, then restores the matrix and reopens a group
                // so the caller's BeginGroup and EndGroup pairing stays balanced.
                GUI.EndGroup();
                Matrix4x4 mtxBackup = GUI.matrix;
                GUI.matrix = Matrix4x4.identity;
                Rect fullscreenRect = myRect;
                fullscreenRect.x = fullscreenRect.y = 0;
                fullscreenRect.width = Screen.width;
                fullscreenRect.height = Screen.height;
                GUI.DrawTexture(fullscreenRect, component._texture2DList[0]);
                GUI.matrix = mtxBackup;
                GUI.BeginGroup(myRect);
                return true;
            }
        }
        else if (groupName == "mainOffline")
        {
            if (componentName == "zhengTaoBar")
            {
                // The bar width is scaled by the energy ratio; for example, 30 of 60 energy on a
                // 200 pixel bar draws 100 pixels.
                myRect.width = GuiProgressBar.safeDiv(inv.battleEnergy,inv.BattleEnergyMax) * myRect.width;
                GUI.DrawTexture(myRect, component._texture2DList[0]);
                return true;
            }
            else if (componentName == "zhengTaoBarNum")
            {
                GUI.Label(myRect, inv.battleEnergy.ToString() + "/" +
                    inv.BattleEnergyMax.ToString());
                return true;
            }
            else if (componentName == "zhengTaoTime")
            {
                TimeSpan remainTime = inv.nextAvailableGenBattleEnergyTime();
                // Only Hours, Minutes and Seconds are formatted, so a span of one day or more
                // shows without its days; 1h 5m 3s prints as 01:05:03.
                string timeStr = string.Format("{0:00}:{1:00}:{2:00}",
                    remainTime.Hours, remainTime.Minutes, remainTime.Seconds);
                GUI.Label(myRect, timeStr, GUIMain._middleCenterLabel);
                return true;
            }
            else if (componentName == "unitPreview")
            {
                // Draws only the first enabled previewer among the three slots, so at most one
                // model appears in this rect.
                for (int i = 0; i < 3; ++i)
                {
                    if (_unitPreviewer[i].enabled)
                    {
                        _unitPreviewer[i].drawGUI(myRect, false);
                        break;
                    }
                }
                return true;
            }
            // LevelGiftTips
            else if (componentName == "LevelGiftTips")
            {
                Inventory data = Inventory.mainInstance;
                // The badge flashes while any of the level, VIP or daily login gifts is claimable.
                if (data.LevelGiftFlag() || data.canGetVIPGift() || data.canGetDayLoginGift())
                {
                    drawBlinkTexture(myRect,component._texture2DList[0]);
                }
                return true;
            }
        }
        else if (groupName == "mainA")
        {
            if (componentName == "totalPower")
            {
                // Total power is read live from the inventory, unlike attack and defence, which
                // come from the values cached in enterState.
                GUI.Label(myRect, inv.totalZhanLi.ToString(), GUIMain._middleCenterLabel);
                return true;
            }
            else if (componentName == "totalAtk")
            {
                GUI.Label(myRect, _totalAtk.ToString(), GUIMain._middleCenterLabel);
                return true;
            }
            else if (componentName == "totalDef")
            {
                GUI.Label(myRect, _totalDef.ToString(), GUIMain._middleCenterLabel);
                return true;
            }
            else if (componentName == "headIcon1")
            {
                // Texture 0 is the frame. Texture 1, the highlight, is drawn only when
                // drawHeadIcon reports true for that slot and the slot is the selected one.
                GUI.DrawTexture(myRect, component._texture2DList[0]);
                if (_charIconHandler.drawHeadIcon(component, 0) &&
                    _selectedHeadIconIndex == 0)
                {
                    GUI.DrawTexture(myRect, component._texture2DList[1]);
                }
                return true;
            }
            else if (componentName == "headIcon2")
            {
                GUI.DrawTexture(myRect, component._texture2DList[0]);
                if (_charIconHandler.drawHeadIcon(component, 1) &&
                    _selectedHeadIconIndex == 1)
                {
                    GUI.DrawTexture(myRect, component._texture2DList[1]);
                }
                return true;
            }
            else if (componentName == "headIcon3")
            {
                GUI.DrawTexture(myRect, component._texture2DList[0]);
                if (_charIconHandler.drawHeadIcon(component, 2) &&
                    _selectedHeadIconIndex == 2)
                {
                    GUI.DrawTexture(myRect, component._texture2DList[1]);
                }
                return true;
            }
            else if (componentName == "headIcon4")
            {
                GUI.DrawTexture(myRect, component._texture2DList[0]);
                if (_charIconHandler.drawHeadIcon(component, 3) &&
                    _selectedHeadIconIndex == 3)
                {
                    GUI.DrawTexture(myRect, component._texture2DList[1]);
                }
                return true;
            }

            else if (componentName == "gotDayLoginGiftFlag")
            {
                // Shown only online while the inventory counts at least one claimable daily login
                // gift.
                if (GameConfig.OnlineMode && Inventory.mainInstance.canGotDayLoginGiftFlag > 0)
                {
                    drawBlinkTexture(myRect,component._texture2DList[0]);
                }
                return true;
            }
        }
        else if (groupName == "mainB")
        {
            if (componentName == "zhengTaoBar")
            {
                myRect.width = GuiProgressBar.safeDiv(inv.battleEnergy,inv.BattleEnergyMax) * myRect.width;
                GUI.DrawTexture(myRect, component._texture2DList[0]);
                return true;
            }
            else if (componentName == "zhengTaoBarNum")
            {
                GUI.Label(myRect, inv.battleEnergy.ToString() + "/" +
                    inv.BattleEnergyMax.ToString());
                return true;
            }
            else if (componentName == "zhengTaoTime")
            {
                TimeSpan remainTime = inv.nextAvailableGenBattleEnergyTime();
                string timeStr = string.Format("{0:00}:{1:00}:{2:00}",
                    remainTime.Hours, remainTime.Minutes, remainTime.Seconds);
                GUI.Label(myRect, timeStr, GUIMain._middleCenterLabel);
                return true;
            }
            else if (componentName == "taoFaBar")
            {
                // Same scaling as the battle energy bar, using versus energy and its maximum.
                myRect.width = GuiProgressBar.safeDiv(inv.versusEnergy, inv.VersusEnergyMax) * myRect.width;
                GUI.DrawTexture(myRect, component._texture2DList[0]);
                return true;
            }
            else if (componentName == "taoFaBarNum")
            {
                GUI.Label(myRect, inv.versusEnergy + "/" +
                    inv.VersusEnergyMax);
                return true;
            }
            else if (componentName == "taoFaTime")
            {
                TimeSpan remainTime = Inventory.mainInstance.nextAvailableGenVersusEnergyTime();
                string timeStr = string.Format("{0:00}:{1:00}:{2:00}",
                    remainTime.Hours, remainTime.Minutes, remainTime.Seconds);
                GUI.Label(myRect, timeStr, GUIMain._middleCenterLabel);
                return true;
            }
        }
        else if (groupName == "mainServerMsg")
        {
            // Returns true even with no message so the layout system treats the group as drawn.
            if (_systemMessage == null)
                return true;

            // Fixed row height per message line; the layout of the rows and the scroll range both
            // depend on it.
            const int MSG_ITEM_TEXT_HEIGHT = 29;

            ///  it's scroll view time.
            ///  use componentGroup._listItemDetail._scrolledY  to scroll manually.
            float msgHeight = Mathf.Max(componentGroup._groupRect.height, _systemMessage._msg.Count * MSG_ITEM_TEXT_HEIGHT);
            Rect viewRect = new Rect(myRect.x, myRect.y, myRect.width, msgHeight);
            componentGroup._listItemDetail._scrolledY = Mathf.Clamp(componentGroup._listItemDetail._scrolledY, 0, msgHeight - componentGroup._groupRect.height);
            _serverMsgScrollPos.x = 0;
            _serverMsgScrollPos.y = componentGroup._listItemDetail._scrolledY;
            _serverMsgScrollPos = GUI.BeginScrollView(myRect,_serverMsgScrollPos,viewRect,true,true);
            // The shared label style is recoloured per segment, so its original colour is saved
            // here and restored after the loop.
            Color backupColor = GUIMain._upperLeftLabel.normal.textColor;
            GUIMain._upperLeftLabel.normal.textColor = Color.black;
            GUIContent content = new GUIContent();
            
            // The pattern has four capture groups: the whole opening tag, the hex colour, the
            // inner text and the closing tag.
            string colorMatchStr = @"(\[color#([0-9a-fA-F]+)\])([^\[]*)(\[/color\])";
            string urlMatchStr = @"(\[url#([^\]]+)\])([^\[]*)(\[/url\])";
            // Both regexes are rebuilt on every draw call of this group.
            Regex colorMatch = new Regex(colorMatchStr);
            Regex urlMatch = new Regex(urlMatchStr);

            Vector2 drawSize = Vector2.zero;
            for (int i = 0; i < _systemMessage._msg.Count; ++i)
            {
                string msg = _systemMessage._msg[i];
                Rect drawRect = new Rect(myRect.x,myRect.y+i*MSG_ITEM_TEXT_HEIGHT,myRect.width,MSG_ITEM_TEXT_HEIGHT);
                // Colour markup is checked first, so a line containing both kinds is split only on
                // colour tags, and any url tags in it print as plain text.
                if (colorMatch.IsMatch(msg))
                {
                    // Regex.Split keeps captured groups, so each match adds five entries: the text
                    // before it, the opening tag, the hex, the inner text and the closing tag. For
                    // example, "A[color#ff0000]B[/color]C" splits into A, tag, ff0000, B, tag, C.
                    string[] partList = colorMatch.Split(msg);
                    int listLength = partList.Length;
                    // Stepping by 5 lands on each plain text piece. In the example, j = 0 draws A,
                    // then B in red, and j = 5 draws C.
                    for (int j = 0; j < listLength; j += 5)
                    {
                        if (partList[j].Length > 0)
                        {
                            content.text = partList[j];
                            drawSize = GUIMain._upperLeftLabel.CalcSize(content);
                            GUI.Label(drawRect, partList[j], GUIMain._upperLeftLabel);
                            // Pieces are laid out left to right by advancing x by each measured
                            // width, all on this message's row.
                            drawRect.x += drawSize.x;
                        }
                        if ((j + 2 < listLength) && partList[j + 2].Length > 0)
                        {
                            GUIMain._upperLeftLabel.normal.textColor = colorFromHex(partList[j+2]);
                        }
                        if ((j + 3 < listLength) && partList[j + 3].Length > 0)
                        {
                            content.text = partList[j + 3];
                            drawSize = GUIMain._upperLeftLabel.CalcSize(content);
                            GUI.Label(drawRect, partList[j + 3], GUIMain._upperLeftLabel);
                            drawRect.x += drawSize.x;
                        }
                        // Resets to black after every segment, so a colour applies only inside its
                        // own tags.
                        GUIMain._upperLeftLabel.normal.textColor = Color.black;
                    }
                }
                else if (urlMatch.IsMatch(msg))
                {
                    // The split layout matches the colour case: index j + 2 holds the link target
                    // and j + 3 holds the visible text.
                    string[] partList = urlMatch.Split(msg);
                    int listLength = partList.Length;
                    for (int j = 0; j < listLength; j += 5)
                    {
                        if (partList[j].Length > 0)
                        {
                            content.text = partList[j];
                            drawSize = GUIMain._upperLeftLabel.CalcSize(content);
                            GUI.Label(drawRect, partList[j], GUIMain._upperLeftLabel);
                            drawRect.x += drawSize.x;
                        }
                        if ((j + 2 < listLength) && partList[j + 2].Length > 0)
                        {
                        }
                        if ((j + 3 < listLength) && partList[j + 3].Length > 0)
                        {
                            // Measures one underscore so the underline can be made from enough
                            // underscores to span the link text; for example, 60 pixels of text
                            // with 6 pixel underscores draws 10 of them.
                            content.text = "_";
                            Vector2 charSize = GUIMain._upperLeftLabel.CalcSize(content);
                            content.text = partList[j + 3];
                            drawSize = GUIMain._upperLeftLabel.CalcSize(content);
                            GUI.Label(drawRect, new string('_', (int)(drawSize.x/charSize.x + 0.5f)), GUIMain._upperLeftLabel);
                            GUIMain._upperLeftLabel.normal.textColor = Color.red;
                            GUI.Label(drawRect, partList[j + 3], GUIMain._upperLeftLabel);
                            Rect btnRect = drawRect;
                            btnRect.width = drawSize.x;
                            btnRect.height = drawSize.y;
                            // An invisible button over the link text opens the captured target
                            // when it is clicked.
                            if (GUIMain.Instance.drawDummyButton(btnRect))
                            {
                                Application.OpenURL(partList[j + 2]);
                            }
                            drawRect.x += drawSize.x;
                        }
                        GUIMain._upperLeftLabel.normal.textColor = Color.black;
                    }
                }
                else
                {
                    content.text = msg;
                    GUI.Label(drawRect, msg, GUIMain._upperLeftLabel);
                }

            }
            GUIMain._upperLeftLabel.normal.textColor = backupColor;
            GUI.EndScrollView();
            return true;
        }
        else if (groupName == "mainCard")
        {
            _charIconHandler.drawCard(componentGroup,component,_selectedHeadIconIndex,_cardDisplayFront,true);
            return true;
        }
        return false;
    }

    /// <summary>
    /// Choosing a card always shows its front first.
    /// </summary>
    private void selectHeadIcon(int index)
    {
        _cardDisplayFront = true;
        _selectedHeadIconIndex = index;
    }

    /// <summary>
    /// Unity calls this on quit; only offline progress is saved locally here.
    /// </summary>
    public void OnApplicationQuit()
    {
        if (!GameConfig.OnlineMode)
        {
            Inventory.mainInstance.saveGame();
        }
    }

    /// <summary>
    /// Only the chargeEnergy popup from the btnTaoFa energy check has a special action; every popup
    /// id returns true, meaning handled.
    /// </summary>
    public bool onPopupButtonPressed(string popupId, PopupButtonType buttonType)
    {
        if (popupId == "chargeEnergy")
        {
            if (buttonType == PopupButtonType.OK)
            {
                GUIStateHandler handler = attachComponentTo<GUIShangChengStateHandler>(gameObject);

                EnterStateStringParam param = new EnterStateStringParam();
                // The popup id doubles as the shop's entry parameter, "chargeEnergy".
                param._stringParam = popupId;
                GUIMainEventHandler.Instance.updateState(handler, param);
            }
            return true;
        }
        return true;
    }
    void Update()
    {
        // Runs every frame so the hide phase of the blink starts even on frames where nothing
        // calls drawBlinkTexture.
        this.updateBlinkTime();
    }
    public void updateBlinkTime()
    {
        // Ends the visible phase 1.0 second after it began and schedules the next show 0.4 seconds
        // later. Example: shown at t = 0, hidden at t = 1.0, shown again from t = 1.4.
        if (_drawBlink && Time.time >= _nextDrawBlinkTextureTime + 1.0f)
        {
            _drawBlink = false;
            _nextDrawBlinkTextureTime = Time.time + _drawBlinkTextureInterval;
        }
    }
    public void drawBlinkTexture(Rect drawRect,Texture2D texture)
    {
        // While a show phase is running nothing is reset. The first draw after a hidden phase
        // restarts the clock at the current time, so the 1.0 second visible phase counts from
        // then.
        if (Time.time >= _nextDrawBlinkTextureTime)
        {
            if (!_drawBlink)
            {
                _nextDrawBlinkTextureTime = Time.time;
            }
            GUI.DrawTexture(drawRect,texture);
            _drawBlink = true;
        }
    }

    /// <summary>
    /// Reads two hex digits per channel in R, G, B, A order; six digits leave alpha at 1, so
    /// "ff8000" gives (1, about 0.5, 0, 1).
    /// </summary>
    private Color colorFromHex(string hexString)
    {
        string str = hexString.ToLower();
        float[] result = new float[4];
        result[3] = 1.0f;
        for (int i = 0; i < str.Length; i += 2)
        {
            int val = System.Convert.ToInt32(str.Substring(i, 2), 16);
            result[i / 2] = val / 255.0f;
        }
        return new Color(result[0], result[1], result[2], result[3]);
    }

    /// <summary>
    /// Static, so it keeps its value across handler instances and is shared by the btnZhengTao,
    /// btnRenWu and btnRight branches.
    /// </summary>
    private static bool _zhengTaoSelectProgressStage = true;

    private IEnumerator updateModel()
    {
        // Slot 0 stands at the origin, and slots 1 and 2 stand 2 units to either side and 3 units
        // back.
        Vector3[] posArray = new Vector3[3]
        {
            new Vector3(0, 0, 00),
            new Vector3(2f, 0, -3f),
            new Vector3(-2f, 0, -3f)
        };

        // The first pass enables or disables every slot before any model loads, so the unitPreview
        // draw finds the right previewers straight away.
        for (int i = 0; i < 3; ++i)
        {
            ItemCharSupporterInfo info = _charIconHandler.getCharCardInfoList(i);
            if (info == null)
            {
                _unitPreviewer[i].enabled = false;
            }
            else
            {
                _unitPreviewer[i].enabled = true;
            }
        }
        // The second pass loads the slots one at a time in order 0 to 2, waiting a frame at a time
        // until each one finishes.
        for (int i = 0; i < 3; ++i)
        {
            ItemCharSupporterInfo info = _charIconHandler.getCharCardInfoList(i);
            if (info == null)
            {
                continue;
            }
            if (!_unitPreviewer[i].enabled)
            {
                continue;
            }
            _unitPreviewer[i].setPendingCharAttrib(info.CharAttrib, null, posArray[i]);
            // Stops waiting if leaveState disables the previewer, so leaving the state mid-load
            // does not block later slots forever.
            while (_unitPreviewer[i].enabled && _unitPreviewer[i].isLoadResInProgress())
            {
                yield return 0;
            }
        }
    }
}

/*
 * Runs a stage-list screen with two modes: an EXP mode made of four component groups (a horizontal
 * chapter strip, a vertical stage list and two panels) and a fame mode made of one group. init
 * looks up the groups by name, moves some of them in offline mode, loads the stage table and fills
 * the list for chapter 0. enterState subscribes to connection events and shows EXP mode, and
 * leaveState unsubscribes. The draw callbacks render each row from _displayStageInfo, which
 * selectChapter fills. A row's button runs taoFa, and the reset button goes through a confirmation
 * popup to onPopupButtonPressed.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class GUIRenWuStateHandler : GUIStateHandler, PopupHandler {
    /// <summary>
    /// Sizes _expGroup and bounds the visibility loop in changeMode, so it must stay equal to the
    /// four literal slots that init fills: a smaller value makes init index past the array, and a
    /// larger one leaves null entries that changeMode dereferences.
    /// </summary>
    int EXP_GROUP_COUNT = 4;

    /// <summary>
    /// Values passed to changeMode; any other value hides both the EXP groups and the fame group.
    /// </summary>
    const int MODE_EXP = 1;
    const int MODE_FAME = 2;

    /// <summary>
    /// Aliases of the horizontal scroll group and its btnStageCategory template; the template's
    /// textures are overwritten for each chapter item just before it draws.
    /// </summary>
    GUIMain.GUIComponentGroup _chapterGroup;
    GUIMain.GUIComponent _chapterGroupListItem;

    GUIMain.GUIComponentGroup _stageGroup;
    GUIMain.GUIComponent _stageGroupListItem;

    GUIMain.GUIComponentGroup _charInfo;
    GUIMain.GUIComponentGroup _charEnergyInfo;
    GUIMain.GUIComponentGroup _charCashGold;


    /// <summary>
    /// The full stage table taken from the inventory; _displayStageInfo is the subset for the
    /// selected chapter, and list item indexes in the draw and button callbacks index into it.
    /// </summary>
    StageInfo[] _stageInfoArray;
    List<StageInfo> _displayStageInfo;
    /// <summary>
    /// Chapter id used by the reset requests and by the cooldown lookup in resetQuickPlayResult.
    /// </summary>
    int _selectedChapterNameId;
    StageInfo _selectedStageInfo;

    GUIMain.GUIComponentGroup _fameGroup;
    GUIMain.GUIComponentGroup[] _expGroup;

    /// <summary>
    /// Holds GUI.color while row labels are drawn in black, so the label branch can restore it
    /// before returning.
    /// </summary>
    Color _oldColor;

    public GUIRenWuStateHandler() {
    }
    public override void init() {
        // Must exist before selectChapter runs at the end of init, because selectChapter clears it
        // and fills it again.
        _displayStageInfo = new List<StageInfo>();

        _fameGroup = GUIMain.Instance.getGUIComponentGroup("renWuShengWang");
        _expGroup = new GUIMain.GUIComponentGroup[EXP_GROUP_COUNT];
        _expGroup[0] = GUIMain.Instance.getGUIComponentGroup("renWuExpA");
        _expGroup[1] = GUIMain.Instance.getGUIComponentGroup("renWuExpVScroll");
        _expGroup[2] = GUIMain.Instance.getGUIComponentGroup("renWuExpHScroll");
        _expGroup[3] = GUIMain.Instance.getGUIComponentGroup("renWuExpB");

        // The chapter and stage groups are the same objects as EXP groups 2 and 1, so changeMode
        // shows and hides them along with the rest of EXP mode.
        _chapterGroup = _expGroup[2];
        _chapterGroupListItem = GUIMain.Instance.getGUIComponent(_chapterGroup, "btnStageCategory");

        _stageGroup = _expGroup[1];

        _charInfo = GUIMain.Instance.getGUIComponentGroup("charInfo");
        _charEnergyInfo = GUIMain.Instance.getGUIComponentGroup("charEnergyInfo");
        _charCashGold = GUIMain.Instance.getGUIComponentGroup("charCashGold");

        /*==================*/
        /* 聯網遊戲 模式修改 */
        /*==================*/
        if (!GameConfig.OnlineMode) {
            // Offline layout is changed by editing the shared groups' rects in place; every call
            // of init subtracts another 100 from these y values, while the other fields are set to
            // fixed values.
            GUIMain.GUIComponentGroup guiRenWuGroup = GUIMain.Instance.getGUIComponentGroup("renWuA");
            guiRenWuGroup._guiComponentList[0]._rect.y -= 100;
            guiRenWuGroup._guiComponentList[1]._rect.y -= 100;
            guiRenWuGroup._guiComponentList[2]._rect.y -= 100;
            guiRenWuGroup._guiComponentList[0]._rect.height = 444;

            GUIMain.GUIComponentGroup guiComponentGroup0 = GUIMain.Instance.getGUIComponentGroup("renWuExpA");
            guiComponentGroup0._guiComponentList[0]._rect.y = 110;
            guiComponentGroup0._guiComponentList[1]._rect.y = 110;
            guiComponentGroup0._guiComponentList[2]._rect.y = 5;
            guiComponentGroup0._guiComponentList[1]._rect.width = 730;

            GUIMain.GUIComponentGroup guiComponentGroup1 = GUIMain.Instance.getGUIComponentGroup("renWuExpB");
            guiComponentGroup1._guiComponentList[0]._rect.x = 890;
            guiComponentGroup1._guiComponentList[0]._rect.y = 110;

            GUIMain.GUIComponentGroup guiComponentGroup2 = GUIMain.Instance.getGUIComponentGroup("renWuExpHScroll");
            guiComponentGroup2._groupRect.y = 96;
            guiComponentGroup2._groupRect.width = 730;
            GUIMain.GUIComponentGroup guiComponentGroup3 = GUIMain.Instance.getGUIComponentGroup("renWuExpVScroll");
            guiComponentGroup3._groupRect.y = 220;
            guiComponentGroup3._groupRect.height = 300;
        }

        // Loaded before selectChapter(0), which iterates this array.
        _stageInfoArray = Inventory.mainInstance.stageInfoRes.stageInfoArray;

        // Starts on chapter id 0, which is also the first item of the chapter strip.
        selectChapter(0);
    }
    public override string getName() {
        return "RenWu";
    }
    public override void leaveState() {
        // Pairs with the subscription in enterState; C# events add a handler again on each +=, so
        // entering twice without leaving would run each result handler twice.
        setGameConnectionEventHandler(false);
    }
    public override void enterState(EnterStateParam param) {
        setGameConnectionEventHandler(true);

        changeMode(MODE_EXP);
    }

    public void setGameConnectionEventHandler(bool flag) {
        // Without a connection event instance nothing is subscribed; the offline path in taoFa
        // calls startStageQuickPlayResult directly instead of waiting for an event.
        if (GameConnectionEvent.Instance == null)
            return;
        if (flag) {
            GameConnectionEvent.Instance.resetQuickPlayEvent += resetQuickPlayResult;
            GameConnectionEvent.Instance.startStageQuickPlayEvent += startStageQuickPlayResult;
        } else {
            GameConnectionEvent.Instance.resetQuickPlayEvent -= resetQuickPlayResult;
            GameConnectionEvent.Instance.startStageQuickPlayEvent -= startStageQuickPlayResult;
        }
    }

    /// <summary>
    /// Returns true when the press is handled here. In renWuExpA every component counts as handled,
    /// though only btnRestart acts. The btnTaoFa index is bounds-checked against the displayed
    /// stages before taoFa runs.
    /// </summary>
    public override bool onButtonPressed(GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component) {
        string componentGroupName = componentGroup._groupName;
        string componentName = component._name;


        if (componentGroupName == "renWuA") {
            if (componentName == "radExp") {
                changeMode(MODE_EXP);

                return true;
            } else if (componentName == "radFame") {
                changeMode(MODE_FAME);

                return true;
            }
        } else if (componentGroupName == "renWuExpA") {
            if (componentName == "btnRestart") {
                resetStageQuickPlayCount();
            }
            return true;
        } else if (componentGroupName == "renWuExpVScroll") {
            if (componentName == "btnTaoFa") {
                if (listItemIndex >= 0 && listItemIndex < _displayStageInfo.Count) {
                    StageInfo stageInfo = _displayStageInfo[listItemIndex];

                    taoFa(stageInfo);
                }
                return true;
            }
        } else if (componentGroupName == "charEnergyInfo") {
            if (componentName == "btnBingFu") {
                // Attaches the shop handler and switches to it with the "chargeEnergy" parameter,
                // the same route that the OK button of the chargeEnergy popup takes.
                GUIStateHandler guiState = attachComponentTo<GUIShangChengStateHandler>(gameObject);
                if (guiState != null) {
                    EnterStateStringParam enterStateStringParam = new EnterStateStringParam();
                    enterStateStringParam._stringParam = "chargeEnergy";
                    GUIMainEventHandler.Instance.updateState(guiState, enterStateStringParam);
                }
                return true;
            }
        }
        return false;
    }
    /// <summary>
    /// The list item index is passed straight through as the chapter id, so item n shows the stages
    /// whose chapterNameId equals n. The method always returns false.
    /// </summary>
    public override bool onListItemPressed(GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component) {
        string componentName = component._name;

        if (componentName == "btnStageCategory") {
            selectChapter(listItemIndex);
        }

        return false;
    }
    /// <summary>
    /// Custom drawing for dummy components; returning true means this code drew the component.
    /// Stage rows are positioned by offsetting a copy of the component rect, which is a struct, so
    /// component._rect itself never moves.
    /// </summary>
    public override bool onDummyDrawComponent(GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component) {
        string componentGroupName = componentGroup._groupName;
        string componentName = component._name;

        Rect rect2 = component._rect;
        if (componentGroupName == "renWuExpHScroll") {//點擊大關卡的篇章
            if (componentName == "dummySetBg") {
                // Chapter backgrounds are stored in pairs: item i uses textures 2i and 2i+1, so
                // item 2 uses 4 and 5 and needs at least 6 textures. Items without a pair keep the
                // textures last written into the template.
                if (listItemIndex * 2 + 1 < component._texture2DList.Length) {
                    _chapterGroupListItem._texture2DList[0] = component._texture2DList[listItemIndex * 2];
                    _chapterGroupListItem._texture2DList[1] = component._texture2DList[listItemIndex * 2 + 1];
                }
                return true;
            }
        } else if (componentGroupName == "renWuExpVScroll") {//點擊 1 個 小關卡
            if (listItemIndex >= 0 && listItemIndex < _displayStageInfo.Count) {
                // Each row is offset by its index times the per-item delta; for example, row 3
                // with a deltaY of 60 is drawn 180 units lower than row 0.
                rect2.x += listItemIndex * componentGroup._listItemDetail._nextItemDeltaX;
                rect2.y += listItemIndex * componentGroup._listItemDetail._nextItemDeltaY;

                if (componentName == "playCountBar") {//顯示小關卡 進度條
                    StageInfo stageInfo = _displayStageInfo[listItemIndex];
                    if (stageInfo.reqQuickPlayLimit > 0) {
                        StageProgress stageProgress = Inventory.mainInstance.getStageProcess(stageInfo.stageId);
                        int quickPlayCount = stageProgress != null ? stageProgress.quickPlayCount : 0;

                        Rect rect = rect2;
                        // The bar width is scaled by count over limit; count 2, limit 5 and width
                        // 300 give 120. The group clips the full-size texture drawn at its origin
                        // to that width. A limit of 0 skips the bar, which avoids a division by
                        // zero.
                        rect.width = quickPlayCount * rect.width / stageInfo.reqQuickPlayLimit;

                        GUI.BeginGroup(rect);
                        rect2.x = rect2.y = 0;
                        GUI.DrawTexture(rect2, component._texture2DList[0]);

                        GUI.EndGroup();
                    }
                    return true;
                } else if (componentName == "btnTaoFa") {//顯示小關卡 label 的位置
                    StageInfo stageInfo = _displayStageInfo[listItemIndex];
                    StageProgress stageProgress = Inventory.mainInstance.getStageProcess(stageInfo.stageId);

                    // Once the count reaches the limit, a static texture of 102 by 51.2 (510 / 5
                    // as an integer, 256 / 5f as a float) replaces the button. Otherwise an
                    // immediate-mode button is drawn, and a click routes back through
                    // onButtonPressed to taoFa.
                    if (stageProgress != null && stageProgress.quickPlayCount >= stageInfo.reqQuickPlayLimit) {
                        rect2.y += 5;
                        rect2.width = 510 / 5;
                        rect2.height = 256 / 5f;

                        GUI.DrawTexture(rect2, component._texture2DList[2]);
                    } else {
                        GUIStyle style = GUIMain.Instance.getGUIStyle();
                        style.normal.background = component._texture2DList[0];
                        style.active.background = component._texture2DList[1];
                        if (GUI.Button(rect2, string.Empty, style)) { //小關卡 “掃蕩” 圖片按鈕
                            onButtonPressed(componentGroup, listItemIndex, component);
                        }
                    }
                    return true;
                } else {
                    // Every text branch below draws in black, and the saved color is restored
                    // before returning, even when no branch matched.
                    _oldColor = GUI.color;

                    GUI.color = Color.black;

                    bool ret = false;

                    if (componentName == "index") {
                        // Rows are numbered from 1 for display.
                        GUI.Label(rect2, (listItemIndex + 1).ToString());

                        ret = true;
                    } else if (componentName == "name") {
                        int textIndex = _displayStageInfo[listItemIndex].stageNameId;
                        string text = TextResLang.get(GameConfig.TextResGroupEnum.Stage, textIndex);

                        GUI.Label(rect2, text);

                        ret = true;
                    } else if (componentName == "reqLevel") {
                        GUI.Label(rect2, _displayStageInfo[listItemIndex].reqKingLevel.ToString());

                        ret = true;
                    } else if (componentName == "reqEnergy") {
                        GUI.Label(rect2, _displayStageInfo[listItemIndex].payBattleEnergy.ToString());

                        ret = true;
                    } else if (componentName == "prize") {
                        StageInfo stageInfo = _displayStageInfo[listItemIndex];

                        // Each reward is paired by position with the attribute text id in
                        // attributeIndex, so the two arrays must keep the same order, which
                        // startStageQuickPlayResult repeats. Rewards of zero or less are skipped,
                        // and each label drawn shifts x by one rect width so that the labels sit
                        // side by side.
                        int[] quickPlayRewardArray = new int[] { stageInfo.quickPlayRewardFame,
                                                                 stageInfo.quickPlayRewardExp,
                                                                 stageInfo.quickPlayRewardCash,
                                                                 stageInfo.quickPlayRewardGoldcoin,
                                                                 stageInfo.quickPlayRewardBattleEnergy,
                                                                 stageInfo.quickPlayRewardVersusEnergy};

                        int[] attributeIndex = new int[] {
                                4, 7, 8, 9, 11, 10
                            };

                        for (int i = 0; i < quickPlayRewardArray.Length; ++i) {
                            int rewardValue = quickPlayRewardArray[i];
                            if (rewardValue > 0) {
                                string text = TextResLang.get(GameConfig.TextResGroupEnum.Attribute, attributeIndex[i]) + ": " + rewardValue;

                                GUI.Label(rect2, text, GUIMain._middleLeftLabel);
                                rect2.x += rect2.width;
                            }
                        }
                        ret = true;
                    } else if (componentName == "playCountNum") {
                        StageInfo stageInfo = _displayStageInfo[listItemIndex];
                        if (stageInfo.reqQuickPlayLimit > 0) {
                            StageProgress stageProgress = Inventory.mainInstance.getStageProcess(stageInfo.stageId);
                            int quickPlayCount = stageProgress != null ? stageProgress.quickPlayCount : 0;
                            // Integer percentage: count 3 and limit 8 give 300 / 8 = 37, shown as
                            // "37%". A count above the limit shows more than 100%.
                            GUI.Label(rect2, (quickPlayCount * 100 / stageInfo.reqQuickPlayLimit).ToString() + "%");
                        }

                        ret = true;
                    }
                    GUI.color = _oldColor;
                    return ret;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Sets visibility only and does not reload data. In offline mode it also hides the character
    /// info and cash groups every time it runs.
    /// </summary>
    void changeMode(int mode) {
        bool setVisbleExp = false;
        bool setVisbleFame = false;
        if (mode == MODE_EXP) {
            setVisbleExp = true;
        } else if (mode == MODE_FAME) {
            setVisbleFame = true;
        }
        for (int i = 0; i < EXP_GROUP_COUNT; ++i) {
            _expGroup[i]._visible = setVisbleExp;
        }
        _fameGroup._visible = setVisbleFame;

        /*==================*/
        /* 聯網遊戲 模式修改 */
        /*==================*/
        if (!GameConfig.OnlineMode) {
            _charInfo._visible = false;
            _charCashGold._visible = false;
        }
    }
    /// <summary>
    /// Keeps only non-null stages of the given chapter with hardMode 0, in table order. If the
    /// chapter has none, the list becomes empty and _selectedStageInfo keeps its earlier value.
    /// </summary>
    void selectChapter(int chapterNameId) {
        GUIMain.Instance.resetScrollPos(_stageGroup);

        _displayStageInfo.Clear();

        int count = _stageInfoArray.Length;
        for (int i = 0; i < count; ++i) {
            StageInfo stageInfo = _stageInfoArray[i];
            if (stageInfo != null && stageInfo.chapterNameId == chapterNameId && stageInfo.hardMode == 0)
                _displayStageInfo.Add(stageInfo);
        }

        _selectedChapterNameId = chapterNameId;

        if (_displayStageInfo.Count > 0)
            _selectedStageInfo = _displayStageInfo[0];

        // The row count drives how many rows the vertical list draws; the draw callbacks still
        // bounds-check each index against _displayStageInfo.
        _stageGroup._listItemDetail._curItemCount = _displayStageInfo.Count;

        GUIMain.Instance.resetScrollPos(_stageGroup);
    }
    void taoFa(StageInfo stageInfo) {
        PopupInfo popupInfo;

        // A negative status picks a popup and stops: -1 offers the chargeEnergy popup with this
        // handler, so OK leads to the shop; -2, -4 and -5 have their own texts; any other
        // negative, such as -3, gets the generic text. Zero or above proceeds.
        int payStatus = Inventory.mainInstance.isStageRequirementPassQuickPlay(stageInfo);

        if (payStatus < 0) {
            if (payStatus == -1) {
                popupInfo = PopupInfo.Create(this, "chargeEnergy"
                                     , TextResLang.get(GameConfig.TextResGroupEnum.Popup, 46)
                                     , PopupType.MANUAL_CANCEL
                                     , PopupButtonType.OK, PopupButtonType.CANCEL
                                     , 1.0f);

                GUIPopupStateHandler.Instance.addPopup(popupInfo);
            } else if (payStatus == -2) {
                popupInfo = PopupInfo.Create(null, "Error"
                                     , TextResLang.get(GameConfig.TextResGroupEnum.Popup, 8)
                                     , PopupType.MANUAL_CANCEL
                                     , PopupButtonType.OK, PopupButtonType.NONE
                                     , 1.0f);
                GUIPopupStateHandler.Instance.addPopup(popupInfo);
            } else if (payStatus == -4) {
                // For -4, the required stage is looked up so its name can be formatted into the
                // message.
                StageInfo reqStageInfo = Inventory.mainInstance.stageInfoRes.getStage(stageInfo.reqStageId);
                int reqStageNameId = reqStageInfo.stageNameId;
                string reqStageName = TextResLang.get(GameConfig.TextResGroupEnum.Stage, reqStageNameId);

                popupInfo = PopupInfo.Create(null, "Error"
                                     , string.Format(TextResLang.get(GameConfig.TextResGroupEnum.Popup, 9), reqStageName)
                                     , PopupType.MANUAL_CANCEL
                                     , PopupButtonType.OK, PopupButtonType.NONE
                                     , 1.0f);
                GUIPopupStateHandler.Instance.addPopup(popupInfo);
            } else if (payStatus == -5) {
                popupInfo = PopupInfo.Create(null, "Error"
                                     , TextResLang.get(GameConfig.TextResGroupEnum.Popup, 17)
                                     , PopupType.MANUAL_CANCEL
                                     , PopupButtonType.OK, PopupButtonType.NONE
                                     , 1.0f);
                GUIPopupStateHandler.Instance.addPopup(popupInfo);
            } else {
                popupInfo = PopupInfo.Create(null, "Error"
                                     , TextResLang.get(GameConfig.TextResGroupEnum.Popup, 10)
                                     , PopupType.MANUAL_CANCEL
                                     , PopupButtonType.OK, PopupButtonType.NONE
                                     , 1.0f);
                GUIPopupStateHandler.Instance.addPopup(popupInfo);
            }

            return;
        }

        /*==================*/
        /* 聯網遊戲 模式修改 */
        /*==================*/
        if (GameConfig.OnlineMode) {
            // Online, the server does the work, and its reply arrives through
            // startStageQuickPlayEvent, which enterState subscribes.
            GameStartStageQuickPlayCmd cmd = new GameStartStageQuickPlayCmd();
            cmd._stageInfoId = stageInfo.stageId;
            GameConnectionEvent.Instance.excuteCmd(cmd);
        } else {
            // Offline order matters: costs are paid, rewards granted, experience added and
            // progress updated before the result handler runs, because that handler saves the game
            // and builds the reward popup.
            Inventory.mainInstance.payStageRequirement(stageInfo);

            Inventory.mainInstance.gainStageRewardQuickPlay(stageInfo);

            int exp = stageInfo.quickPlayRewardExp;
            if (exp > 0) {
                // Each battle character receives the full experience value; it is not divided
                // among them.
                foreach (string uniqueId in Inventory.mainInstance.battleCharUniqueIds) {
                    CharAttrib charAttrib = Inventory.mainInstance.getCharAttrib(uniqueId);
                    if (charAttrib != null) {
                        /*增加經驗*/charAttrib.gainExp(exp);
                    }
                }
            }

            Inventory.mainInstance.updateStageProgress(stageInfo.stageId, false, false, 0, 0, 0, true);

            startStageQuickPlayResult(true, stageInfo.stageId);//Inventory要在gainStageRewardQuickPlay().updateStageProgress()在呼叫startStageQuickPlayResult()
        }
    }

    /// <summary>
    /// Builds one line for each positive reward and joins the lines with newlines only between
    /// entries; fame 10 and cash 5 give two lines. A false result or an unknown stage id shows
    /// nothing. Offline, the game is saved before the popup is shown.
    /// </summary>
    void startStageQuickPlayResult(bool result, int stageInfoId) {
        if (result) {
            StageInfo stateInfo = Inventory.mainInstance.stageInfoRes.getStage(stageInfoId);
            if (stateInfo != null) {
                int[] quickPlayRewardArray = new int[] { stateInfo.quickPlayRewardFame,
                                                         stateInfo.quickPlayRewardExp,
                                                         stateInfo.quickPlayRewardCash,
                                                         stateInfo.quickPlayRewardGoldcoin,
                                                         stateInfo.quickPlayRewardBattleEnergy,
                                                         stateInfo.quickPlayRewardVersusEnergy};

                int[] attributeIndex = new int[] {  4, //聲望
                    7, //經驗
                    8, //點券
                    9, //金幣
                    11, //戰鬥體力點數
                    10, //對戰能量點數
            };

                string quickPlayRewardInfo = string.Empty;
                for (int i = 0; i < quickPlayRewardArray.Length; ++i) {
                    int rewardValue = quickPlayRewardArray[i];
                    if (rewardValue > 0) {
                        if (quickPlayRewardInfo != string.Empty)
                            quickPlayRewardInfo += "\n";

                        quickPlayRewardInfo += TextResLang.get(GameConfig.TextResGroupEnum.Attribute, attributeIndex[i]) + "    + " + rewardValue;
                    }
                }


                /*==================*/
                /* 聯網遊戲 模式修改 */
                /*==================*/
                if (!GameConfig.OnlineMode) {
                    Inventory.mainInstance.saveGame();
                }

                PopupInfo popupInfo = PopupInfo.Create(null, "quickPlayTaoFa"
                                              , quickPlayRewardInfo
                                              , PopupType.MANUAL_CANCEL
                                              , PopupButtonType.OK, PopupButtonType.NONE
                                              , 1.0f);

                GUIPopupStateHandler.Instance.addPopup(popupInfo);
            }
        }
    }

    /// <summary>
    /// The first call passes true, and only a result of 1 leads on to the confirmation popup; its
    /// OK answer in onPopupButtonPressed makes the call that passes false. The codes -3 and -4 go
    /// through the same handler the server reply uses, as strings. Other results show nothing.
    /// </summary>
    void resetStageQuickPlayCount() {
        PopupInfo popupInfo = null;

        int result = Inventory.mainInstance.resetStageQuickPlayCount(_selectedChapterNameId, true);
        if (result == 1) {
            popupInfo = PopupInfo.Create(this, "resetQuickPlay"
              , TextResLang.get(GameConfig.TextResGroupEnum.Popup, 27)
              , PopupType.MANUAL_CANCEL
              , PopupButtonType.OK, PopupButtonType.CANCEL
              , 1.0f);

            GUIPopupStateHandler.Instance.addPopup(popupInfo);
        } else if (result == -3) {
            resetQuickPlayResult(false, "-3");
        } else if (result == -4) {
            resetQuickPlayResult(false, "-4");
        }
    }

    /// <summary>
    /// Shared by the offline path and resetQuickPlayEvent. Success shows an auto-closing popup.
    /// "-3" formats the time left until the chapter's next reset as days, hours, minutes and
    /// seconds. "-4" shows its own text, and any other failure code shows nothing.
    /// </summary>
    void resetQuickPlayResult(bool result, string statusCode) {
        PopupInfo popupInfo = null;

        if (result == true) {
            popupInfo = PopupInfo.Create(null, "resetQuickPlayResult"
              , TextResLang.get(GameConfig.TextResGroupEnum.Popup, 29)
              , PopupType.AUTO_CANCEL
              , PopupButtonType.NONE, PopupButtonType.NONE
              , 1.0f);

            GUIPopupStateHandler.Instance.addPopup(popupInfo);
        } else {
            if (statusCode == "-3") {
                TimeSpan timeSpan = Inventory.mainInstance.nextResetStageAvailableTime(_selectedChapterNameId);

                popupInfo = PopupInfo.Create(null, "resetQuickPlayResult"
                  , string.Format(TextResLang.get(GameConfig.TextResGroupEnum.Popup, 28), timeSpan.Days, timeSpan.Hours, timeSpan.Minutes, timeSpan.Seconds)
                  , PopupType.AUTO_CANCEL
                  , PopupButtonType.NONE, PopupButtonType.NONE
                  , 1.0f);

                GUIPopupStateHandler.Instance.addPopup(popupInfo);
            } else if (statusCode == "-4") {
                popupInfo = PopupInfo.Create(null, "resetQuickPlayResult"
                  , TextResLang.get(GameConfig.TextResGroupEnum.Popup, 30)
                  , PopupType.AUTO_CANCEL
                  , PopupButtonType.NONE, PopupButtonType.NONE
                  , 1.0f);

                GUIPopupStateHandler.Instance.addPopup(popupInfo);
            }
        }
    }

    /// <summary>
    /// Handles only the two popups created with this as handler, and returns true for them whatever
    /// the button.
    /// </summary>
    public bool onPopupButtonPressed(string popupId, PopupButtonType buttonType) {
        if (popupId == "resetQuickPlay") {
            if (buttonType == PopupButtonType.OK) {
                // Online, the reset goes to the server, and the reply comes back through
                // resetQuickPlayEvent. Offline, the game is saved only when the reset returns a
                // positive result.
                if (GameConfig.OnlineMode) {
                    GameResetQuickPlayCmd cmd = new GameResetQuickPlayCmd();
                    cmd._chapterNameId = _selectedChapterNameId;
                    GameConnectionEvent.Instance.excuteCmd(cmd);
                } else {
                    int result = Inventory.mainInstance.resetStageQuickPlayCount(_selectedChapterNameId, false);
                    if (result > 0)
                        Inventory.mainInstance.saveGame();
                }

            }
            return true;
        } else if (popupId == "chargeEnergy") {
            if (buttonType == PopupButtonType.OK) {
                // Same route as the btnBingFu button: the shop handler is attached and entered
                // with the popup id "chargeEnergy" as its parameter.
                GUIStateHandler guiState = attachComponentTo<GUIShangChengStateHandler>(gameObject);

                EnterStateStringParam enterStateStringParam = new EnterStateStringParam();
                enterStateStringParam._stringParam = popupId;
                GUIMainEventHandler.Instance.updateState(guiState, enterStateStringParam);
            }
            return true;
        }
        return false;
    }


}

/*
 * Runs the step-by-step tutorial for the formation screen. On each GUI pass it redraws the
 * controls the current step points at, puts a highlight texture over them and shows a text tip
 * beside them. Progress lives in the base class fields _tutorState, which holds TutorState values,
 * and _tutorSubStep. A step moves on by timer, by a matching press routed through onButtonPressed,
 * or, online, by a success result from one of three server events that enterState subscribes and
 * leaveState removes. init must run first, because it resolves every control by name into the
 * fields that the draw and press code use. With GameConfig.OnlineMode false, presses and drawing
 * go to offline variants, which follow a card-based script and end with a gift popup that
 * onPopupButtonPressed handles.
 */
using UnityEngine;

/// <summary>
/// Implementing PopupHandler lets the offline gift popup report its button back to
/// onPopupButtonPressed on this object.
/// </summary>
public class GUITutorBuZhengStateHandler : GUITutorBaseHandler, PopupHandler
{

    // SubMenu
    private GUIMain.GUIComponentGroup _menu;

    /// <summary>
    /// The draw code passes these groups' rectangles to GUI.BeginGroup, so member rectangles, which
    /// are relative to their group, land in the right place on screen.
    /// </summary>
    private GUIMain.GUIComponentGroup _buZhengHeadIcon;
    private GUIMain.GUIComponentGroup _buZhengRadEquip;
    private GUIMain.GUIComponentGroup _buZhengRadB;

    /// <summary>
    /// These groups are used by every equip screen: the equipped panel is drawn whole, and the
    /// scroll list is drawn row by row with the blink on btnEquip.
    /// </summary>
    private GUIMain.GUIComponentGroup _zhuangBeiScrollList;
    private GUIMain.GUIComponentGroup _zhuangBeiA;
    private GUIMain.GUIComponentGroup _zhuangBeiEquiped;
    private GUIMain.GUIComponentGroup _zhuangBeiEquipType;

    /// <summary>
    /// Each control's _rect is relative to its owning group, so each one is drawn between that
    /// group's BeginGroup and EndGroup.
    /// </summary>
    private GUIMain.GUIComponent _btnBuZheng;
    private GUIMain.GUIComponent _btnZhengTao;
    private GUIMain.GUIComponent _headIcon1;
    private GUIMain.GUIComponent _headIcon2;
    private GUIMain.GUIComponent _btnChangeChar;
    private GUIMain.GUIComponent _btnEquip;
    private GUIMain.GUIComponent _btnBack;

    /// <summary>
    /// The tab in buZhengRadEquip that EQUIP sub-step 1 asks the player to press.
    /// </summary>
    private GUIMain.GUIComponent _radWuQi;

    /// <summary>
    /// Tabs and their matching slot pictures in zhuangBeiEquipType, shown in pairs at EQUIP
    /// sub-steps 3, 5 and 7, in that order.
    /// </summary>
    private GUIMain.GUIComponent _radTouKui;
    private GUIMain.GUIComponent _radKuiJia;
    private GUIMain.GUIComponent _radTuiJia;
    private GUIMain.GUIComponent _radShiPin;
    private GUIMain.GUIComponent _touKui;
    private GUIMain.GUIComponent _kuiJia;
    private GUIMain.GUIComponent _tuiJia;

    /// <summary>
    /// Three slots and their buttons in buZhengRadB; BATTLE_ITEM sub-step 0 draws all six, and
    /// sub-step 1 draws only the second pair.
    /// </summary>
    private GUIMain.GUIComponent _item1;
    private GUIMain.GUIComponent _item2;
    private GUIMain.GUIComponent _item3;
    private GUIMain.GUIComponent _btnItem1;
    private GUIMain.GUIComponent _btnItem2;
    private GUIMain.GUIComponent _btnItem3;

    /// <summary>
    /// Set by an online btnEquip press while no reply is pending. Each of the three server result
    /// handlers clears it, whatever the result.
    /// </summary>
    private bool _waitServerResult;

    /// <summary>
    /// Stages in the order the tutorial runs them. _tutorState holds their int value, enterState
    /// starts at 0 (BU_ZHENG_ICON), and every draw and press branch compares against these casts.
    /// </summary>
    public enum TutorState
    {
        BU_ZHENG_ICON,
        HEAD_ICON,
        CHANGE_CHAR,
        EQUIP,
        BATTLE_ITEM,
    }

    // offline
    private GUIMain.GUIComponentGroup _buZhengA;
    /// <summary>
    /// Card pictures in buZhengA, highlighted only by the offline script at the start of EQUIP and
    /// BATTLE_ITEM.
    /// </summary>
    private GUIMain.GUIComponent _cardFront;
    private GUIMain.GUIComponent _cardBack;

    /// <summary>
    /// Found in init by scanning the non-freezable "Tutor" group list. It stays null when no group
    /// there is named "tutorTexture", and it is drawn only at offline BATTLE_ITEM sub-step 3.
    /// </summary>
    private GUIMain.GUIComponentGroup _tutorTexture;
    private GUIMain.GUIComponent _tutorTex1;
    /// <summary>
    /// Starts true so the gift popup is added only once: the offline draw runs every pass at
    /// BATTLE_ITEM sub-step 5 and clears this flag before adding the popup. onPopupButtonPressed
    /// acts only after the flag is false.
    /// </summary>
    private bool _firstGiftResult = true;

    public GUITutorBuZhengStateHandler()
    {
    }

    public override string getName()
    {
        return "TutorBuZhengState";
    }

    /// <summary>
    /// Looks up every group and control by name through GUIMain.Instance. The draw and press code
    /// dereference these fields without null checks, so a lookup that yields null surfaces as an
    /// exception later, when that step is drawn.
    /// </summary>
    public override void init()
    {
        _menu = GUIMain.Instance.getGUIComponentGroup("menu");
        _btnBuZheng = GUIMain.Instance.getGUIComponent(_menu, "btnBuZheng");

        _buZhengHeadIcon = GUIMain.Instance.getGUIComponentGroup("buZhengHeadIcon");
        _headIcon1 = GUIMain.Instance.getGUIComponent(_buZhengHeadIcon, "btnHeadIcon1");
        _headIcon2 = GUIMain.Instance.getGUIComponent(_buZhengHeadIcon, "btnHeadIcon2");

        _zhuangBeiEquiped = GUIMain.Instance.getGUIComponentGroup("zhuangBeiEquiped");

        _zhuangBeiEquipType = GUIMain.Instance.getGUIComponentGroup("zhuangBeiEquipType");
        _radTouKui = GUIMain.Instance.getGUIComponent(_zhuangBeiEquipType, "radTouKui");
        _radKuiJia = GUIMain.Instance.getGUIComponent(_zhuangBeiEquipType, "radKuiJia");
        _radTuiJia = GUIMain.Instance.getGUIComponent(_zhuangBeiEquipType, "radTuiJia");
        _radShiPin = GUIMain.Instance.getGUIComponent(_zhuangBeiEquipType, "radShiPin");
        _touKui = GUIMain.Instance.getGUIComponent(_zhuangBeiEquipType, "touKui");
        _kuiJia = GUIMain.Instance.getGUIComponent(_zhuangBeiEquipType, "kuiJia");
        _tuiJia = GUIMain.Instance.getGUIComponent(_zhuangBeiEquipType, "tuiJia");

        _buZhengRadEquip = GUIMain.Instance.getGUIComponentGroup("buZhengRadEquip");
        _radWuQi = GUIMain.Instance.getGUIComponent(_buZhengRadEquip, "radWuQi");

        _buZhengRadB = GUIMain.Instance.getGUIComponentGroup("buZhengRadB");

        _btnChangeChar = GUIMain.Instance.getGUIComponent(_buZhengRadB, "btnChangeChar");

        _zhuangBeiScrollList = GUIMain.Instance.getGUIComponentGroup("zhuangBeiScrollList");
        // btnEquip is resolved inside the scroll-list group, so its rectangle describes the first
        // row; the second row is reached by adding the list's row spacing, as in BATTLE_ITEM
        // sub-step 2.
        _btnEquip = GUIMain.Instance.getGUIComponent(_zhuangBeiScrollList, "btnEquip");

        _zhuangBeiA = GUIMain.Instance.getGUIComponentGroup("zhuangBeiA");
        _btnBack = GUIMain.Instance.getGUIComponent(_zhuangBeiA, "btnBack");

        // The battle-item slots and their buttons share the buZhengRadB group with btnChangeChar,
        // so one BeginGroup on that group serves all of them.
        _item1 = GUIMain.Instance.getGUIComponent(_buZhengRadB, "item1");
        _item2 = GUIMain.Instance.getGUIComponent(_buZhengRadB, "item2");
        _item3 = GUIMain.Instance.getGUIComponent(_buZhengRadB, "item3");
        _btnItem1 = GUIMain.Instance.getGUIComponent(_buZhengRadB, "btnItem1");
        _btnItem2 = GUIMain.Instance.getGUIComponent(_buZhengRadB, "btnItem2");
        _btnItem3 = GUIMain.Instance.getGUIComponent(_buZhengRadB, "btnItem3");

        // offline
        _buZhengA = GUIMain.Instance.getGUIComponentGroup("buZhengA");
        _cardFront = GUIMain.Instance.getGUIComponent(_buZhengA, "cardFront");
        _cardBack = GUIMain.Instance.getGUIComponent(_buZhengA, "cardBack");
        // The tutorial texture group is not fetched by getGUIComponentGroup. It is found by
        // scanning the "Tutor" group's child list for the first group named "tutorTexture". The
        // loop breaks on that match, so a later group with the same name is ignored.
        GUIMain.NonFreezableGUIComponentGroup nonFreezableG = GUIMain.Instance.getNonFreezableGUIComponentGroup("Tutor");
        GUIComponentGroupData data = nonFreezableG._guiComponentGroupData;
        GUIMain.GUIComponentGroup[] cg = data._componentGroupdList;
        for (int i = 0; i < cg.Length; ++i)
        {
            if (cg[i]._groupName == "tutorTexture")
            {
                _tutorTexture = cg[i];
                _tutorTex1 = GUIMain.Instance.getGUIComponent(_tutorTexture, "tutor_t1");
                break;
            }
        }
    }

    /// <summary>
    /// Starts the tutorial at stage 0, then adds the three server-result handlers. Under C# event
    /// rules each += adds another copy of the delegate, so every enterState needs a matching
    /// leaveState or each result would advance the tutorial more than once.
    /// </summary>
    public override void enterState(GUIStateHandler.EnterStateParam param)
    {
        setTutorState(0);

        GameConnectionEvent.Instance.charEquipItemEvent += charEquipItemResult;
        GameConnectionEvent.Instance.equipCharEvent += equipCharResult;
        GameConnectionEvent.Instance.setBattleItemEvent += setBattleItemResult;

        // Online only, this reports the BU_ZHENG flag with false to the tutor state handler as
        // soon as the state is entered. The call with true comes later, from BATTLE_ITEM sub-step
        // 4 of the online draw.
        if (GameConfig.OnlineMode)
        {
            GUITutorStateHandler.Instance.finishedTutorMode(GUITutorStateHandler.TutorFlag.BU_ZHENG, false);
        }
    }

    /// <summary>
    /// Removes the handlers added in enterState. The null check on GameConnectionEvent.Instance
    /// lets teardown skip the removal when that instance is null.
    /// </summary>
    public override void leaveState()
    {
        if (GameConnectionEvent.Instance != null)
        {
            GameConnectionEvent.Instance.charEquipItemEvent -= charEquipItemResult;
            GameConnectionEvent.Instance.equipCharEvent -= equipCharResult;
            GameConnectionEvent.Instance.setBattleItemEvent -= setBattleItemResult;
        }
    }

    /// <summary>
    /// Routes a press. It returns false when the press matched the current step and moved the
    /// tutorial on, and true for every other press. A match needs group name, component name, stage
    /// and sub-step together, which is why btnBuZheng can advance three different points:
    /// BU_ZHENG_ICON 0, EQUIP 9 and BATTLE_ITEM 3.
    /// </summary>
    public override bool onButtonPressed(GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component)
    {
        // Offline, the whole routing goes to onButtonOfflinePressed, so the branches below run
        // only when OnlineMode is true.
        if (!GameConfig.OnlineMode)
        {
            return onButtonOfflinePressed(componentGroup, listItemIndex, component);
        }

        string groupName = componentGroup._groupName;
        string componentName = component._name;
        if (groupName == "menu")
        {
            if (componentName == "btnBuZheng")
            {
                // At BU_ZHENG_ICON 0 the press closes the stage. At EQUIP 9 and BATTLE_ITEM 3 it
                // moves to sub-steps 10 and 4, where the draw code then closes the stage or the
                // tutorial.
                if (_tutorState == (int)TutorState.BU_ZHENG_ICON && _tutorSubStep == 0)
                {
                    nextTutorState();
                    return false;
                }
                else if (_tutorState == (int)TutorState.EQUIP && _tutorSubStep == 9)
                {
                    nextTutorSubStep();
                    return false;
                }
                else if (_tutorState == (int)TutorState.BATTLE_ITEM && _tutorSubStep == 3)
                {
                    nextTutorSubStep();
                    return false;
                }
            }
        }
        else if (groupName == "buZhengHeadIcon")
        {
            if (componentName == "btnHeadIcon1")
            {
                // The first head icon closes HEAD_ICON and starts CHANGE_CHAR, whose sub-step 0 is
                // a timed tip with nothing to press.
                if (_tutorState == (int)TutorState.HEAD_ICON && _tutorSubStep == 0)
                {
                    nextTutorState();
                    return false;
                }
            }
            else if (componentName == "btnHeadIcon2")
            {
                // The second head icon, then btnChangeChar, take CHANGE_CHAR from 1 to 2 and from
                // 2 to 3. Sub-step 3 is advanced by equipCharResult, not by a press.
                if (_tutorState == (int)TutorState.CHANGE_CHAR && _tutorSubStep == 1)
                {
                    nextTutorSubStep();
                    return false;
                }
            }
        }
        else if (groupName == "buZhengRadB")
        {
            if (componentName == "btnChangeChar")
            {
                if (_tutorState == (int)TutorState.CHANGE_CHAR && _tutorSubStep == 2)
                {
                    nextTutorSubStep();
                    return false;
                }
            }
            else if (componentName == "btnItem2")
            {
                // btnItem2 at BATTLE_ITEM 1 moves to sub-step 2, which only setBattleItemResult
                // advances online.
                if (_tutorState == (int)TutorState.BATTLE_ITEM && _tutorSubStep == 1)
                {
                    nextTutorSubStep();
                    return false;
                }
            }
        }
        else if (groupName == "buZhengRadEquip")
        {
            // The weapon tab at EQUIP 1 leads to sub-step 2, the first of the four equip screens
            // that charEquipItemResult advances.
            if (_tutorState == (int)TutorState.EQUIP && componentName == "radWuQi" && _tutorSubStep == 1)
            {
                nextTutorSubStep();
                return false;
            }
        }
        else if (groupName == "zhuangBeiA")
        {
            if (componentName == "btnBack")
            {
                // btnBack at CHANGE_CHAR 4 closes that stage and starts EQUIP.
                if (_tutorState == (int)TutorState.CHANGE_CHAR && _tutorSubStep == 4)
                {
                    nextTutorState();
                    return false;
                }
            }
        }
        else if (groupName == "zhuangBeiScrollList")
        {
            // The sub-step does not move here. The first press while nothing is pending sets
            // _waitServerResult and returns false, and presses while it is set fall through to
            // return true. Only a result handler advances the step, so a failed result leaves the
            // sub-step where it was but clears the flag for another try.
            if (componentName == "btnEquip")
            {
                if (!GameConfig.OnlineMode)
                {
                    nextTutorState();
                    return false;
                }
                else if(!_waitServerResult)
                {
                    _waitServerResult = true;
                    return false;
                }
            }
        }
        else if (groupName == "zhuangBeiEquipType")
        {
            if (_tutorState == (int)TutorState.EQUIP)
            {
                // The three tabs are accepted only in order: radTouKui at 3, radKuiJia at 5 and
                // radTuiJia at 7. Each leads to an equip screen at 4, 6 or 8.
                if (componentName == "radTouKui" && _tutorSubStep == 3
                    || componentName == "radKuiJia" && _tutorSubStep == 5
                    || componentName == "radTuiJia" && _tutorSubStep == 7)
                {

                    nextTutorSubStep();
                    return false;
                }
            }
        }
        // Any press that does not match the current stage and sub-step ends here.
        return true;
    }

    /// <summary>
    /// Draws the online step on every GUI pass: the current step's controls, highlight and tip,
    /// then the dummy button and the pending update. component._texture2DList must hold at least
    /// two textures. Entry 0 is the highlight drawn over targets, and entry 1 is the tip
    /// background.
    /// </summary>
    public override bool onDummyDrawComponent(GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component)
    {
        if (!GameConfig.OnlineMode)
        {
            return onDummyDrawOfflineComponent(componentGroup, listItemIndex, component);
        }

        Texture2D texture2D = component._texture2DList[0];
        Texture2D bgTexture2D = component._texture2DList[1];
        // Default tip box: at x 160, y 200, 400 wide and 120 high. Screens that show the equipment
        // scroll list use the same size at y 400 so the tip clears the list.
        Rect rect = new Rect(160, 200, 400, 120);

        if (_tutorState == (int)TutorState.BU_ZHENG_ICON)
        {
            // On the offline server ID this step is skipped by writing HEAD_ICON straight into
            // _tutorState, leaving _tutorSubStep as it is. HEAD_ICON draws only when that sub-step
            // is 0.
            if (GameConfig.GameServerID == GameConfig.ServerID.SERVER_OFFLINE)
            {
                _tutorState = (int)TutorState.HEAD_ICON;
            }
            else if (_tutorSubStep == 0)
            {
                // BeginGroup makes the following rectangles relative to the menu group's origin,
                // so _btnBuZheng._rect places both the button and its blink correctly. EndGroup
                // must close it within the same branch.
                GUI.BeginGroup(_menu._groupRect);
                GUIMain.Instance.drawGUIComponent(_menu, 0, _btnBuZheng, 0);
                drawBlinkTexture(_btnBuZheng._rect, texture2D);
                GUI.EndGroup();

                drawTips(rect, TextResLang.get(GameConfig.TextResGroupEnum.GuiTutor, 10), bgTexture2D);
            }
        }
        else if (_tutorState == (int)TutorState.HEAD_ICON)
        {
            if (_tutorSubStep == 0)
            {
                GUI.BeginGroup(_buZhengHeadIcon._groupRect);
                GUIMain.Instance.drawGUIComponent(_buZhengHeadIcon, 0, _headIcon1, 0);
                // Here the highlight is a steady scaled texture instead of a blink, and the stage
                // also starts the base class's timed advance to the next state.
                GUIMain.Instance.drawScaleTexture(_headIcon1._rect, texture2D);

                GUI.EndGroup();

                drawTips(rect, TextResLang.get(GameConfig.TextResGroupEnum.GuiTutor, 6), bgTexture2D);

                waitTimeNextState();
            }
        }
        else if (_tutorState == (int)TutorState.CHANGE_CHAR)
        {
            // A tip only; the timer moves it to sub-step 1.
            if (_tutorSubStep == 0)
            {
                drawTips(rect, TextResLang.get(GameConfig.TextResGroupEnum.GuiTutor, 11), bgTexture2D);
                waitTimeNextSubStep();
            }
            else if (_tutorSubStep == 1)
            {
                GUI.BeginGroup(_buZhengHeadIcon._groupRect);
                GUIMain.Instance.drawGUIComponent(_buZhengHeadIcon, 0, _headIcon2, 0);
                drawBlinkTexture(_headIcon2._rect, texture2D);

                GUI.EndGroup();

                drawTips(rect, TextResLang.get(GameConfig.TextResGroupEnum.GuiTutor, 12), bgTexture2D);
            }
            else if (_tutorSubStep == 2)
            {
                GUI.BeginGroup(_buZhengRadB._groupRect);
                GUIMain.Instance.drawGUIComponent(_buZhengRadB, 0, _btnChangeChar, 0);
                drawBlinkTexture(_btnChangeChar._rect, texture2D);

                GUI.EndGroup();

                drawTips(rect, TextResLang.get(GameConfig.TextResGroupEnum.GuiTutor, 13), bgTexture2D);
            }
            else if (_tutorSubStep == 3)
            {
                // Equip screen layout: the equipped panel is drawn whole, then every list
                // component for row 0, with the blink on btnEquip. The same layout repeats at
                // EQUIP 2, 4, 6 and 8.
                GUI.BeginGroup(_zhuangBeiEquiped._groupRect);
                GUIMain.Instance.drawGUIComponentGroup(_zhuangBeiEquiped);
                GUI.EndGroup();

                GUI.BeginGroup(_zhuangBeiScrollList._groupRect);
                for (int i = 0; i < _zhuangBeiScrollList._guiComponentList.Length; i++)
                {
                    GUIMain.Instance.drawGUIComponent(_zhuangBeiScrollList, 0, _zhuangBeiScrollList._guiComponentList[i], i);
                }
                drawBlinkTexture(_btnEquip._rect, texture2D);

                GUI.EndGroup();

                Rect descRect = new Rect(160, 400, 400, 120);

                drawTips(descRect, TextResLang.get(GameConfig.TextResGroupEnum.GuiTutor, 14), bgTexture2D);
            }
            else if (_tutorSubStep == 4)
            {
                GUI.BeginGroup(_zhuangBeiEquiped._groupRect);
                GUIMain.Instance.drawGUIComponentGroup(_zhuangBeiEquiped);
                GUI.EndGroup();
                GUI.BeginGroup(_zhuangBeiA._groupRect);
                // btnBack is drawn with ENABLE_FOCUS_BUTTON as its last argument instead of 0, as
                // btnBuZheng is at the end of EQUIP and BATTLE_ITEM.
                GUIMain.Instance.drawGUIComponent(_zhuangBeiA, 0, _btnBack, (int)GUIMainEventHandler.FocusOnGUIComponentGroup.ENABLE_FOCUS_BUTTON);
                drawBlinkTexture(_btnBack._rect, texture2D);

                GUI.EndGroup();
                Rect descRect = new Rect(160, 400, 400, 120);

                drawTips(descRect, TextResLang.get(GameConfig.TextResGroupEnum.GuiTutor, 15), bgTexture2D);
            }
        }
        else if (_tutorState == (int)TutorState.EQUIP)
        {
            if (_tutorSubStep == 0)
            {
                GUI.BeginGroup(_buZhengRadEquip._groupRect);
                GUIMain.Instance.drawGUIComponentGroup(_buZhengRadEquip);
                GUI.EndGroup();

                // Drawn after EndGroup, so _groupRect is taken in screen coordinates and the
                // texture covers the whole tab group. The timer then moves on to the weapon tab at
                // sub-step 1.
                GUIMain.Instance.drawScaleTexture(_buZhengRadEquip._groupRect, texture2D);
                drawTips(rect, TextResLang.get(GameConfig.TextResGroupEnum.GuiTutor, 7), bgTexture2D);
                waitTimeNextSubStep();
            }
            else if (_tutorSubStep == 1)
            {
                GUI.BeginGroup(_buZhengRadEquip._groupRect);
                GUIMain.Instance.drawGUIComponent(_buZhengRadEquip, 0, _radWuQi, 0);
                drawBlinkTexture(_radWuQi._rect, texture2D);

                GUI.EndGroup();

                drawTips(rect, TextResLang.get(GameConfig.TextResGroupEnum.GuiTutor, 47), bgTexture2D);
            }
            else if (_tutorSubStep == 2)
            {
                GUI.BeginGroup(_zhuangBeiEquiped._groupRect);
                GUIMain.Instance.drawGUIComponentGroup(_zhuangBeiEquiped);
                GUI.EndGroup();

                GUI.BeginGroup(_zhuangBeiScrollList._groupRect);
                for (int i = 0; i < _zhuangBeiScrollList._guiComponentList.Length; i++)
                {
                    GUIMain.Instance.drawGUIComponent(_zhuangBeiScrollList, 0, _zhuangBeiScrollList._guiComponentList[i], i);
                }
                drawBlinkTexture(_btnEquip._rect, texture2D);

                GUI.EndGroup();

                Rect descRect = new Rect(160, 400, 400, 120);

                drawTips(descRect, TextResLang.get(GameConfig.TextResGroupEnum.GuiTutor, 14), bgTexture2D);
            }
            else if (_tutorSubStep == 3)
            {
                // Each tab is drawn together with its slot picture, but only the tab blinks,
                // because only the tab press is accepted.
                GUI.BeginGroup(_zhuangBeiEquipType._groupRect);
                GUIMain.Instance.drawGUIComponent(_zhuangBeiEquipType, 0, _radTouKui, 0);
                GUIMain.Instance.drawGUIComponent(_zhuangBeiEquipType, 0, _touKui, 0);
                drawBlinkTexture(_radTouKui._rect, texture2D);

                GUI.EndGroup();

                drawTips(rect, TextResLang.get(GameConfig.TextResGroupEnum.GuiTutor, 48), bgTexture2D);
            }
            else if (_tutorSubStep == 4)
            {
                GUI.BeginGroup(_zhuangBeiEquiped._groupRect);
                GUIMain.Instance.drawGUIComponentGroup(_zhuangBeiEquiped);
                GUI.EndGroup();

                GUI.BeginGroup(_zhuangBeiScrollList._groupRect);
                for (int i = 0; i < _zhuangBeiScrollList._guiComponentList.Length; i++)
                {
                    GUIMain.Instance.drawGUIComponent(_zhuangBeiScrollList, 0, _zhuangBeiScrollList._guiComponentList[i], i);
                }
                drawBlinkTexture(_btnEquip._rect, texture2D);

                GUI.EndGroup();

                Rect descRect = new Rect(160, 400, 400, 120);

                drawTips(descRect, TextResLang.get(GameConfig.TextResGroupEnum.GuiTutor, 14), bgTexture2D);
            }
            else if (_tutorSubStep == 5)
            {
                GUI.BeginGroup(_zhuangBeiEquipType._groupRect);
                GUIMain.Instance.drawGUIComponent(_zhuangBeiEquipType, 0, _radKuiJia, 0);
                GUIMain.Instance.drawGUIComponent(_zhuangBeiEquipType, 0, _kuiJia, 0);
                drawBlinkTexture(_radKuiJia._rect, texture2D);

                GUI.EndGroup();

                drawTips(rect, TextResLang.get(GameConfig.TextResGroupEnum.GuiTutor, 18), bgTexture2D);
            }
            else if (_tutorSubStep == 6)
            {
                GUI.BeginGroup(_zhuangBeiEquiped._groupRect);
                GUIMain.Instance.drawGUIComponentGroup(_zhuangBeiEquiped);
                GUI.EndGroup();

                GUI.BeginGroup(_zhuangBeiScrollList._groupRect);
                for (int i = 0; i < _zhuangBeiScrollList._guiComponentList.Length; i++)
                {
                    GUIMain.Instance.drawGUIComponent(_zhuangBeiScrollList, 0, _zhuangBeiScrollList._guiComponentList[i], i);
                }
                drawBlinkTexture(_btnEquip._rect, texture2D);

                GUI.EndGroup();

                Rect descRect = new Rect(160, 400, 400, 120);

                drawTips(descRect, TextResLang.get(GameConfig.TextResGroupEnum.GuiTutor, 14), bgTexture2D);
            }
            else if (_tutorSubStep == 7)
            {
                GUI.BeginGroup(_zhuangBeiEquipType._groupRect);
                GUIMain.Instance.drawGUIComponent(_zhuangBeiEquipType, 0, _radTuiJia, 0);
                GUIMain.Instance.drawGUIComponent(_zhuangBeiEquipType, 0, _tuiJia, 0);
                drawBlinkTexture(_radTuiJia._rect, texture2D);

                GUI.EndGroup();

                drawTips(rect, TextResLang.get(GameConfig.TextResGroupEnum.GuiTutor, 19), bgTexture2D);
            }
            else if (_tutorSubStep == 8)
            {
                GUI.BeginGroup(_zhuangBeiEquiped._groupRect);
                GUIMain.Instance.drawGUIComponentGroup(_zhuangBeiEquiped);
                GUI.EndGroup();

                GUI.BeginGroup(_zhuangBeiScrollList._groupRect);
                for (int i = 0; i < _zhuangBeiScrollList._guiComponentList.Length; i++)
                {
                    GUIMain.Instance.drawGUIComponent(_zhuangBeiScrollList, 0, _zhuangBeiScrollList._guiComponentList[i], i);
                }
                drawBlinkTexture(_btnEquip._rect, texture2D);

                GUI.EndGroup();

                Rect descRect = new Rect(160, 400, 400, 120);

                drawTips(descRect, TextResLang.get(GameConfig.TextResGroupEnum.GuiTutor, 14), bgTexture2D);
            }
            else if (_tutorSubStep == 9)
            {
                // The last EQUIP screen shows the equipped panel and the focused, blinking
                // btnBuZheng. Pressing it leads to sub-step 10.
                GUI.BeginGroup(_zhuangBeiEquiped._groupRect);
                GUIMain.Instance.drawGUIComponentGroup(_zhuangBeiEquiped);
                GUI.EndGroup();
                GUI.BeginGroup(_menu._groupRect);
                GUIMain.Instance.drawGUIComponent(_menu, 0, _btnBuZheng, (int)GUIMainEventHandler.FocusOnGUIComponentGroup.ENABLE_FOCUS_BUTTON);
                drawBlinkTexture(_btnBuZheng._rect, texture2D);

                GUI.EndGroup();
            }
            else if (_tutorSubStep == 10)
            {
                // Sub-step 10 draws nothing and closes EQUIP on its first draw, starting
                // BATTLE_ITEM.
                nextTutorState();
            }
        }
        else if (_tutorState == (int)TutorState.BATTLE_ITEM)
        {
            if (_tutorSubStep == 0)
            {
                // Sets the second battle-item entry to 0 whenever it is non-zero, on every pass
                // through this sub-step. The Count check keeps index 1 in range when the list
                // holds fewer than two entries.
                if (Inventory.mainInstance.battleItemIds.Count >= 2 && Inventory.mainInstance.battleItemIds[1] != 0)
                {
                    Inventory.mainInstance.battleItemIds[1] = 0;
                }
                GUI.BeginGroup(_buZhengRadB._groupRect);
                GUIMain.Instance.drawGUIComponent(_buZhengRadB, 0, _item1, 0);
                GUIMain.Instance.drawGUIComponent(_buZhengRadB, 0, _item2, 0);
                GUIMain.Instance.drawGUIComponent(_buZhengRadB, 0, _item3, 0);
                GUIMain.Instance.drawGUIComponent(_buZhengRadB, 0, _btnItem1, 0);
                GUIMain.Instance.drawGUIComponent(_buZhengRadB, 0, _btnItem2, 0);
                GUIMain.Instance.drawGUIComponent(_buZhengRadB, 0, _btnItem3, 0);

                // One highlight box covers all three slots. It starts as item1's rectangle, and
                // setting xMax and yMax stretches it to item3's far corner less 2 px. Example:
                // item1 at (10, 20) and item3 ending at x 310, y 100 give a box from (10, 20) to
                // (308, 98).
                Rect bg = _item1._rect;
                bg.xMax = _item3._rect.xMax - 2;
                bg.yMax = _item3._rect.yMax - 2;
                GUIMain.Instance.drawScaleTexture(bg, texture2D);

                GUI.EndGroup();

                drawTips(rect, TextResLang.get(GameConfig.TextResGroupEnum.GuiTutor, 9), bgTexture2D);

                // The tip shows while the timer runs, then sub-step 1 narrows the highlight to the
                // second slot.
                waitTimeNextSubStep();
            }
            else if (_tutorSubStep == 1)
            {
                GUI.BeginGroup(_buZhengRadB._groupRect);
                GUIMain.Instance.drawGUIComponent(_buZhengRadB, 0, _item2, 0);
                GUIMain.Instance.drawGUIComponent(_buZhengRadB, 0, _btnItem2, 0);
                drawBlinkTexture(_item2._rect, texture2D);
                GUI.EndGroup();

                drawTips(rect, TextResLang.get(GameConfig.TextResGroupEnum.GuiTutor, 20), bgTexture2D);
            }
            else if (_tutorSubStep == 2)
            {
                GUI.BeginGroup(_zhuangBeiEquiped._groupRect);
                GUIMain.Instance.drawGUIComponentGroup(_zhuangBeiEquiped);
                GUI.EndGroup();

                GUI.BeginGroup(_zhuangBeiScrollList._groupRect);
                // With at least two list entries, the list is drawn for row index 1 and the blink
                // moves down one row by _nextItemDeltaY. Rect is a struct, so shifting btnrect
                // leaves _btnEquip._rect unchanged. Example: btnEquip at y 50 with a delta of 80
                // blinks at y 130. With fewer entries it falls back to row 0.
                if (_zhuangBeiScrollList._listItemDetail._curItemCount >= 2)
                {
                    for (int i = 0; i < _zhuangBeiScrollList._guiComponentList.Length; i++)
                    {
                        GUIMain.Instance.drawGUIComponent(_zhuangBeiScrollList, 1, _zhuangBeiScrollList._guiComponentList[i], i);
                    }

                    Rect btnrect = _btnEquip._rect;
                    btnrect.y += _zhuangBeiScrollList._listItemDetail._nextItemDeltaY;

                    drawBlinkTexture(btnrect, texture2D);
                }
                else
                {
                    for (int i = 0; i < _zhuangBeiScrollList._guiComponentList.Length; i++)
                    {
                        GUIMain.Instance.drawGUIComponent(_zhuangBeiScrollList, 0, _zhuangBeiScrollList._guiComponentList[i], i);
                    }
                    drawBlinkTexture(_btnEquip._rect, texture2D);
                }
                GUI.EndGroup();

                drawTips(rect, TextResLang.get(GameConfig.TextResGroupEnum.GuiTutor, 14), bgTexture2D);
            }
            else if (_tutorSubStep == 3)
            {
                GUI.BeginGroup(_zhuangBeiEquiped._groupRect);
                GUIMain.Instance.drawGUIComponentGroup(_zhuangBeiEquiped);
                GUI.EndGroup();
                GUI.BeginGroup(_menu._groupRect);
                GUIMain.Instance.drawGUIComponent(_menu, 0, _btnBuZheng, (int)GUIMainEventHandler.FocusOnGUIComponentGroup.ENABLE_FOCUS_BUTTON);
                drawBlinkTexture(_btnBuZheng._rect, texture2D);
                GUI.EndGroup();
            }
            else if (_tutorSubStep == 4)
            {
                // Sub-step 4 draws no tip or highlight. It reports BU_ZHENG finished with true
                // from this draw path.
                GUITutorStateHandler.Instance.finishedTutorMode(GUITutorStateHandler.TutorFlag.BU_ZHENG, true);
            }
        }

        // Whenever one of the base class's timed-advance flags is set, a full-screen dummy button
        // with an empty label is drawn over everything drawn above.
        if (_enableDummyButtonNextState || _enableDummyButtonNextSubStep)
        {
            drawDummyButton(_screenRect, string.Empty);
        }

        // Called last on every pass, after the step content, at every stage.
        updatePending();

        return true;
    }

    // offline
    public bool onButtonOfflinePressed(GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component)
    {
        string groupName = componentGroup._groupName;
        string componentName = component._name;
        if (groupName == "menu")
        {
            if (componentName == "btnBuZheng")
            {
                if (_tutorState == (int)TutorState.BU_ZHENG_ICON && _tutorSubStep == 0)
                {
                    nextTutorState();
                    return false;
                }
                else if (_tutorState == (int)TutorState.EQUIP && _tutorSubStep == 9)
                {
                    nextTutorSubStep();
                    return false;
                }
                else if (_tutorState == (int)TutorState.BATTLE_ITEM && _tutorSubStep == 3)
                {
                    nextTutorSubStep();
                    return false;
                }
            }
        }
        else if (groupName == "buZhengHeadIcon")
        {
            if (componentName == "btnHeadIcon1")
            {
                if (_tutorState == (int)TutorState.HEAD_ICON && _tutorSubStep == 0)
                {
                    nextTutorState();
                    return false;
                }
            }
            else if (componentName == "btnHeadIcon2")
            {
                if (_tutorState == (int)TutorState.CHANGE_CHAR && _tutorSubStep == 1)
                {
                    nextTutorSubStep();
                    return false;
                }
            }
        }
        else if (groupName == "buZhengRadB")
        {
            if (componentName == "btnChangeChar")
            {
                if (_tutorState == (int)TutorState.CHANGE_CHAR && _tutorSubStep == 2)
                {
                    nextTutorSubStep();
                    return false;
                }
            }
            else if (componentName == "btnItem2")
            {
                if (_tutorState == (int)TutorState.BATTLE_ITEM && _tutorSubStep == 1)
                {
                    nextTutorSubStep();
                    return false;
                }
            }
        }
        else if (groupName == "buZhengRadEquip")
        {
            if (_tutorState == (int)TutorState.EQUIP && componentName == "radWuQi" && _tutorSubStep == 1)
            {
                nextTutorSubStep();
                return false;
            }
        }
        else if (groupName == "zhuangBeiA")
        {
            if (componentName == "btnBack")
            {
                if (_tutorState == (int)TutorState.CHANGE_CHAR && _tutorSubStep == 4)
                {
                    nextTutorState();
                    return false;
                }
            }
        }
        else if (groupName == "zhuangBeiScrollList")
        {
            if (componentName == "btnEquip")
            {
                if (!GameConfig.OnlineMode)
                {
                    // With no sub-step check, this press closes CHANGE_CHAR directly, so its
                    // back-button sub-step 4 is not reached this way. At other stages it moves one
                    // sub-step, doing what charEquipItemResult and setBattleItemResult do online.
                    if (_tutorState == (int)TutorState.CHANGE_CHAR)
                    {
                        nextTutorState();
                    }
                    else
                    {
                        nextTutorSubStep();
                    }
                    return false;
                }
                else if (!_waitServerResult)
                {
                    _waitServerResult = true;
                    return false;
                }
            }
        }
        else if (groupName == "zhuangBeiEquipType")
        {
            if (_tutorState == (int)TutorState.EQUIP)
            {
                if (componentName == "radTouKui" && _tutorSubStep == 3
                    || componentName == "radKuiJia" && _tutorSubStep == 5
                    || componentName == "radTuiJia" && _tutorSubStep == 7)
                {

                    nextTutorSubStep();
                    return false;
                }
            }
        }
        return true;
    }

    // offline
    public bool onDummyDrawOfflineComponent(GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component)
    {
        Texture2D texture2D = component._texture2DList[0];
        Texture2D bgTexture2D = component._texture2DList[1];
        Rect rect = new Rect(160, 200, 400, 120);

        if (_tutorState == (int)TutorState.BU_ZHENG_ICON)
        {
            // There is no control to press here: the tip shows and the stage advances by timer.
            drawTips(rect, TextResLang.get(GameConfig.TextResGroupEnum.GuiTutor, 45), bgTexture2D);
            waitTimeNextState();

        }
        else if (_tutorState == (int)TutorState.HEAD_ICON)
        {
            if (_tutorSubStep == 0)
            {
                GUI.BeginGroup(_buZhengHeadIcon._groupRect);
                GUIMain.Instance.drawGUIComponent(_buZhengHeadIcon, 0, _headIcon1, 0);
                GUIMain.Instance.drawScaleTexture(_headIcon1._rect, texture2D);

                GUI.EndGroup();

                drawTips(rect, TextResLang.get(GameConfig.TextResGroupEnum.GuiTutor, 6), bgTexture2D);

                waitTimeNextState();
            }
        }
        else if (_tutorState == (int)TutorState.CHANGE_CHAR)
        {
            if (_tutorSubStep == 0)
            {
                drawTips(rect, TextResLang.get(GameConfig.TextResGroupEnum.GuiTutor, 11), bgTexture2D);
                waitTimeNextSubStep();
            }
            else if (_tutorSubStep == 1)
            {
                GUI.BeginGroup(_buZhengHeadIcon._groupRect);
                GUIMain.Instance.drawGUIComponent(_buZhengHeadIcon, 0, _headIcon2, 0);
                drawBlinkTexture(_headIcon2._rect, texture2D);

                GUI.EndGroup();

                drawTips(rect, TextResLang.get(GameConfig.TextResGroupEnum.GuiTutor, 12), bgTexture2D);
            }
            else if (_tutorSubStep == 2)
            {
                GUI.BeginGroup(_buZhengRadB._groupRect);
                GUIMain.Instance.drawGUIComponent(_buZhengRadB, 0, _btnChangeChar, 0);
                drawBlinkTexture(_btnChangeChar._rect, texture2D);

                GUI.EndGroup();

                drawTips(rect, TextResLang.get(GameConfig.TextResGroupEnum.GuiTutor, 13), bgTexture2D);
            }
            else if (_tutorSubStep == 3)
            {
                GUI.BeginGroup(_zhuangBeiEquiped._groupRect);
                GUIMain.Instance.drawGUIComponentGroup(_zhuangBeiEquiped);
                GUI.EndGroup();

                GUI.BeginGroup(_zhuangBeiScrollList._groupRect);
                for (int i = 0; i < _zhuangBeiScrollList._guiComponentList.Length; i++)
                {
                    GUIMain.Instance.drawGUIComponent(_zhuangBeiScrollList, 0, _zhuangBeiScrollList._guiComponentList[i], i);
                }
                drawBlinkTexture(_btnEquip._rect, texture2D);

                GUI.EndGroup();

                Rect descRect = new Rect(160, 400, 400, 120);

                drawTips(descRect, TextResLang.get(GameConfig.TextResGroupEnum.GuiTutor, 14), bgTexture2D);
            }
            else if (_tutorSubStep == 4)
            {
                GUI.BeginGroup(_zhuangBeiEquiped._groupRect);
                GUIMain.Instance.drawGUIComponentGroup(_zhuangBeiEquiped);
                GUI.EndGroup();
                GUI.BeginGroup(_zhuangBeiA._groupRect);
                GUIMain.Instance.drawGUIComponent(_zhuangBeiA, 0, _btnBack, (int)GUIMainEventHandler.FocusOnGUIComponentGroup.ENABLE_FOCUS_BUTTON);
                drawBlinkTexture(_btnBack._rect, texture2D);

                GUI.EndGroup();
                Rect descRect = new Rect(160, 400, 400, 120);

                drawTips(descRect, TextResLang.get(GameConfig.TextResGroupEnum.GuiTutor, 15), bgTexture2D);
            }
        }
        else if (_tutorState == (int)TutorState.EQUIP)
        {
            if (_tutorSubStep == 0)
            {
                // A 35 by 35 square at the card's bottom-left corner: y moves down by the height
                // minus 35, so the square's bottom meets the card's. Example: a card at y 100 with
                // height 300 gives y 365, so the square covers 365 to 400.
                Rect cardRect = _cardFront._rect;
                cardRect.y += _cardFront._rect.height - 35;
                cardRect.width = 35;
                cardRect.height = 35;
                GUI.BeginGroup(_buZhengA._groupRect);
                GUIMain.Instance.drawGUIComponent(_buZhengA, 0, _cardFront, 0);
                GUIMain.Instance.drawScaleTexture(cardRect, texture2D);
                GUI.EndGroup();

                Rect rect2 = new Rect(180, 350, 400, 120);

                drawTips(rect2, TextResLang.get(GameConfig.TextResGroupEnum.GuiTutor, 46), bgTexture2D);
                waitTimeNextSubStep();
            }
            else if (_tutorSubStep == 1)
            {
                GUI.BeginGroup(_buZhengRadEquip._groupRect);
                GUIMain.Instance.drawGUIComponent(_buZhengRadEquip, 0, _radWuQi, 0);
                drawBlinkTexture(_radWuQi._rect, texture2D);

                GUI.EndGroup();

                // Tip text differs from the online script here and at sub-step 3; the control
                // being highlighted is the same.
                drawTips(rect, TextResLang.get(GameConfig.TextResGroupEnum.GuiTutor, 16), bgTexture2D);
            }
            else if (_tutorSubStep == 2)
            {
                GUI.BeginGroup(_zhuangBeiEquiped._groupRect);
                GUIMain.Instance.drawGUIComponentGroup(_zhuangBeiEquiped);
                GUI.EndGroup();

                GUI.BeginGroup(_zhuangBeiScrollList._groupRect);
                for (int i = 0; i < _zhuangBeiScrollList._guiComponentList.Length; i++)
                {
                    GUIMain.Instance.drawGUIComponent(_zhuangBeiScrollList, 0, _zhuangBeiScrollList._guiComponentList[i], i);
                }
                drawBlinkTexture(_btnEquip._rect, texture2D);

                GUI.EndGroup();

                Rect descRect = new Rect(160, 400, 400, 120);

                drawTips(descRect, TextResLang.get(GameConfig.TextResGroupEnum.GuiTutor, 14), bgTexture2D);
            }
            else if (_tutorSubStep == 3)
            {
                GUI.BeginGroup(_zhuangBeiEquipType._groupRect);
                GUIMain.Instance.drawGUIComponent(_zhuangBeiEquipType, 0, _radTouKui, 0);
                GUIMain.Instance.drawGUIComponent(_zhuangBeiEquipType, 0, _touKui, 0);
                drawBlinkTexture(_radTouKui._rect, texture2D);

                GUI.EndGroup();
                drawTips(rect, TextResLang.get(GameConfig.TextResGroupEnum.GuiTutor, 17), bgTexture2D);
            }
            else if (_tutorSubStep == 4)
            {
                GUI.BeginGroup(_zhuangBeiEquiped._groupRect);
                GUIMain.Instance.drawGUIComponentGroup(_zhuangBeiEquiped);
                GUI.EndGroup();

                GUI.BeginGroup(_zhuangBeiScrollList._groupRect);
                for (int i = 0; i < _zhuangBeiScrollList._guiComponentList.Length; i++)
                {
                    GUIMain.Instance.drawGUIComponent(_zhuangBeiScrollList, 0, _zhuangBeiScrollList._guiComponentList[i], i);
                }
                drawBlinkTexture(_btnEquip._rect, texture2D);

                GUI.EndGroup();

                Rect descRect = new Rect(160, 400, 400, 120);

                drawTips(descRect, TextResLang.get(GameConfig.TextResGroupEnum.GuiTutor, 14), bgTexture2D);
            }
            else if (_tutorSubStep == 5)
            {
                GUI.BeginGroup(_zhuangBeiEquipType._groupRect);
                GUIMain.Instance.drawGUIComponent(_zhuangBeiEquipType, 0, _radKuiJia, 0);
                GUIMain.Instance.drawGUIComponent(_zhuangBeiEquipType, 0, _kuiJia, 0);
                drawBlinkTexture(_radKuiJia._rect, texture2D);

                GUI.EndGroup();

                drawTips(rect, TextResLang.get(GameConfig.TextResGroupEnum.GuiTutor, 18), bgTexture2D);
            }
            else if (_tutorSubStep == 6)
            {
                GUI.BeginGroup(_zhuangBeiEquiped._groupRect);
                GUIMain.Instance.drawGUIComponentGroup(_zhuangBeiEquiped);
                GUI.EndGroup();

                GUI.BeginGroup(_zhuangBeiScrollList._groupRect);
                for (int i = 0; i < _zhuangBeiScrollList._guiComponentList.Length; i++)
                {
                    GUIMain.Instance.drawGUIComponent(_zhuangBeiScrollList, 0, _zhuangBeiScrollList._guiComponentList[i], i);
                }
                drawBlinkTexture(_btnEquip._rect, texture2D);

                GUI.EndGroup();

                Rect descRect = new Rect(160, 400, 400, 120);

                drawTips(descRect, TextResLang.get(GameConfig.TextResGroupEnum.GuiTutor, 14), bgTexture2D);
            }
            else if (_tutorSubStep == 7)
            {
                GUI.BeginGroup(_zhuangBeiEquipType._groupRect);
                GUIMain.Instance.drawGUIComponent(_zhuangBeiEquipType, 0, _radTuiJia, 0);
                GUIMain.Instance.drawGUIComponent(_zhuangBeiEquipType, 0, _tuiJia, 0);
                drawBlinkTexture(_radTuiJia._rect, texture2D);

                GUI.EndGroup();

                drawTips(rect, TextResLang.get(GameConfig.TextResGroupEnum.GuiTutor, 19), bgTexture2D);
            }
            else if (_tutorSubStep == 8)
            {
                GUI.BeginGroup(_zhuangBeiEquiped._groupRect);
                GUIMain.Instance.drawGUIComponentGroup(_zhuangBeiEquiped);
                GUI.EndGroup();

                GUI.BeginGroup(_zhuangBeiScrollList._groupRect);
                for (int i = 0; i < _zhuangBeiScrollList._guiComponentList.Length; i++)
                {
                    GUIMain.Instance.drawGUIComponent(_zhuangBeiScrollList, 0, _zhuangBeiScrollList._guiComponentList[i], i);
                }
                drawBlinkTexture(_btnEquip._rect, texture2D);

                GUI.EndGroup();

                Rect descRect = new Rect(160, 400, 400, 120);

                drawTips(descRect, TextResLang.get(GameConfig.TextResGroupEnum.GuiTutor, 14), bgTexture2D);
            }
            else if (_tutorSubStep == 9)
            {
                GUI.BeginGroup(_zhuangBeiEquiped._groupRect);
                GUIMain.Instance.drawGUIComponentGroup(_zhuangBeiEquiped);
                GUI.EndGroup();
                GUI.BeginGroup(_menu._groupRect);
                GUIMain.Instance.drawGUIComponent(_menu, 0, _btnBuZheng, (int)GUIMainEventHandler.FocusOnGUIComponentGroup.ENABLE_FOCUS_BUTTON);
                drawBlinkTexture(_btnBuZheng._rect, texture2D);

                GUI.EndGroup();
            }
            else if (_tutorSubStep == 10)
            {
                nextTutorState();
            }
        }
        else if (_tutorState == (int)TutorState.BATTLE_ITEM)
        {
            if (_tutorSubStep == 0)
            {
                // The whole front card is highlighted with the tip at x 480. Sub-step 1 then
                // highlights the back card with the tip at x 100. Both use the same text and
                // advance by timer.
                GUI.BeginGroup(_buZhengA._groupRect);
                GUIMain.Instance.drawGUIComponent(_buZhengA, 0, _cardFront, 0);
                GUIMain.Instance.drawScaleTexture(_cardFront._rect, texture2D);
                GUI.EndGroup();

                Rect rect2 = new Rect(480, 210, 400, 120);
                drawTips(rect2, TextResLang.get(GameConfig.TextResGroupEnum.GuiTutor, 2), bgTexture2D);
                waitTimeNextSubStep();
            }
            else if (_tutorSubStep == 1)
            {
                GUI.BeginGroup(_buZhengA._groupRect);
                GUIMain.Instance.drawGUIComponent(_buZhengA, 0, _cardBack, 0);
                GUIMain.Instance.drawScaleTexture(_cardBack._rect, texture2D);
                GUI.EndGroup();

                Rect rect2 = new Rect(100, 210, 400, 120);

                drawTips(rect2, TextResLang.get(GameConfig.TextResGroupEnum.GuiTutor, 2), bgTexture2D);
                waitTimeNextSubStep();

            }
            else if (_tutorSubStep == 2)
            {
                // The highlight covers the lower part of the back card: the top moves down 200 and
                // the height shrinks 230, so the bottom edge rises 30. Example: a card at y 0 with
                // height 400 gives y 200 and height 170, ending at 370.
                Rect cardRect = _cardBack._rect;
                cardRect.y += 200;
                cardRect.height -= 230;

                GUI.BeginGroup(_buZhengA._groupRect);
                GUIMain.Instance.drawGUIComponent(_buZhengA, 0, _cardBack, 0);
                GUIMain.Instance.drawScaleTexture(cardRect, texture2D);
                GUI.EndGroup();

                Rect rect2 = new Rect(100, 210, 400, 120);

                drawTips(rect2, TextResLang.get(GameConfig.TextResGroupEnum.GuiTutor, 49), bgTexture2D);
                waitTimeNextSubStep();
            }
            else if (_tutorSubStep == 3)
            {
                // This rectangle is relative to the tutorTexture group, because it is drawn after
                // BeginGroup on that group; that group must have been found in init.
                Rect rect2 = new Rect(355, 430, 250, 50);

                GUI.BeginGroup(_tutorTexture._groupRect);
                GUIMain.Instance.drawGUIComponent(_tutorTexture, 0, _tutorTex1, 0);
                GUIMain.Instance.drawScaleTexture(rect2, texture2D);
                
                GUI.EndGroup();

                Rect rect3 = new Rect(60, 300, 400, 120);

                drawTips(rect3, TextResLang.get(GameConfig.TextResGroupEnum.GuiTutor, 50), bgTexture2D);
                waitTimeNextSubStep();
            }
            else if (_tutorSubStep == 4)
            {
                // A tip with no highlight; the timer leads to sub-step 5.
                Rect rect2 = new Rect(280, 260, 400, 120);

                drawTips(rect2, TextResLang.get(GameConfig.TextResGroupEnum.GuiTutor, 51), bgTexture2D);
                waitTimeNextSubStep();
            }
            else if (_tutorSubStep == 5)
            {
                // Adds the popup only on the first draw of sub-step 5. The flag is cleared first,
                // so later passes skip it. The id "tutorGift" ties the popup to
                // onPopupButtonPressed, and it offers only an OK button.
                if(_firstGiftResult)
                {
                    _firstGiftResult = false;
                    PopupInfo popInfo = PopupInfo.Create(
                        this,
                        "tutorGift",
                        TextResLang.get(GameConfig.TextResGroupEnum.Popup, 156),
                        PopupType.MANUAL_CANCEL,
                        PopupButtonType.OK,
                        PopupButtonType.NONE,
                        1);
                    GUIPopupStateHandler.Instance.addPopup(popInfo);
                }
            }
        }

        // Same trailing dummy-button and pending-update handling as the online draw.
        if (_enableDummyButtonNextState || _enableDummyButtonNextSubStep)
        {
            drawDummyButton(_screenRect, string.Empty);
        }

        updatePending();

        return true;
    }

    /// <summary>
    /// Handles the equip-item result. The wait flag clears for any result. Success moves on only
    /// from EQUIP equip screens 2, 4, 6 or 8, to 3, 5, 7 or 9. A result that arrives at any other
    /// step only clears the flag.
    /// </summary>
    private void charEquipItemResult(bool result)
    {
        _waitServerResult = false;
        if (result && _tutorState == (int)TutorState.EQUIP)
        {
            if (_tutorSubStep == 2 || _tutorSubStep == 4 || _tutorSubStep == 6 || _tutorSubStep == 8)
            {
                nextTutorSubStep();
            }
        }
    }

    /// <summary>
    /// Handles the character-swap result; the three UID arguments are not read. Success at
    /// CHANGE_CHAR 3 moves to the back-button sub-step 4.
    /// </summary>
    private void equipCharResult(bool result,string charUID1,string charUID2,string charUID3)
    {
        _waitServerResult = false;
        if (result && _tutorState == (int)TutorState.CHANGE_CHAR && _tutorSubStep == 3)
        {
            nextTutorSubStep();
        }
    }

    /// <summary>
    /// Handles the battle-item result. Success at BATTLE_ITEM 2 moves to sub-step 3, the btnBuZheng
    /// step.
    /// </summary>
    private void setBattleItemResult(bool result)
    {
        _waitServerResult = false;
        if (result && _tutorState == (int)TutorState.BATTLE_ITEM && _tutorSubStep == 2)
        {
            nextTutorSubStep();
        }
    }

    /// <summary>
    /// Acts only on "tutorGift" after it has been shown, that is, once _firstGiftResult is false.
    /// It returns true for any button on that popup from then on, and false for other popups or
    /// before it is shown. Only OK triggers the finishing sequence below.
    /// </summary>
    public bool onPopupButtonPressed(string popupId, PopupButtonType buttonClicked)
    {
        if (popupId == "tutorGift")
        {
            if (!_firstGiftResult)
            {
                if (buttonClicked == PopupButtonType.OK)
                {
                    // In order: report BU_ZHENG finished, request the gift from OfflineManager,
                    // then attach the formation screen's handler to this game object.
                    GUITutorStateHandler.Instance.finishedTutorMode(GUITutorStateHandler.TutorFlag.BU_ZHENG, true);
                    OfflineManager.Instance.getTutorGift(GUITutorStateHandler.TutorFlag.BU_ZHENG);
                    GUIStateHandler stateHandle = GUIStateHandler.attachComponentTo<GUIBuZhengStateHandler>(this.gameObject);
                    // The null check skips both the card-index reset and the state switch when
                    // attachComponentTo returns null. The reset runs before updateState hands the
                    // GUI to the new handler.
                    if (stateHandle != null)
                    {
                        (stateHandle as GUIBuZhengStateHandler).resetSelectedCardIndex();
                        GUIMainEventHandler.Instance.updateState(stateHandle);
                    }
                }
                return true;
            }
        }
        return false;
    }



}

/*
 * Shows a scrollable grid of character entries handed over on entry, either as an egg-pool list or
 * a box-group list, with a large card of the selected entry beside it. enterState copies the slot,
 * list, callbacks and return-state name from the parameter, picks the mode, shows btnDraw or
 * btnBuy to match it and selects the first entry. The draw callbacks then read that shared state;
 * the headIcon grid computes _maxScrollY and _scrollPos, and the thumb draw reuses them. Purchase
 * results from the connection event reach the caller's callback only between enterState and
 * leaveState, which add and remove the subscription.
 */
using UnityEngine;
using System.Collections.Generic;

public class GUIEggPoolStateHandler : GUIStateHandler
{
    /// <summary>
    /// Created in init; enterState passes the entry parameter on to it, and the cardBg draw renders
    /// the selected card through it.
    /// </summary>
    private GUICharIconHandler _charIconHandler = null;

	/// <summary>
	/// Entry shown on the card and highlighted in the grid; set to the first list entry on entry
	/// and replaced when a grid cell is clicked.
	/// </summary>
	private ItemCharSupporterInfo _selectedItemCharSupporterInfo = null;
    private Vector2 _scrollPos = Vector2.zero;
    /// <summary>
    /// Passed to drawCard; reset to true on every entry and flipped by clicking the card.
    /// </summary>
    private bool _drawCardFont = true;
    private List<ItemCharSupporterInfo> _itemCharSupporterInfoList = null;

    private GUIShangChengStateHandler.ItemmallSlot _itemmallSlot = null;
    private GameItemmallData.Data _itemmallData = null;
    private GameConnectionEvent.OnBuyItemmallDelegate _buyItemmallResultCallBack = null;
    /// <summary>
    /// Compared with "ShangCheng" and "Ally" when btnConfirm is pressed.
    /// </summary>
    private string _backToStateHandler = null;
    private GUIPopupEggListStateHandler.BuyItemmallDelegate _buyItemmallDegate = null;
     
    /// <summary>
    /// Scroll range of the grid, written by the headIcon draw and read by the thumb draw; it stays
    /// 0 until the grid has been drawn once.
    /// </summary>
    private float _maxScrollY = 0.0f;

    /// <summary>
    /// Starts as EGGPOOL_LIST and is kept from the previous entry when enterState gets a parameter
    /// of neither type.
    /// </summary>
    private Mode _mode;

    public enum Mode
    {
        EGGPOOL_LIST = 0,
        BOXGROUP_LIST = 1
    }

    public GUIEggPoolStateHandler() {}

	public override string getName()
	{
        return "EggPool";
	}

    public override void init()
    {
        _charIconHandler = GUIStateHandler.attachComponentTo<GUICharIconHandler>(this.gameObject);
    }

    public override void enterState(EnterStateParam param)
    {
        // Added here and removed in leaveState; entering twice without leaving adds the handler
        // twice, so each result would be forwarded twice.
        setGameConnectionEventHandler(true);

        _charIconHandler.enterState(param);

        // With a null parameter, or one of neither type, the list, slot and callbacks keep their
        // values from the last entry.
        if (param != null)
        {
            if (param is EnterStateEggPoolListParam)
            {
                EnterStateEggPoolListParam enterStateEggPoolListParam = (EnterStateEggPoolListParam)param;
                _itemmallSlot = enterStateEggPoolListParam._itemmallSlot;
                _itemmallData = _itemmallSlot._itemmallData;
                _itemCharSupporterInfoList = enterStateEggPoolListParam._eggPoolList;
                _buyItemmallResultCallBack = enterStateEggPoolListParam._buyItemmallResultCallBack;
                _backToStateHandler = enterStateEggPoolListParam._backToStateHandler;
                _buyItemmallDegate = enterStateEggPoolListParam._buyItemmallDegate;
                _mode = Mode.EGGPOOL_LIST;
            }
            else if (param is EnterStateBoxGroupListParam)
            {
                EnterStateBoxGroupListParam enterStateBoxGroupListParam = (EnterStateBoxGroupListParam)param;
                _itemmallSlot = enterStateBoxGroupListParam._itemmallSlot;
                _itemmallData = _itemmallSlot._itemmallData;
                _itemCharSupporterInfoList = enterStateBoxGroupListParam._boxGroupList;
                _buyItemmallResultCallBack = enterStateBoxGroupListParam._buyItemmallResultCallBack;
                _backToStateHandler = enterStateBoxGroupListParam._backToStateHandler;
                _buyItemmallDegate = enterStateBoxGroupListParam._buyItemmallDegate;
                _mode = Mode.BOXGROUP_LIST;
            }
        }

        GUIMain.GUIComponentGroup componentGroup = GUIMain.Instance.getGUIComponentGroup("eggpool");

        GUIMain.GUIComponent btnBuy = GUIMain.Instance.getGUIComponent(componentGroup, "btnBuy");
        GUIMain.GUIComponent btnDraw = GUIMain.Instance.getGUIComponent(componentGroup, "btnDraw");

        // Only one of the two buttons is visible, btnDraw in egg-pool mode and btnBuy in box-group
        // mode; both call the same purchase delegate.
        btnDraw._visible = (_mode == Mode.EGGPOOL_LIST) ? true : false;
        btnBuy._visible = (_mode == Mode.BOXGROUP_LIST) ? true : false;

        changeMode();
    }

    private void setGameConnectionEventHandler(bool flag)
    {
        // Offline, no subscription is added or removed.
        if (!GameConfig.OnlineMode)
        {
            return;
        }

        if (flag)
        {
            if (GameConnectionEvent.Instance != null)
            {
                GameConnectionEvent.Instance.buyItemmallEvent += buyItemmallResult;
            }
        }
        else
        {
            if (GameConnectionEvent.Instance != null)
            {
                GameConnectionEvent.Instance.buyItemmallEvent -= buyItemmallResult;
            }
        }
    }

    public override void leaveState()
    {
        setGameConnectionEventHandler(false);
    }

    public override bool onButtonPressed(GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component)
    {
        string groupName = componentGroup._groupName;
        string componentName = component._name;

        if (groupName == "eggpool")
        {
            if (componentName == "btnConfirm")
            {
                // Any other value, including null, still consumes the press but stays in this
                // state.
                if (_backToStateHandler == "ShangCheng")
                {
                    GUIShangChengStateHandler shangChengStateHandler = GUIStateHandler.attachComponentTo<GUIShangChengStateHandler>(this.gameObject);
                    GUIMainEventHandler.Instance.updateState(shangChengStateHandler, null);
                }
                else if (_backToStateHandler == "Ally")
                {
                    GUIAllyStateHandler allyStateHandler = GUIStateHandler.attachComponentTo<GUIAllyStateHandler>(this.gameObject);
                    GUIMainEventHandler.Instance.updateState(allyStateHandler, null);
                }

                return true;
            }
            else if (componentName == "btnDraw" ||
                     componentName == "btnBuy")
            {
                if (_buyItemmallDegate != null)
                {
                    // Both buttons pass the slot received on entry to the caller's delegate;
                    // nothing happens if the caller gave none.
                    _buyItemmallDegate(_itemmallSlot, false);
                }

                return true;
            }
        }

        return false;
    }

    public override bool onDummyDrawComponent(GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component)
    {
        string groupName = componentGroup._groupName;
        string componentName = component._name;
        Rect rect = component._rect;

        if (groupName == "eggpool")
        {
            if (componentName == "name")
            {
                GUI.Label(rect, _itemmallData._name, GUIMain._middleCenterLabel);
                return true;
            }

            if (componentName == "cardBg")
            {
                // The background is drawn first so the card lies on top of it; with no selection
                // only the background shows.
                GUIMain.Instance.drawScaleTexture(rect, component._texture2DList[1]);

                if (_selectedItemCharSupporterInfo != null)
                {
                    _charIconHandler.drawCard(rect, _selectedItemCharSupporterInfo, _drawCardFont, true);

                    // The card area doubles as a button that flips _drawCardFont for the next
                    // drawCard call.
                    if (GUIMain.Instance.drawDummyButton(rect))
                    {
                        _drawCardFont = !_drawCardFont;
                    }
                }

                return true;
            }

            if (componentName == "thumb")
            {
                // Guards the division below; when the grid cannot scroll, the thumb stays at its
                // base position.
                if (_maxScrollY > 0.001f)
                {
                    // Offset is the scroll fraction times 419 minus the thumb texture height,
                    // floored at 0 and truncated to int: with _scrollPos.y 100, _maxScrollY 400
                    // and a 20-pixel thumb, 0.25 × 419 − 20 = 84.75 gives 84.
                    rect.y += (int)Mathf.Max(0.0f, (_scrollPos.y / _maxScrollY) * 419 - component._texture2DList[0].height);
                }

                GUI.DrawTexture(rect, component._texture2DList[0]);
                return true;
            }
        }
        else if (groupName == "eggpoolList")
        {
            if (componentName == "headIcon")
            {
                // Grid of 7 columns and 80-pixel cells, with at least 5 rows, so empty slots fill
                // the view even for short lists.
                const int maxColumn = 7;
                const int minRow = 5;
                const int iconSize = 80;

                // Example: 40 entries need ceil(40 / 7) = 6 rows, a 480-pixel scroll height; 10
                // entries need 2 rows, yet 5 are drawn.
                int maxRow = Mathf.Max(minRow, (int)Mathf.Ceil((_itemCharSupporterInfoList.Count * 1.0f) / maxColumn));

                Rect scrollRect = rect;
                scrollRect.height = maxRow * iconSize;
                _maxScrollY = scrollRect.height - componentGroup._groupRect.height;
                // The group's _scrolledY is the source of the scroll position: it is clamped into
                // range and copied into _scrollPos before every draw, so the value BeginScrollView
                // returns lasts only until the next draw.
                componentGroup._listItemDetail._scrolledY = Mathf.Clamp(componentGroup._listItemDetail._scrolledY, 0.0f, _maxScrollY);
                _scrollPos.x = 0.0f;
                _scrollPos.y = componentGroup._listItemDetail._scrolledY;

                _scrollPos = GUI.BeginScrollView(rect, _scrollPos, scrollRect, true, true);

                Rect headIconRect = rect;
                // Each cell is 72 × 70 inside an 80-pixel stride, which leaves gaps between cells.
                headIconRect.width = 72;
                headIconRect.height = 70;

                for (int y = 0; y < maxRow; y++)
                {
                    for (int x = 0; x < maxColumn; x++)
                    {
                        // Row-major index, so row 1, column 2 is entry 9.
                        int index = y * maxColumn + x;

                        if (index < _itemCharSupporterInfoList.Count)
                        {
                            // Layer order is cell background, then the icon inset 3 pixels at 62 ×
                            // 62, then the overlay frame, then the selection highlight on top.
                            GUI.DrawTexture(headIconRect, component._texture2DList[1]);

                            Rect charIconRect = headIconRect;
                            charIconRect.x += 3;
                            charIconRect.y += 3;
                            charIconRect.width = 62;
                            charIconRect.height = 62;

                            GUI.DrawTexture(charIconRect, _itemCharSupporterInfoList[index].getDisplayIcon());

                            GUI.DrawTexture(headIconRect, component._texture2DList[2]);

                            // Compared by reference, so only the exact selected object is
                            // highlighted.
                            if (_selectedItemCharSupporterInfo == _itemCharSupporterInfoList[index])
                            {
                                GUI.DrawTexture(headIconRect, component._texture2DList[3]);
                            }

                            if (GUIMain.Instance.drawDummyButton(headIconRect))
                            {
                                _selectedItemCharSupporterInfo = _itemCharSupporterInfoList[index];
                            }
                        }
                        else
                        {
                            // Slots past the end of the list show only the empty background.
                            GUI.DrawTexture(headIconRect, component._texture2DList[1]);
                        }

                        headIconRect.x += iconSize;
                    }

                    // Back to the first column for the next row.
                    headIconRect.x = rect.x;
                    headIconRect.y += iconSize;
                }

                GUI.EndScrollView();

                return true;
            }
        }

        return false;
    }

    private void changeMode()
    {
        _drawCardFont = true;

        // With a null or empty list the previous selection is kept.
        if (_itemCharSupporterInfoList != null &&
            _itemCharSupporterInfoList.Count > 0)
        {
            _selectedItemCharSupporterInfo = _itemCharSupporterInfoList[0];
        }
    }

    private void buyItemmallResult(bool result, string statusCode, GameBuyItemmallData buyItemmallData)
    {
        if (_buyItemmallResultCallBack != null)
        {
            _buyItemmallResultCallBack(result, statusCode, buyItemmallData);
        }
    }
}

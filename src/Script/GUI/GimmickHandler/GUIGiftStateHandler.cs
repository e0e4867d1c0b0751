/*
 * Drives the gift screen: a 14-day calendar of daily login gifts, in a free and a paid variant,
 * plus switching to the level and VIP gift groups. init parses the period start date and requests
 * both gift lists. Online, the results come back through events that enterState subscribes and
 * leaveState removes; offline, loaders call the result methods directly. changeMode points
 * _displayDayLoginGiftList at one list, and onDummyDrawComponent draws the grid from it each GUI
 * pass and handles cell clicks. Claim buttons send a request for the next unclaimed day, and
 * result handlers show popups; Update resends failed paid-order validations after a delay.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class GUIGiftStateHandler : GUIStateHandler, PopupHandler
{
	/// <summary>
	/// One calendar cell. getGiftListResult copies _qty into at most one of the resource fields, or
	/// builds _itemCharSupporterInfo for item, char and supporter gifts. The draw and popup code
	/// pick what to show by testing these fields in a fixed order.
	/// </summary>
	public class ListItemCharSupporterResourceInfo
	{
		public int _day;

		public int _fame;

		public int _exp;

		public int _goldcoin;

		public int _cash;

		public int _qty;

		public ItemCharSupporterInfo _itemCharSupporterInfo;
	}

	public enum Mode
	{
		DAY_LOGIN_GIFT,
		PAY_DAY_LOGIN_GIFT,
		LEVEL_GIFT,
		GOLD_GIFT,
		VIP_GIFT
	}

	/// <summary>
	/// Gold coins that getPayDayLoginGift requires online before sending a paid claim; the "price"
	/// component also draws this value as the label.
	/// </summary>
	public const int PAY_GOLDCOIN = 15;

	private DateTime _startDate;

	/// <summary>
	/// Set to the start plus 13 days, so the start is day 1 and the end is day 14, matching the 2×7
	/// grid.
	/// </summary>
	private DateTime _endDate;

	private string _formatedDayLoginDate;

	/// <summary>
	/// One-based day of the highlighted cell. changeMode sets it to the claimed count plus the
	/// can-claim flag: with 3 claimed and flag 1 it selects day 4, and with flag 0 it stays on day
	/// 3.
	/// </summary>
	private int _selectDay;

	/// <summary>
	/// Holds a reference to _dayLoginGiftList or _payDayLoginGiftList, not a copy. Because
	/// getGiftListResult refills those lists in place, results that arrive after changeMode still
	/// show here.
	/// </summary>
	private List<ListItemCharSupporterResourceInfo> _displayDayLoginGiftList;

	private List<ListItemCharSupporterResourceInfo> _dayLoginGiftList;

	private List<ListItemCharSupporterResourceInfo> _payDayLoginGiftList;

	private GuiTextureFont _guiTextureFont;

	private Mode _selectedMode;

	private ItemMallManager _itemmallManager;

	/// <summary>
	/// True while the "waitPurchasing" popup is shown, so Update adds it once when waiting starts
	/// and removes it once when waiting ends.
	/// </summary>
	private bool _purchasing;

	/// <summary>
	/// Order guid waiting for a delayed validation resend. Update sends it once _retryValidateTime
	/// has passed, then clears it.
	/// </summary>
	private string _retryValidateOrderGuid;

	/// <summary>
	/// Counts resends for the current order. With MAX_VALIDATE_COUNT 2, a first failure schedules
	/// resend 1 and a second failure schedules resend 2. A third failure gives up, so at most three
	/// validation requests go out.
	/// </summary>
	private int _validateCount;

	private int MAX_VALIDATE_COUNT = 2;

	private float RETRY_VALIDATE_DELAY_TIME = 5f;

	private float _retryValidateTime;

	private GUIMain.GUIComponentGroup _giftOptionBtnGroup;

	private GUIMain.GUIComponent _radLogin;

	private GUIMain.GUIComponent _radCharge;

	private GUIMain.GUIComponentGroup _giftA;

	private GUIMain.GUIComponentGroup _giftLogin;

	private GUIMain.GUIComponentGroup _giftLevel;

	private GUIMain.GUIComponentGroup _giftLevelScroll;

	private GUIMain.GUIComponentGroup _giftVIP;

	private GUIMain.GUIComponentGroup _charCashGold;

	public override void init()
	{
		_itemmallManager = ItemMallManager.Instance;
		_dayLoginGiftList = new List<ListItemCharSupporterResourceInfo>();
		_payDayLoginGiftList = new List<ListItemCharSupporterResourceInfo>();
		// Offline, the stored start date is reset before it is read, so the dates below come from
		// the fresh value.
		if (!GameConfig.OnlineMode)
		{
			OfflineManager.Instance.resetDayLoginStartDate();
		}
		// Convert.ToDateTime parses with the current culture and throws FormatException if the
		// stored string cannot be parsed.
		_startDate = Convert.ToDateTime(Inventory.mainInstance.dayLoginStartDate);
		_endDate = _startDate.AddDays(13.0);
		// DayOfWeek runs from 0 for Sunday to 6 for Saturday, so the weekday names are read from
		// seven consecutive text entries starting at index 60.
		_formatedDayLoginDate = string.Format(TextResLang.get(GameConfig.TextResGroupEnum.Extra, 58), _startDate.ToString("yyyy-MM-dd"), TextResLang.get(GameConfig.TextResGroupEnum.Extra, 60 + (int)_startDate.DayOfWeek), _endDate.ToString("yyyy-MM-dd"), TextResLang.get(GameConfig.TextResGroupEnum.Extra, 60 + (int)_endDate.DayOfWeek));
		_guiTextureFont = GUIMainEventHandler.Instance.getGUITextureFont("fontCardNum");
		_selectedMode = Mode.DAY_LOGIN_GIFT;
		if (GameConfig.OnlineMode)
		{
			getDayLoginGiftList();
		}
		// The paid list is requested in both modes. The free list is only requested online.
		getPayDayLoginGiftList();
		_giftOptionBtnGroup = GUIMain.Instance.getGUIComponentGroup("giftOptionBtn");
		_radLogin = GUIMain.Instance.getGUIComponent(_giftOptionBtnGroup, "radLogin");
		_radCharge = GUIMain.Instance.getGUIComponent(_giftOptionBtnGroup, "radCharge");
		_giftA = GUIMain.Instance.getGUIComponentGroup("giftA");
		_giftLogin = GUIMain.Instance.getGUIComponentGroup("giftLogin");
		_giftLevel = GUIMain.Instance.getGUIComponentGroup("giftLevel");
		_giftLevelScroll = GUIMain.Instance.getGUIComponentGroup("giftLevelScroll");
		_giftVIP = GUIMain.Instance.getGUIComponentGroup("giftVIP");
		if (!GameConfig.OnlineMode)
		{
			// enterState maps index 1 to the paid-login option, 2 to level and 4 to VIP. Offline,
			// these three buttons are laid out 195 px apart, starting at x 0.
			_giftOptionBtnGroup._guiComponentList[4]._rect.x = 0f;
			_giftOptionBtnGroup._guiComponentList[1]._rect.x = 195f;
			_giftOptionBtnGroup._guiComponentList[2]._rect.x = 390f;
		}
		_charCashGold = GUIMain.Instance.getGUIComponentGroup("charCashGold");
	}

	public override string getName()
	{
		return "Gift";
	}

	/// <summary>
	/// Subscribes the result callbacks when flag is true and removes them when it is false.
	/// enterState and leaveState call it in pairs, so server results reach this handler only while
	/// the state is active. Offline it returns at once, because the offline loaders call back
	/// directly. The GameConnectionEvent.Instance events are skipped when there is no instance.
	/// </summary>
	private void setGameConnectionEventHandler(bool flag)
	{
		if (!GameConfig.OnlineMode)
		{
			return;
		}
		if (flag)
		{
			GameConnection.getDayLoginGiftListEvent += getDayLoginGiftListResult;
			GameConnection.getPayDayLoginGiftListEvent += getPayDayLoginGiftListResult;
			GameConnection.order360PayDayLoginGiftEvent += order360PayDayLoginGiftResult;
			if (GameConnectionEvent.Instance != null)
			{
				GameConnectionEvent.Instance.getDayLoginGiftEvent += getDayLoginGiftResult;
				GameConnectionEvent.Instance.getPayDayLoginGiftEvent += getPayDayLoginGiftResult;
				GameConnectionEvent.Instance.validatePayDayLoginGiftEvent += validate36OrderProductResult;
			}
			ItemMallManager.requestOrderProductEvent += requestOrderProduct;
			ItemMallManager.requestValidateOrderProductEvent += requestValidateOrderProduct;
			return;
		}
		GameConnection.getDayLoginGiftListEvent -= getDayLoginGiftListResult;
		GameConnection.getPayDayLoginGiftListEvent -= getPayDayLoginGiftListResult;
		GameConnection.order360PayDayLoginGiftEvent -= order360PayDayLoginGiftResult;
		if (GameConnectionEvent.Instance != null)
		{
			GameConnectionEvent.Instance.getDayLoginGiftEvent -= getDayLoginGiftResult;
			GameConnectionEvent.Instance.getPayDayLoginGiftEvent -= getPayDayLoginGiftResult;
			GameConnectionEvent.Instance.validatePayDayLoginGiftEvent -= validate36OrderProductResult;
		}
		ItemMallManager.requestOrderProductEvent -= requestOrderProduct;
		ItemMallManager.requestValidateOrderProductEvent -= requestValidateOrderProduct;
	}

	/// <summary>
	/// A non-null param is cast to EnterStateStringParam, so any other parameter type throws
	/// InvalidCastException. An unrecognised string keeps the previous _selectedMode. changeMode
	/// always runs at the end, so visibility and the displayed list are refreshed even when param
	/// is null.
	/// </summary>
	public override void enterState(GUIStateHandler.EnterStateParam param)
	{
		setGameConnectionEventHandler(flag: true);
		if (param != null)
		{
			GUIStateHandler.EnterStateStringParam enterStateStringParam = (GUIStateHandler.EnterStateStringParam)param;
			if (enterStateStringParam._stringParam == "DayLogin" || enterStateStringParam._stringParam == "PayDayLogin")
			{
				// Exactly one of the two radio components stays visible: radLogin for "DayLogin",
				// radCharge for "PayDayLogin".
				_radLogin._visible = enterStateStringParam._stringParam == "DayLogin";
				_radCharge._visible = enterStateStringParam._stringParam == "PayDayLogin";
				_selectedMode = ((!_radLogin._visible) ? Mode.PAY_DAY_LOGIN_GIFT : Mode.DAY_LOGIN_GIFT);
				_giftOptionBtnGroup._selectedComponentIndex = ((!_radLogin._visible) ? 1 : 0);
			}
			else if (enterStateStringParam._stringParam == "LevelGift")
			{
				_radLogin._visible = false;
				_radCharge._visible = true;
				_selectedMode = Mode.LEVEL_GIFT;
				_giftOptionBtnGroup._selectedComponentIndex = 2;
			}
			else if (enterStateStringParam._stringParam == "VIPGift")
			{
				_radLogin._visible = false;
				_radCharge._visible = true;
				_selectedMode = Mode.VIP_GIFT;
				_giftOptionBtnGroup._selectedComponentIndex = 4;
			}
		}
		changeMode(_selectedMode);
	}

	public override void leaveState()
	{
		setGameConnectionEventHandler(flag: false);
	}

	/// <summary>
	/// Only an OK press on the "chargeGoldcoin" popup acts: it switches to the shop state and
	/// passes "chargeGoldcoin" as the entry string. Every popup id returns true.
	/// </summary>
	public bool onPopupButtonPressed(string popupId, PopupButtonType buttonType)
	{
		switch (popupId)
		{
		case "chargeGoldcoin":
			if (buttonType == PopupButtonType.OK)
			{
				GUIStateHandler param = attachComponentTo<GUIShangChengStateHandler>(base.gameObject);
				GUIStateHandler.EnterStateStringParam enterStateStringParam = new GUIStateHandler.EnterStateStringParam();
				enterStateStringParam._stringParam = "chargeGoldcoin";
				GUIMainEventHandler.Instance.updateState(param, enterStateStringParam);
			}
			return true;
		}
		return true;
	}

	/// <summary>
	/// Returns true when the press was handled and false otherwise. Both claim buttons go through
	/// getGift, which chooses the free or paid request from _selectedMode.
	/// </summary>
	public override bool onButtonPressed(GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component)
	{
		string groupName = componentGroup._groupName;
		string name = component._name;
		if (groupName == "giftOptionBtn")
		{
			if (name == "radLogin")
			{
				changeMode(Mode.DAY_LOGIN_GIFT);
				return true;
			}
			if (name == "radCharge")
			{
				changeMode(Mode.PAY_DAY_LOGIN_GIFT);
				return true;
			}
			if (name == "radLevel")
			{
				changeMode(Mode.LEVEL_GIFT);
				return true;
			}
			if (name == "radVIP")
			{
				changeMode(Mode.VIP_GIFT);
				return true;
			}
		}
		else if (groupName == "giftLogin")
		{
			if (name == "btnBack")
			{
				GUIStateHandler param = attachComponentTo<GUIMainStateHandler>(base.gameObject);
				GUIMainEventHandler.Instance.updateState(param, null);
				return true;
			}
			if (name == "btnGetGift" || name == "btnPayGift")
			{
				getGift();
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Runs for each dummy component in every GUI pass. Because this is immediate-mode GUI, drawing
	/// and click handling happen together here. Returning true means the component was handled, so
	/// in GOLD_GIFT and LEVEL_GIFT modes all giftLogin components are suppressed.
	/// </summary>
	public override bool onDummyDrawComponent(GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component)
	{
		string groupName = componentGroup._groupName;
		string name = component._name;
		Rect rect = component._rect;
		if (groupName == "giftLogin")
		{
			if (_selectedMode == Mode.GOLD_GIFT || _selectedMode == Mode.LEVEL_GIFT)
			{
				return true;
			}
			if (name == "startDate")
			{
				GUI.Label(rect, _formatedDayLoginDate, GUIMain._middleCenterLabel);
				return true;
			}
			if (name == "day")
			{
				Rect tempRect = rect;
				// The grid is 2 rows by 7 columns, spaced 106 px across and 140 px down. The day
				// is i*7 + j + 1, so row 0 holds days 1 to 7 and row 1 holds days 8 to 14; for
				// example, i=1 and j=2 gives day 10.
				for (int i = 0; i < 2; i++)
				{
					for (int j = 0; j < 7; j++)
					{
						GUI.Label(tempRect, string.Format(TextResLang.get(GameConfig.TextResGroupEnum.Extra, 59), i * 7 + (j + 1)), GUIMain._middleCenterLabel);
						tempRect.x += 106f;
					}
					tempRect.x = rect.x;
					tempRect.y += 140f;
				}
				return true;
			}
			if (name == "icon")
			{
				Rect tempRect = rect;
				for (int i = 0; i < 2; i++)
				{
					for (int j = 0; j < 7; j++)
					{
						int day = i * 7 + (j + 1);
						// The first click on a cell selects it. A second click on the selected
						// cell opens the card popup, but only for item, char or supporter gifts.
						// The Count >= day check keeps the index day-1 inside the list.
						if (GUIMain.Instance.drawDummyButton(tempRect))
						{
							if (_selectDay == day)
							{
								if (_displayDayLoginGiftList.Count >= day && _displayDayLoginGiftList[day - 1]._itemCharSupporterInfo != null)
								{
									GUIPopupCardStateHandler.Instance.display(_displayDayLoginGiftList[day - 1]._itemCharSupporterInfo, false);
								}
							}
							else
							{
								_selectDay = day;
							}
						}
						GUI.DrawTexture(tempRect, component._texture2DList[0]);
						if (_displayDayLoginGiftList.Count >= day)
						{
							// Content is drawn inside a GUI group, so the coordinates below are
							// relative to the cell. The icon sits at (2,2) with size 62×62.
							GUI.BeginGroup(tempRect);
							Rect tempRect1 = tempRect;
							tempRect1.x = 2f;
							tempRect1.y = 2f;
							tempRect1.width = 62f;
							tempRect1.height = 62f;
							ListItemCharSupporterResourceInfo listItemCharSupporterResourceInfo = _displayDayLoginGiftList[day - 1];
							if (listItemCharSupporterResourceInfo._itemCharSupporterInfo != null)
							{
								GUI.DrawTexture(tempRect1, listItemCharSupporterResourceInfo._itemCharSupporterInfo.getDisplayIcon());
								Rect rareRect = tempRect1;
								if (listItemCharSupporterResourceInfo._itemCharSupporterInfo.canDisplayQuality())
								{
									rareRect.x = 0f;
									rareRect.y = 47f;
									rareRect.width = 27f;
									rareRect.height = 24f;
									// Draws quality+1 marks, each 11 px to the right of the last:
									// quality 2 puts marks at x 0, 11 and 22.
									for (int m = 0; m <= listItemCharSupporterResourceInfo._itemCharSupporterInfo.getQuality(); m++)
									{
										rareRect.x = m * 11;
										GUI.DrawTexture(rareRect, component._texture2DList[6]);
									}
								}
								if (listItemCharSupporterResourceInfo._itemCharSupporterInfo.canDisplayRare())
								{
									rareRect.x = 25f;
									rareRect.y = 0f;
									rareRect.width = 48f;
									rareRect.height = 28f;
									int rare = listItemCharSupporterResourceInfo._itemCharSupporterInfo.getRare();
									// Rarity badges start at texture 7, so rare 0 uses texture 7,
									// rare 1 uses texture 8, and so on.
									GUI.DrawTexture(rareRect, component._texture2DList[7 + rare]);
								}
							}
							else if (listItemCharSupporterResourceInfo._cash > 0)
							{
								tempRect1.x = 22f;
								tempRect1.y = 14f;
								tempRect1.width = 24f;
								tempRect1.height = 24f;
								GUI.DrawTexture(tempRect1, component._texture2DList[3]);
							}
							else if (listItemCharSupporterResourceInfo._fame > 0)
							{
								tempRect1.x = 8f;
								tempRect1.y = 11f;
								tempRect1.width = 52f;
								tempRect1.height = 30f;
								GUI.DrawTexture(tempRect1, component._texture2DList[5]);
							}
							else if (listItemCharSupporterResourceInfo._goldcoin > 0)
							{
								tempRect1.x = 19f;
								tempRect1.y = 15f;
								tempRect1.width = 31f;
								tempRect1.height = 22f;
								GUI.DrawTexture(tempRect1, component._texture2DList[2]);
							}
							else if (listItemCharSupporterResourceInfo._exp > 0)
							{
								tempRect1.x = 8f;
								tempRect1.y = 11f;
								tempRect1.width = 52f;
								tempRect1.height = 35f;
								GUI.DrawTexture(tempRect1, component._texture2DList[4]);
							}
							// A quantity of 1 is not drawn; only larger amounts get a number.
							if (listItemCharSupporterResourceInfo._qty > 1)
							{
								tempRect1.x = 0f;
								tempRect1.y = 44f;
								tempRect1.width = 65f;
								tempRect1.height = 26f;
								_guiTextureFont.drawString(tempRect1, listItemCharSupporterResourceInfo._qty.ToString(), 1f, 1f, TextAnchor.MiddleCenter);
							}
							GUI.EndGroup();
						}
						// The selection overlay is drawn after the content so it sits on top.
						if (day == _selectDay)
						{
							GUI.DrawTexture(tempRect, component._texture2DList[1]);
						}
						tempRect.x += 106f;
					}
					tempRect.x = rect.x;
					tempRect.y += 140f;
				}
				return true;
			}
			if (name == "arrow")
			{
				// There are six arrows per row, one between each pair of neighbouring cells, so
				// days 7 and 14 get none. Arrows are drawn while day < claimed + flag, and drawing
				// stops at the first day that fails: with 3 claimed and flag 1, days 1 to 3 get
				// arrows. In any other mode the condition is false, so nothing is drawn.
				Rect tempRect = rect;
				bool done = false;
				for (int i = 0; i < 2; i++)
				{
					for (int j = 0; j < 6; j++)
					{
						int day = i * 7 + (j + 1);
						if ((_selectedMode == Mode.DAY_LOGIN_GIFT && day < Inventory.mainInstance.gotDayLoginGiftCount + Inventory.mainInstance.canGotDayLoginGiftFlag) || (_selectedMode == Mode.PAY_DAY_LOGIN_GIFT && day < Inventory.mainInstance.gotPayDayLoginGiftCount + Inventory.mainInstance.canGotPayDayLoginGiftFlag))
						{
							GUI.DrawTexture(tempRect, component._texture2DList[1]);
						}
						else
						{
							done = true;
							break;
						}
						tempRect.x += 106f;
					}
					if (done)
					{
						break;
					}
					tempRect.x = rect.x;
					tempRect.y += 140f;
				}
				return true;
			}
			if (name == "tick")
			{
				// Ticks days 1 up to the claimed count of the current mode, stopping at the first
				// unclaimed day.
				Rect tempRect = rect;
				bool done = false;
				for (int i = 0; i < 2; i++)
				{
					for (int j = 0; j < 7; j++)
					{
						int day = i * 7 + (j + 1);
						if ((_selectedMode == Mode.DAY_LOGIN_GIFT && day <= Inventory.mainInstance.gotDayLoginGiftCount) || (_selectedMode == Mode.PAY_DAY_LOGIN_GIFT && day <= Inventory.mainInstance.gotPayDayLoginGiftCount))
						{
							GUI.DrawTexture(tempRect, component._texture2DList[1]);
						}
						else
						{
							done = true;
							break;
						}
						tempRect.x += 106f;
					}
					if (done)
					{
						break;
					}
					tempRect.x = rect.x;
					tempRect.y += 140f;
				}
				return true;
			}
			if (name == "gotGift")
			{
				// Shows the claimed stamp when the selected day has already been claimed.
				if ((_selectedMode == Mode.DAY_LOGIN_GIFT && _selectDay <= Inventory.mainInstance.gotDayLoginGiftCount) || (_selectedMode == Mode.PAY_DAY_LOGIN_GIFT && _selectDay <= Inventory.mainInstance.gotPayDayLoginGiftCount))
				{
					GUI.DrawTexture(rect, component._texture2DList[0]);
				}
				return true;
			}
			if (name == "btnGetGift")
			{
				// The button is drawn, and so can only be pressed, when the selected day is the
				// next unclaimed day and the can-claim flag is positive. For example, with 3
				// claimed and flag 1, it appears only with day 4 selected.
				if (_selectedMode == Mode.DAY_LOGIN_GIFT && _selectDay == Inventory.mainInstance.gotDayLoginGiftCount + 1 && Inventory.mainInstance.canGotDayLoginGiftFlag > 0)
				{
					GUIMain.Instance.drawNormalButton(componentGroup, listItemIndex, component);
				}
				return true;
			}
			if (name == "btnPayGift")
			{
				if (_selectedMode == Mode.PAY_DAY_LOGIN_GIFT && _selectDay == Inventory.mainInstance.gotPayDayLoginGiftCount + 1 && Inventory.mainInstance.canGotPayDayLoginGiftFlag > 0)
				{
					GUIMain.Instance.drawNormalButton(componentGroup, listItemIndex, component);
				}
				return true;
			}
			if (name == "price")
			{
				// Drawn only online, where the coin check in getPayDayLoginGift applies. The label
				// is placed 35 px right of the background; the icon then moves back 20 px, drops
				// 25 px, and takes its texture's size.
				if (_selectedMode == Mode.PAY_DAY_LOGIN_GIFT && GameConfig.OnlineMode)
				{
					GUIMain.Instance.drawScaleTexture(rect, component._texture2DList[1]);
					rect.x += 5f;
					rect.x += 30f;
					GUI.Label(rect, PAY_GOLDCOIN.ToString(), GUIMain._middleCenterLabel);
					rect.x -= 20f;
					rect.y += 25f;
					rect.width = component._texture2DList[3].width;
					rect.height = component._texture2DList[3].height;
					GUI.DrawTexture(rect, component._texture2DList[3]);
				}
				return true;
			}
		}
		else if (groupName == "shangChengLogMsg")
		{
			// In paid mode, ItemMallManager draws its own content into this background. The group
			// returns true whether or not it draws.
			if (name == "bg" && _selectedMode == Mode.PAY_DAY_LOGIN_GIFT && _itemmallManager != null)
			{
				Texture2D bGTexture = component._texture2DList[1];
				_itemmallManager.DrawGUI(rect, bGTexture);
			}
			return true;
		}
		return false;
	}

	/// <summary>
	/// Online, the result arrives through GameConnection.getDayLoginGiftListEvent, which only
	/// reaches this class while enterState's subscription is in place. Offline, the loader is given
	/// the result method directly.
	/// </summary>
	private void getDayLoginGiftList()
	{
		if (GameConfig.OnlineMode)
		{
			GameGetDayLoginGiftListCmd cmd = new GameGetDayLoginGiftListCmd();
			GameConnectionEvent.Instance.excuteCmd(cmd);
		}
		else
		{
			OfflineManager.Instance.ResourceLoader.getDayLoginGiftList(getDayLoginGiftListResult);
		}
	}

	private void getPayDayLoginGiftList()
	{
		if (GameConfig.OnlineMode)
		{
			GameGetPayDayLoginGiftListCmd cmd = new GameGetPayDayLoginGiftListCmd();
			GameConnectionEvent.Instance.excuteCmd(cmd);
		}
		else
		{
			OfflineManager.Instance.ResourceLoader.getPayDayLoginGiftList(getPayDayLoginGiftListResult);
		}
	}

	/// <summary>
	/// Only the two login modes claim anything; every other mode does nothing.
	/// </summary>
	private void getGift()
	{
		switch (_selectedMode)
		{
		case Mode.DAY_LOGIN_GIFT:
			getDayLoginGift();
			break;
		case Mode.PAY_DAY_LOGIN_GIFT:
			getPayDayLoginGift();
			break;
		}
	}

	/// <summary>
	/// Always asks for the claimed count + 1, not _selectDay. The button is only drawn when the two
	/// match, so this is the day the user selected.
	/// </summary>
	private void getDayLoginGift()
	{
		if (GameConfig.OnlineMode)
		{
			GameGetDayLoginGiftCmd cmd = new GameGetDayLoginGiftCmd();
			cmd._day = Inventory.mainInstance.gotDayLoginGiftCount + 1;
			GameConnectionEvent.Instance.excuteCmd(cmd);
		}
		else
		{
			OfflineManager.Instance.getDayLoginGift(Inventory.mainInstance.gotDayLoginGiftCount + 1, _dayLoginGiftList, getDayLoginGiftResult);
		}
	}

	private void getPayDayLoginGift()
	{
		// Online, when gold coins are below PAY_GOLDCOIN, an OK/CANCEL popup offers to charge
		// coins and no claim is sent. Offline skips this check.
		if (GameConfig.OnlineMode && Inventory.mainInstance.goldcoin < PAY_GOLDCOIN)
		{
			PopupInfo popupInfo = PopupInfo.Create(this, "chargeGoldcoin", TextResLang.get(GameConfig.TextResGroupEnum.Popup, 44), PopupType.MANUAL_CANCEL, PopupButtonType.OK, PopupButtonType.CANCEL);
			GUIPopupStateHandler.Instance.addPopup(popupInfo);
			return;
		}
		if (GameConfig.OnlineMode)
		{
			GameGetPayDayLoginGiftCmd cmd = new GameGetPayDayLoginGiftCmd();
			cmd._day = Inventory.mainInstance.gotPayDayLoginGiftCount + 1;
			GameConnectionEvent.Instance.excuteCmd(cmd);
		}
		else
		{
			OfflineManager.Instance.getPayDayLoginGift(Inventory.mainInstance.gotPayDayLoginGiftCount + 1, _payDayLoginGiftList, getPayDayLoginGiftResult);
		}
	}

	/// <summary>
	/// Registers the paid product once in ItemMallManager's three parallel lists (title,
	/// identifier, consumable false). The Contains check keeps the lists from getting duplicates
	/// and keeps them aligned by index. It then starts the purchase.
	/// </summary>
	private void order360PayDayLoginGift()
	{
		if (!ItemMallManager.requestProductIdentifiers.Contains(Inventory.mainInstance.payDayLoginGiftProductIdentifier))
		{
			ItemMallManager.requestProductTitle.Add("paydaylogin");
			ItemMallManager.requestProductIdentifiers.Add(Inventory.mainInstance.payDayLoginGiftProductIdentifier);
			ItemMallManager.requestProductIsConsumable.Add(item: false);
		}
		_itemmallManager.MsgRequestPurchase(Inventory.mainInstance.payDayLoginGiftProductIdentifier);
	}

	/// <summary>
	/// Clears the list first, so a failed result leaves it empty and repeated results do not pile
	/// up. It refills the same list object that _displayDayLoginGiftList may reference. Entries
	/// whose info id is not found are skipped by continue. An unrecognised resource type adds a
	/// cell with only _day and _qty.
	/// </summary>
	private void getGiftListResult(bool result, GameDayLoginGiftListData dayLoginGiftListData, List<ListItemCharSupporterResourceInfo> list)
	{
		// The draw and popup code look up a day at list position day-1, so they rely on entries
		// arriving in day order.
		list.Clear();
		if (!result)
		{
			return;
		}
		foreach (GameDayLoginGiftListData.Data data in dayLoginGiftListData._dataList)
		{
			ListItemCharSupporterResourceInfo listItemCharSupporterResourceInfo = new ListItemCharSupporterResourceInfo();
			listItemCharSupporterResourceInfo._day = data._day;
			listItemCharSupporterResourceInfo._qty = data._qty;
			if (data._resourceType == "cash")
			{
				listItemCharSupporterResourceInfo._cash = data._qty;
			}
			else if (data._resourceType == "fame")
			{
				listItemCharSupporterResourceInfo._fame = data._qty;
			}
			else if (data._resourceType == "goldcoin")
			{
				listItemCharSupporterResourceInfo._goldcoin = data._qty;
			}
			else if (data._resourceType == "exp")
			{
				listItemCharSupporterResourceInfo._exp = data._qty;
			}
			else if (data._resourceType == "item")
			{
				InvItemInfo itemInfo = Inventory.mainInstance.invItemInfoRes.getItemInfo(data._itemOrCharInfoId);
				if (itemInfo == null)
				{
					continue;
				}
				InvItemData data2 = InvItemData.createItemData(itemInfo, data._qty, data._quality);
				listItemCharSupporterResourceInfo._itemCharSupporterInfo = new ItemCharSupporterInfo();
				listItemCharSupporterResourceInfo._itemCharSupporterInfo.ItemData = data2;
			}
			else if (data._resourceType == "char")
			{
				CharInfo charInfo = Inventory.mainInstance.charInfoRes.getCharInfo(data._itemOrCharInfoId);
				if (charInfo == null)
				{
					continue;
				}
				CharAttrib charAttrib = CharAttrib.createCharAttrib(charInfo, data._quality);
				listItemCharSupporterResourceInfo._itemCharSupporterInfo = new ItemCharSupporterInfo();
				listItemCharSupporterResourceInfo._itemCharSupporterInfo.CharAttrib = charAttrib;
			}
			else if (data._resourceType == "supporter")
			{
				SupporterInfo supporterInfo = Inventory.mainInstance.supporterInfoRes.getSupporterInfo(data._itemOrCharInfoId);
				if (supporterInfo == null)
				{
					continue;
				}
				SupporterAttrib supporterAttrib = SupporterAttrib.createSupporterAttrib(supporterInfo, data._quality);
				listItemCharSupporterResourceInfo._itemCharSupporterInfo = new ItemCharSupporterInfo();
				listItemCharSupporterResourceInfo._itemCharSupporterInfo.SupporterAttrib = supporterAttrib;
			}
			list.Add(listItemCharSupporterResourceInfo);
		}
	}

	private void getDayLoginGiftListResult(bool result, GameDayLoginGiftListData dayLoginGiftListData)
	{
		getGiftListResult(result, dayLoginGiftListData, _dayLoginGiftList);
	}

	private void getPayDayLoginGiftListResult(bool result, GameDayLoginGiftListData dayLoginGiftListData)
	{
		getGiftListResult(result, dayLoginGiftListData, _payDayLoginGiftList);
	}

	/// <summary>
	/// Used for both free and paid claims. On failure, status "-5" and "-6" pick their own popup
	/// text, and any other code uses the default text.
	/// </summary>
	private void getDayLoginGiftResult(bool result, string statusCode, GameDayLoginGiftData dayLoginGiftData)
	{
		if (result)
		{
			getGiftResult(result, dayLoginGiftData);
		}
		else
		{
			int stvid = 108;
			if (statusCode == "-5")
			{
				stvid = 119;
			}
			else if (statusCode == "-6")
			{
				stvid = 61;
			}
			PopupInfo popupInfo = PopupInfo.Create(null, "error", TextResLang.get(GameConfig.TextResGroupEnum.Popup, stvid), PopupType.AUTO_DISMISS);
			GUIPopupStateHandler.Instance.addPopup(popupInfo);
		}
	}

	private void getPayDayLoginGiftResult(bool result, string statusCode, GameDayLoginGiftData dayLoginGiftData)
	{
		getDayLoginGiftResult(result, statusCode, dayLoginGiftData);
	}

	/// <summary>
	/// Forwards the result to ItemMallManager first. An error popup appears only when the order
	/// failed and a status code was given; "-5" has its own text.
	/// </summary>
	private void order360PayDayLoginGiftResult(bool result, string statusCode, string payMethod, string productIdentifier, GameOrder360Data order360Data)
	{
		if (_itemmallManager != null)
		{
			_itemmallManager.order360ProductResult(result, payMethod, productIdentifier, order360Data);
		}
		if (!result && statusCode != null)
		{
			int stvid = 113;
			if (statusCode == "-5")
			{
				stvid = 120;
			}
			PopupInfo popupInfo = PopupInfo.Create(null, "error", TextResLang.get(GameConfig.TextResGroupEnum.Popup, stvid), PopupType.AUTO_DISMISS);
			GUIPopupStateHandler.Instance.addPopup(popupInfo);
		}
	}

	/// <summary>
	/// Builds the claim popup from the current mode's display list, so it names the gift of the day
	/// the server returned. When that day is beyond the list, only the generic line is shown. An
	/// unrecognised resource type gives an empty name.
	/// </summary>
	private void getGiftResult(bool result, GameDayLoginGiftData dayLoginGiftData)
	{
		PopupInfo popupInfo = null;
		if (result)
		{
			int day = dayLoginGiftData._data._day;
			if (_displayDayLoginGiftList.Count >= day)
			{
				string text = string.Empty;
				ListItemCharSupporterResourceInfo listItemCharSupporterResourceInfo = _displayDayLoginGiftList[day - 1];
				if (listItemCharSupporterResourceInfo._itemCharSupporterInfo != null)
				{
					text = listItemCharSupporterResourceInfo._itemCharSupporterInfo.getDisplayName(TextResLang.textResInstance);
				}
				else if (listItemCharSupporterResourceInfo._cash > 0)
				{
					text = TextResLang.get(GameConfig.TextResGroupEnum.Attribute, 8);
				}
				else if (listItemCharSupporterResourceInfo._fame > 0)
				{
					text = TextResLang.get(GameConfig.TextResGroupEnum.Attribute, 4);
				}
				else if (listItemCharSupporterResourceInfo._exp > 0)
				{
					text = TextResLang.get(GameConfig.TextResGroupEnum.Attribute, 7);
				}
				else if (listItemCharSupporterResourceInfo._goldcoin > 0)
				{
					text = TextResLang.get(GameConfig.TextResGroupEnum.Attribute, 9);
				}
				popupInfo = PopupInfo.Create(null, "dayLoginGift", TextResLang.get(GameConfig.TextResGroupEnum.Popup, 109) + "\n" + string.Format(TextResLang.get(GameConfig.TextResGroupEnum.Popup, 51), text, listItemCharSupporterResourceInfo._qty), PopupType.MANUAL_CANCEL);
			}
			else
			{
				popupInfo = PopupInfo.Create(null, "dayLoginGift", TextResLang.get(GameConfig.TextResGroupEnum.Popup, 109), PopupType.MANUAL_CANCEL);
			}
			GUIPopupStateHandler.Instance.addPopup(popupInfo);
		}
	}

	/// <summary>
	/// Every case sets all five groups, so no visibility is left over from the previous mode. The
	/// level and VIP cases reload their lists through sibling components found with GetComponent,
	/// which returns null when the component is absent. _selectedMode is stored last.
	/// </summary>
	private void changeMode(Mode mode)
	{
		_charCashGold._visible = false;
		switch (mode)
		{
		case Mode.DAY_LOGIN_GIFT:
			_giftA._visible = (_giftLogin._visible = true);
			_giftVIP._visible = (_giftLevel._visible = (_giftLevelScroll._visible = false));
			_displayDayLoginGiftList = _dayLoginGiftList;
			_selectDay = Inventory.mainInstance.gotDayLoginGiftCount + Inventory.mainInstance.canGotDayLoginGiftFlag;
			break;
		case Mode.PAY_DAY_LOGIN_GIFT:
			_giftA._visible = (_giftLogin._visible = true);
			_giftVIP._visible = (_giftLevel._visible = (_giftLevelScroll._visible = false));
			_displayDayLoginGiftList = _payDayLoginGiftList;
			_selectDay = Inventory.mainInstance.gotPayDayLoginGiftCount + Inventory.mainInstance.canGotPayDayLoginGiftFlag;
			break;
		case Mode.GOLD_GIFT:
			_giftVIP._visible = (_giftA._visible = (_giftLogin._visible = false));
			_giftLevel._visible = (_giftLevelScroll._visible = true);
			break;
		case Mode.LEVEL_GIFT:
			GUIMainEventHandler.Instance.GetComponent<GUILevelGiftStateHandler>().loadGiftListResult();
			_giftVIP._visible = (_giftA._visible = (_giftLogin._visible = false));
			_giftLevel._visible = (_giftLevelScroll._visible = true);
			break;
		case Mode.VIP_GIFT:
			GUIMainEventHandler.Instance.GetComponent<GUIVIPGiftStateHandler>().loadGiftListResult();
			_giftA._visible = (_giftLogin._visible = false);
			_giftLevelScroll._visible = false;
			_giftVIP._visible = (_giftLevel._visible = true);
			break;
		}
		_selectedMode = mode;
	}

	/// <summary>
	/// Only the "360Pay" pay method is handled here; other methods are ignored. extraFlag is sent
	/// as the author code, and the day is the next unclaimed paid day.
	/// </summary>
	private void requestOrderProduct(string payMethod, string productIdentifier, string extraFlag)
	{
		if (payMethod == "360Pay")
		{
			GameOrder360PayDayLoginGiftCmd gameOrder360PayDayLoginGiftCmd = new GameOrder360PayDayLoginGiftCmd();
			gameOrder360PayDayLoginGiftCmd._authorCode = extraFlag;
			gameOrder360PayDayLoginGiftCmd._payMethod = payMethod;
			gameOrder360PayDayLoginGiftCmd._productIdentifier = productIdentifier;
			gameOrder360PayDayLoginGiftCmd._day = Inventory.mainInstance.gotPayDayLoginGiftCount + 1;
			GameConnectionEvent.Instance.excuteCmd(gameOrder360PayDayLoginGiftCmd);
		}
	}

	/// <summary>
	/// Called both by ItemMallManager's validation event and by Update for delayed resends.
	/// </summary>
	private void requestValidateOrderProduct(string orderGuid)
	{
		GameValidateOrder360PayDayLoginGiftCmd cmd = new GameValidateOrder360PayDayLoginGiftCmd
		{
			_orderGuid = orderGuid
		};
		GameConnectionEvent.Instance.excuteCmd(cmd);
	}

	/// <summary>
	/// On a failure with resends left, it only schedules a resend RETRY_VALIDATE_DELAY_TIME seconds
	/// later and returns. Otherwise it resets the resend state, reports the final result to
	/// ItemMallManager, and either shows the claim popup or shows a failure popup.
	/// </summary>
	public void validate36OrderProductResult(bool result, string orderGuid, GameDayLoginGiftData dayLoginGiftData)
	{
		if (!result && _validateCount < MAX_VALIDATE_COUNT)
		{
			_retryValidateOrderGuid = orderGuid;
			_retryValidateTime = Time.realtimeSinceStartup + RETRY_VALIDATE_DELAY_TIME;
			return;
		}
		_validateCount = 0;
		_retryValidateOrderGuid = null;
		if (_itemmallManager != null)
		{
			_itemmallManager.validateOrderProductResult(result, Inventory.mainInstance.payDayLoginGiftProductIdentifier);
		}
		if (result)
		{
			getGiftResult(result, dayLoginGiftData);
			return;
		}
		PopupInfo popupInfo = PopupInfo.Create(null, "validateOrderProduct", TextResLang.get(GameConfig.TextResGroupEnum.Popup, 74), PopupType.MANUAL_CANCEL);
		GUIPopupStateHandler.Instance.addPopup(popupInfo);
	}

	/// <summary>
	/// Unity per-frame callback. A scheduled resend fires once its time passes; the guid is cleared
	/// after sending, so each scheduled retry sends once. It also keeps the "waitPurchasing" popup
	/// in step with ItemMallManager.IsWaitingPurchase.
	/// </summary>
	private void Update()
	{
		if (!(_itemmallManager != null))
		{
			return;
		}
		if (_retryValidateOrderGuid != null && _retryValidateTime < Time.realtimeSinceStartup)
		{
			_validateCount++;
			_itemmallManager.LogMessage(TextResLang.get(GameConfig.TextResGroupEnum.LogMessage, 2));
			requestValidateOrderProduct(_retryValidateOrderGuid);
			_retryValidateOrderGuid = null;
		}
		if (_itemmallManager.IsWaitingPurchase())
		{
			if (!_purchasing)
			{
				PopupInfo popupInfo = PopupInfo.Create(null, "waitPurchasing", TextResLang.get(GameConfig.TextResGroupEnum.Popup, 58), PopupType.MANUAL_CANCEL);
				GUIPopupStateHandler.Instance.addPopup(popupInfo);
				_purchasing = true;
			}
		}
		else if (_purchasing)
		{
			_purchasing = false;
			GUIPopupStateHandler.Instance.removePopup("waitPurchasing");
		}
	}
}

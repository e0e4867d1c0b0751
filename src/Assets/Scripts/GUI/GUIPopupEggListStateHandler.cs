/*
 * display resets the result, records the start time, plays the start sound and opens the group.
 * buyItemmallResult arrives later with the result. Each draw pass cycles pool cards until
 * resultShown, then shows the result with its quantity, plays the stop sound once and reveals the
 * two buttons. Presses before that return false.
 */
using UnityEngine;
using System.Collections.Generic;

// The egg draw: the pool's cards roll in the non-freezable group "PopupEggList" until the bought card comes,
// which then stays with its quantity; btnDraw buys again, btnConfirm closes.
public class GUIPopupEggListStateHandler : GUIStateHandler
{
	public delegate void BuyItemmallDelegate(GUIShangChengStateHandler.ItemmallSlot itemmallSlot, bool ignorePopupStep, bool ignorePay = false);

	const float ROLL_TIME = 1f;

	static GUIPopupEggListStateHandler _instance;

	GUIShangChengStateHandler.ItemmallSlot _itemmallSlot;
	List<ItemCharSupporterInfo> _eggPoolList;
	BuyItemmallDelegate _buyItemmallDelegate;
	ItemCharSupporterInfo _result;
	int _resultQty;
	float _startTime;
	bool _stopSoundPlayed;

	public static GUIPopupEggListStateHandler Instance
	{
		get { return _instance; }
	}

	void Awake()
	{
		_instance = this;
	}

	void OnDestroy()
	{
		if (_instance == this)
		{
			_instance = null;
		}
	}

	public void display(GUIShangChengStateHandler.ItemmallSlot itemmallSlot, List<ItemCharSupporterInfo> eggPoolList, BuyItemmallDelegate buyItemmallDelegate)
	{
		if (eggPoolList == null || eggPoolList.Count == 0)
		{
			return;
		}
		_itemmallSlot = itemmallSlot;
		_eggPoolList = eggPoolList;
		_buyItemmallDelegate = buyItemmallDelegate;
		// The result and the stop-sound flag are reset so a previous draw's result is not shown.
		_result = null;
		_stopSoundPlayed = false;
		_startTime = Time.realtimeSinceStartup;
		playSound(GUIMainEventHandler.Instance._audioStartSlotMachine);
		GUIMain.Instance.setNonFreezableComponentGroup("PopupEggList");
	}

	public void buyItemmallResult(ItemCharSupporterInfo info, int qty)
	{
		// A result that arrives after the popup has closed is ignored.
		if (_eggPoolList == null)
		{
			return;
		}
		// A null result closes the popup without showing anything.
		if (info == null)
		{
			close();
			return;
		}
		_result = info;
		_resultQty = qty;
	}

	bool resultShown()
	{
		// Both conditions must hold. A result that comes at 0.3 s is shown at 1.0 s; one that
		// comes at 2.5 s is shown at once.
		return _result != null && Time.realtimeSinceStartup - _startTime >= ROLL_TIME;
	}

	void close()
	{
		_eggPoolList = null;
		GUIMain.Instance.setNonFreezableComponentGroup(string.Empty);
	}

	static void playSound(AudioClip clip)
	{
		AudioSource source = GUIMainEventHandler.Instance.audio;
		if (GameConfig.EnableSoundEffect && source != null && clip != null)
		{
			source.PlayOneShot(clip);
		}
	}

	public override bool onButtonPressed(GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component)
	{
		if (componentGroup._groupName != "popupEggList" || _eggPoolList == null || !resultShown())
		{
			return false;
		}
		if (component._name == "btnDraw")
		{
			// The popup closes before the delegate runs, so a new display from the repeat purchase
			// is not undone here.
			close();
			_buyItemmallDelegate(_itemmallSlot, false);
		}
		else if (component._name == "btnConfirm")
		{
			close();
		}
		return true;
	}

	public override bool onDummyDrawComponent(GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component)
	{
		if (componentGroup._groupName != "popupEggList" || component._name != "card" || _eggPoolList == null)
		{
			return false;
		}
		bool shown = resultShown();
		// The flag is reset in display, so the stop sound plays once per draw.
		if (shown && !_stopSoundPlayed)
		{
			_stopSoundPlayed = true;
			playSound(GUIMainEventHandler.Instance._audioStopSlotMachine);
		}
		// Button visibility is set again on every pass, so the buttons stay hidden while the cards
		// roll.
		GUIMain.Instance.getGUIComponent(componentGroup, "btnDraw")._visible = shown;
		GUIMain.Instance.getGUIComponent(componentGroup, "btnConfirm")._visible = shown;
		Rect rect = component._rect;
		// The card changes ten times a second. Example: 3 pool cards at 12.34 s gives 123 % 3 =
		// index 0.
		ItemCharSupporterInfo info = shown ? _result : _eggPoolList[(int)(Time.realtimeSinceStartup * 10) % _eggPoolList.Count];
		GUIMainEventHandler.Instance._carMenu.drawCard(new Vector2(rect.x, rect.y), info, true);
		if (shown)
		{
			rect.y = rect.yMax;
			rect.height = 40;
			// The 40-high label sits just under the component rect and shows the name, then "x"
			// and the quantity.
			GUI.Label(rect, info.getDisplayName(TextResLang.textResInstance) + " x" + _resultQty, GUIMain._popupTipLabel);
		}
		return true;
	}
}

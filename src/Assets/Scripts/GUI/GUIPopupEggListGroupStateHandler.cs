/*
 * display copies the results and opens the group. The list component draws them as a grid on each
 * pass, and btnDraw or btnConfirm closes the popup. btnDraw also calls the buy delegate again with
 * ignorePopupStep false, and ignorePay keeps its default.
 */
using UnityEngine;
using System.Collections.Generic;

// The results of a multiple egg draw, as a grid of icons and names in the non-freezable group "PopupEggListGroup".
public class GUIPopupEggListGroupStateHandler : GUIStateHandler
{
	const int ICONS_PER_LINE = 5;

	static GUIPopupEggListGroupStateHandler _instance;

	GUIShangChengStateHandler.ItemmallSlot _itemmallSlot;
	List<ItemCharSupporterInfo> _resultList;
	GUIPopupEggListStateHandler.BuyItemmallDelegate _buyItemmallDelegate;

	public static GUIPopupEggListGroupStateHandler Instance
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

	public void display(GUIShangChengStateHandler.ItemmallSlot itemmallSlot, List<ItemCharSupporterInfo> resultList, GUIPopupEggListStateHandler.BuyItemmallDelegate buyItemmallDelegate)
	{
		_itemmallSlot = itemmallSlot;
		// A copy, so later changes to the caller's list leave the grid unchanged.
		_resultList = new List<ItemCharSupporterInfo>(resultList);
		_buyItemmallDelegate = buyItemmallDelegate;
		GUIMain.Instance.setNonFreezableComponentGroup("PopupEggListGroup");
	}

	public override bool onButtonPressed(GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component)
	{
		// Once closed, _resultList is null, and every press here returns false.
		if (componentGroup._groupName != "popupEggListGroup" || _resultList == null)
		{
			return false;
		}
		if (component._name == "btnDraw" || component._name == "btnConfirm")
		{
			// Clearing and closing come before the delegate runs, so a new display started by the
			// repeat purchase is not undone here.
			_resultList = null;
			GUIMain.Instance.setNonFreezableComponentGroup(string.Empty);
			if (component._name == "btnDraw")
			{
				_buyItemmallDelegate(_itemmallSlot, false);
			}
		}
		return true;
	}

	public override bool onDummyDrawComponent(GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component)
	{
		if (componentGroup._groupName != "popupEggListGroup" || component._name != "list" || _resultList == null)
		{
			return false;
		}
		Rect rect = component._rect;
		// Example: a 500-wide rect gives cellWidth 100. Entry 7 lands in column 2, row 1, at
		// offset (200, 130), as a 90-by-90 icon with a 30-high name label just below it.
		float cellWidth = rect.width / ICONS_PER_LINE;
		for (int i = 0; i < _resultList.Count; ++i)
		{
			ItemCharSupporterInfo info = _resultList[i];
			if (info == null || info.isEmpty())
			{
				// Skipped entries keep their slot, so they leave a gap in the grid.
				continue;
			}
			Rect cell = new Rect(rect.x + (i % ICONS_PER_LINE) * cellWidth, rect.y + (i / ICONS_PER_LINE) * (cellWidth + 30), cellWidth - 10, cellWidth - 10);
			GUI.DrawTexture(cell, info.getDisplayIcon());
			cell.y = cell.yMax;
			cell.height = 30;
			GUI.Label(cell, info.getDisplayName(TextResLang.textResInstance), GUIMain._middleCenterLabel);
		}
		return true;
	}
}

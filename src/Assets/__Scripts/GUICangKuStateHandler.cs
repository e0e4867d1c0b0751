/*
 * Rebuilds the item list from the main inventory on init and on every entry, and draws it by hand
 * in onDummyDrawComponent, two items a row. GUIQiangFaStateHandler uses the same instance: it
 * reloads the list with equipmentOnly true and calls its drawing, so the listItemIndex of
 * btnQiangHua is an index into _itemList for both handlers.
 */
using UnityEngine;
using System.Collections.Generic;

// The storehouse: every item of the bag, two a row in the list group "cangKuScrollList" (icon, name, level,
// btnQiangHua, pressed with the item's index); btnQiangHua leads to the strengthening screen, which lists the
// equipment in the same list.
public class GUICangKuStateHandler : GUIStateHandler
{
	/// <summary>
	/// Horizontal offset, in pixels, of a row's second item from its first.
	/// </summary>
	public int _item2DeltaX = 462;

	GUIMain.GUIComponentGroup _scrollGroup;
	public List<ItemCharSupporterInfo> _itemList = new List<ItemCharSupporterInfo>();
	/// <summary>
	/// Item index the tutorial limits drawing to; -1 draws every item.
	/// </summary>
	int _tutorDrawListIndex = -1;

	public override string getName()
	{
		return "CangKu";
	}

	public override void init()
	{
		_scrollGroup = GUIMain.Instance.getGUIComponentGroup("cangKuScrollList");
		loadItemList(false);
	}

	public override void enterState(EnterStateParam param)
	{
		loadItemList(false);
		GUIMain.Instance.resetScrollPos(_scrollGroup);
	}

	public void loadItemList(bool equipmentOnly)
	{
		_itemList.Clear();
		foreach (InvItemData itemData in Inventory.mainInstance.invItemDataArray)
		{
			if (equipmentOnly && itemData.isQtyItem)
			{
				continue;
			}
			ItemCharSupporterInfo info = new ItemCharSupporterInfo();
			info.ItemData = itemData;
			_itemList.Add(info);
		}
		// Counts rows, not items: 5 items make (5 + 1) / 2 = 3 rows, and 0 items make 0.
		_scrollGroup._listItemDetail._curItemCount = (_itemList.Count + 1) / 2;
	}

	/// <summary>
	/// Index in _itemList of the first item with this id that is equipped, or -1;
	/// findTutorItemEquipedIndex below ignores whether it is worn.
	/// </summary>
	public int findItemEquipedIndex(int itemId)
	{
		for (int i = 0; i < _itemList.Count; ++i)
		{
			InvItemData itemData = _itemList[i].ItemData;
			if (itemData.itemInfo.itemId == itemId && Inventory.mainInstance.isItemEquiped(itemData))
			{
				return i;
			}
		}
		return -1;
	}

	public int findTutorItemEquipedIndex(int itemId)
	{
		for (int i = 0; i < _itemList.Count; ++i)
		{
			if (_itemList[i].ItemData.itemInfo.itemId == itemId)
			{
				return i;
			}
		}
		return -1;
	}

	public void scrollPos(int index)
	{
		GUIMain.Instance.resetScrollPos(_scrollGroup);
		// Rows are _nextItemDeltaY apart, so after the reset this moves the list up by index rows.
		GUIMain.Instance.onScroll(_scrollGroup, 0, -index * _scrollGroup._listItemDetail._nextItemDeltaY);
	}

	public void tutorDrawComponent(int tutorDrawListIndex)
	{
		_tutorDrawListIndex = tutorDrawListIndex;
	}

	public override bool onButtonPressed(GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component)
	{
		if (componentGroup._groupName == "cangKuScrollList" && component._name == "btnQiangHua")
		{
			// attachComponentTo adds and inits the strengthening handler only the first time.
			GUIMainEventHandler.Instance.updateState(attachComponentTo<GUIQiangFaStateHandler>(gameObject));
			return true;
		}
		return false;
	}

	public override bool onDummyDrawComponent(GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component)
	{
		if (componentGroup._groupName != "cangKuScrollList")
		{
			return false;
		}
		Rect rowRect = component._rect;
		// The component's rect is laid out for row 0; each row moves it down by _nextItemDeltaY.
		rowRect.y += listItemIndex * componentGroup._listItemDetail._nextItemDeltaY;
		for (int j = 0; j < 2; ++j)
		{
			int index = listItemIndex * 2 + j;
			// Skips the empty right half of the last row when the count is odd, and every item but
			// the tutorial's when one is set.
			if (index >= _itemList.Count || (_tutorDrawListIndex != -1 && index != _tutorDrawListIndex))
			{
				continue;
			}
			Rect rect = rowRect;
			rect.x += j * _item2DeltaX;
			// Icon, name and level draw through drawItemComponent; only btnQiangHua reaches the
			// hand-drawn button, which reports the item index, not the row.
			if (!drawItemComponent(rect, _itemList[index], component._name) && component._name == "btnQiangHua")
			{
				GUIStyle style = GUIMain.Instance.getGUIStyle();
				style.normal.background = component._texture2DList[0];
				style.active.background = component._texture2DList[1];
				if (GUI.Button(rect, string.Empty, style))
				{
					GUIMain.Instance.onButtonPressed(componentGroup, index, component);
				}
			}
		}
		return true;
	}

	// Draws an item's "icon", "name" or "level" (the component's name) in rect; false for other names.
	public static bool drawItemComponent(Rect rect, ItemCharSupporterInfo info, string componentName)
	{
		if (componentName == "icon")
		{
			GUI.DrawTexture(rect, info.getDisplayIcon());
		}
		else if (componentName == "name")
		{
			GUI.Label(rect, info.getDisplayName(TextResLang.textResInstance), GUIMain._middleLeftLabel);
		}
		else if (componentName == "level")
		{
			string levelName;
			int level;
			if (info.getLevelOrQuantity(TextResLang.textResInstance, out levelName, out level))
			{
				GUI.Label(rect, levelName + level, GUIMain._middleLeftLabel);
			}
		}
		else
		{
			return false;
		}
		return true;
	}
}

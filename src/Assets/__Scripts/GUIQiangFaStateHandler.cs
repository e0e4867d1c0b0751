/*
 * Keeps the picked item, the offered materials and the ticked ones across the three panels that
 * showPanel switches between, and resets them on each entry. Item-list clicks and draws go to the
 * shared storehouse handler. upLevel checks the item, the materials, cash and gold coin in that
 * order, then sends the command or applies the result locally. Both paths end in upLevelResult.
 */
using UnityEngine;
using System.Collections.Generic;

// Strengthening: qiangFaLeftPanelMenu btnWuQi lists the equipment in the storehouse's list (cangKuScrollList, drawn by
// GUICangKuStateHandler, as the UP_LEVEL tutorial expects), whose btnQiangHua picks an item; qiangFaShengJi shows it,
// radNormalCuiLian / radHighCuiLian choose the refining, btnChooseCard opens the materials (jiSiScrollList, one a row:
// the equipment neither picked nor worn, chkBox ticks; jiSiA desc, btnConfirm goes back) and btnUpLevel strengthens:
// offline here, online through GameQiangFaUpLevelCmd (the server stand-in applies the same rule). A material gives
// 100 x its rarity x (its modLevel + 1) exp; normal refining costs that exp in cash, high refining gives twice the exp
// for one gold coin a material; each modLevel takes InvItemInfo.modExpTable[modLevel] exp.
public class GUIQiangFaStateHandler : GUIStateHandler
{
	/// <summary>
	/// Text indices: POPUP_ ones in the Popup group, ATTR_ ones in the Attribute group used for
	/// labels.
	/// </summary>
	const int POPUP_NO_ITEM = 164, POPUP_NO_MATERIAL = 165, POPUP_GAINED = 51, POPUP_FAILED = 131, ATTR_EXP = 7, ATTR_CASH = 8, ATTR_GOLDCOIN = 9;

	GUIMain.GUIComponentGroup _cangKuScrollList;
	GUIMain.GUIComponentGroup _qiangFaShengJi;
	GUIMain.GUIComponentGroup _jiSiScrollList;
	GUIMain.GUIComponentGroup _jiSiA;
	GUICangKuStateHandler _cangKu;
	ItemCharSupporterInfo _item;
	List<ItemCharSupporterInfo> _materialList = new List<ItemCharSupporterInfo>();
	List<InvItemData> _jiSiList = new List<InvItemData>();
	/// <summary>
	/// true for high refining; set by the radio buttons and reset to normal on entry.
	/// </summary>
	bool _highCuiLian;

	public override string getName()
	{
		return "QiangFa";
	}

	public override void init()
	{
		_cangKuScrollList = GUIMain.Instance.getGUIComponentGroup("cangKuScrollList");
		_qiangFaShengJi = GUIMain.Instance.getGUIComponentGroup("qiangFaShengJi");
		_jiSiScrollList = GUIMain.Instance.getGUIComponentGroup("jiSiScrollList");
		_jiSiA = GUIMain.Instance.getGUIComponentGroup("jiSiA");
		_cangKu = attachComponentTo<GUICangKuStateHandler>(gameObject);
	}

	public override void enterState(EnterStateParam param)
	{
		_item = null;
		_jiSiList.Clear();
		_highCuiLian = false;
		GUIMain.Instance.selectGUIComponent(_qiangFaShengJi, "radNormalCuiLian");
		showPanel(_qiangFaShengJi);
		// Online, the server's answer comes through qiangFaUpLevelEvent; each entry adds the
		// handler and leaveState removes it.
		if (GameConfig.OnlineMode)
		{
			GameConnectionEvent.Instance.qiangFaUpLevelEvent += upLevelResult;
		}
	}

	public override void leaveState()
	{
		if (GameConfig.OnlineMode && GameConnectionEvent.Instance != null)
		{
			GameConnectionEvent.Instance.qiangFaUpLevelEvent -= upLevelResult;
		}
	}

	// The item list, the strengthening panel or the materials.
	void showPanel(GUIMain.GUIComponentGroup panel)
	{
		_cangKuScrollList._visible = (panel == _cangKuScrollList);
		_qiangFaShengJi._visible = (panel == _qiangFaShengJi);
		_jiSiScrollList._visible = _jiSiA._visible = (panel == _jiSiA);
	}

	public override bool onButtonPressed(GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component)
	{
		string groupName = componentGroup._groupName;
		string componentName = component._name;
		if (groupName == "qiangFaLeftPanelMenu" && componentName == "btnWuQi")
		{
			// Reloads the shared list without quantity items, so only equipment is offered.
			_cangKu.loadItemList(true);
			GUIMain.Instance.resetScrollPos(_cangKuScrollList);
			showPanel(_cangKuScrollList);
		}
		else if (groupName == "cangKuScrollList" && componentName == "btnQiangHua")
		{
			// listItemIndex indexes the storehouse's _itemList; ticks made for an earlier item are
			// dropped.
			_item = _cangKu._itemList[listItemIndex];
			_jiSiList.Clear();
			showPanel(_qiangFaShengJi);
		}
		else if (groupName == "qiangFaShengJi" && (componentName == "radNormalCuiLian" || componentName == "radHighCuiLian"))
		{
			_highCuiLian = (componentName == "radHighCuiLian");
		}
		else if (groupName == "qiangFaShengJi" && componentName == "btnChooseCard")
		{
			// Materials are listed relative to _item, so an item must be picked first.
			if (_item == null)
			{
				popup(TextResLang.get(GameConfig.TextResGroupEnum.Popup, POPUP_NO_ITEM));
				return true;
			}
			loadMaterialList();
			showPanel(_jiSiA);
		}
		else if (groupName == "jiSiA" && componentName == "btnConfirm")
		{
			showPanel(_qiangFaShengJi);
		}
		else if (groupName == "qiangFaShengJi" && componentName == "btnUpLevel")
		{
			upLevel();
		}
		else
		{
			return false;
		}
		return true;
	}

	public override bool onListItemPressed(GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component)
	{
		if (componentGroup._groupName != "jiSiScrollList" || listItemIndex >= _materialList.Count)
		{
			return false;
		}
		// Toggles: when Remove finds nothing the material is added, so each one appears at most
		// once in _jiSiList.
		if (!_jiSiList.Remove(_materialList[listItemIndex].ItemData))
		{
			_jiSiList.Add(_materialList[listItemIndex].ItemData);
		}
		return true;
	}

	void loadMaterialList()
	{
		_materialList.Clear();
		foreach (InvItemData itemData in Inventory.mainInstance.invItemDataArray)
		{
			// Offers the equipment that is not the picked item and that Inventory does not report
			// as equipped.
			if (itemData != _item.ItemData && !itemData.isQtyItem && !Inventory.mainInstance.isItemEquiped(itemData))
			{
				ItemCharSupporterInfo info = new ItemCharSupporterInfo();
				info.ItemData = itemData;
				_materialList.Add(info);
			}
		}
		_jiSiScrollList._listItemDetail._curItemCount = _materialList.Count;
		GUIMain.Instance.resetScrollPos(_jiSiScrollList);
	}

	// The exp the ticked materials give, doubled by high refining.
	int jiSiExp()
	{
		int exp = 0;
		foreach (InvItemData material in _jiSiList)
		{
			// Example: rarity 3 at modLevel 1 gives 100 * 3 * 2 = 600 exp; with high refining two
			// such give 2400.
			exp += 100 * material.itemInfo.rare * (material.modLevel + 1);
		}
		return _highCuiLian ? exp * 2 : exp;
	}

	void upLevel()
	{
		Inventory inv = Inventory.mainInstance;
		int expAdd = jiSiExp();
		// Example: one 600-exp material costs 600 cash with normal refining, while high refining
		// gives 1200 exp for 1 gold coin.
		int cash = _highCuiLian ? 0 : expAdd;
		int goldcoin = _highCuiLian ? _jiSiList.Count : 0;
		// A shortage of cash or gold coin opens the charge page with the missing amount, and
		// nothing is spent.
		if (_item == null || _jiSiList.Count == 0)
		{
			popup(TextResLang.get(GameConfig.TextResGroupEnum.Popup, _item == null ? POPUP_NO_ITEM : POPUP_NO_MATERIAL));
		}
		else if (cash > inv.cash)
		{
			GUIMainEventHandler.Instance.ShowPopUpSellPage("chargeCash", cash - inv.cash);
		}
		else if (goldcoin > inv.goldcoin)
		{
			GUIMainEventHandler.Instance.ShowPopUpSellPage("chargeGoldcoin", goldcoin - inv.goldcoin);
		}
		else if (GameConfig.OnlineMode)
		{
			GameQiangFaUpLevelCmd cmd = new GameQiangFaUpLevelCmd();
			cmd._type = 1;
			cmd._uniqueId = _item.ItemData.itemUniqueId;
			cmd._expAdd = expAdd;
			cmd._jisiListLength = _jiSiList.Count;
			// Materials go by unique id; _jisiListLength repeats their count.
			cmd._jisiList = _jiSiList.ConvertAll(material => material.itemUniqueId).ToArray();
			GameConnectionEvent.Instance.excuteCmd(cmd);
		}
		else
		{
			InvItemData itemData = _item.ItemData;
			inv.cash -= cash;
			inv.goldcoin -= goldcoin;
			itemData.modExp += expAdd;
			// Carries exp into as many levels as it covers, each taking modExpTable[modLevel]; at
			// the table's end it stops and exp keeps growing. Example, with a table starting 100,
			// 200: 50 + 300 exp goes to level 1 with 250 left, then to level 2 with 50 left.
			while (itemData.modLevel < InvItemInfo.modExpTable.Length && itemData.modExp >= InvItemInfo.modExpTable[itemData.modLevel])
			{
				itemData.modExp -= InvItemInfo.modExpTable[itemData.modLevel];
				itemData.modLevel++;
			}
			// Materials are removed after the exp is added, and the game is saved once at the end.
			foreach (InvItemData material in _jiSiList)
			{
				inv.removeInvItemSlot(material);
			}
			inv.saveGame();
			upLevelResult(true, expAdd, itemData.modLevel);
		}
	}

	void upLevelResult(bool result, int expAdded, int newLevel)
	{
		if (result)
		{
			// Ticks are cleared only on success, so a failed attempt keeps them.
			_jiSiList.Clear();
		}
		popup(result ? string.Format(TextResLang.get(GameConfig.TextResGroupEnum.Popup, POPUP_GAINED), TextResLang.get(GameConfig.TextResGroupEnum.Attribute, ATTR_EXP), expAdded)
			: TextResLang.get(GameConfig.TextResGroupEnum.Popup, POPUP_FAILED));
	}

	void popup(string message)
	{
		GUIPopupStateHandler.Instance.addPopup(PopupInfo.Create(null, "qiangFa", message, PopupType.MANUAL_CANCEL, PopupButtonType.OK));
	}

	public override bool onDummyDrawComponent(GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component)
	{
		string groupName = componentGroup._groupName;
		if (groupName == "cangKuScrollList")
		{
			return _cangKu.onDummyDrawComponent(componentGroup, listItemIndex, component);
		}
		if (groupName != "qiangFaShengJi" && groupName != "jiSiScrollList" && groupName != "jiSiA")
		{
			return false;
		}
		Rect rect = component._rect;
		// The strengthening and jiSiA panels draw the picked item; material rows draw their own.
		ItemCharSupporterInfo info = _item;
		if (groupName == "jiSiScrollList")
		{
			rect.y += listItemIndex * componentGroup._listItemDetail._nextItemDeltaY;
			info = listItemIndex < _materialList.Count ? _materialList[listItemIndex] : null;
		}
		// Nothing is drawn before an item is picked; icon, name and level go to the storehouse's
		// drawer.
		if (info == null || GUICangKuStateHandler.drawItemComponent(rect, info, component._name))
		{
			return true;
		}
		if (component._name == "tick" && _jiSiList.Contains(info.ItemData))
		{
			GUI.DrawTexture(rect, component._texture2DList[0]);
		}
		else if (component._name == "desc")
		{
			InvItemData itemData = info.ItemData;
			int expAdd = jiSiExp();
			// Shows exp / needed, +gain and the cost. The index is clamped to the table's last
			// entry, so a fully levelled item does not read past its end.
			GUI.Label(rect, TextResLang.get(GameConfig.TextResGroupEnum.Attribute, ATTR_EXP) + " " + itemData.modExp + "/"
				+ InvItemInfo.modExpTable[Mathf.Min(itemData.modLevel, InvItemInfo.modExpTable.Length - 1)] + " +" + expAdd + "  "
				+ TextResLang.get(GameConfig.TextResGroupEnum.Attribute, _highCuiLian ? ATTR_GOLDCOIN : ATTR_CASH) + " -" + (_highCuiLian ? _jiSiList.Count : expAdd),
				GUIMain._middleLeftLabel);
		}
		return true;
	}
}

/*
 * initValue stores the currency and the shortage and picks a pack at once from whatever list is
 * loaded. reloadItemmall loads the list only in offline mode and picks again when the callback
 * returns a result. purchasedResult passes the store's product id to OfflineManager, whose
 * callback closes the popup and queues a result message. Until a list has loaded, _product is
 * null.
 */
using UnityEngine;
using System.Collections.Generic;

// Offered when cash (index 0) or gold coins (index 1) run short: the smallest real-money pack of the item mall that
// covers the shortage (else the biggest). Its groups sit in the non-freezable group "PopUpSell":
// [0] popUpSell (btnClose), [1] popUpSellCash and [2] popUpSellGoldcoin (item, btnBuy).
// Offline the pack is paid through LanriLio; online btnBuy opens the item mall's charge tab.
public class GUIPopUpSellHandler : GUIStateHandler
{
	int _index;
	int _itemCoin;
	List<GameItemmallData.Data> _itemmallDataList;
	GameItemmallData.Data _product;

	public void initValue(int index, int itemCoin)
	{
		_index = index;
		_itemCoin = itemCoin;
		pickProduct();
	}

	public void reloadItemmall()
	{
		if (!GameConfig.OnlineMode)
		{
			OfflineManager.Instance.ResourceLoader.loadItemmall(loadItemmallResult);
		}
	}

	void loadItemmallResult(bool result, GameItemmallData itemmallData)
	{
		if (result)
		{
			_itemmallDataList = itemmallData._dataList;
			pickProduct();
		}
	}

	int amountOf(GameItemmallData.Data data)
	{
		return _index == 0 ? data._addCash : data._addGoldcoin;
	}

	void pickProduct()
	{
		_product = null;
		// Without a loaded list the item label stays blank, and offline btnBuy does nothing.
		if (_itemmallDataList == null)
		{
			return;
		}
		foreach (GameItemmallData.Data data in _itemmallDataList)
		{
			// Packs with no store id, no price or none of the wanted currency are never offered.
			if (string.IsNullOrEmpty(data._productIdentifier) || data._costPay <= 0 || amountOf(data) <= 0)
			{
				continue;
			}
			// Until a pack covers the shortage, a bigger one wins; after that only a smaller pack
			// that still covers it wins. Example: shortage 120, packs 50, 100, 300 and 150 in that
			// order: 50, then 100, then 300, then 150.
			if (_product == null
				|| (amountOf(_product) < _itemCoin ? amountOf(data) > amountOf(_product) : amountOf(data) >= _itemCoin && amountOf(data) < amountOf(_product)))
			{
				_product = data;
			}
		}
	}

	public void purchasedResult(string productIdentifier)
	{
		OfflineManager.Instance.purchaseResult(productIdentifier, _itemmallDataList, validateItemmallResult);
	}

	void validateItemmallResult(bool result, string productIdentifier, int doubleGain)
	{
		// The sell popup closes before the message, whether the purchase succeeded or not.
		GUIMain.Instance.setNonFreezableComponentGroup(string.Empty);
		string message = TextResLang.get(GameConfig.TextResGroupEnum.Popup, 131);
		// Text 131 is kept when the result fails or no pack was picked. On success the amount
		// reported is that of the picked pack, doubled when doubleGain is positive, so a 100 pack
		// reports 200.
		if (result && _product != null)
		{
			message = string.Format(TextResLang.get(GameConfig.TextResGroupEnum.Popup, 51),
				TextResLang.get(GameConfig.TextResGroupEnum.Attribute, _index == 0 ? 8 : 9), amountOf(_product) * (doubleGain > 0 ? 2 : 1));
		}
		GUIPopupStateHandler.Instance.addPopup(PopupInfo.Create(null, "popUpSellResult", message, PopupType.MANUAL_CANCEL, PopupButtonType.OK));
	}

	static bool isSellGroup(GUIMain.GUIComponentGroup componentGroup)
	{
		return componentGroup._groupName == "popUpSell" || componentGroup._groupName == "popUpSellCash" || componentGroup._groupName == "popUpSellGoldcoin";
	}

	public override bool onButtonPressed(GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component)
	{
		// Presses in other groups return false so other handlers can take them. Any press inside
		// these groups is consumed, even one on an unnamed button.
		if (!isSellGroup(componentGroup))
		{
			return false;
		}
		if (component._name == "btnClose")
		{
			GUIMain.Instance.setNonFreezableComponentGroup(string.Empty);
		}
		else if (component._name == "btnBuy")
		{
			if (GameConfig.OnlineMode)
			{
				GUIMain.Instance.setNonFreezableComponentGroup(string.Empty);
				EnterStateStringParam param = new EnterStateStringParam();
				param._stringParam = _index == 0 ? "chargeCash" : "chargeGoldcoin";
				// Online, the popup closes and the state switches to the mall handler, whose tab
				// is chosen by the string parameter.
				GUIMainEventHandler.Instance.updateState(attachComponentTo<GUIShangChengStateHandler>(gameObject), param);
			}
			else if (_product != null)
			{
				// Offline, the payment object is looked up by name on each press and receives
				// "OnPopUpPayed" together with the pack id, name and price.
				GameObject.Find("LanriLioObject").GetComponent<LanriLio>().CallPaymentWithDetail("OnPopUpPayed", _product._productIdentifier, _product._name, _product._costPay);
			}
		}
		return true;
	}

	public override bool onDummyDrawComponent(GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component)
	{
		if (!isSellGroup(componentGroup) || component._name != "item")
		{
			return false;
		}
		if (_product != null)
		{
			// The label shows the pack name on one line and its display price on the next.
			GUI.Label(component._rect, _product._name + "\n" + _product._costDisplay, GUIMain._popupTipLabel);
		}
		return true;
	}
}

using System.Collections.Generic;
using UnityEngine;

// One item, character or supporter as the screens list and draw it; setting one of ItemData, CharAttrib, SupporterAttrib clears the others.
public class ItemCharSupporterInfo
{
	// Text indices in the Attribute group: the names getAttr and getLevelOrQuantity show.
	const int ATTR_HP_MAX = 0, ATTR_SP_MAX = 1, ATTR_PHY_ATK = 2, ATTR_PHY_DEF = 3, ATTR_LEVEL = 18, EXTRA_QTY = 9;

	public bool _isItem;
	public bool _isChar;
	public bool _isSupporter;
	InvItemData _itemData;
	CharAttrib _charAttrib;
	SupporterAttrib _supporterAttrib;

	public InvItemData ItemData
	{
		get { return _itemData; }
		set { reset(); _itemData = value; _isItem = value != null; }
	}

	public CharAttrib CharAttrib
	{
		get { return _charAttrib; }
		set { reset(); _charAttrib = value; _isChar = value != null; }
	}

	public SupporterAttrib SupporterAttrib
	{
		get { return _supporterAttrib; }
		set { reset(); _supporterAttrib = value; _isSupporter = value != null; }
	}

	public void reset()
	{
		_itemData = null;
		_charAttrib = null;
		_supporterAttrib = null;
		_isItem = _isChar = _isSupporter = false;
	}

	public bool isEmpty()
	{
		return !_isItem && !_isChar && !_isSupporter;
	}

	public bool isQtyItem()
	{
		return _isItem && _itemData.isQtyItem;
	}

	// 0 item, 1 character, 2 supporter, -1 empty.
	public int getType()
	{
		return _isItem ? 0 : _isChar ? 1 : _isSupporter ? 2 : -1;
	}

	public int getId()
	{
		return _isItem ? _itemData.itemInfo.itemId : _isChar ? _charAttrib.charInfo.charInfoId : _isSupporter ? _supporterAttrib.supporterInfo.charInfoId : 0;
	}

	public int getNameId()
	{
		return _isItem ? _itemData.itemInfo.itemNameId : _isChar ? _charAttrib.charInfo.charUniqueNameId : _isSupporter ? _supporterAttrib.supporterInfo.charUniqueNameId : 0;
	}

	public int getKingdomNameId()
	{
		return _isChar ? _charAttrib.kingdomNameId : _isSupporter ? _supporterAttrib.kingdomNameId : 0;
	}

	public int getHideAssetRule()
	{
		return _isItem ? _itemData.itemInfo.hideAssetRule : _isChar ? _charAttrib.charInfo.hideAssetRule : _isSupporter ? _supporterAttrib.supporterInfo.hideAssetRule : 0;
	}

	public int getQuality()
	{
		return _isItem ? _itemData.quality : _isChar ? _charAttrib.quality : _isSupporter ? _supporterAttrib.quality : 0;
	}

	public int getMaxQuality()
	{
		return _isItem ? _itemData.itemInfo.maxQuality : _isChar ? _charAttrib.charInfo.MaxQuality : _isSupporter ? _supporterAttrib.supporterInfo.MaxQuality : 0;
	}

	public int getRare()
	{
		return _isItem ? _itemData.rare : _isChar ? _charAttrib.charInfo.rare : _isSupporter ? _supporterAttrib.supporterInfo.rare : 0;
	}

	// Stacked items have no quality of their own.
	public bool canDisplayQuality()
	{
		return !isEmpty() && !isQtyItem();
	}

	public bool canDisplayRare()
	{
		return !isEmpty();
	}

	public static bool canDisplayPopupCard(ItemCharSupporterInfo info)
	{
		return info != null && !info.isEmpty();
	}

	public Texture2D getDisplayIcon()
	{
		return _isItem ? _itemData.itemInfo.iconTexture : _isChar ? _charAttrib.charInfo.headIcon : _isSupporter ? _supporterAttrib.supporterInfo.headIcon : null;
	}

	public string getDisplayName(LanguageString lang)
	{
		if (isEmpty())
			return string.Empty;
		return lang.defLang[(int)(_isItem ? GameConfig.TextResGroupEnum.Item : GameConfig.TextResGroupEnum.Char)][getNameId()];
	}

	public InvItemInfo[] getEmbedItemInfo()
	{
		return _isItem ? _itemData.slotItemInfos : null;
	}

	// A character's level, a stacked item's quantity, an equipment's modLevel; false for a supporter.
	public bool getLevelOrQuantity(LanguageString lang, out string name, out int value)
	{
		name = string.Empty;
		value = 0;
		if (isQtyItem())
		{
			name = lang.defLang[(int)GameConfig.TextResGroupEnum.Extra][EXTRA_QTY] + ": ";
			value = _itemData.qty;
			return true;
		}
		if (!_isItem && !_isChar)
			return false;
		name = lang.defLang[(int)GameConfig.TextResGroupEnum.Attribute][ATTR_LEVEL] + " ";
		value = _isItem ? _itemData.modLevel : _charAttrib.level;
		return true;
	}

	// The index-th attribute to show: a character's current hp, sp, attack and defence; the bonus an item gives when
	// worn (a food: what it restores); the bonus of a supporter's equipment. Zero bonuses are left out unless showZero.
	// style is always 0 here (name and value).
	public bool getAttr(LanguageString lang, int index, out string attrName, out string attrDisplayName, out int attrValue, out int style, bool showZero)
	{
		attrName = attrDisplayName = string.Empty;
		attrValue = style = 0;
		UnitAttrib attrib = new UnitAttrib();
		if (_isChar)
			_charAttrib.calcCurAttrib(attrib, null, null, null);
		else if (_isSupporter)
			CharAttrib.addEquipmentAttrib(attrib, _supporterAttrib.equipment);
		else if (_isItem && _itemData.itemInfo.itemClass == InvItemClass.FOOD)
		{
			foreach (InvItemInfo.ImmediateEffect effect in _itemData.itemInfo.immediateEffects)
			{
				attrib.hpMax += effect.hpAdd;
				attrib.spMax += effect.spAdd;
			}
		}
		else if (_isItem)
			CharAttrib.addEquipmentAttrib(attrib, new InvItemData[] { _itemData });
		else
			return false;
		string[] names = { "hpMax", "spMax", "phyAtk", "phyDef" };
		int[] nameIds = { ATTR_HP_MAX, ATTR_SP_MAX, ATTR_PHY_ATK, ATTR_PHY_DEF };
		int[] values = { attrib.hpMax, attrib.spMax, attrib.phyAtk, attrib.phyDef };
		for (int i = 0; i < values.Length; i++)
		{
			if (values[i] == 0 && !showZero && !_isChar)
				continue;
			if (index-- > 0)
				continue;
			attrName = names[i];
			attrDisplayName = lang.defLang[(int)GameConfig.TextResGroupEnum.Attribute][nameIds[i]] + (_isChar ? " " : " +");
			attrValue = values[i];
			return true;
		}
		return false;
	}

	// A stable sort: items that compare equal keep their order.
	public static void Sort(List<ItemCharSupporterInfo> list, IComparer<ItemCharSupporterInfo> comparer)
	{
		for (int i = 1; i < list.Count; i++)
		{
			ItemCharSupporterInfo info = list[i];
			int j = i;
			for (; j > 0 && comparer.Compare(list[j - 1], info) > 0; j--)
				list[j] = list[j - 1];
			list[j] = info;
		}
	}

	// By rare, then by name.
	public class RareAscendingComparer : IComparer<ItemCharSupporterInfo>
	{
		public int Compare(ItemCharSupporterInfo v1, ItemCharSupporterInfo v2)
		{
			int diff = v1.getRare() - v2.getRare();
			return diff != 0 ? diff : v1.getNameId() - v2.getNameId();
		}
	}

	// Rarest first, then by name.
	public class RareDecendingComparer : IComparer<ItemCharSupporterInfo>
	{
		public int Compare(ItemCharSupporterInfo v1, ItemCharSupporterInfo v2)
		{
			int diff = v2.getRare() - v1.getRare();
			return diff != 0 ? diff : v1.getNameId() - v2.getNameId();
		}
	}
}

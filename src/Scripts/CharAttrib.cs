using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Serialization;

// One character the player owns (or a card shown for a kind): its level, quality and equipment.
public class CharAttrib : IStoreAssetPath, ISaveSerializable
{
	public static long nextUniqueId = 1;
	// Exp to go from a level to the next, by level; the king's level uses the same table.
	public static int[] expTable = new int[] { 0, 100, 200, 350, 550, 800, 1100, 1450, 1850, 2300, 2800, 3350, 3950, 4600, 5300, 6050, 6850, 7700, 8600, 9550, 10550, 11600, 12700, 13850, 15050, 16300, 17600, 18950, 20350, 21800, 23300, 24850, 26450, 28100, 29800, 31550 };
	// equipment[i] holds an item of EQUIP_SLOT_SUBCLASS[i].
	public static InvItemSubClass[] EQUIP_SLOT_SUBCLASS = new InvItemSubClass[] { InvItemSubClass.WEAPON, InvItemSubClass.TOUKUI, InvItemSubClass.KUIJIA, InvItemSubClass.TUIJIA, InvItemSubClass.SHIPIN };

	public string charUniqueId;
	public CharInfo charInfo;
	public int kingdomNameId;
	public int quality;
	public int level = 1;
	public int exp;
	public CharPrimaryAttrib addCharPrimaryAttrib = new CharPrimaryAttrib();
	public UnitAttrib addUnitAttrib = new UnitAttrib();
	public InvItemData[] equipment = new InvItemData[(int)EquipmentIndexEnum.EQUIPMENT_COUNT];

	int _loadResRefCount;
	bool _loadResInProgress;
	bool _loadResFinish;
	bool _loadResSuccess;

	public static CharAttrib createCharAttrib(CharInfo charInfo, int quality)
	{
		CharAttrib charAttrib = new CharAttrib();
		charAttrib.charInfo = charInfo;
		charAttrib.kingdomNameId = charInfo.kingdomNameId;
		charAttrib.quality = quality;
		charAttrib.level = charInfo.initLevel;
		return charAttrib;
	}

	public CharAttrib Clone()
	{
		CharAttrib copy = (CharAttrib)MemberwiseClone();
		copy.equipment = (InvItemData[])equipment.Clone();
		return copy;
	}

	public bool canEquipItem(InvItemData itemData)
	{
		return itemData != null && itemData.itemInfo.itemClass == InvItemClass.EQUIP
			&& Array.IndexOf(EQUIP_SLOT_SUBCLASS, itemData.itemInfo.itemSubClass) >= 0 && level >= itemData.minLevel;
	}

	// Puts the item into its slot (slot -1: the slot of its sub class). Returns the slot, or -1 when the item
	// does not fit, -2 when the slot holds another item and replace is false.
	public int equipItem(InvItemData itemData, int slot, out InvItemData replacedItemData, bool replace = false)
	{
		return equipItem(equipment, EQUIP_SLOT_SUBCLASS, canEquipItem(itemData), itemData, slot, out replacedItemData, replace);
	}

	public static int equipItem(InvItemData[] equipment, InvItemSubClass[] slotSubClass, bool canEquip, InvItemData itemData, int slot, out InvItemData replacedItemData, bool replace)
	{
		replacedItemData = null;
		if (!canEquip)
			return -1;
		if (slot < 0)
			slot = Array.IndexOf(slotSubClass, itemData.itemInfo.itemSubClass);
		if (slot < 0 || slot >= equipment.Length || slotSubClass[slot] != itemData.itemInfo.itemSubClass)
			return -1;
		if (equipment[slot] != null && equipment[slot] != itemData)
		{
			if (!replace)
				return -2;
			replacedItemData = equipment[slot];
		}
		equipment[slot] = itemData;
		return slot;
	}

	public bool unequipItem(InvItemData itemData)
	{
		int slot = itemData != null ? Array.IndexOf(equipment, itemData) : -1;
		if (slot < 0)
			return false;
		equipment[slot] = null;
		return true;
	}

	public void unequipAllItem()
	{
		Array.Clear(equipment, 0, equipment.Length);
	}

	public bool isItemEquiped(InvItemData itemData)
	{
		return itemData != null && Array.IndexOf(equipment, itemData) >= 0;
	}

	public bool gainExp(int expAdd)
	{
		bool levelChanged = false;
		exp += expAdd;
		while (level + 1 < expTable.Length && exp >= expTable[level])
		{
			exp -= expTable[level];
			++level;
			levelChanged = true;
		}
		if (level + 1 >= expTable.Length && exp > 999999)
			exp = 999999;
		return levelChanged;
	}

	// base + levelUp * (level - 1), hp/sp/atk/def raised 10% a quality step; plus the server's addUnitAttrib,
	// the bonus of each item this character and the supporter wear, then the modifiers: ADDs are added, hpMax then raised by the HP_MAX_GAIN percent.
	// The team does not change a character's attributes.
	public void calcCurAttrib(UnitAttrib curAttrib, SupporterAttrib supporter, UnitAttribModifierInfo[] modifiers, List<CharAttrib> team)
	{
		curAttrib.hpMax = curAttrib.spMax = curAttrib.phyAtk = curAttrib.phyDef = 0;
		curAttrib.atkSpeed = curAttrib.moveSpeed = 0f;
		addAttrib(curAttrib, charInfo.baseAttrib, 1, 100 + 10 * quality);
		addAttrib(curAttrib, charInfo.levelUpAttrib, Math.Max(level - 1, 0), 100 + 10 * quality);
		addAttrib(curAttrib, addUnitAttrib, 1, 100);
		addEquipmentAttrib(curAttrib, equipment);
		if (supporter != null)
			addEquipmentAttrib(curAttrib, supporter.equipment);
		int hpAdd = 0, hpGain = 0;
		if (modifiers != null)
		{
			foreach (UnitAttribModifierInfo modifier in modifiers)
			{
				switch (modifier.modifierType)
				{
				case UnitAttribModifierEnum.PHY_ATK_ADD: curAttrib.phyAtk += modifier.modifierValue; break;
				case UnitAttribModifierEnum.PHY_DEF_ADD: curAttrib.phyDef += modifier.modifierValue; break;
				case UnitAttribModifierEnum.HP_MAX_ADD: hpAdd += modifier.modifierValue; break;
				case UnitAttribModifierEnum.HP_MAX_GAIN: hpGain += modifier.modifierValue; break;
				}
			}
		}
		curAttrib.hpMax = (curAttrib.hpMax + hpAdd) * Math.Max(100 + hpGain, 0) / 100;
	}

	// An equipped item gives its equipAttrib raised 10% a quality step and a modLevel, plus the equipAttrib of the items set in its slots.
	public static void addEquipmentAttrib(UnitAttrib to, InvItemData[] equipment)
	{
		foreach (InvItemData itemData in equipment)
		{
			if (itemData == null)
				continue;
			addAttrib(to, itemData.itemInfo.equipAttrib, 1, 100 + 10 * (itemData.quality + itemData.modLevel));
			if (itemData.slotItemInfos != null)
				foreach (InvItemInfo slotItemInfo in itemData.slotItemInfos)
					if (slotItemInfo != null)
						addAttrib(to, slotItemInfo.equipAttrib, 1, 100);
		}
	}

	static void addAttrib(UnitAttrib to, UnitAttrib add, int times, int percent)
	{
		if (add == null)
			return;
		to.hpMax += add.hpMax * times * percent / 100;
		to.spMax += add.spMax * times * percent / 100;
		to.phyAtk += add.phyAtk * times * percent / 100;
		to.phyDef += add.phyDef * times * percent / 100;
		to.atkSpeed += add.atkSpeed * times;
		to.moveSpeed += add.moveSpeed * times;
	}

	#region IStoreAssetPath
	// The assets a character keeps by path: its head icon. Loaded once, freed when the last user frees it.
	public IEnumerator loadRes()
	{
		_loadResInProgress = true;
		yield return null;
		_loadResSuccess = charInfo != null && (string.IsNullOrEmpty(charInfo.headIconRef.assetPath) || charInfo.headIconRef.getResLoaded() != null);
		_loadResRefCount = _loadResSuccess ? 1 : 0;
		_loadResInProgress = false;
		_loadResFinish = true;
	}

	public void freeRes()
	{
		if (_loadResRefCount > 0 && --_loadResRefCount == 0)
			_loadResFinish = _loadResSuccess = false;
	}

	public void addLoadResRefCount() { ++_loadResRefCount; }
	public bool isLoadResSuccess() { return _loadResSuccess; }
	public bool isLoadResFinish() { return _loadResFinish; }
	public bool isLoadResInProgress() { return _loadResInProgress; }
	#endregion

	public void AppendSaveString(SaveSerializer serializer)
	{
		serializer.writeLong(long.Parse(charUniqueId));
		serializer.writeInt(charInfo.charInfoId);
		serializer.writeInt(kingdomNameId);
		serializer.writeInt(quality);
		serializer.writeInt(level);
		serializer.writeInt(exp);
		serializer.writeNumArray<long>(equipmentUniqueIds(equipment));
	}

	public static CharAttrib LoadSaveStringA(SaveDeserializer deserializer)
	{
		if (!deserializer.readClassObjectStart())
			return null;
		CharAttrib charAttrib = new CharAttrib();
		charAttrib.charUniqueId = deserializer.readLong().ToString();
		int charInfoId = deserializer.readInt();
		charAttrib.charInfo = Inventory.mainInstance.charInfoRes.getCharInfo(charInfoId);
		if (charAttrib.charInfo == null)
			throw new SerializationException("unknown char " + charInfoId);
		charAttrib.kingdomNameId = deserializer.readInt();
		charAttrib.quality = deserializer.readInt();
		charAttrib.level = deserializer.readInt();
		charAttrib.exp = deserializer.readInt();
		readEquipmentUniqueIds(deserializer, charAttrib.equipment);
		deserializer.readClassObjectEnd();
		return charAttrib;
	}

	// Equipment is saved as item unique ids (0: empty slot); Inventory links the loaded ids to its items.
	public static List<long> equipmentUniqueIds(InvItemData[] equipment)
	{
		return new List<long>(Array.ConvertAll(equipment, item => item != null ? long.Parse(item.itemUniqueId) : 0L));
	}

	public static void readEquipmentUniqueIds(SaveDeserializer deserializer, InvItemData[] equipment)
	{
		List<long> ids = deserializer.readNumList<long>();
		for (int i = 0; i < ids.Count && i < equipment.Length; i++)
		{
			if (ids[i] == 0L)
				continue;
			equipment[i] = new InvItemData();
			equipment[i].itemUniqueId = ids[i].ToString();
		}
	}
}

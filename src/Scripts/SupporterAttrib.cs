/*
 * Holds one supporter instance: its kind, kingdom, quality and two equipment slots, and moves them
 * into and out of the save line. createSupporterAttrib copies the kingdom from the kind. Clone
 * copies the slot array, so slots change independently while the equipped InvItemData objects stay
 * shared. Equipping goes through canEquipItem and CharAttrib.equipItem. Saving writes equipment as
 * unique ids, and loading resolves the kind through Inventory.mainInstance, which must be ready.
 */
using System;
using System.Runtime.Serialization;

// One supporter the player owns (or a card shown for a kind): its quality and equipment.
public class SupporterAttrib : ISaveSerializable
{
	public static long nextUniqueId = 1;
	// equipment[i] holds an item of EQUIP_SLOT_SUBCLASS[i].
	public static InvItemSubClass[] EQUIP_SLOT_SUBCLASS = new InvItemSubClass[] { InvItemSubClass.SUPPORTER_WEAPON, InvItemSubClass.SUPPORTER_FABAO };

	public string charUniqueId;
	public SupporterInfo supporterInfo;
	public int kingdomNameId;
	public int quality;
	/// <summary>
	/// Its length comes from SupporterEquipmentIndexEnum, two, matching the two entries of
	/// EQUIP_SLOT_SUBCLASS.
	/// </summary>
	public InvItemData[] equipment = new InvItemData[(int)SupporterEquipmentIndexEnum.EQUIPMENT_COUNT];

	public SkillInfo[] supporterSkills
	{
		get { return supporterInfo.supporterSkills; }
	}

	public static SupporterAttrib createSupporterAttrib(SupporterInfo supporterInfo, int quality)
	{
		SupporterAttrib supporterAttrib = new SupporterAttrib();
		supporterAttrib.supporterInfo = supporterInfo;
		supporterAttrib.kingdomNameId = supporterInfo.kingdomNameId;
		supporterAttrib.quality = quality;
		return supporterAttrib;
	}

	public SupporterAttrib Clone()
	{
		SupporterAttrib copy = (SupporterAttrib)MemberwiseClone();
		copy.equipment = (InvItemData[])equipment.Clone();
		return copy;
	}

	public bool canEquipItem(InvItemData itemData)
	{
		// Null gives false; otherwise the item must be of class EQUIP with a subclass listed in
		// EQUIP_SLOT_SUBCLASS.
		return itemData != null && itemData.itemInfo.itemClass == InvItemClass.EQUIP
			&& Array.IndexOf(EQUIP_SLOT_SUBCLASS, itemData.itemInfo.itemSubClass) >= 0;
	}

	// As CharAttrib.equipItem.
	public int equipItem(InvItemData itemData, int slot, out InvItemData replacedItemData, bool replace = false)
	{
		return CharAttrib.equipItem(equipment, EQUIP_SLOT_SUBCLASS, canEquipItem(itemData), itemData, slot, out replacedItemData, replace);
	}

	public bool unequipItem(InvItemData itemData)
	{
		// Clears only the first slot holding this item, and returns false when the item is null or
		// not equipped.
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

	public void AppendSaveString(SaveSerializer serializer)
	{
		// charUniqueId must be decimal digits, because it is saved through long.Parse.
		serializer.writeLong(long.Parse(charUniqueId));
		serializer.writeInt(supporterInfo.charInfoId);
		serializer.writeInt(kingdomNameId);
		serializer.writeInt(quality);
		serializer.writeNumArray<long>(CharAttrib.equipmentUniqueIds(equipment));
	}

	public static SupporterAttrib LoadSaveStringA(SaveDeserializer deserializer)
	{
		if (!deserializer.readClassObjectStart())
			return null;
		SupporterAttrib supporterAttrib = new SupporterAttrib();
		supporterAttrib.charUniqueId = deserializer.readLong().ToString();
		int charInfoId = deserializer.readInt();
		supporterAttrib.supporterInfo = Inventory.mainInstance.supporterInfoRes.getSupporterInfo(charInfoId);
		if (supporterAttrib.supporterInfo == null)
			throw new SerializationException("unknown supporter " + charInfoId);
		supporterAttrib.kingdomNameId = deserializer.readInt();
		supporterAttrib.quality = deserializer.readInt();
		CharAttrib.readEquipmentUniqueIds(deserializer, supporterAttrib.equipment);
		deserializer.readClassObjectEnd();
		return supporterAttrib;
	}
}

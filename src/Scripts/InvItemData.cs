/*
 * Holds one bag entry: the item kind, its count and this piece's own state, and moves it into and
 * out of the save line. createItemData takes minLevel and rare from the kind, and copy builds on
 * it before overwriting every per-piece field. AppendSaveString and LoadSaveStringA must keep the
 * same field order. Loading resolves item ids through Inventory.mainInstance, so that inventory
 * and its item list must be ready first.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

// One slot of the player's bag: an item kind with its quantity and the state of this piece.
public class InvItemData : UnityEngine.Object, ISaveSerializable
{
	public static long nextUniqueId = 1;

	/// <summary>
	/// Kept as decimal digits: saving parses it with long.Parse, so a non-numeric or null id throws
	/// there, and loading gives back the digit string of that long.
	/// </summary>
	public string itemUniqueId;
	public InvItemInfo itemInfo;
	public int qty;
	public int quality;
	public bool newFlag;
	public int modLevel;
	public int modExp;
	public int minLevel;
	public int rare;
	public InvItemInfo[] slotItemInfos;

	public bool isQtyItem
	{
		get { return InvItemInfo.isQtyItem(itemInfo.itemClass); }
	}

	public static InvItemData createItemData(InvItemInfo itemInfo, int qty, int quality = 0)
	{
		InvItemData data = new InvItemData();
		data.itemInfo = itemInfo;
		data.qty = qty;
		data.quality = quality;
		data.minLevel = itemInfo.minLevel;
		data.rare = itemInfo.rare;
		return data;
	}

	public InvItemData copy()
	{
		InvItemData data = createItemData(itemInfo, qty, quality);
		data.itemUniqueId = itemUniqueId;
		data.newFlag = newFlag;
		data.modLevel = modLevel;
		data.modExp = modExp;
		data.minLevel = minLevel;
		data.rare = rare;
		// The copy gets the same slotItemInfos array, so setting an element through one object
		// shows in the other.
		data.slotItemInfos = slotItemInfos;
		return data;
	}

	public void AppendSaveString(SaveSerializer serializer)
	{
		serializer.writeLong(long.Parse(itemUniqueId));
		serializer.writeInt(itemInfo.itemId);
		serializer.writeInt(qty);
		serializer.writeInt(quality);
		serializer.writeInt(newFlag ? 1 : 0);
		serializer.writeInt(modLevel);
		serializer.writeInt(modExp);
		serializer.writeInt(minLevel);
		serializer.writeInt(rare);
		// A null slot array writes count 0, and a null entry writes id 0, e.g. kinds 7 and null
		// give 2,7,0.
		serializer.writeNumArray<int>(slotItemInfos == null ? null : new List<int>(Array.ConvertAll(slotItemInfos, info => info != null ? info.itemId : 0)));
	}

	public static InvItemData LoadSaveStringA(SaveDeserializer deserializer)
	{
		if (!deserializer.readClassObjectStart())
			return null;
		InvItemData data = new InvItemData();
		data.itemUniqueId = deserializer.readLong().ToString();
		int itemId = deserializer.readInt();
		data.itemInfo = Inventory.mainInstance.invItemInfoRes.getItemInfo(itemId);
		if (data.itemInfo == null)
			throw new SerializationException("unknown item " + itemId);
		data.qty = deserializer.readInt();
		data.quality = deserializer.readInt();
		data.newFlag = deserializer.readInt() != 0;
		data.modLevel = deserializer.readInt();
		data.modExp = deserializer.readInt();
		data.minLevel = deserializer.readInt();
		data.rare = deserializer.readInt();
		List<int> slotIds = deserializer.readIntList();
		// An empty list leaves slotItemInfos null, so empty and null slot arrays load the same
		// way, and id 0 becomes a null entry.
		if (slotIds.Count > 0)
			data.slotItemInfos = slotIds.ConvertAll(id => id != 0 ? Inventory.mainInstance.invItemInfoRes.getItemInfo(id) : null).ToArray();
		deserializer.readClassObjectEnd();
		return data;
	}
}

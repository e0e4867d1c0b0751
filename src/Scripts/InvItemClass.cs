/// <summary>
/// Item categories; InvItemInfo.isQtyItem counts every class except EQUIP as a quantity item.
/// </summary>
public enum InvItemClass
{
	EQUIP,
	FOOD,
	SLOT_ITEM,
}

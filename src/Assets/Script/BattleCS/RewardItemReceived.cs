using System;

// A reward drawn from a RewardItemRec and what it added to the inventory. A clone has its own copy of itemData, so a view may change it.
public class RewardItemReceived : ICloneable
{
	public RewardItemRec sourceRec;
	public int rewardItemQty;
	public InvItemData itemData;
	public CharAttrib charData;
	public SupporterAttrib supporterData;

	public object Clone()
	{
		// sourceRec, charData and supporterData stay shared with the original.
		RewardItemReceived copy = (RewardItemReceived)MemberwiseClone();
		if (itemData != null)
			copy.itemData = itemData.copy();
		return copy;
	}
}

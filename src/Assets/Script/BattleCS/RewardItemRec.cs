using System;

// One entry of a stage's reward table: a resource, an item or a card, its quantity range and its weight in the draw.
// For items that do not stack, characters and supporters the quantity is the quality.
[Serializable]
public class RewardItemRec : ICloneable
{
	public Inventory.QuantityResourceEnum resourceType;
	public InvItemInfo itemInfo;
	public CharBaseInfo charBaseInfo;
	public int qtyMin = 1;
	public int qtyMax = 1;
	public int weight = 1;

	public int qtyRandom()
	{
		// The int Random.Range excludes its max, hence the +1. qtyMin 2 and qtyMax 5 give 2 to 5;
		// a qtyMax below qtyMin gives qtyMin.
		return UnityEngine.Random.Range(qtyMin, Math.Max(qtyMin, qtyMax) + 1);
	}

	public static RewardItemRec randomRewardItem(RewardItemRec[] recs)
	{
		// A null table, or one whose weights are all zero or negative, yields null. Negative
		// weights count as 0.
		if (recs == null)
			return null;
		int total = 0;
		foreach (RewardItemRec rec in recs)
			total += Math.Max(rec.weight, 0);
		if (total <= 0)
			return null;
		// Weights 3, 0, 1 give total 4: picks 0 to 2 select the first entry and 3 selects the
		// last. A zero-weight entry can never be picked.
		int pick = UnityEngine.Random.Range(0, total);
		foreach (RewardItemRec rec in recs)
		{
			pick -= Math.Max(rec.weight, 0);
			if (pick < 0)
				return rec;
		}
		return null;
	}

	public object Clone()
	{
		// Shallow copy: itemInfo and charBaseInfo stay shared with the original.
		return MemberwiseClone();
	}
}

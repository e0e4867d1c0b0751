using System;
using UnityEngine;

// An item kind, a component on the item prefabs that InvItemInfoRes lists.
public class InvItemInfo : MonoBehaviour
{
	[Serializable]
	public class ImmediateEffect
	{
		public int hpAdd;
		public int spAdd;
		public bool raiseDead;
	}

	public int itemId;
	public int itemNameId;
	public InvItemClass itemClass;
	public InvItemSubClass itemSubClass;
	public int maxQuality;
	public int rare;
	public int minLevel;
	public int hideAssetRule;
	public Texture2D iconTexture;
	public Transform useParticleEffect;
	public float itemCoolDown;
	public ImmediateEffect[] immediateEffects = new ImmediateEffect[0];
	public UnitAttrib equipAttrib = new UnitAttrib();

	// Exp to raise an item's modLevel by one, by modLevel.
	public static int[] modExpTable = new int[] { 100, 150, 200, 260, 330, 410, 500, 600, 710, 830, 960, 1100, 1250, 1410, 1580, 1760, 1950, 2150, 2360, 2580, 2810, 3050, 3300, 3560, 3830, 4110, 4400, 4700, 5010, 5330, 5660, 6000, 6350, 6710, 7080 };

	public static bool isQtyItem(InvItemClass itemClass)
	{
		return itemClass != InvItemClass.EQUIP;
	}
}

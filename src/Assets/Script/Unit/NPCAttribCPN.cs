/*
 * Non-player attributes copied straight from NPCInfo, with no base modifiers, so only buffs change
 * them; scaleSize multiplies the current scale componentwise.
 */
using UnityEngine;

[AddComponentMenu("unit/NPCAttribCPN")]
public class NPCAttribCPN : UnitAttribCPN {
	public NPCInfo npcInfo;

	protected override void calcBaseAttrib(UnitBattleAttrib attrib)
	{
		if (npcInfo != null) {
			copyUnitAttrib(attrib, npcInfo.unitAttrib);
		}
	}
	public void scaleSize(Vector3 scale)
	{
		transform.localScale = Vector3.Scale(transform.localScale, scale);
	}
}

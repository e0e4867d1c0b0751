/*
 * Builds a playable character's battle attributes from its CharAttrib, its supporter and the king
 * modifiers. It also passes along the team's CharAttrib list when the unit has a team. While the
 * battle's doubleAttAndDef flag is on, it doubles attack and defence. Setting Supporter or
 * KingAttribModifiers, or a change of that flag seen in onUpdate, marks the cached attributes
 * outdated, so UnitAttribCPN.CurAttrib rebuilds them on its next read.
 */
using System.Collections.Generic;
using UnityEngine;

[AddComponentMenu("unit/CharAttribCPN")]
public class CharAttribCPN : UnitAttribCPN {
	public CharAttrib charAttrib;

	SupporterAttrib supporter;
	UnitAttribModifierInfo[] kingAttribModifiers;
	BattleMain battleMain;
	bool doubled;

	public SupporterAttrib Supporter {
		get { return supporter; }
		set { supporter = value; setModifierVectorOutdate(); }
	}
	public UnitAttribModifierInfo[] KingAttribModifiers {
		get { return kingAttribModifiers; }
		set { kingAttribModifiers = value; setModifierVectorOutdate(); }
	}

	public override CharInfo getCharInfo()
	{
		return charAttrib != null ? charAttrib.charInfo : null;
	}
	protected override int baseModifier(UnitAttribModifierEnum type)
	{
		// Adds up every king modifier of the asked type. For example, two entries of +10 give 20,
		// which getModifier then adds to the buff total.
		int sum = 0;
		if (kingAttribModifiers != null) {
			foreach (UnitAttribModifierInfo modifier in kingAttribModifiers) {
				if (modifier.modifierType == type) {
					sum += modifier.modifierValue;
				}
			}
		}
		return sum;
	}
	protected override void calcBaseAttrib(UnitBattleAttrib attrib)
	{
		if (charAttrib == null) {
			return;
		}
		Unit unit = GetComponent<Unit>();
		UnitAttrib unitAttrib = new UnitAttrib();
		charAttrib.calcCurAttrib(unitAttrib, supporter, kingAttribModifiers,
			unit != null && unit.Team != null ? new List<CharAttrib>(unit.Team.enumCharAttrib()) : null);
		copyUnitAttrib(attrib, unitAttrib);
		// Doubling applies to the base values only; the buff additions that CurAttrib applies
		// afterwards are not doubled.
		if (doubled) {
			attrib.phyAtk *= 2;
			attrib.phyDef *= 2;
		}
	}
	// After a paid revive BattleMain.doubleAttAndDef doubles the team's attack and defence.
	public override void onUpdate()
	{
		base.onUpdate();
		// While no BattleMain has been found, it is looked up again every frame, so one that
		// appears later is still picked up.
		if (battleMain == null) {
			battleMain = BattleMain.findInstance;
		}
		bool newDoubled = battleMain != null && battleMain.doubleAttAndDef;
		if (newDoubled != doubled) {
			doubled = newDoubled;
			setModifierVectorOutdate();
		}
	}
}

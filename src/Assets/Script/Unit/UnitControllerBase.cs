/*
 * Base class of unit controllers. Unit.Awake sets unitComponent and Start calls onStart. Update
 * calls onUpdate only while the controller is enabled and the unit is alive. The virtual target
 * hooks do nothing here.
 */
using System;
using UnityEngine;

public abstract class UnitControllerBase : MonoBehaviour {
	public SkillInfo stepSkillInfo;

	public Unit unitComponent { get; set; }

	public virtual void onStart() {}
	public virtual void onUpdate() {}
	public virtual void setTarget(IAttacked newTarget) {}
	public virtual void replaceTarget(IAttacked newTarget) {}
	public virtual void onTargetLost() {}
	public virtual void setFollowUnit(Unit followUnit) {}

	public IAttacked searchNearestTarget(float range, Func<IAttacked, bool> isValidTarget)
	{
		IAttacked nearest = null;
		float nearestDist = float.MaxValue;
		foreach (Unit unit in Unit.livingUnits) {
			if (unit == unitComponent || !unit.gameObject.active || !isValidTarget(unit)) {
				continue;
			}
			// Distance is the horizontal centre distance minus the target's body radius. A target
			// 20.5 away with radius 1 counts as 19.5, which is inside a range of 20.
			float dist = Vector3B.HDistance(transform.position, unit.transform.position) - unit.BodyRadius;
			if (dist <= range && dist < nearestDist) {
				nearest = unit;
				nearestDist = dist;
			}
		}
		return nearest;
	}
	public bool defaultValidTarget(IAttacked target)
	{
		// The target must be alive and an enemy of this unit's side.
		return !target.UnitAttribComponent.IsDead && target.isTargetType(unitComponent, unitComponent.SideId, SkillTargetEnum.ENEMY);
	}
}

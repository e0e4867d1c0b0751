/*
 * Simple AI controller. Each update it drops a target that is dead or inactive, and with no target
 * it searches for the nearest enemy within searchRange. It walks toward the target until it is
 * within the normal attack range, then steps through the melee attack sequence at the atkSpeed
 * interval. Without a target it walks after followUnit while farther than followDistance, and
 * otherwise ends a walk. Every order goes through Unit.setPendingAction, so it starts in the same
 * frame.
 */
using UnityEngine;

[AddComponentMenu("unit/UnitAI")]
public class UnitAI : UnitControllerBase {
	public float searchRange = 20f;
	public float followDistance = 3f;

	IAttacked curTarget;
	Unit followUnit;
	float noTargetEndTime;
	float nextAttackTime;
	int attackSeq = -1;
	float attackRange;

	public override void onStart()
	{
		bool isBullet;
		float search;
		// attackRange is computed only here, from the weapon's normal attack events at start.
		attackRange = unitComponent.calcNormalAttackRange(out isBullet, out search);
	}
	public override void onUpdate()
	{
		if (curTarget != null && (curTarget.UnitAttribComponent.IsDead || !curTarget.transform.gameObject.active)) {
			aiClearTarget(false);
		}
		if (curTarget == null) {
			aiClearTarget(true);
		}
		Unit unit = unitComponent;
		if (!unit.isAcceptingAction()) {
			return;
		}
		Vector3 pos = transform.position;
		if (curTarget != null) {
			Vector3 toTarget = curTarget.transform.position - pos;
			// The attack range is compared with the horizontal centre distance, not with the
			// target's bounds.
			if (Vector3B.HMagnitude(toTarget) > attackRange) {
				walk(toTarget);
				return;
			}
			SkillInfo[] seq = unit.meleeWeaponMotion != null ? unit.meleeWeaponMotion.normalAttackSeq : null;
			if (Time.time >= nextAttackTime && seq != null && seq.Length > 0) {
				// attackSeq starts at -1, so the first attack uses index 0. With three skills the
				// order is 0, 1, 2, 0, and so on.
				attackSeq = (attackSeq + 1) % seq.Length;
				unit.setPendingAction(ActionEnum.MELEE_ATTACK, seq[attackSeq], Vector3B.EulerY(toTarget), attackSeq);
				// atkSpeed is used as the number of seconds between attacks.
				nextAttackTime = Time.time + unit.unitAttribComponent.CurAttrib.atkSpeed;
				return;
			}
		}
		else if (followUnit != null && followUnit.gameObject.active
			&& Vector3B.HDistance(pos, followUnit.transform.position) > followDistance) {
			walk(followUnit.transform.position - pos);
			return;
		}
		if (unit.LatestActionEnum == ActionEnum.WALK) {
			unit.setPendingAction(ActionEnum.IDLE);
		}
	}
	void walk(Vector3 dir)
	{
		unitComponent.setPendingAction(ActionEnum.WALK, Vector3B.HNormalized(dir) * unitComponent.CurMoveSpeedW);
	}

	public void aiClearTarget(bool searchNow)
	{
		if (curTarget != null) {
			// Removing this controller from the old target's list keeps that target's
			// releaseTargetBy from reaching it later.
			curTarget.TargetByList.Remove(this);
			curTarget = null;
		}
		// A search runs only after the pause set by aiClearTarget(float) has ended.
		if (searchNow && Time.time >= noTargetEndTime) {
			IAttacked target = searchNearestTarget(searchRange, defaultValidTarget);
			if (target != null) {
				setTarget(target);
			}
		}
	}
	public void aiClearTarget(float sec)
	{
		aiClearTarget(false);
		noTargetEndTime = Time.time + sec;
	}
	public override void setTarget(IAttacked newTarget)
	{
		// Setting the current target again does nothing, so this controller is not added to the
		// list twice.
		if (newTarget == curTarget) return;
		aiClearTarget(false);
		curTarget = newTarget;
		curTarget.TargetByList.Add(this);
	}
	public override void replaceTarget(IAttacked newTarget)
	{
		// Unlike setTarget, this swaps targets only while one is already held.
		if (curTarget == null || newTarget == null || newTarget == curTarget) return;
		curTarget.TargetByList.Remove(this);
		curTarget = newTarget;
		curTarget.TargetByList.Add(this);
	}
	public override void onTargetLost()
	{
		// The target is cleared without touching its list; the target clears that list itself
		// after the call.
		curTarget = null;
	}
	public override void setFollowUnit(Unit unit)
	{
		followUnit = unit;
	}
}

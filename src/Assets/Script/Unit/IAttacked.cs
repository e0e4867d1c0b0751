/*
 * The contract for anything that attacks can hit, heal, buff or search for. Unit implements it,
 * and IAttackedStatic maps colliders to it.
 */
using System.Collections.Generic;
using UnityEngine;

public interface IAttacked {
	UnitAttribCPN UnitAttribComponent { get; }
	List<UnitControllerBase> TargetByList { get; }
	Transform transform { get; }
	int GetInstanceID();
	bool isTargetType(IAttacker attacker, int side, SkillTargetEnum targetMask);
	bool canSufferDamage(IAttacker attacker, int side);
	/// <summary>
	/// A true result makes the attacker ask canSufferDamage again before it deals damage.
	/// </summary>
	bool execBeforeHitEvent(IAttacker attacker);
	void onSufferDamage(IAttacker attacker, DamageResult result, AttackHitData hitData);
	void addImpact(Vector3 velocity);
	void receiveHeal(IAttacker healer, SkillInfo skill, SkillEvent ev);
	Vector3 ClosestPointOnBounds(Vector3 pos);
	bool inUnitSearchArea(Transform searcher, Vector3 localPos, float searcherRadius, float extraRange,
		Vector3 searchDimension, Vector3 searchEAngles);
}

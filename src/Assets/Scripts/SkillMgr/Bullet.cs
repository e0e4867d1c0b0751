/*
 * Drives a physics projectile that applies a skill event to the units it reaches. Contact
 * callbacks only record touched units or obstacles and wake FixedUpdate, which on the next physics
 * step applies the event and then either ends the bullet or lets it pass. When lifeTime runs out
 * the event is applied once more. A static pool keyed by root prefab recycles instances:
 * InstantiateFromCache hands one out, init must follow to launch it, and DestroyToCache pools or
 * destroys it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[AddComponentMenu("weapon bullet/Bullet")]
public class Bullet : MonoBehaviour {
	/// <summary>
	/// Launch velocity in local space; init swaps in a nonzero override, and pool reuse copies it
	/// back from the prefab.
	/// </summary>
	public Vector3 initLocalVelocity;
	public float lifeTime;
	/// <summary>
	/// Read in FixedUpdate to decide whether a unit or obstacle hit ends the bullet; single-target
	/// heal, buff and clean events turn penetrateUnit off.
	/// </summary>
	public bool penetrateUnit;
	public bool penetrateObstacle;
	public Transform explodeParticlePrefab;
	
	private IAttacker sourceAttacker;
	private int sourceSideId;
	private SkillInfo sourceSkillInfo;
	private SkillEvent bulletEvent;
	private UnitBattleAttrib attackerBattleAttrib;
	
	/// <summary>
	/// Units touched since the last resolve; the value is true when the unit was found by the area
	/// search rather than by contact. Allocated on first use.
	/// </summary>
	private Dictionary<IAttacked, bool> unitCollided;
	/// <summary>
	/// Instance IDs already handled (true) or rejected as non-targets (false); either entry stops
	/// this bullet from processing the unit again.
	/// </summary>
	private Dictionary<int, bool> unitHittedIds;
	private bool hitObstacle = false;
	
	public IAttacker SourceAttacker { get { return sourceAttacker; } }
	
	public SkillInfo SourceSkillInfo { get { return sourceSkillInfo; } }
	
	public SkillEvent BulletEvent { get { return bulletEvent; } }
	
	private static int collideLayerMask = 0;
	public static int CollideLayerMask { get {
		// Zero means not yet computed. The mask starts with all 32 bits set and clears each layer
		// ignored against the Bullets layer, e.g. ~((1 << 3) | (1 << 8)) if only layers 3 and 8
		// are ignored.
		if (collideLayerMask == 0) {
			int bulletLayer = LayerMask.NameToLayer("Bullets");
			collideLayerMask = -1;
			for (int i = 0; i < 32; i++) {
				if (Physics.GetIgnoreLayerCollision(bulletLayer, i)) {
					collideLayerMask &= ~(1 << i);
				}
			}
		}
		return collideLayerMask; }
	}
	
	/// <summary>
	/// Must follow InstantiateFromCache or Instantiate. A zero overrideLocalVelocity keeps the
	/// current initLocalVelocity; without an attacker the side id falls back to 2.
	/// </summary>
	public void init(IAttacker srcUnit, SkillInfo srcSkillInfo, SkillEvent srcBulletEvent, UnitBattleAttrib battleAttrib,
			Vector3 overrideLocalVelocity) {
		if (overrideLocalVelocity != Vector3.zero) {
			initLocalVelocity = overrideLocalVelocity;
		}
		sourceAttacker = srcUnit;
		sourceSideId = srcUnit != null ? srcUnit.SideId : 2;
		sourceSkillInfo = srcSkillInfo;
		bulletEvent = srcBulletEvent;
		attackerBattleAttrib = battleAttrib;
		// VelocityChange sets the local-space velocity at once, regardless of mass; the component
		// starts disabled so FixedUpdate runs only after a hit wakes it.
		rigidbody.AddRelativeForce(initLocalVelocity, ForceMode.VelocityChange);
		enabled = false;
		Invoke("onLifeEnd", lifeTime);
	}
	
	private void onLifeEnd() {
		// Resolving first lets multi-target events still search their area when the bullet expires
		// without touching anything.
		onUnitCollidedCollected();
		playExplodeParticle();
		DestroyToCache(this);
	}
	
	private void DestroyBeforeLifeEnd() {
		// Cancelling the pending timer keeps it from firing on the instance after it is pooled or
		// handed out again.
		CancelInvoke("onLifeEnd");
		DestroyToCache(this);
	}
	
	private void OnDestroy() {
		// here will not call DestroyToCache
		if (inCache) {
			bulletCache[cacheKey].Remove(this);
			inCache = false;
		}
	}
	
	private void unitCollidedAdd(IAttacked target, bool hitByExplode) {
		if (unitCollided == null) {
			unitCollided = new Dictionary<IAttacked, bool>();
		}
		unitCollided.Add(target, hitByExplode);
	}
	
	private bool unitCollidedEmpty() {
		return unitCollided == null || unitCollided.Count == 0;
	}
	
	private bool unitCollidedContains(IAttacked target) {
		if (unitCollided == null) {
			return false;
		}
		return unitCollided.ContainsKey(target);
	}
	
	private void unitHittedIdsAdd(int unitInstanceId) {
		if (unitHittedIds == null) {
			unitHittedIds = new Dictionary<int, bool>();
		}
		unitHittedIds.Add(unitInstanceId, true);
	}
	
	private void unitHittedIdsAddReject(int unitInstanceId) {
		if (unitHittedIds == null) {
			unitHittedIds = new Dictionary<int, bool>();
		}
		unitHittedIds.Add(unitInstanceId, false);
	}
	
	private bool unitHittedIdsEmpty() {
		return unitHittedIds == null || unitHittedIds.Count == 0;
	}
	
	private bool unitHittedIdsContains(int unitInstanceId) {
		if (unitHittedIds == null) {
			return false;
		}
		return unitHittedIds.ContainsKey(unitInstanceId);
	}
	
	private void OnTriggerEnter(Collider other) {
		onHit(other);
	}

	private void OnCollisionEnter(UnityEngine.Collision collisionInfo) {
		onHit(collisionInfo.collider);
	}
	
	/// <summary>
	/// Contact only records; effects are applied in FixedUpdate. A collider with no IAttacked that
	/// is not a trigger counts as an obstacle, and other triggers are ignored.
	/// </summary>
	private void onHit(Collider other) {
		IAttacked attackedTarget = IAttackedStatic.getIAttacked(other);
		if (attackedTarget != null) {
			// Skipped when the target's dead state differs from what the skill targets, or when
			// the unit is already handled or pending.
			if (attackedTarget.UnitAttribComponent.IsDead != sourceSkillInfo.targetDead || unitHittedIdsContains(attackedTarget.GetInstanceID()) ||
				unitCollidedContains(attackedTarget)) {
				return;
			}
			if (!attackedTarget.isTargetType(sourceAttacker, sourceSideId, sourceSkillInfo.targetMask)) {
				unitHittedIdsAddReject(attackedTarget.GetInstanceID());
				return;
			}
			unitCollidedAdd(attackedTarget, false);
			enabled = true;
		} else if (!other.isTrigger) {
			hitObstacle = true;
			enabled = true;
		}
	}
	
	private void FixedUpdate() {
		// Disables itself each step, so it runs only on steps after onHit re-enabled it.
		enabled = false;
		if (!unitCollidedEmpty() || hitObstacle) {
			onUnitCollidedCollected();
			// && binds tighter than ||: explode on a unit hit when units cannot be penetrated, or
			// on an obstacle hit when obstacles cannot. Units added by the area search during
			// resolution count as unit hits here.
			if (!unitCollidedEmpty() && !penetrateUnit || hitObstacle && !penetrateObstacle) {
				playExplodeParticle();
				DestroyBeforeLifeEnd();
			} else {
				if (!unitCollidedEmpty()) {
					// Passing through: resolved units move to the handled set so later steps never
					// affect them twice.
					foreach (IAttacked target in unitCollided.Keys) {
						unitHittedIdsAdd(target.GetInstanceID());
					}
					unitCollided.Clear();
				}
			}
		}
	}
	
	/// <summary>
	/// Single variants act on one unit picked by searchSingleTargetInLine; multiple variants act on
	/// every touched unit, then on each unit the area search finds. Nothing happens without a
	/// bullet event.
	/// </summary>
	private void onUnitCollidedCollected() {
		if (bulletEvent != null) {
			switch (bulletEvent.skillEventType) {
			case SkillEventEnum.DAMAGE_SINGLE :
				if (!unitCollidedEmpty()) {
					damageTarget(searchSingleTargetInLine(unitCollided.Keys), false);
				}
				break;
			case SkillEventEnum.DAMAGE_MULTIPLE :
				if (unitCollided != null) {
					foreach (IAttacked target in unitCollided.Keys) {
						damageTarget(target, false);
					}
				}
				// The search is lazy, so each found unit is added to unitCollided before the next
				// collider is checked, which keeps a unit with several colliders from being hit
				// twice.
				foreach (IAttacked target in searchAllTargetInArea(bulletEvent.paraPos, bulletEvent.paraEulerAngles, sourceSkillInfo.targetMask)) {
					unitCollidedAdd(target, true);
					damageTarget(target, true);
				}
				break;
			case SkillEventEnum.HEAL_SINGLE :
				if (!unitCollidedEmpty()) {
					searchSingleTargetInLine(unitCollided.Keys).receiveHeal(sourceAttacker, sourceSkillInfo, bulletEvent);
					// Turning penetration off makes FixedUpdate end the bullet after this single
					// target.
					penetrateUnit = false;
				}
				break;
			case SkillEventEnum.HEAL_MULTIPLE :
				if (unitCollided != null) {
					foreach (IAttacked target in unitCollided.Keys) {
						target.receiveHeal(sourceAttacker, sourceSkillInfo, bulletEvent);
					}
				}
				foreach (IAttacked target in searchAllTargetInArea(bulletEvent.paraPos, bulletEvent.paraEulerAngles, sourceSkillInfo.targetMask)) {
					unitCollidedAdd(target, true);
					target.receiveHeal(sourceAttacker, sourceSkillInfo, bulletEvent);
				}
				break;
			case SkillEventEnum.BUFF_SINGLE :
				if (!unitCollidedEmpty()) {
					searchSingleTargetInLine(unitCollided.Keys).UnitAttribComponent.addBuff(bulletEvent.paraBuffInfo, true);
					penetrateUnit = false;
				}
				break;
			case SkillEventEnum.BUFF_MULTIPLE :
				if (unitCollided != null) {
					foreach (IAttacked target in unitCollided.Keys) {
						target.UnitAttribComponent.addBuff(bulletEvent.paraBuffInfo, true);
					}
				}
				foreach (IAttacked target in searchAllTargetInArea(bulletEvent.paraPos, bulletEvent.paraEulerAngles, sourceSkillInfo.targetMask)) {
					unitCollidedAdd(target, true);
					target.UnitAttribComponent.addBuff(bulletEvent.paraBuffInfo, true);
				}
				break;
			case SkillEventEnum.CLEAN_BUFF_SINGLE :
				if (!unitCollidedEmpty()) {
					searchSingleTargetInLine(unitCollided.Keys).UnitAttribComponent.cleanBuff(bulletEvent.para1, (int)bulletEvent.para2, true);
					penetrateUnit = false;
				}
				break;
			case SkillEventEnum.CLEAN_BUFF_MULTIPLE :
				if (unitCollided != null) {
					foreach (IAttacked target in unitCollided.Keys) {
						target.UnitAttribComponent.cleanBuff(bulletEvent.para1, (int)bulletEvent.para2, true);
					}
				}
				foreach (IAttacked target in searchAllTargetInArea(bulletEvent.paraPos, bulletEvent.paraEulerAngles, sourceSkillInfo.targetMask)) {
					unitCollidedAdd(target, true);
					target.UnitAttribComponent.cleanBuff(bulletEvent.para1, (int)bulletEvent.para2, true);
				}
				break;
			}
		}
	}
	
	/// <summary>
	/// One candidate is returned directly; otherwise the one whose bounds lie closest to a point
	/// one unit behind the bullet, along its horizontal heading, wins. Ties keep the first found.
	/// </summary>
	public IAttacked searchSingleTargetInLine(Dictionary<IAttacked, bool>.KeyCollection candidateUnits) {
		if (candidateUnits.Count == 1) {
			foreach (IAttacked target in candidateUnits) {
				return target;
			}
		}
		Vector3 velocityXZ = rigidbody.velocity;
		velocityXZ.y = 0;
		// A nearly stationary bullet (horizontal speed squared at most 1e-6) uses its yaw instead:
		// yaw 90 gives heading (1, 0, 0).
		if (velocityXZ.sqrMagnitude <= 0.000001) {
			velocityXZ.x = Mathf.Sin(transform.eulerAngles.y * Mathf.Deg2Rad);
			velocityXZ.z = Mathf.Cos(transform.eulerAngles.y * Mathf.Deg2Rad);
		} else {
			velocityXZ = Vector3.Normalize(velocityXZ);
		}
		Vector3 lineStart = transform.position -velocityXZ;
		IAttacked nearestTarget = null;
		float nearestDis = float.MaxValue;
		foreach (IAttacked target in candidateUnits) {
			Vector3 targetPos = target.ClosestPointOnBounds(lineStart);
			float distance = Vector3.Distance(targetPos, lineStart);
			if (nearestTarget == null || distance < nearestDis) {
				nearestTarget = target;
				nearestDis = distance;
			}
		}
		return nearestTarget;
	}
	
	public IEnumerable<IAttacked> searchAllTargetInArea(Vector3 searchDimension, Vector3 searchEAngles, SkillTargetEnum targetType) {
		Vector3 charCenter = transform.position;
		Vector3 searchCenter = charCenter;
		// The sphere only gathers candidates and must enclose the area, so its radius is the
		// larger of searchEAngles.z and the length of searchDimension.
		float searchSphereRadius = Mathf.Max(searchEAngles.z, searchDimension.magnitude);
		// Maps world points into a frame centred on the bullet and turned by its yaw only, the
		// form passed to inUnitSearchArea.
		Matrix4x4 toDeltaMatrix = Matrix4x4.TRS(charCenter, Vector3B.EulerYQuaternion(transform.eulerAngles.y), Vector3.one).inverse;
		foreach (Collider foundCol in Physics.OverlapSphere(searchCenter, searchSphereRadius, IAttackedStatic.allAttackedLayerMask)) {
			if (!foundCol.enabled) {
				continue;
			}
			IAttacked foundTarget = IAttackedStatic.getIAttacked(foundCol);
			if (foundTarget == null) {
				continue;
			}
			// Dead units are always skipped here, unlike onHit, which follows the skill's
			// targetDead setting.
			if (foundTarget.UnitAttribComponent.IsDead || unitHittedIdsContains(foundTarget.GetInstanceID()) ||
				unitCollidedContains(foundTarget)) {
				continue;
			}
			if (!foundTarget.isTargetType(sourceAttacker, sourceSideId, targetType)) {
				unitHittedIdsAddReject(foundTarget.GetInstanceID());
				continue;
			}
			if (foundTarget.inUnitSearchArea(transform, toDeltaMatrix.MultiplyPoint3x4(foundTarget.transform.position),
				0, 0, searchDimension, searchEAngles)) {
				yield return foundTarget;
			}
		}
	}
	
	public void damageTarget(IAttacked target, bool hitByExplode) {
		// execBeforeHitEvent may change whether damage applies, so when it returns true the check
		// is repeated.
		if (!target.canSufferDamage(sourceAttacker, sourceSideId)) {
			return;
		}
		if (target.execBeforeHitEvent(sourceAttacker) && !target.canSufferDamage(sourceAttacker, sourceSideId)) {
			return;
		}
		DamageResult damageResult = target.UnitAttribComponent.sufferAttackDamage(sourceAttacker, bulletEvent.paraDamageType,
			attackerBattleAttrib, bulletEvent.para1, bulletEvent.para2, bulletEvent.para3);
		if ((damageResult & DamageResult.HIT) != 0) {
			// Hit reaction data is looked up by the target's pain value only when the hit did not
			// kill and the event has hit info.
			AttackHitData hitData = (damageResult & DamageResult.KILL) == 0 && bulletEvent.attackHitInfo != null ?
					bulletEvent.attackHitInfo.getHitData(target.UnitAttribComponent.CurPainDef) : null;
			target.onSufferDamage(sourceAttacker, damageResult, hitData);
			if (bulletEvent.paraVelocity != Vector3.zero) {
				target.addImpact(Quaternion.Euler(0, transform.eulerAngles.y, 0) * bulletEvent.paraVelocity);
			}
			if (bulletEvent.paraPrefab != null) {
				Vector3 targetHitPlace = target.ClosestPointOnBounds(transform.position);
				Instantiate(bulletEvent.paraPrefab, targetHitPlace, Vector3B.EulerYQuaternion(Vector3B.EulerY(transform.position, target.transform.position,
						transform.eulerAngles.y, 0.00001f)));
			}
			if (sourceAttacker != null) {
				sourceAttacker.onMakeDamage(target, (int)damageResult & 0xffffff);
			}
		}
		if ((damageResult & DamageResult.KILL) != 0 && sourceAttacker != null) {
			sourceAttacker.onKill(target);
		}
	}
	
	public void playExplodeParticle() {
		if (explodeParticlePrefab != null) {
			Instantiate(explodeParticlePrefab, transform.position, transform.rotation);
		}
	}

	/// <summary>
	/// Invoked shortly after pool reuse: each child trail gets back the time of the same-named
	/// child on the root prefab.
	/// </summary>
	private void restoreTrailTime() {
		if (cacheKey == null) {
			return;
		}
		foreach (TrailRenderer trail in GetComponentsInChildren<TrailRenderer>()) {
			Transform cacheTrail;
			if ((cacheTrail = cacheKey.transform.Find(trail.gameObject.name)) != null) {
				TrailRenderer cacheTrailRet;
				if ((cacheTrailRet = cacheTrail.GetComponent<TrailRenderer>()) != null) {
					trail.time = cacheTrailRet.time;
				}
			}			
		}
	}

	/// <summary>
	/// Maps each root prefab to its pooled inactive instances; null means pooling is off.
	/// </summary>
	private static Dictionary<Bullet, List<Bullet>> bulletCache;
	
	/// <summary>
	/// Read from the root prefab: the most instances kept pooled, with zero or less meaning none
	/// are kept.
	/// </summary>
	public int cacheSize = 0;
	private Bullet cacheKey;
	private bool inCache = false;
	
	public static void CacheEnable() {
		if (bulletCache == null) {
			bulletCache = new Dictionary<Bullet, List<Bullet>>();
		}
	}
	
	public static void CacheDisable() {
		ClearCache();
		bulletCache = null;
	}
	
	public static Bullet InstantiateFromCache(Bullet bulletPrefab, Vector3 initPos, Quaternion initRot) {
		Bullet keyPrefab = bulletPrefab;
		// Following cacheKey resolves an instance passed as a prefab back to the root prefab, so
		// all its copies share one pool.
		while (keyPrefab.cacheKey != null) {
			keyPrefab = keyPrefab.cacheKey;
		}
		Bullet bulletInstance;
		List<Bullet> listToGetBullet;
		if (bulletCache != null && bulletCache.TryGetValue(keyPrefab, out listToGetBullet) && listToGetBullet.Count > 0) {
			bulletInstance = listToGetBullet[listToGetBullet.Count - 1];
			listToGetBullet.RemoveAt(listToGetBullet.Count - 1);
			bulletInstance.inCache = false;
			bulletInstance.gameObject.SetActiveRecursively(true);
			bulletInstance.gameObject.hideFlags = HideFlags.None;
			bulletInstance.transform.position = initPos;
			bulletInstance.transform.rotation = initRot;
			bulletInstance.gameObject.layer = bulletPrefab.gameObject.layer;
			bulletInstance.rigidbody.velocity = Vector3.zero;
			bulletInstance.rigidbody.angularVelocity = Vector3.zero;
			bool needHideTrail = false;
			foreach (TrailRenderer trail in bulletInstance.GetComponentsInChildren<TrailRenderer>()) {
				// Zero trail time avoids drawing a streak from the old position; restoreTrailTime
				// puts it back after 0.07 seconds.
				trail.time = 0;
				needHideTrail = true;
			}
			if (needHideTrail) {
				bulletInstance.Invoke("restoreTrailTime", 0.07f);
			}
			// Tunable fields are copied back from the prefab because init and single-target events
			// may have changed them on this instance.
			bulletInstance.initLocalVelocity = bulletPrefab.initLocalVelocity;
			bulletInstance.lifeTime = bulletPrefab.lifeTime;
			bulletInstance.penetrateUnit = bulletPrefab.penetrateUnit;
			bulletInstance.penetrateObstacle = bulletPrefab.penetrateObstacle;
		} else {
			bulletInstance = Instantiate(bulletPrefab, initPos, initRot) as Bullet;
		}
		bulletInstance.cacheKey = keyPrefab;
		return bulletInstance;
	}
	
	public static void DestroyToCache(Bullet bulletInstance) {
		// An inactive bullet without a cacheKey is left alone.
		if (bulletInstance.cacheKey == null && !bulletInstance.gameObject.active) {
			return;
		}
		// Destroyed outright when not pooled, when the prefab's cacheSize is zero or less, or when
		// pooling is off; a full pool below also destroys it.
		if (bulletInstance.cacheKey == null || bulletInstance.cacheKey.cacheSize <= 0 || bulletCache == null) {
			Destroy(bulletInstance.gameObject);
			return;
		}
		Bullet cacheKeyTmp = bulletInstance.cacheKey;
		List<Bullet> bulletCacheList;
		if (!bulletCache.TryGetValue(cacheKeyTmp, out bulletCacheList)) {
			bulletCacheList = new List<Bullet>(cacheKeyTmp.cacheSize);
			bulletCache.Add(bulletInstance.cacheKey, bulletCacheList);
		}
		if (bulletCacheList.Count >= cacheKeyTmp.cacheSize) {
			Destroy(bulletInstance.gameObject);
			return;
		}
		// References are dropped and hit sets cleared so a pooled bullet holds no attacker, skill
		// or old targets.
		bulletInstance.sourceAttacker = null;
		bulletInstance.sourceSkillInfo = null;
		bulletInstance.bulletEvent = null;
		bulletInstance.attackerBattleAttrib = null;
		if (bulletInstance.unitCollided != null) {
			bulletInstance.unitCollided.Clear();
		}
		if (bulletInstance.unitHittedIds != null) {
			bulletInstance.unitHittedIds.Clear();
		}
		bulletInstance.hitObstacle = false;
		bulletInstance.gameObject.SetActiveRecursively(false);
		bulletInstance.gameObject.hideFlags = HideFlags.HideInHierarchy;
		bulletInstance.transform.parent = null;
		// Restores the prefab's enabled state; init turns it off again on reuse.
		bulletInstance.enabled = cacheKeyTmp.enabled;
		bulletCacheList.Add(bulletInstance);
		bulletInstance.inCache = true;
	}
	
	public static void ClearCache() {
		if (bulletCache == null) {
			return;
		}
		foreach (List<Bullet> bulletCacheList in bulletCache.Values) {
			foreach (Bullet cachedBullet in bulletCacheList) {
				// Clearing inCache first stops OnDestroy from removing entries from the list being
				// emptied.
				cachedBullet.inCache = false;
				Destroy(cachedBullet.gameObject);
			}
			bulletCacheList.Clear();
		}
		bulletCache.Clear();
	}
}

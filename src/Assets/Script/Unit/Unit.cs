/*
 * A unit in battle. It runs a small action machine (idle, walk, attacks, dying) and fires the
 * timed events of skills. Those events damage, heal, buff or cleanse targets that an overlap
 * search finds, and the unit also reacts when it is hit. Each frame, Update lets the attribute
 * component expire buffs and lets the controller issue orders. It then starts the one pending
 * order and moves the unit for walks, skill motion and knock-back. Orders given during an attack
 * wait in a buffered slot until the attack ends. livingUnits is the shared list that controllers
 * search; units join it on Start or revive and leave it on death or destroy.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[AddComponentMenu("unit/Unit")]
public class Unit : MonoBehaviour, IAttacked, IAttacker {
	/// <summary>
	/// Seconds after death before isDyingFinish reports true.
	/// </summary>
	const float DYING_TIME = 1.5f;
	/// <summary>
	/// Knock-back speed lost per second. An impact of 10 units/s fades to zero in 0.5 s.
	/// </summary>
	const float IMPACT_DAMP = 20f;
	/// <summary>
	/// MP this unit gains for every hit it lands, clamped by the CurMp setter.
	/// </summary>
	const int MP_GAIN_PER_HIT = 10;

	/// <summary>
	/// UnitControllerBase.searchNearestTarget scans this list, so a unit that is not in it is never
	/// picked as a target.
	/// </summary>
	public static List<Unit> livingUnits = new List<Unit>();

	public int sideId;
	public float bodyRadius = 0.5f;
	public WeaponOnHand meleeWeapon;

	/// <summary>
	/// killEvent receives the victim, damageHitEvent the amount dealt and beingHitEvent the
	/// attacker; each is raised only when something is subscribed.
	/// </summary>
	public event Action<IAttacked> killEvent;
	public event Action<int> damageHitEvent;
	public event Action<IAttacker> beingHitEvent;

	/// <summary>
	/// One order. For MELEE_ATTACK, para is the attack sequence index; for SKILL_ATTACK, it is the
	/// cooldown slot. move is a velocity that is already scaled by speed.
	/// </summary>
	class ActionCmd {
		public ActionEnum action;
		public SkillInfo skill;
		public float yaw;
		public int para;
		public Vector3 move;
	}
	ActionCmd cur = new ActionCmd { action = ActionEnum.IDLE };
	/// <summary>
	/// Set by setPendingAction. A later call in the same frame replaces an earlier one, and Update
	/// starts it once.
	/// </summary>
	ActionCmd pending;
	/// <summary>
	/// Kept while an attack runs, and started by runSkillAction when that attack ends.
	/// </summary>
	ActionCmd buffered;
	float actionStartTime;
	/// <summary>
	/// Seconds after actionStartTime until the next unfired skill event; float.MaxValue once no
	/// events remain.
	/// </summary>
	float nextEventTime;
	float stunEndTime;
	float protectEndTime;
	Vector3 impact;
	bool inactiveOnStartDone;
	List<UnitControllerBase> targetByList = new List<UnitControllerBase>();
	bool targetable = true;

	public UnitAttribCPN unitAttribComponent { get; private set; }
	public UnitControllerBase unitControllerComponent { get; private set; }
	public UnitAttribCPN UnitAttribComponent { get { return unitAttribComponent; } }
	public List<UnitControllerBase> TargetByList { get { return targetByList; } }
	public UnitTeam Team { get; set; }
	public bool Targetable { get { return targetable; } set { targetable = value; } }
	public bool OnStartDone { get; private set; }
	public ActionEnum LatestActionEnum { get { return cur.action; } }
	public ActionEnum BufferedActionEnum { get { return buffered != null ? buffered.action : ActionEnum.NONE; } }
	public float CurMoveSpeedW { get { return unitAttribComponent.CurAttrib.moveSpeed; } }
	public WeaponOnHand meleeWeaponMotion { get { return meleeWeapon; } }
	public int SideId { get { return sideId; } }
	public float BodyRadius {
		get {
			CharInfo charInfo = unitAttribComponent.getCharInfo();
			return charInfo != null && charInfo.bodyRadius > 0 ? charInfo.bodyRadius : bodyRadius;
		}
	}

	void Awake()
	{
		// Start and Update use unitAttribComponent without a null check, so the object needs a
		// UnitAttribCPN. The controller link is set here so that it exists before onStart runs.
		unitAttribComponent = GetComponent<UnitAttribCPN>();
		unitControllerComponent = GetComponent<UnitControllerBase>();
		if (unitControllerComponent != null) {
			unitControllerComponent.unitComponent = this;
		}
	}
	void Start()
	{
		if (!unitAttribComponent.IsDead && !livingUnits.Contains(this)) {
			livingUnits.Add(this);
		}
		if (unitControllerComponent != null) {
			unitControllerComponent.onStart();
		}
		OnStartDone = true;
		// The object is deactivated only after it has been listed and its controller started.
		if (inactiveOnStartDone) {
			gameObject.SetActiveRecursively(false);
		}
	}
	void OnDestroy()
	{
		livingUnits.Remove(this);
		releaseTargetBy();
	}
	public void setInactiveOnStartDone()
	{
		inactiveOnStartDone = true;
	}

	void Update()
	{
		// Buffs expire before the controller decides what to do. The order it issues is then
		// started later in this same Update, so it takes effect without a frame of delay.
		unitAttribComponent.onUpdate();
		if (unitControllerComponent != null && unitControllerComponent.enabled && !unitAttribComponent.IsDead) {
			unitControllerComponent.onUpdate();
		}
		if (pending != null) {
			ActionCmd cmd = pending;
			pending = null;
			startAction(cmd);
		}
		float dt = Time.deltaTime;
		if (cur.action == ActionEnum.WALK) {
			// cur.move already includes the move speed.
			transform.position += cur.move * dt;
		}
		else if (cur.action == ActionEnum.MELEE_ATTACK || cur.action == ActionEnum.SKILL_ATTACK || cur.action == ActionEnum.DASH_STEP) {
			runSkillAction(dt);
		}
		if (impact != Vector3.zero) {
			transform.position += impact * dt;
			impact = Vector3.MoveTowards(impact, Vector3.zero, IMPACT_DAMP * dt);
		}
	}

	void startAction(ActionCmd cmd)
	{
		if (unitAttribComponent.IsDead) {
			return;
		}
		ActionEnum prev = cur.action;
		switch (cmd.action) {
		case ActionEnum.IDLE:
			cur = cmd;
			break;
		case ActionEnum.WALK:
			cur = cmd;
			// A zero horizontal move keeps the current facing.
			if (Vector3B.HSqrMagnitude(cmd.move) > 0f) {
				transform.rotation = Vector3B.EulerYQuaternion(Vector3B.EulerY(cmd.move));
			}
			break;
		case ActionEnum.MELEE_ATTACK:
		case ActionEnum.SKILL_ATTACK:
		case ActionEnum.DASH_STEP:
			// An attack that cannot be paid for is dropped, and the current action keeps running.
			if (!canPaySkillCost(cmd.action, cmd.skill, cmd.para)) {
				return;
			}
			if (cmd.skill != null) {
				// Only SKILL_ATTACK passes its slot. Melee and dash pass -1, so they spend MP but
				// never start a cooldown.
				unitAttribComponent.paySkillCost(cmd.action == ActionEnum.SKILL_ATTACK ? cmd.para : -1, cmd.skill);
			}
			cur = cmd;
			actionStartTime = Time.time;
			// Zero makes the next runSkillAction fire every event timed at 0 on the first frame.
			nextEventTime = 0f;
			transform.rotation = Vector3B.EulerYQuaternion(cmd.yaw);
			playAnim(cmd.skill != null ? cmd.skill.animName : null);
			// Returning here skips the idle/walk clip switch below, so the skill's own clip plays
			// instead.
			return;
		default:
			return;
		}
		// The clip restarts only when the action changes, so repeated walk orders do not reset the
		// walk animation.
		if (prev != cur.action) {
			playAnim(cur.action == ActionEnum.WALK ? "walk" : "idle");
		}
	}

	void runSkillAction(float dt)
	{
		SkillInfo skill = cur.skill;
		float elapsed = Time.time - actionStartTime;
		if (skill != null) {
			if (elapsed >= nextEventTime) {
				nextEventTime = executeSkillEvent(skill, nextEventTime, elapsed);
			}
			// skill.moveVelocity is in the unit's local frame and is turned by its facing.
			transform.position += transform.rotation * skill.moveVelocity * dt;
		}
		// && binds before ||. An action ends when it has no skill, or when actionTime has passed
		// and no event remains. A skill with actionTime 0.6 and a last event at 0.8 ends at 0.8.
		if (skill == null || elapsed >= skill.actionTime && nextEventTime >= float.MaxValue) {
			ActionCmd next = buffered;
			buffered = null;
			cur = new ActionCmd { action = ActionEnum.IDLE };
			playAnim("idle");
			// The buffered order goes through the checks in startAction; if it cannot be paid for,
			// the unit stays idle.
			if (next != null) {
				startAction(next);
			}
		}
	}

	void playAnim(string clipName)
	{
		Animation anim = animation;
		// A missing Animation component, an empty name or an absent clip is skipped without error.
		if (anim != null && !string.IsNullOrEmpty(clipName) && anim[clipName] != null) {
			anim.Play(clipName);
		}
	}

	public bool isAcceptingAction()
	{
		// Only living, unstunned units that are idle or walking take new orders. During an attack,
		// orders have to use the buffered slot instead.
		return !unitAttribComponent.IsDead && Time.time >= stunEndTime
			&& (cur.action == ActionEnum.IDLE || cur.action == ActionEnum.WALK);
	}
	public bool isAcceptingBufferedAction()
	{
		return !unitAttribComponent.IsDead && (cur.action == ActionEnum.MELEE_ATTACK
			|| cur.action == ActionEnum.SKILL_ATTACK || cur.action == ActionEnum.DASH_STEP);
	}
	public void setPendingAction(ActionEnum action)
	{
		// This overload keeps the current facing as the order's yaw.
		pending = new ActionCmd { action = action, yaw = transform.eulerAngles.y };
	}
	public void setPendingAction(ActionEnum action, SkillInfo skill, float yaw, int para = 0)
	{
		pending = new ActionCmd { action = action, skill = skill, yaw = yaw, para = para };
	}
	public void setPendingAction(ActionEnum action, Vector3 move)
	{
		pending = new ActionCmd { action = action, move = move };
	}
	public void setBufferedAction(ActionEnum action, SkillInfo skill, float yaw, int para)
	{
		buffered = new ActionCmd { action = action, skill = skill, yaw = yaw, para = para };
	}
	public void clearBufferedAction()
	{
		buffered = null;
	}
	public int CurNormalAttackSeq()
	{
		return cur.action == ActionEnum.MELEE_ATTACK ? cur.para : -1;
	}
	public bool canPaySkillCost(ActionEnum action, SkillInfo skill, int para = -1)
	{
		// A null skill is always affordable for a living unit; the attribute component's own check
		// would reject a null skill.
		return !unitAttribComponent.IsDead && (skill == null
			|| unitAttribComponent.canPaySkillCost(action == ActionEnum.SKILL_ATTACK ? para : -1, skill));
	}
	public float calcNormalAttackRange(out bool isBullet, out float search)
	{
		isBullet = false;
		float range = 0f;
		search = 0f;
		// The range is the largest reach of any event in the whole normal attack sequence. A melee
		// event with paraPos length 2 and paraEulerAngles.z 3 gives 3, while a bullet flying at 10
		// units/s for 0.5 s gives 5. search ignores the bullet override.
		if (meleeWeapon == null || meleeWeapon.normalAttackSeq == null) {
			return range;
		}
		foreach (SkillInfo skill in meleeWeapon.normalAttackSeq) {
			if (skill == null) {
				continue;
			}
			foreach (SkillEvent ev in skill.skillEvents) {
				float area = Mathf.Max(ev.paraEulerAngles.z, ev.paraPos.magnitude);
				search = Mathf.Max(search, area);
				if (ev.bulletPrefab != null) {
					isBullet = true;
					area = ev.bulletPrefab.initLocalVelocity.magnitude * ev.bulletPrefab.lifeTime;
				}
				range = Mathf.Max(range, area);
			}
		}
		return range;
	}

	// Runs the events of the skill timed in [fromTime, elapsed]; returns the time of the next one.
	public float executeSkillEvent(SkillInfo skill, float fromTime, float elapsed)
	{
		// Only events at or after fromTime are considered, so each event fires once. With events
		// at 0.1, 0.3 and 0.5, fromTime 0 and elapsed 0.32, the first two fire and 0.5 is
		// returned; the next call starts from 0.5.
		float next = float.MaxValue;
		foreach (SkillEvent ev in skill.skillEvents) {
			if (ev.eventTime < fromTime) {
				continue;
			}
			if (ev.eventTime <= elapsed) {
				fireSkillEvent(skill, ev);
			}
			else {
				next = Mathf.Min(next, ev.eventTime);
			}
		}
		return next;
	}

	void fireSkillEvent(SkillInfo skill, SkillEvent ev)
	{
		UnitBattleAttrib attrib = unitAttribComponent.CurAttrib;
		if (ev.bulletPrefab != null) {
			// A bullet event spawns a bullet that does its own hitting, so no search happens here.
			Bullet bullet = Bullet.InstantiateFromCache(ev.bulletPrefab, transform.TransformPoint(ev.bulletLocalPos), transform.rotation);
			bullet.init(this, skill, ev, attrib, Vector3.zero);
			return;
		}
		// The local frame uses position and yaw only, so tilt and scale do not bend the search
		// area.
		Matrix4x4 toLocal = Matrix4x4.TRS(transform.position, Vector3B.EulerYQuaternion(transform.eulerAngles.y), Vector3.one).inverse;
		// The sphere is only a coarse pass; the box or sector test in inUnitSearchArea decides the
		// real hits.
		float radius = Mathf.Max(ev.paraEulerAngles.z, ev.paraPos.magnitude) + BodyRadius;
		List<IAttacked> found = new List<IAttacked>();
		IAttacked nearest = null;
		float nearestDist = float.MaxValue;
		foreach (Collider col in Physics.OverlapSphere(transform.position, radius, IAttackedStatic.allAttackedLayerMask)) {
			IAttacked target = IAttackedStatic.getIAttacked(col);
			// found.Contains skips a second collider of a unit that was already taken.
			// skill.targetDead chooses between dead and living targets.
			if (target == null || !col.enabled || found.Contains(target) || target.UnitAttribComponent.IsDead != skill.targetDead
				|| !target.isTargetType(this, SideId, skill.targetMask)
				|| !target.inUnitSearchArea(transform, toLocal.MultiplyPoint3x4(target.transform.position), 0f, 0f, ev.paraPos, ev.paraEulerAngles)) {
				continue;
			}
			found.Add(target);
			// Nearness is measured to the target's collider bounds rather than to its centre.
			float dist = Vector3.Distance(target.ClosestPointOnBounds(transform.position), transform.position);
			if (dist < nearestDist) {
				nearest = target;
				nearestDist = dist;
			}
		}
		// The enum alternates _SINGLE (even) and _MULTIPLE (odd).
		if (((int)ev.skillEventType & 1) == 0) {
			// A single-target event keeps only the nearest match, or nothing when there is none.
			found.Clear();
			if (nearest != null) {
				found.Add(nearest);
			}
		}
		foreach (IAttacked target in found) {
			switch (ev.skillEventType) {
			case SkillEventEnum.DAMAGE_SINGLE:
			case SkillEventEnum.DAMAGE_MULTIPLE:
				damageTarget(target, ev, attrib);
				break;
			case SkillEventEnum.HEAL_SINGLE:
			case SkillEventEnum.HEAL_MULTIPLE:
				target.receiveHeal(this, skill, ev);
				break;
			case SkillEventEnum.BUFF_SINGLE:
			case SkillEventEnum.BUFF_MULTIPLE:
				target.UnitAttribComponent.addBuff(ev.paraBuffInfo, true);
				break;
			default:
				// Every remaining event type cleanses buffs: para1 is the clean level and para2 is
				// the sign.
				target.UnitAttribComponent.cleanBuff(ev.para1, (int)ev.para2, true);
				break;
			}
		}
	}

	void damageTarget(IAttacked target, SkillEvent ev, UnitBattleAttrib attrib)
	{
		// When the before-hit event returns true, the target is asked again, so that event can
		// make it immune. Unit's own version returns false.
		if (!target.canSufferDamage(this, SideId) || target.execBeforeHitEvent(this) && !target.canSufferDamage(this, SideId)) {
			return;
		}
		DamageResult result = target.UnitAttribComponent.sufferAttackDamage(this, ev.paraDamageType, attrib, ev.para1, ev.para2, ev.para3);
		if ((result & DamageResult.HIT) != 0) {
			// Hit reaction data is built only when the hit does not kill.
			target.onSufferDamage(this, result, (result & DamageResult.KILL) == 0 && ev.attackHitInfo != null ?
				ev.attackHitInfo.getHitData(target.UnitAttribComponent.CurPainDef) : null);
			if (ev.paraVelocity != Vector3.zero) {
				// Knock-back is given in the attacker's yaw frame.
				target.addImpact(Quaternion.Euler(0, transform.eulerAngles.y, 0) * ev.paraVelocity);
			}
			if (ev.paraPrefab != null) {
				Instantiate(ev.paraPrefab, target.ClosestPointOnBounds(transform.position), transform.rotation);
			}
			// The damage amount is read from the low 24 bits of the result.
			onMakeDamage(target, (int)result & 0xffffff);
		}
		if ((result & DamageResult.KILL) != 0) {
			onKill(target);
		}
	}

	public bool isTargetType(IAttacker attacker, int side, SkillTargetEnum targetMask)
	{
		if (!Targetable) {
			return false;
		}
		// The self check comes first, so a unit is never its own ally or enemy.
		if (attacker == (IAttacker)this) {
			return (targetMask & SkillTargetEnum.SELF) != 0;
		}
		return (targetMask & (side == sideId ? SkillTargetEnum.ALLY : SkillTargetEnum.ENEMY)) != 0;
	}
	public bool canSufferDamage(IAttacker attacker, int side)
	{
		// attacker and side are not used; only targetability, death and the protection window
		// matter.
		return Targetable && !unitAttribComponent.IsDead && Time.time >= protectEndTime;
	}
	public bool execBeforeHitEvent(IAttacker attacker)
	{
		return false;
	}
	public void addProtectFurtherDamage(float sec)
	{
		// Max keeps a longer protection that is already running from being cut short.
		protectEndTime = Mathf.Max(protectEndTime, Time.time + sec);
	}
	public void onSufferDamage(IAttacker attacker, DamageResult result, AttackHitData hitData)
	{
		if ((result & DamageResult.KILL) != 0) {
			startDying();
		}
		else if (hitData != null) {
			// A hit the unit survives stuns it for minActionTime and wipes its current, pending
			// and buffered orders.
			stunEndTime = Time.time + hitData.minActionTime;
			pending = null;
			buffered = null;
			cur = new ActionCmd { action = ActionEnum.IDLE };
			playAnim(hitData.beingHitAnimName);
			// Only units driven by a UnitPlayer controller get the post-hit protection.
			if (hitData.protectPlayerTime > 0f && unitControllerComponent is UnitPlayer) {
				addProtectFurtherDamage(hitData.protectPlayerTime);
			}
		}
		if (beingHitEvent != null) {
			beingHitEvent(attacker);
		}
	}
	public void addImpact(Vector3 velocity)
	{
		// Vertical knock-back is discarded.
		velocity.y = 0f;
		impact += velocity;
	}
	public void receiveHeal(IAttacker healer, SkillInfo skill, SkillEvent ev)
	{
		UnitAttribCPN attrib = unitAttribComponent;
		if (attrib.IsDead) {
			return;
		}
		// Example: para1 50, para2 10, hpMax 1000 and SUFFER_HEAL_GAIN +20 give (50 + 100) x 1.2 =
		// 180 HP. A gain of -100 or lower heals nothing.
		float gain = Mathf.Max(100 + attrib.getModifier(UnitAttribModifierEnum.SUFFER_HEAL_GAIN), 0) / 100f;
		attrib.CurHp += Mathf.RoundToInt((ev.para1 + attrib.CurAttrib.hpMax * ev.para2 / 100f) * gain);
	}
	public Vector3 ClosestPointOnBounds(Vector3 pos)
	{
		Collider col = collider;
		return col != null ? col.ClosestPointOnBounds(pos) : transform.position;
	}
	public bool inUnitSearchArea(Transform searcher, Vector3 localPos, float searcherRadius, float extraRange,
		Vector3 searchDimension, Vector3 searchEAngles)
	{
		float reach = BodyRadius + searcherRadius + extraRange;
		// The box test comes first. With searchDimension (2, 0, 3) and a reach of 0.5, any point
		// with |x| <= 2.5 and |z| <= 3.5 in the searcher's frame counts.
		if ((searchDimension.x > 0f || searchDimension.z > 0f)
			&& Mathf.Abs(localPos.x) <= searchDimension.x + reach && Mathf.Abs(localPos.z) <= searchDimension.z + reach) {
			return true;
		}
		// Otherwise a sector with radius searchEAngles.z is tested; a radius of zero or less means
		// there is no sector.
		if (searchEAngles.z <= 0f || Vector3B.HMagnitude(localPos) > searchEAngles.z + reach) {
			return false;
		}
		// searchEAngles.y is the full width of the sector, so 90 accepts yaws within 45 of
		// forward. A value of 0, or 360 and above, means a full circle.
		return searchEAngles.y <= 0f || searchEAngles.y >= 360f || Mathf.Abs(Vector3B.EulerY(localPos)) <= searchEAngles.y * 0.5f;
	}

	public void onMakeDamage(IAttacked target, int damage)
	{
		unitAttribComponent.CurMp += MP_GAIN_PER_HIT;
		if (damageHitEvent != null) {
			damageHitEvent(damage);
		}
	}
	public void onKill(IAttacked target)
	{
		if (killEvent != null) {
			killEvent(target);
		}
	}

	void startDying()
	{
		// Dying empties the orders and leaves livingUnits. Controllers targeting this unit drop
		// it, and every buff except keepAtDead ones is removed.
		cur = new ActionCmd { action = ActionEnum.DIE };
		pending = null;
		buffered = null;
		actionStartTime = Time.time;
		livingUnits.Remove(this);
		releaseTargetBy();
		unitAttribComponent.cleanBuff(float.MaxValue, 0, false);
		playAnim("die");
		UnitSpawned spawned = GetComponent<UnitSpawned>();
		if (spawned != null) {
			spawned.onDie();
		}
	}
	public bool isDyingFinish()
	{
		return cur.action == ActionEnum.DIE && Time.time - actionStartTime >= DYING_TIME;
	}
	public void onRevive()
	{
		// IsDead is not cleared here; applyItemEffect sets it to false before calling.
		cur = new ActionCmd { action = ActionEnum.IDLE };
		stunEndTime = 0f;
		if (!livingUnits.Contains(this)) {
			livingUnits.Add(this);
		}
		playAnim("idle");
	}
	void releaseTargetBy()
	{
		// The loop runs over a copy, so a controller that changes the list from onTargetLost
		// cannot break it.
		foreach (UnitControllerBase controller in TargetByList.ToArray()) {
			controller.onTargetLost();
		}
		TargetByList.Clear();
	}

	public static Transform FindRootBone(Transform unitTransform)
	{
		// Walks up from the first skinned bone to the ancestor directly under unitTransform.
		// Returns unitTransform when there is no skin or the bone is not below it.
		SkinnedMeshRenderer skin = unitTransform.GetComponentInChildren<SkinnedMeshRenderer>();
		if (skin == null || skin.bones == null || skin.bones.Length == 0 || skin.bones[0] == null) {
			return unitTransform;
		}
		Transform bone = skin.bones[0];
		while (bone.parent != null && bone.parent != unitTransform) {
			bone = bone.parent;
		}
		return bone.parent == unitTransform ? bone : unitTransform;
	}
	public static Transform[] FindMatchBones(Transform[] bones, Transform rootBone)
	{
		// The result has the same length as bones. Each entry is the first transform under
		// rootBone with the same name, or null.
		Transform[] matched = new Transform[bones.Length];
		for (int i = 0; i < bones.Length; ++i) {
			matched[i] = bones[i] != null ? FindDeep(rootBone, bones[i].name) : null;
		}
		return matched;
	}
	public static Transform FindDeep(Transform root, string childName)
	{
		// Depth-first with the root included; the first match in child order wins.
		if (root.name == childName) {
			return root;
		}
		for (int i = 0; i < root.GetChildCount(); ++i) {
			Transform found = FindDeep(root.GetChild(i), childName);
			if (found != null) {
				return found;
			}
		}
		return null;
	}
}

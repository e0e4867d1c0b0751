/*
 * Holds a unit's HP, MP, buffs and skill cooldowns, and caches its battle attributes. CurAttrib
 * rebuilds them from the subclass's calcBaseAttrib plus the active buff modifiers whenever
 * attribOutdate is set by a buff change or by setModifierVectorOutdate. Unit calls onUpdate each
 * frame to expire buffs, and sends damage, skill costs, heals and buff events here. A unit at full
 * HP stays full across a rebuild; otherwise HP is capped at the new maximum.
 */
using System.Collections.Generic;
using UnityEngine;

public abstract class UnitAttribCPN : MonoBehaviour {
	/// <summary>
	/// A live buff: its definition, the Time.time when it expires and an optional spawned effect
	/// parented to a bone.
	/// </summary>
	class BuffState {
		public BuffInfo info;
		public float endTime;
		public Transform attachment;
	}

	public int painDef;

	UnitBattleAttrib curAttrib;
	/// <summary>
	/// It starts as true, so the first read of CurAttrib builds the attributes.
	/// </summary>
	bool attribOutdate = true;
	int curHp;
	int curMp;
	/// <summary>
	/// Last use time per skill slot. Slots below 0 are never recorded, so they never have a
	/// cooldown.
	/// </summary>
	Dictionary<int, float> skillUseTimes = new Dictionary<int, float>();
	List<BuffState> buffs = new List<BuffState>();

	public bool IsDead { get; set; }
	public int CurPainDef { get { return painDef; } }
	public int CurHp {
		get { return curHp; }
		// The setter reads CurAttrib, which may rebuild the attributes first, and clamps the value
		// to 0..hpMax.
		set { curHp = Mathf.Clamp(value, 0, CurAttrib.hpMax); }
	}
	public int CurMp {
		get { return curMp; }
		set { curMp = Mathf.Clamp(value, 0, CurAttrib.mpMax); }
	}
	public UnitBattleAttrib CurAttrib {
		get {
			if (attribOutdate || curAttrib == null) {
				// baseModifier is not folded in here; base modifiers reach callers only through
				// getModifier.
				UnitBattleAttrib attrib = new UnitBattleAttrib();
				calcBaseAttrib(attrib);
				attrib.phyAtk += buffModifier(UnitAttribModifierEnum.PHY_ATK_ADD);
				attrib.phyDef += buffModifier(UnitAttribModifierEnum.PHY_DEF_ADD);
				// Integer arithmetic: hpMax 1000 with HP_MAX_ADD 200 and HP_MAX_GAIN 50 gives 1200
				// x 150 / 100 = 1800. A gain of -100 or lower gives 0.
				attrib.hpMax = (attrib.hpMax + buffModifier(UnitAttribModifierEnum.HP_MAX_ADD))
					* Mathf.Max(100 + buffModifier(UnitAttribModifierEnum.HP_MAX_GAIN), 0) / 100;
				// The first build, or full HP, fills HP to the new maximum. For example, 1000/1000
				// becomes 1200/1200 when hpMax grows, while 800 stays 800.
				bool fullHp = curAttrib == null || curHp >= curAttrib.hpMax;
				curAttrib = attrib;
				attribOutdate = false;
				curHp = fullHp ? attrib.hpMax : Mathf.Min(curHp, attrib.hpMax);
				curMp = Mathf.Min(curMp, attrib.mpMax);
			}
			return curAttrib;
		}
	}

	void Start()
	{
		// Every unit starts at full HP.
		replayHeal();
	}

	protected abstract void calcBaseAttrib(UnitBattleAttrib attrib);
	protected virtual int baseModifier(UnitAttribModifierEnum type) { return 0; }
	public virtual CharInfo getCharInfo() { return null; }

	protected static void copyUnitAttrib(UnitBattleAttrib attrib, UnitAttrib unitAttrib)
	{
		// Both maxima are truncated to int, and spMax becomes mpMax.
		attrib.hpMax = (int)unitAttrib.hpMax;
		attrib.mpMax = (int)unitAttrib.spMax;
		attrib.phyAtk = unitAttrib.phyAtk;
		attrib.phyDef = unitAttrib.phyDef;
		attrib.moveSpeed = unitAttrib.moveSpeed;
		attrib.atkSpeed = unitAttrib.atkSpeed;
	}

	int buffModifier(UnitAttribModifierEnum type)
	{
		int sum = 0;
		foreach (BuffState buff in buffs) {
			if (buff.info.modifierType == type) {
				sum += buff.info.modifierValue;
			}
		}
		return sum;
	}
	public int getModifier(UnitAttribModifierEnum type)
	{
		return baseModifier(type) + buffModifier(type);
	}
	public void setModifierVectorOutdate()
	{
		attribOutdate = true;
	}

	public virtual void onUpdate()
	{
		// The loop runs backwards so that RemoveAt inside removeBuff does not skip entries.
		for (int i = buffs.Count - 1; i >= 0; --i) {
			if (Time.time >= buffs[i].endTime) {
				removeBuff(i);
			}
		}
	}
	public void addBuff(BuffInfo buffInfo, bool showAttachment)
	{
		if (buffInfo == null) {
			return;
		}
		// A buff that collides with the new one is replaced, even one that has not expired.
		for (int i = buffs.Count - 1; i >= 0; --i) {
			if (buffs[i].info.isColliding(buffInfo)) {
				removeBuff(i);
			}
		}
		BuffState buff = new BuffState { info = buffInfo, endTime = Time.time + buffInfo.duration };
		if (showAttachment && buffInfo.attachmentPrefab != null) {
			// With no bone name, or no bone found, the effect attaches to the unit's root.
			Transform bone = string.IsNullOrEmpty(buffInfo.attachBoneName) ? null : Unit.FindDeep(transform, buffInfo.attachBoneName);
			if (bone == null) {
				bone = transform;
			}
			buff.attachment = (Transform)Instantiate(buffInfo.attachmentPrefab, bone.position, bone.rotation);
			buff.attachment.parent = bone;
		}
		buffs.Add(buff);
		attribOutdate = true;
	}
	// Removes the buffs up to cleanLevel of the given sign (<0 debuffs, >0 buffs, 0 both).
	public void cleanBuff(float cleanLevel, int sign, bool cleanKeepAtDead)
	{
		for (int i = buffs.Count - 1; i >= 0; --i) {
			BuffInfo info = buffs[i].info;
			// Buffs with a zero value count as positive. startDying passes (float.MaxValue, 0,
			// false), which removes every buff except keepAtDead ones.
			if (info.cleanLevel <= cleanLevel && (sign == 0 || sign > 0 == info.modifierValue >= 0)
				&& (cleanKeepAtDead || !info.keepAtDead)) {
				removeBuff(i);
			}
		}
	}
	void removeBuff(int index)
	{
		if (buffs[index].attachment != null) {
			Destroy(buffs[index].attachment.gameObject);
		}
		buffs.RemoveAt(index);
		attribOutdate = true;
	}

	public bool canPaySkillCost(int slot, SkillInfo skill)
	{
		// A null skill is refused here, and MP has to cover the cost in full.
		return !IsDead && skill != null && curMp >= skill.mpCost && getRemainUseSkillTime(slot, skill) <= 0f;
	}
	public void paySkillCost(int slot, SkillInfo skill)
	{
		// The CurMp setter keeps MP at zero or above.
		CurMp -= skill.mpCost;
		if (slot >= 0) {
			skillUseTimes[slot] = Time.time;
		}
	}
	public float getRemainUseSkillTime(int slot, SkillInfo skill)
	{
		float useTime;
		if (skill == null || !skillUseTimes.TryGetValue(slot, out useTime)) {
			return 0f;
		}
		// The result is negative once the cooldown is over. For example, a skill used at 10 s with
		// a 5 s cooldown returns 3 when asked at 12 s.
		return useTime + skill.skillCoolDown - Time.time;
	}

	// Damage = attack x para1 + para2 - defence, at least 1; damage types other than 0 ignore defence.
	public DamageResult sufferAttackDamage(IAttacker attacker, int paraDamageType, UnitBattleAttrib attackerAttrib,
		float para1, float para2, float para3)
	{
		if (IsDead) {
			return DamageResult.NONE;
		}
		float attack = attackerAttrib != null ? attackerAttrib.phyAtk : 0f;
		float defence = paraDamageType == 0 ? CurAttrib.phyDef : 0f;
		// Example: phyAtk 100, para1 1.5, para2 20 and defence 60 give 150 + 20 - 60 = 110. The
		// upper bound keeps the amount inside the low 24 bits, clear of the HIT and KILL flags.
		int damage = Mathf.Clamp(Mathf.RoundToInt(attack * para1 + para2 - defence), 1, 0xffffff);
		CurHp -= damage;
		DamageResult result = (DamageResult)damage | DamageResult.HIT;
		// A hit that takes HP to 0 marks the unit dead here; Unit then starts dying once
		// onSufferDamage sees KILL.
		if (curHp <= 0) {
			IsDead = true;
			result |= DamageResult.KILL;
		}
		return result;
	}

	// MP is carried by the unit in the field (BattleMain.switchPlayer hands it over), so benched members get none.
	public bool applyItemEffect(InvItemData itemData, bool benched, bool canRaiseDead)
	{
		bool haveEffect = false;
		foreach (InvItemInfo.ImmediateEffect effect in itemData.itemInfo.immediateEffects) {
			if (IsDead) {
				// A dead unit skips every effect until one can raise it; reviving restores full
				// HP, so later hpAdd entries in the loop add nothing.
				if (!effect.raiseDead || !canRaiseDead) {
					continue;
				}
				IsDead = false;
				replayHeal();
				GetComponent<Unit>().onRevive();
				haveEffect = true;
			}
			if (effect.hpAdd > 0 && curHp < CurAttrib.hpMax) {
				CurHp += effect.hpAdd;
				haveEffect = true;
			}
			// MP items have no effect on benched members.
			if (!benched && effect.spAdd > 0 && curMp < CurAttrib.mpMax) {
				CurMp += effect.spAdd;
				haveEffect = true;
			}
		}
		return haveEffect;
	}
	public void replayHeal()
	{
		CurHp = CurAttrib.hpMax;
	}
	public void replayHealWithOne()
	{
		// Sets HP to 1, still clamped by hpMax.
		CurHp = 1;
	}
}

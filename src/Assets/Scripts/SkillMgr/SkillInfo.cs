/*
 * Inspector data for one skill: target flags, button texture, cooldown, MP cost, action time,
 * movement, animation name and its SkillEvent array.
 */
using UnityEngine;

[AddComponentMenu("staticRes/SkillInfo")]
public class SkillInfo : MonoBehaviour {
	public bool targetDead;
	public SkillTargetEnum targetMask = SkillTargetEnum.ENEMY;
	public Texture2D buttonTex;
	public float skillCoolDown;
	public int mpCost;
	public float actionTime;
	public Vector3 moveVelocity;
	public string animName;
	public SkillEvent[] skillEvents = new SkillEvent[0];
}

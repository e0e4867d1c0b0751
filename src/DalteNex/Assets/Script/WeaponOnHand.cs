/*
 * The held weapon's type and its normal attack sequence as skills.
 */
using UnityEngine;

[AddComponentMenu("weapon bullet/WeaponOnHand")]
public class WeaponOnHand : MonoBehaviour {
	public WeaponType weaponType;
	public SkillInfo[] normalAttackSeq = new SkillInfo[0];
}

/*
 * Holds one buff's data and decides when two buffs conflict.
 */
using UnityEngine;

[AddComponentMenu("staticRes/BuffInfo")]
public class BuffInfo : MonoBehaviour {
	public UnitAttribModifierEnum modifierType;
	public int modifierValue;
	public float duration;
	public int collisionGroup;
	public int cleanLevel;
	public bool keepAtDead;
	public Texture2D icon;
	public Transform attachmentPrefab;
	public string attachBoneName;
	
	/// <summary>
	/// Buffs conflict when type and collision group match and values share a sign, with zero
	/// counting as positive: 5 and 0 conflict, 5 and -3 don't.
	/// </summary>
	public bool isColliding(BuffInfo otherBuffInfo) {
		return modifierType == otherBuffInfo.modifierType && collisionGroup == otherBuffInfo.collisionGroup
					&& modifierValue >= 0 == otherBuffInfo.modifierValue >= 0;
	}
}

/*
 * One event of a skill at eventTime, with bullet, position, rotation, velocity, prefab, buff,
 * number and damage parameters whose use depends on skillEventType.
 */
using System;
using UnityEngine;

[Serializable]
public class SkillEvent {
	public float eventTime;
	public SkillEventEnum skillEventType;
	public Bullet bulletPrefab;
	public Vector3 bulletLocalPos;
	public Vector3 paraPos;
	public Vector3 paraEulerAngles;
	public Vector3 paraVelocity;
	public Transform paraPrefab;
	public BuffInfo paraBuffInfo;
	public float para1;
	public float para2;
	public float para3;
	public int paraDamageType;
	public AttackHitInfo attackHitInfo;
}

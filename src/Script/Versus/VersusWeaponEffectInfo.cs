/*
 * A serializable holder for two prefabs: an on-target attack effect and an arrow model bullet.
 */
using System;
using UnityEngine;

[Serializable]
public class VersusWeaponEffectInfo {
    public Transform attackEffectOnTargetPrefab;
    public Bullet arrowModelPrefab;
}

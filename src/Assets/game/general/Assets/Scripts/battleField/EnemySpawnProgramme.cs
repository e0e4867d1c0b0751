/*
 * Inspector data for a spawn programme: its events, starting caps on head count and enemy weight,
 * and flags for reporting units and looping.
 */
using UnityEngine;

[AddComponentMenu("battle field/EnemySpawnProgramme")]
public class EnemySpawnProgramme : MonoBehaviour {
	public EnemySpawnEvent[] spawnEvents = new EnemySpawnEvent[0];
	public int initMostHeadCount;
	public int initMostEnemyWeight;
	public bool reportUnitToParentSpawner = true;
	public bool looping;
}

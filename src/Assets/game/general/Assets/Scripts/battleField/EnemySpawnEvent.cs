/*
 * Serializable data for one enemy spawn event: its time and wave, two NPC kinds each with a head
 * count and weight, chest settings and an extra programme.
 */
using System;

[Serializable]
public class EnemySpawnEvent {
	public float eventSpawnTime;
	public int waveNumber;
	public int headCount;
	public NPCInfo spawnNPCInfo;
	public int assignEnemyWeight;
	public int headCount2;
	public NPCInfo spawnNPCInfo2;
	public int assignEnemyWeight2;
	public int mostHeadCount;
	public int mostEnemyWeight;
	public float preferSpawnHotRate;
	public bool spawnChest;
	public InvItemInfo spawnChestInfo;
	public EnemySpawnProgramme extraProgramme;
}

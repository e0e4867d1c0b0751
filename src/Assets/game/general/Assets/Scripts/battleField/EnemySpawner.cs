/*
 * Runs a timed list of enemy spawn events for a battle, placing NPC units and chests at the spawn
 * points found among its children. Update adds to a timer and fires the current event once its
 * time is reached and the head-count and weight caps allow it. executeSpawnEvent scores the spawn
 * points, creates the units, may create a child EnemySpawnerExtra that shares the points, and may
 * place a chest. Spawned units and chests report births and deaths through addUnitBorn, onUnitDie
 * and the chest pair, which update the counts and pass them up the parent chain. Two events signal
 * the end of the programme and the death of the last living unit after that end.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[AddComponentMenu("battle field/EnemySpawner")]
public class EnemySpawner : MonoBehaviour 
{
	/// <summary>
	/// Sizes of a box around the player, in world units, used to scale a spawn point's X and Z
	/// offsets when scoring points.
	/// </summary>
	private const float SPAWN_POINT_DIST_X = 19.0f;
	private const float SPAWN_POINT_DIST_Z = 23.0f;
	public EnemySpawnerExtra spawnerExtraPrefab;
	public Transform npcUnitPrefab;
	public Transform chestPrefab;
	public BattleMain battleMain;
	public bool isSceneSpawner;
	
	/// <summary>
	/// A scene spawner may swap this in Start for the programme named by the current stage.
	/// </summary>
	public EnemySpawnProgramme spawnProgramme;

	protected EnemySpawner parentSpawner;
	protected EnemySpawnPoint[] spawnPointArray;
	
	/// <summary>
	/// Counts seconds from Start or restart, not per event, and is compared with each event's
	/// eventSpawnTime.
	/// </summary>
	protected float spawnTimer;
	protected int programmeStep;
	/// <summary>
	/// Living counts hold this spawner's units plus those that children report as living; tree
	/// counts hold everything spawned by this spawner and all its descendants, reported or not.
	/// </summary>
	protected int livingHeadCount;
	protected int livingEnemyWeight;
	protected int treeHeadCount;
	protected int treeEnemyWeight;
	protected int livingChestCount;
	protected int treeChestCount;

	public delegate void NotifySpawnEvent();
	public event NotifySpawnEvent programmeEndEvent;
	public event NotifySpawnEvent lastUnitDieEvent;

	void Awake()
	{
		// Read once here; extra spawners are handed this same array instead of searching their own
		// children.
		spawnPointArray = GetComponentsInChildren<EnemySpawnPoint>();
		// When set, the extra prefab's unit and chest prefabs override the ones assigned on this
		// component.
		if(spawnerExtraPrefab != null)
		{
			npcUnitPrefab = spawnerExtraPrefab.npcUnitPrefab;
			chestPrefab = spawnerExtraPrefab.chestPrefab;
		}
		
		spawnTimer = 0;
		programmeStep = 0;
		livingHeadCount = 0;
		livingEnemyWeight = 0;
		treeHeadCount = 0;
		treeEnemyWeight = 0;
		livingChestCount = 0;
		treeChestCount = 0;
	}
	
	/// <summary>
	/// Runs as a coroutine so that a stage's wave scene can be loaded additively and searched one
	/// frame later.
	/// </summary>
	IEnumerator Start()
	{
		spawnTimer = 0;
		programmeStep = 0;
		
		if(isSceneSpawner)
		{
			//hide all spawnpoints in tscn
			foreach(EnemySpawnPoint spawnPoint in spawnPointArray)
			{
				spawnPoint.gameObject.active = false;
			}
			
			StageInfo battleStageInfo = null;
			if(Inventory.mainInstance != null)
			{
				battleStageInfo = Inventory.mainInstance.battleStageInfo;
			}
			if(battleStageInfo != null)
			{
				if(!string.IsNullOrEmpty(battleStageInfo.spawnProgrammeGameObjectName))
				{
					GameObject spawnProgrammeGameObj = GameObject.Find(battleStageInfo.spawnProgrammeGameObjectName);
					
					// If the programme object is not in the scene yet, load the stage's wave scene
					// and wait one frame so that its objects exist before searching again.
					if(spawnProgrammeGameObj == null)
					{
						if(!string.IsNullOrEmpty(battleStageInfo.battleWaveName))
						{
							Application.LoadLevelAdditive(battleStageInfo.battleWaveName);
							
							yield return null;
							
							spawnProgrammeGameObj = GameObject.Find(battleStageInfo.spawnProgrammeGameObjectName);
						}
					}
					
					if(spawnProgrammeGameObj != null)
					{
						EnemySpawnProgramme stageSpawnProgramme;
						if((stageSpawnProgramme = spawnProgrammeGameObj.GetComponent<EnemySpawnProgramme>()) != null)
						{
							spawnProgramme = stageSpawnProgramme;
							
							if(battleMain != null)
							{
								// Scans back from the last event to find the latest one with a
								// positive waveNumber; for events numbered 1, 2, 3, 0 this gives
								// 3, which is passed with 1. If no event has a positive number,
								// nothing is set.
								int wvEvIndex = spawnProgramme.spawnEvents.Length-1;
								while(wvEvIndex>=0 && spawnProgramme.spawnEvents[wvEvIndex].waveNumber <= 0) wvEvIndex--;
								if(wvEvIndex>=0)
								{
									battleMain.setWaveNumber(1, spawnProgramme.spawnEvents[wvEvIndex].waveNumber);
								}
							}
						}
					}
				}
			}
		}
	}

	void Update () 
	{
		// The timer normally runs; it stops only while a due event is blocked by the caps, so
		// later events are not brought closer while the field is full. At most one event runs per
		// frame.
		bool timerPause = true;
		bool stepMove = false;
		
		if(!isProgrammeEnd())
		{
			EnemySpawnEvent currentEvent = spawnProgramme.spawnEvents[programmeStep];
			
			if(spawnTimer >= currentEvent.eventSpawnTime)
			{
				if(canExecuteSpawnEvent(currentEvent))
				{
					executeSpawnEvent(currentEvent);
					
					programmeStep++;
					stepMove = true;
				}
				else
				{
					timerPause = false;
				}
			}
		}
		
		if(timerPause)
		{
			spawnTimer += Time.deltaTime;
		}
		// Raised only on the frame that uses up the last event, so it fires once for each run
		// through the programme.
		if(stepMove && programmeStep >= spawnProgramme.spawnEvents.Length)
		{
			onProgrammeEnd();
		}
	}

	private bool canExecuteSpawnEvent(EnemySpawnEvent ev)
	{
		// Tests the caps as if the whole event had already spawned, and an event cap of 0 falls
		// back to the programme's initial cap. For example, 3 living units with weight 10, plus an
		// event of 2 units of weight 3 and 1 unit of weight 5, gives 6 heads and a weight of 21.
		int expHeadCount = livingHeadCount + ev.headCount + ev.headCount2;
		int expEnemyWeight = livingEnemyWeight + ev.headCount*ev.assignEnemyWeight + ev.headCount2*ev.assignEnemyWeight2;
		return expHeadCount <= (ev.mostHeadCount == 0 ? spawnProgramme.initMostHeadCount : ev.mostHeadCount)
			&& expEnemyWeight <= (ev.mostEnemyWeight == 0 ? spawnProgramme.initMostEnemyWeight : ev.mostEnemyWeight);
	}
	
	private void executeSpawnEvent(EnemySpawnEvent ev)
	{
		// An event that passes the caps advances the step even when this block is skipped.
		if(ev.headCount > 0 || ev.spawnChest || ev.extraProgramme != null)
		{
			EnemySpawnPoint pickSpawnPoint = null;
			float pickScore = float.MaxValue;
			Vector3 playerPos = Vector3.zero;
			if(battleMain != null && battleMain.PlayerUnit != null)
			{
				playerPos = battleMain.PlayerUnit.transform.position;
			}
			
			if(isSceneSpawner && ev.waveNumber != 0)
			{
				battleMain.setWaveNumber(ev.waveNumber, -1);
			}

			//check spawn-point for pick, pick the nearest spawn-point of the player unit
			//and the pick spawn-point is non-hot spawn-point
			foreach(EnemySpawnPoint spawnPoint in spawnPointArray)
			{
				Vector3 regionG = spawnPoint.transform.position - playerPos;
				
				// Each axis becomes offset/size minus 1, which is negative inside the box. For
				// example, |x| = 9.5 gives -0.5, and |x| = 57 gives 2.
				float score_points = Mathf.Abs(regionG.x)/ SPAWN_POINT_DIST_X - 1;
				float score_points_z = Mathf.Abs(regionG.z)/ SPAWN_POINT_DIST_Z - 1;

                // If the point lies outside the box on either axis, each axis score drops by 1
                // more and is clamped at 0. So 57 gives 1, and offsets up to twice the box size
                // give 0. Points inside the box get 2 - 8s, which runs from 2 at the edge to 10 at
                // the player, so points near the player are penalised.
                if (score_points > 0.0f || score_points_z > 0.0f)
                {
                    score_points = Mathf.Max(score_points - 1.0f, 0.0f);
                    score_points_z = Mathf.Max(score_points_z - 1.0f, 0.0f);
                }
                else
                {
                    score_points = 2.0f - (score_points * 8.0f);
                    score_points_z = 2.0f - (score_points_z * 8.0f);
                }

                // The total adds the squared axis scores, 1.5 times the squared gap between the
                // point's hot rate and the event's preferred rate, and a random value between 0
                // and 1 to break near ties.
                float score_total = score_points * score_points + score_points_z * score_points_z + 
                        ((spawnPoint.SpawnHotRate - ev.preferSpawnHotRate) * (spawnPoint.SpawnHotRate - ev.preferSpawnHotRate) * 1.5f) +	
						Random.value;
				
                // The point with the lowest total wins.
                if (pickSpawnPoint == null || score_total < pickScore)
				{
					pickSpawnPoint = spawnPoint;
					pickScore = score_total;
				}
			}

			if(pickSpawnPoint != null)
			{
				//set spawn-point hot, increase spawn satuartion
				pickSpawnPoint.SpawnHotRate += ev.headCount + ev.headCount2 > 1 ? 2.0f : 1.0f;
				
				//new extra spawner in the wave event
				EnemySpawnerExtra extraSpawner = null;
				if(ev.extraProgramme != null)
				{
					// The child shares this spawner's points and treats this spawner as its parent
					// for reports. Setting isSceneSpawner to false keeps the child's Start from
					// loading a stage programme.
					extraSpawner = Instantiate(spawnerExtraPrefab) as EnemySpawnerExtra;
					extraSpawner.transform.parent = this.transform;
					extraSpawner.battleMain = battleMain;
					extraSpawner.parentSpawner = this;
					extraSpawner.spawnPointArray = spawnPointArray;
					extraSpawner.spawnProgramme = ev.extraProgramme;
					extraSpawner.isSceneSpawner = false;
				}
				
				UnitTeam multiEnemyTeam = null;
				// Units from both groups of one event share a single team when the event spawns
				// two or more units.
				if(ev.headCount+ev.headCount2 >= 2)
				{
					//multiple enemy headCount in a spawn event
					multiEnemyTeam = new UnitTeam();
				}

				for(int unitIndex=0;unitIndex<ev.headCount;unitIndex++)
				{
					Vector3 unitPos = pickSpawnPoint.RandomPos();
					// Each unit gets a random position in the picked point and a Y rotation
					// computed from the player and unit positions.
					Transform newUnit = Instantiate(npcUnitPrefab, unitPos, Vector3B.EulerYQuaternion(Vector3B.EulerY(playerPos,unitPos))) as Transform;
					NPCAttribCPN npcUnit = newUnit.gameObject.GetComponent<NPCAttribCPN>();
					npcUnit.npcInfo = ev.spawnNPCInfo;
	
					//check npc preload(outgame BossMsgBox)
					if(GameConfig.OnlineMode == false){		
						// Offline only, a unit counts as a boss if its name contains "boss" or its
						// isBoss flag is set.
						if(npcUnit.npcInfo.name.IndexOf("boss") != -1 || npcUnit.npcInfo.isBoss)
						{
							GameObject BossMsgBoxObj = GameObject.Find("BossMsgBox");
							if(BossMsgBoxObj != null){
							
                                string BossMsgBox_Str = "-1";
                                string BossMsgBoxIcon_Str = string.Empty;

                                // The message stays "-1" unless msgID is a valid index into the
                                // BossMessage text group, and only a valid id sets isLastBoss.
                                if (npcUnit.npcInfo.msgID != -1
                                    && npcUnit.npcInfo.msgID < TextResLang.getArraySize(GameConfig.TextResGroupEnum.BossMessage))
                                {
                                    BossMsgBox_Str = TextResLang.get(GameConfig.TextResGroupEnum.BossMessage, npcUnit.npcInfo.msgID);

                                    battleMain.isLastBoss = true;
                                }

                                if (npcUnit.npcInfo.headIconRef.assetPath != string.Empty)
                                {
                                    BossMsgBoxIcon_Str = npcUnit.npcInfo.headIconRef.assetPath;
                                }

                                BossMsgBoxObj.GetComponent<BossMsgBox>().SetMesgAndIcon(BossMsgBox_Str, BossMsgBoxIcon_Str, 0.0f, 2.0f);
							}
							// The boss scale is applied even when no BossMsgBox object is found.
							npcUnit.scaleSize(new Vector3 (1.25f,1.25f,1.25f));
						}
					}

					UnitSpawned iSpawnUnit = newUnit.gameObject.GetComponent<UnitSpawned>();
					// Adds UnitSpawned when the prefab lacks it, so every spawned unit can report
					// back to this spawner.
					if(iSpawnUnit == null)
					{
						iSpawnUnit = npcUnit.gameObject.AddComponent<UnitSpawned>();
					}
					// Passes this spawner and the first group's per-unit weight; the second group
					// passes its own weight below.
					iSpawnUnit.init(this, ev.assignEnemyWeight);
					if(multiEnemyTeam != null)
					{
						//multiple enemy headCount in a spawn event
						//add enemy to team
						Unit unitComp = newUnit.GetComponent<Unit>();
						unitComp.Team = multiEnemyTeam;
						multiEnemyTeam.Add(unitComp);
					}
					
					// Every unit of the event carries the same extra spawner.
					if(extraSpawner != null)
					{
						//set extra spawner to unit
						iSpawnUnit.setExtraSpawner(extraSpawner);
					}
				}
				// Same steps as the first group, but using the second NPC info and weight.
				for(int unitIndex2=0;unitIndex2<ev.headCount2;unitIndex2++)
				{
					Vector3 unitPos2 = pickSpawnPoint.RandomPos();
					Transform newUnit2 = Instantiate(npcUnitPrefab, unitPos2, Vector3B.EulerYQuaternion(Vector3B.EulerY(playerPos,unitPos2))) as Transform;
					NPCAttribCPN npcUnit2 = newUnit2.gameObject.GetComponent<NPCAttribCPN>();
					npcUnit2.npcInfo = ev.spawnNPCInfo2;
					//check npc preload(outgame BossMsgBox)
					if(GameConfig.OnlineMode == false){		
						if(npcUnit2.npcInfo.name.IndexOf("boss") != -1 || npcUnit2.npcInfo.isBoss)
						{
							GameObject BossMsgBoxObj = GameObject.Find("BossMsgBox");
							if(BossMsgBoxObj != null){
                                string BossMsgBox_Str = "-1";
                                string BossMsgBoxIcon_Str = string.Empty;

                                if (npcUnit2.npcInfo.msgID != -1
                                    && npcUnit2.npcInfo.msgID < TextResLang.getArraySize(GameConfig.TextResGroupEnum.BossMessage))
                                {
                                    BossMsgBox_Str = TextResLang.get(GameConfig.TextResGroupEnum.BossMessage, npcUnit2.npcInfo.msgID);
                                    battleMain.isLastBoss = true;
                                }

                                if (npcUnit2.npcInfo.headIconRef.assetPath != string.Empty)
                                {
                                    BossMsgBoxIcon_Str = npcUnit2.npcInfo.headIconRef.assetPath;
                                }

                                BossMsgBoxObj.GetComponent<BossMsgBox>().SetMesgAndIcon(BossMsgBox_Str, BossMsgBoxIcon_Str, 0.0f, 2.0f);
							}
							npcUnit2.scaleSize(new Vector3 (1.25f,1.25f,1.25f));
						}
					}
					
					UnitSpawned iSpawnUnit = newUnit2.gameObject.GetComponent<UnitSpawned>();
					if(iSpawnUnit == null)
					{
						iSpawnUnit = npcUnit2.gameObject.AddComponent<UnitSpawned>();
					}
					iSpawnUnit.init(this, ev.assignEnemyWeight2);
					if(multiEnemyTeam != null)
					{
						//multiple enemy headCount in a spawn event
						//add enemy to team
						Unit unitComp = newUnit2.GetComponent<Unit>();
						unitComp.Team = multiEnemyTeam;
						multiEnemyTeam.Add(unitComp);
					}
					
					if(extraSpawner != null)
					{
						//set extra spawner to unit
						iSpawnUnit.setExtraSpawner(extraSpawner);
					}
				}

				//spawn chest
				if(ev.spawnChest)
				{
					//do 4 times for try not collide
					int spawnTryTimes = 4;
					// The radius is half the collider's diagonal times the square root of 2.
					float cRadius = chestPrefab.GetComponent<BoxCollider>().size.magnitude * 0.71f;//0.5 * sqrt(2)
					// Tries up to four random positions; the chest goes at the first one whose
					// sphere touches no chest layer, and if all four overlap, no chest spawns.
					while(spawnTryTimes-- > 0)
					{
						Vector3 chestPos = pickSpawnPoint.RandomPos();
						if(!Physics.CheckSphere(chestPos, cRadius, Chest.allChestsLayerMask))
						{
							Transform newChest = Instantiate(chestPrefab, chestPos, Vector3B.EulerYQuaternion(Random.value*360.0f)) as Transform;
							Chest chestComp = newChest.gameObject.GetComponent<Chest>();
							chestComp.init(ev.spawnChestInfo);
							
							ChestSpawned iSpawnChest = newChest.gameObject.GetComponent<ChestSpawned>();
							iSpawnChest.init(this);
							
							break;
						}
					}
				}
			}
		}
	}

	public void addUnitBorn(UnitSpawned unitSpawn, bool addToLiving = true)
	{
		if(addToLiving)
		{
			livingHeadCount++;
			livingEnemyWeight += unitSpawn.EnemyWeight;
		}
		treeHeadCount++;
		treeEnemyWeight += unitSpawn.EnemyWeight;
		
		if(parentSpawner != null)
		{
			// Units always add to the parent's tree counts, but add to its living counts only if
			// the parent was told to count them as living here and this programme has
			// reportUnitToParentSpawner set. Unreported units therefore neither count toward the
			// parent's caps nor hold back its last-unit event.
			parentSpawner.addUnitBorn(unitSpawn, addToLiving && spawnProgramme.reportUnitToParentSpawner);
		}
	}

	public virtual void onUnitDie(UnitSpawned unitSpawn, bool subtractLiving = true)
	{
		treeHeadCount--;
		treeEnemyWeight -= unitSpawn.EnemyWeight;
		if(subtractLiving)
		{
			livingHeadCount--;
			livingEnemyWeight -= unitSpawn.EnemyWeight;
		}
		
		if(parentSpawner != null)
		{
			parentSpawner.onUnitDie(unitSpawn, subtractLiving && spawnProgramme.reportUnitToParentSpawner);
		}
		
		// Checked on every spawner up the chain, so each one raises its own last-unit event once
		// its living count reaches 0 after its programme has ended.
		if(livingHeadCount <= 0 && isProgrammeEnd())
		{
			onLastUnitDie();
		}
	}

	public void addChestBorn(ChestSpawned chestSpawn, bool addToLiving = true)
	{
		if(addToLiving)
		{
			livingChestCount++;
		}
		treeChestCount++;
		
		if(parentSpawner != null)
		{
			parentSpawner.addChestBorn(chestSpawn, addToLiving && spawnProgramme.reportUnitToParentSpawner);
		}
	}

	public virtual void onChestDie(ChestSpawned chestSpawn, bool subtractLiving = true)
	{
		treeChestCount--;
		if(subtractLiving)
		{
			livingChestCount--;
		}
		
		if(parentSpawner != null)
		{
			parentSpawner.onChestDie(chestSpawn, subtractLiving && spawnProgramme.reportUnitToParentSpawner);
		}
	}
	
	public virtual void onProgrammeEnd()
	{
		if(programmeEndEvent != null) programmeEndEvent();
	}
	public bool isProgrammeEnd()
	{
		// A null programme counts as ended, so Update then only advances the timer.
		return spawnProgramme == null || programmeStep >= spawnProgramme.spawnEvents.Length;
	}
	
	public void onLastUnitDie()
	{
		if(lastUnitDieEvent != null) lastUnitDieEvent();
	}
	
	public virtual void restart()
	{
		// Counts of living and tree units are kept, so units still alive from the last run keep
		// counting toward the caps.
		spawnTimer = 0;
		programmeStep = 0;
	}
}

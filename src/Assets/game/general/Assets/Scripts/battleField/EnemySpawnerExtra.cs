/*
 * Child spawner created by a spawn event to run that event's extra programme. It counts the units
 * that own it, then disables itself and finally destroys itself once its owners are gone or its
 * programme has ended and nothing it spawned remains.
 */
using UnityEngine;

[AddComponentMenu("battle field/EnemySpawnerExtra")]
public class EnemySpawnerExtra : EnemySpawner
{
	private int ownerUnitCount;
	private bool destroyWhenOwnerZero;

	public void addOwnerUnit(UnitSpawned unitSpawn)
	{
		ownerUnitCount++;
		destroyWhenOwnerZero = true;
	}
	public void onOwnerUnitDie(UnitSpawned unitSpawn)
	{
		ownerUnitCount--;
		checkDestruct();
	}

	public override void onUnitDie(UnitSpawned unitSpawn, bool subtractLiving = true)
	{
		base.onUnitDie(unitSpawn, subtractLiving);
		checkDestruct();
	}

	public override void onChestDie(ChestSpawned chestSpawn, bool subtractLiving = true)
	{
		base.onChestDie(chestSpawn, subtractLiving);
		checkDestruct();
	}

	public override void onProgrammeEnd()
	{
		base.onProgrammeEnd();
		// A looping programme starts over instead of ending its spawner.
		if(spawnProgramme.looping)
		{
			restart();
		}
		else
		{
			checkDestruct();
		}
	}

	protected virtual bool checkDestruct()
	{
		// Owners matter only after the first addOwnerUnit call; before that, only the end of the
		// programme triggers this.
		if( (destroyWhenOwnerZero && ownerUnitCount <= 0) || isProgrammeEnd() )
		{
			this.enabled = false;
			// The spawner stays disabled but alive while owners, units or chests remain, because
			// their later death calls check again.
			if(ownerUnitCount > 0 || treeHeadCount > 0 || treeChestCount > 0)
			{
				return false;
			}
			Destroy(gameObject);
			return true;
		}
		return false;
	}
}

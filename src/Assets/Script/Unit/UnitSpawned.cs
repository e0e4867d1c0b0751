/*
 * Links a spawned enemy to the spawner that created it and to an optional extra spawner, and
 * reports its death to each of them.
 */
using UnityEngine;

[AddComponentMenu("unit/UnitSpawned")]
public class UnitSpawned : MonoBehaviour {
    
    EnemySpawner bornSpawner;
    int assignEnemyWeight;
    public int EnemyWeight { get { return assignEnemyWeight; } }

    EnemySpawnerExtra extraSpawner;

    public void init(EnemySpawner bornSpawner, int enemyWeight)
    {
        this.bornSpawner = bornSpawner;
        this.assignEnemyWeight = enemyWeight;
        bornSpawner.addUnitBorn(this, true);
    }
    public void setExtraSpawner(EnemySpawnerExtra extraSpawner)
    {
        this.extraSpawner = extraSpawner;
        extraSpawner.addOwnerUnit(this);
    }
    void OnDestroy()
    {
        onDie();
    }
    public void onDie()
    {
        // Each reference is cleared after reporting, so a later call, including the one from
        // OnDestroy, reports only once. The object itself is destroyed 10 seconds later.
        if (bornSpawner != null) {
            bornSpawner.onUnitDie(this, true);
            bornSpawner = null;
            Destroy(gameObject, 10f);
        }
        if (extraSpawner != null) {
            extraSpawner.onOwnerUnitDie(this);
            extraSpawner = null;
        }
    }
}

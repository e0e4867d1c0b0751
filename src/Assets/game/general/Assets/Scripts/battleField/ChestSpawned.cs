/*
 * Links a chest to the spawner that made it: init registers it, and onDie, also run on destroy,
 * reports its end.
 */
using UnityEngine;

[AddComponentMenu("battle field/ChestSpawned")]
public class ChestSpawned : MonoBehaviour {
	EnemySpawner bornSpawner;

	public void init(EnemySpawner bornSpawner)
	{
		this.bornSpawner = bornSpawner;
		bornSpawner.addChestBorn(this, true);
	}
	void OnDestroy()
	{
		onDie();
	}
	public void onDie()
	{
		if (bornSpawner != null) {
			bornSpawner.onChestDie(this, true);
			// Cleared so that a later OnDestroy does not report the same chest twice.
			bornSpawner = null;
		}
	}
}

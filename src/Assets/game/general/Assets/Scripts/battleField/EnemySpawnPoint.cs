/*
 * A spawn spot; RandomPos picks a point in a square of side 2 * radius around it, at the same
 * height.
 */
using UnityEngine;

[AddComponentMenu("battle field/EnemySpawnPoint")]
public class EnemySpawnPoint : MonoBehaviour {
	public float radius = 2f;

	public float SpawnHotRate { get; set; }

	public Vector3 RandomPos()
	{
		return transform.position + new Vector3(Random.Range(-radius, radius), 0f, Random.Range(-radius, radius));
	}
}

/*
 * Holds a dust particle prefab, a position type and a floor offset for an area.
 */
using UnityEngine;

[AddComponentMenu("battle field/FootDustArea")]
public class FootDustArea : MonoBehaviour 
{
	public ParticleEmitter particlePrefab;
	public FootDustPosEnum dustPosType;
	public Vector3 floorLocalY;
	
	/// <summary>
	/// Uses the object's world Y position, not floorLocalY.
	/// </summary>
	public float FloorY { get { return transform.position.y; } }
}

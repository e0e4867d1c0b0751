/*
 * sceneInstance is the latest instance awoken; it is cleared on destroy only if it is still this
 * one.
 */
using UnityEngine;

[AddComponentMenu("battle field/PathwayRoot")]
public class PathwayRoot : MonoBehaviour {
	public static PathwayRoot sceneInstance;

	public LayerMask obstacleLayerMask = -1;

	void Awake()
	{
		sceneInstance = this;
	}
	void OnDestroy()
	{
		if (sceneInstance == this) {
			sceneInstance = null;
		}
	}
}

using UnityEngine;

// foot effect
public class FootEffect : MonoBehaviour {

	public GameObject effect;		// effect object

	/// <summary>
	/// Returns the inspector-assigned object as is, which is null when none is set.
	/// </summary>
	public GameObject GetEffect () {
		return effect;
	}
}

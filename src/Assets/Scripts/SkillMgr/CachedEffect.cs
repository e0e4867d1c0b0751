/*
 * Each enable restarts the child objects, audio and particle emission; the object is destroyed
 * once duration has passed and every emitter's particles have died out.
 */
using UnityEngine;

// This script handles the simply instantiating + cleanup common on non-interactive effects
public class CachedEffect : MonoBehaviour
{
	public float duration = 0.2F;
	private float startTime;
	ParticleEmitter[] cEmitters;
	GameObject[] childs;

	void Awake ()
	{
		// Children are cached once so OnEnable can reactivate each of them.
		childs = new GameObject[transform.GetChildCount()];
		for (int i=0;i<transform.GetChildCount() ;i++ ) {
			childs[i] = transform.GetChild(i).gameObject;
		}
		cEmitters = gameObject.transform.GetComponentsInChildren<ParticleEmitter>();
		foreach (ParticleEmitter p in cEmitters)
			p.emit = false;
	}
	
	void Update ()
	{
		// Emission is stopped each frame after duration seconds; destruction waits until the
		// summed particle count reaches zero.
		if (startTime + duration < Time.time) {
			int count = 0;
			foreach (ParticleEmitter p in cEmitters) {
				p.emit = false;
				count+=p.particleCount;
			}
			// Wait for the effects to finish
			if(count <= 0)
				Destroy (gameObject);
		}
	}

	void OnEnable() {
		startTime = Time.time;
		foreach (GameObject childGo in childs)
			childGo.active = true;
		if (audio)
			audio.Play ();
		foreach (ParticleEmitter p in cEmitters)
			p.emit = true;
	}

	void OnDisable() {
		foreach (ParticleEmitter p in cEmitters) {
			if (p) 
				p.emit = false;
		}		
	}
}

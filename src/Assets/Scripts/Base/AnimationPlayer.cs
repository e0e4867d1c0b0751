/*
 * Hides every listed animation's object on wake; at start, for each index i, one coroutine shows
 * and plays it after delay[i] and another destroys it after delay[i]+autoKill[i], unless
 * autoKill[i] is negative.
 */
using UnityEngine;
using System.Collections;


public class AnimationPlayer : MonoBehaviour {
	public Animation[] animation;
	public float[] delay;
	public float[] autoKill;
	
	void  Awake () {
		foreach( Animation a in animation )
		{
			a.gameObject.SetActiveRecursively(false);
		}	
	}

	// Use this for initialization
	void Start () {
		// delay and autoKill are read at each i, so each must be at least as long as animation.
		for( int i=0; i<animation.Length; i++ )
		{
			StartCoroutine("PlayAnimation",i);
			StartCoroutine("KillAnimation",i);
		}
	}
	
	IEnumerator PlayAnimation( int _index ){
		yield return new WaitForSeconds( delay[_index] );
		
		animation[_index].transform.gameObject.SetActiveRecursively(true);
		animation[_index].Play();
	}
	
	IEnumerator KillAnimation( int _index ){
		if( autoKill[_index] < 0 )
			yield break;

		yield return new WaitForSeconds( delay[_index] + autoKill[_index] );
		
		Destroy( animation[_index].transform.gameObject );
	}
	
	[ContextMenu("PLAY")]
	public void Play () {
		foreach( Animation a in animation )
		{
			if( !a.isPlaying )
				a.Play();
		}
	}
}

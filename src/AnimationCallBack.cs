/*
 * Calls any AnimationCallBack method on this object's scripts and its parents' when CallBack runs.
 */
using UnityEngine;

public class AnimationCallBack : MonoBehaviour {

	public void CallBack () {
		this.SendMessageUpwards("AnimationCallBack");
	}
}

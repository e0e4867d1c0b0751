/*
 * Holds serializable settings only, with no logic: each entry pairs a target and source Animation
 * with extra clips, extra animations and name exclusion lists.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class AnimationMixerEntry
{
	public Animation targetAnimClips;
	public Animation sourceAnimClips;	
	public List<string> excludeSourceClipName;
	public AnimationClip[] additionClips;
	public Animation[] additionAnimations;
	public List<string> excludeAdditionClipName;
	public string defaultClipNameB = "Take 001";
}

public class AnimationMixer : MonoBehaviour 
{
	/// <summary>
	/// Each element is one independent mix setting, edited in the Inspector.
	/// </summary>
	public AnimationMixerEntry[] animationMixArray;
}

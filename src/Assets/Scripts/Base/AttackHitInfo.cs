/*
 * Holds hit reactions and picks one by pain difference: getHitData returns the first entry when
 * painDef is zero or less, otherwise the first entry whose painGrade is at most painGrade minus
 * painDef, or null if none qualifies.
 */
using UnityEngine;
using System;
/// <summary>
/// Attack hit data.
/// </summary>
[System.Serializable]
public sealed class AttackHitData : System.ICloneable
{
	public string endAnimName;
	public float minEndAnimStartTime;
	public int painGrade = 1;
	public string beingHitAnimName = "hitted";
	public float minActionTime = 0.3f;
	public int beingHitLevel = 0;
	public float protectPlayerTime = 0;
	public float protectPlayerFromOtherTime = 0;
	public bool protectPlayerAction = false;
	public bool playHitGroundEffect = false;

	public object Clone()
	{
		return base.MemberwiseClone();
	}
	
	public AttackHitData CloneAttackHitData()
	{
		return (AttackHitData)base.MemberwiseClone();
	}
}

[AddComponentMenu("staticRes/AttackHitInfo")]
public class AttackHitInfo : MonoBehaviour {
	
	public AttackHitData[] hitDataArray;
	public int painGrade = 1;
	
	public AttackHitData getHitData( int painDef ){
		if( painDef <= 0 )
			return hitDataArray[0];

		int eventPainGrade = painGrade - painDef;		
		for( int i=0; i<hitDataArray.Length; i++ ){
			// With painGrade 3 and painDef 1 the difference is 2, so the first entry with
			// painGrade 2 or below wins, and array order decides ties.
			if( eventPainGrade >= hitDataArray[i].painGrade )
				return hitDataArray[i];
}
		
		return null;
	}
}

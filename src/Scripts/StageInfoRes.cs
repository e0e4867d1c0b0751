/*
 * Scans stageInfoArray in order and returns the first non-null stage with the given stageId, or
 * null.
 */
using UnityEngine;

public class StageInfoRes : MonoBehaviour
{
	public StageInfo[] stageInfoArray;

	public StageInfo getStage(int stageId)
	{
		foreach (StageInfo stageInfo in stageInfoArray)
		{
			if (stageInfo != null && stageInfo.stageId == stageId)
				return stageInfo;
		}
		return null;
	}
}

/*
 * Scans supporterInfoArray in order and returns the first non-null kind whose charInfoId matches,
 * or null when none does.
 */
using UnityEngine;

public class SupporterInfoRes : MonoBehaviour
{
	public SupporterInfo[] supporterInfoArray;

	public SupporterInfo getSupporterInfo(int charInfoId)
	{
		foreach (SupporterInfo supporterInfo in supporterInfoArray)
		{
			if (supporterInfo != null && supporterInfo.charInfoId == charInfoId)
				return supporterInfo;
		}
		return null;
	}
}

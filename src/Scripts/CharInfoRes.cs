/*
 * Scans charInfoArray in order and returns the first non-null kind whose charInfoId matches, or
 * null when none does.
 */
using UnityEngine;

public class CharInfoRes : MonoBehaviour
{
	public CharInfo[] charInfoArray;

	public CharInfo getCharInfo(int charInfoId)
	{
		foreach (CharInfo charInfo in charInfoArray)
		{
			if (charInfo != null && charInfo.charInfoId == charInfoId)
				return charInfo;
		}
		return null;
	}
}

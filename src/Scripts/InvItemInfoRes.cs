/*
 * Scans itemInfoArray in order and returns the first non-null kind with the given itemId, or null
 * when none matches.
 */
using UnityEngine;

public class InvItemInfoRes : MonoBehaviour
{
	public InvItemInfo[] itemInfoArray;

	public InvItemInfo getItemInfo(int itemId)
	{
		foreach (InvItemInfo itemInfo in itemInfoArray)
		{
			if (itemInfo != null && itemInfo.itemId == itemId)
				return itemInfo;
		}
		return null;
	}
}

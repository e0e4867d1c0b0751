/*
 * Inspector data for an NPC: boss flag, message id (-1 by default), head icon path, exp, cash,
 * fame and unit attributes.
 */
using UnityEngine;

[AddComponentMenu("staticRes/NPCInfo")]
public class NPCInfo : MonoBehaviour {
	public bool isBoss;
	public int msgID = -1;
	public ResourcesLoadedInlineTexture2D headIconRef = new ResourcesLoadedInlineTexture2D { assetPath = string.Empty };
	public int exp;
	public int cash;
	public int fame;
	public UnitAttrib unitAttrib = new UnitAttrib();
}

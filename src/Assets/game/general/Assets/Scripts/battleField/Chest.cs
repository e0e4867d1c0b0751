/*
 * A battlefield chest that carries the InvItemInfo set by init.
 */
using UnityEngine;

[AddComponentMenu("battle field/Chest")]
public class Chest : MonoBehaviour {
	public InvItemInfo itemInfo;

	public static int allChestsLayerMask {
		get {
			int layer = LayerMask.NameToLayer("Chests");
			// NameToLayer gives -1 for an unknown layer; the mask is then 0 and matches nothing.
			return layer < 0 ? 0 : 1 << layer;
		}
	}
	public void init(InvItemInfo info)
	{
		itemInfo = info;
	}
}

/*
 * Hit-search helpers. The layer mask excludes the Bullets layer, or covers all layers when that
 * layer does not exist. A collider is mapped to the Unit among its parents.
 */
using UnityEngine;

public static class IAttackedStatic {
	public static int allAttackedLayerMask {
		get {
			int bulletLayer = LayerMask.NameToLayer("Bullets");
			return bulletLayer < 0 ? -1 : ~(1 << bulletLayer);
		}
	}
	public static IAttacked getIAttacked(Collider col)
	{
		return col != null ? col.GetComponentInParent<Unit>() : null;
	}
}

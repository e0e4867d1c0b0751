/*
 * WeaponOnHand subtype with no members of its own, listed under its own menu entry.
 */
using UnityEngine;

[AddComponentMenu("weapon bullet/BowOnHand")]
public class BowOnHand : WeaponOnHand
{
}

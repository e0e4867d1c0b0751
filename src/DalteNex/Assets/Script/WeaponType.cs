/// <summary>
/// Weapon kinds; NONE is first, so it is the default value.
/// </summary>
public enum WeaponType {
	NONE,
	SWORD,
	SPEAR,
	BOW,
}

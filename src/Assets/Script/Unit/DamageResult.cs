/// <summary>
/// The low 24 bits hold the damage amount, and HIT and KILL are flag bits above them.
/// </summary>
[System.Flags]
public enum DamageResult {
	NONE = 0,
	HIT = 1 << 24,
	KILL = 1 << 25,
}

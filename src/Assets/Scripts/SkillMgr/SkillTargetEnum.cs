/// <summary>
/// Flag bits for skill targets, so SELF, ALLY and ENEMY can be combined.
/// </summary>
[System.Flags]
public enum SkillTargetEnum {
	SELF = 1,
	ALLY = 2,
	ENEMY = 4,
}

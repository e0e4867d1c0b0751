/// <summary>
/// Actions in a versus match: attack, skill or end.
/// </summary>
public enum VersusAction {
	ATTACK,
	SKILL,
	END,
}

/// <summary>
/// Actions a Unit can run; NONE marks an empty buffered slot.
/// </summary>
public enum ActionEnum {
	NONE,
	IDLE,
	WALK,
	DIE,
	MELEE_ATTACK,
	SKILL_ATTACK,
	DASH_STEP,
}

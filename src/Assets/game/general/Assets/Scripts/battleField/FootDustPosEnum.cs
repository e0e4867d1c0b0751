/// <summary>
/// Names a left or right foot position.
/// </summary>
public enum FootDustPosEnum {
	LEFT_FOOT,
	RIGHT_FOOT,
}

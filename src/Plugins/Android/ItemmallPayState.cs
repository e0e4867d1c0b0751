/// <summary>
/// Item-mall payment states; IDLE is the only one and the default.
/// </summary>
public enum ItemmallPayState {
	IDLE,
}

/// <summary>
/// Three body regions, numbered 0, 1 and 2 in declaration order.
/// </summary>
public enum BodyPartEnum {
	HEAD,
	BODY,
	LEG,
}

// A character kind, a component on the character prefabs that CharInfoRes lists.
public class CharInfo : CharBaseInfo
{
	public int initLevel = 1;
	public float bodyRadius = 0.5f;
	public SkillInfo[] skillAttacks = new SkillInfo[0];
	public UnitAttrib baseAttrib = new UnitAttrib();
	public UnitAttrib levelUpAttrib = new UnitAttrib();
}

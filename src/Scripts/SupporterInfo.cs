// A supporter kind, a component on the supporter prefabs that SupporterInfoRes lists.
public class SupporterInfo : CharBaseInfo
{
	public SkillInfo[] supporterSkills = new SkillInfo[0];
}

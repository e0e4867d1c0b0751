// ADD values are added to the attribute, GAIN values are percents of it.
public enum UnitAttribModifierEnum
{
	PHY_ATK_ADD,
	PHY_DEF_ADD,
	HP_MAX_ADD,
	HP_MAX_GAIN,
	SUFFER_HEAL_GAIN,
	EXP_GAIN,
}

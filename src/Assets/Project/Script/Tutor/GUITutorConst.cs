/// <summary>
/// Sub-step numbers for the tutorials; the base handler's counter starts at SUB_STEP_0 and counts
/// up.
/// </summary>
public class GUITutorConst
{
	public enum TutorSubStep
	{
		SUB_STEP_0 = 0,
		SUB_STEP_1 = 1,
		SUB_STEP_2 = 2,
		SUB_STEP_3 = 3,
		SUB_STEP_4 = 4,
		SUB_STEP_5 = 5,
		SUB_STEP_6 = 6,
	}
}

// Indices of texts in the Popup group.
public enum TextResID_Popup
{
	NOT_OPEN = 16,
	ENERGY_NOT_AVAILABLE = 46,
	ALLY_BACKING_AWARD_INFO = 161,
	TAO_FA_NOT_AVAILABLE_OFFLINE = 162,
	TAO_FA_NOT_ENTER_LV5 = 163,
}

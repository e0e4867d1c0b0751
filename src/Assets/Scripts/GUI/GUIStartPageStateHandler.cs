using UnityEngine;

// The title screen: btnStart goes offline to the camp, online to the server list
// (through the Daldario sign-in first when that login door is used).
public class GUIStartPageStateHandler : GUIStateHandler
{
	public override string getName()
	{
		return "StartPage";
	}

	public override bool onButtonPressed(GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component)
	{
		if (componentGroup._groupName != "startPage" || component._name != "btnStart")
		{
			return false;
		}
		if (!GameConfig.OnlineMode)
		{
			// Offline goes straight to the camp scene.
			Application.LoadLevel("Rfo_chi_camp");
		}
		else if (GameConfig.DALDARIO_LOGIN_DOOR)
		{
			// The login handler is attached before the sign-in starts; the state is not changed
			// here.
			attachComponentTo<GUILoginStateHandler>(gameObject);
			GameObject.Find("DaldarioObject").GetComponent<DaldarioUI>().CallLogin();
		}
		else
		{
			// Online without the sign-in door, the server list becomes the next state.
			GUIStartPageEventHandler.Instance.updateState(attachComponentTo<GUIBypassListStateHandler>(gameObject));
		}
		return true;
	}
}

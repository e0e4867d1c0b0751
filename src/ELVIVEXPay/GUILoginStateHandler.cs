using UnityEngine;

// The start page's side of the Daldario sign-in: after the sign-in, the server list; for a server without a game
// account, a nickname box (nickname, btnYes creates the account, btnCancel goes back to the start page).
public class GUILoginStateHandler : GUIStateHandler
{
	int _bypassId = -1;
	string _nickname = string.Empty;

	public override string getName()
	{
		return "Login";
	}

	public void ShowServerListBoxByMGame()
	{
		GUIStartPageEventHandler.Instance.updateState(attachComponentTo<GUIBypassListStateHandler>(gameObject));
	}

	public void ShowLoginPageAndNickNameBox(int bypassId)
	{
		GUIStartPageEventHandler.Instance.updateState(this);
		_bypassId = bypassId;
	}

	public override void enterState(EnterStateParam param)
	{
		_bypassId = -1;
		_nickname = string.Empty;
	}

	public override bool onButtonPressed(GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component)
	{
		if (componentGroup._groupName != "login")
		{
			return false;
		}
		if (component._name == "btnYes" && _bypassId >= 0 && _nickname.Trim().Length > 0)
		{
			GameObject.Find("DaldarioObject").GetComponent<DaldarioUI>().CreateGameAC(_nickname.Trim(), _bypassId);
		}
		else if (component._name == "btnCancel")
		{
			GUIStartPageEventHandler.Instance.updateState(attachComponentTo<GUIStartPageStateHandler>(gameObject));
		}
		return true;
	}

	public override bool onDummyDrawComponent(GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component)
	{
		if (componentGroup._groupName != "login" || component._name != "nickname")
		{
			return false;
		}
		_nickname = GUI.TextField(component._rect, _nickname);
		return true;
	}
}

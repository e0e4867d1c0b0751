using UnityEngine;

// Covers the screen with the non-freezable group "waitServer" while a server command runs.
public class GUIPopupWaitServerStateHandler : GUIStateHandler
{
	static GUIPopupWaitServerStateHandler _instance;

	public static GUIPopupWaitServerStateHandler Instance
	{
		get { return _instance; }
	}

	void Awake()
	{
		_instance = this;
	}

	void OnDestroy()
	{
		if (_instance == this)
		{
			_instance = null;
		}
	}

	public void display()
	{
		GUIMain.Instance.setNonFreezableComponentGroup("waitServer");
		// hide clears the group but never calls setFreezeGUI.
		GUIMain.Instance.setFreezeGUI(true);
	}

	public void hide()
	{
		GUIMain.Instance.setNonFreezableComponentGroup(string.Empty);
	}
}

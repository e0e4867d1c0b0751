/*
 * display copies the current settings into the buttons' selected flags before showing them, so
 * changes made elsewhere are seen. A press takes the button's selected flag as the new setting,
 * and every path that does not close the popup saves both settings under BGMusic and SoundEffect.
 */
using UnityEngine;

// Music and sound switches in the non-freezable group "PopupSetting"; online modes add a way back to the login.
public class GUIPopupSettingStateHandler : GUIStateHandler
{
	public enum Mode
	{
		/// <summary>
		/// Only OFFLINE differs here: it hides btnRelogin, while ALL and NORMAL both show it.
		/// </summary>
		OFFLINE,
		ALL,
		NORMAL,
	}

	static GUIPopupSettingStateHandler _instance;

	public static GUIPopupSettingStateHandler Instance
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

	public void display(Mode mode)
	{
		GUIMain guiMain = GUIMain.Instance;
		GUIMain.GUIComponentGroup group = GUIPopupStateHandler.getPopupGroup("PopupSetting", 0);
		guiMain.getGUIComponent(group, "btnMusic")._selected = GameConfig.EnableBackgroundMusic;
		guiMain.getGUIComponent(group, "btnSound")._selected = GameConfig.EnableSoundEffect;
		guiMain.getGUIComponent(group, "btnRelogin")._visible = mode != Mode.OFFLINE;
		guiMain.setNonFreezableComponentGroup("PopupSetting");
	}

	public override bool onButtonPressed(GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component)
	{
		if (componentGroup._groupName != "popupSetting")
		{
			return false;
		}
		switch (component._name)
		{
		case "btnMusic":
			GameConfig.EnableBackgroundMusic = component._selected;
			// Each event handler is checked for null because either one may be absent.
			if (GUIMainEventHandler.Instance != null)
			{
				GUIMainEventHandler.Instance.playMusic(component._selected);
			}
			if (GUIStartPageEventHandler.Instance != null)
			{
				GUIStartPageEventHandler.Instance.playMusic(component._selected);
			}
			break;
		case "btnSound":
			GameConfig.EnableSoundEffect = component._selected;
			break;
		case "btnRelogin":
			// Relogin closes the popup, calls relogin, loads the start scene and returns before
			// the settings are saved.
			GUIMain.Instance.setNonFreezableComponentGroup(string.Empty);
			GameConnectionEvent.Instance.relogin();
			Application.LoadLevel("Rfo_chi_begin");
			return true;
		case "btnClose":
			GUIMain.Instance.setNonFreezableComponentGroup(string.Empty);
			return true;
		}
		// Both music and sound are saved here, and so are presses on any other button name in this
		// group.
		PlayerPrefs.SetInt("BGMusic", GameConfig.EnableBackgroundMusic ? 1 : 0);
		PlayerPrefs.SetInt("SoundEffect", GameConfig.EnableSoundEffect ? 1 : 0);
		PlayerPrefs.Save();
		return true;
	}
}

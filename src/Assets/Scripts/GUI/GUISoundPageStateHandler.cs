/*
 * One answer sets both music and sound, saves them under the same PlayerPrefs keys the settings
 * popup uses, starts or stops the start page music and switches to the start page handler.
 */
using UnityEngine;

// Asks whether to play with sound (btnYes) or without (btnNo), then shows the start page.
public class GUISoundPageStateHandler : GUIStateHandler
{
	public override string getName()
	{
		return "SoundPage";
	}

	public override bool onButtonPressed(GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component)
	{
		// Any other group or button returns false, so another handler can take the press.
		if (componentGroup._groupName != "soundPage" || (component._name != "btnYes" && component._name != "btnNo"))
		{
			return false;
		}
		bool sound = component._name == "btnYes";
		GameConfig.EnableBackgroundMusic = sound;
		GameConfig.EnableSoundEffect = sound;
		PlayerPrefs.SetInt("BGMusic", sound ? 1 : 0);
		PlayerPrefs.SetInt("SoundEffect", sound ? 1 : 0);
		PlayerPrefs.Save();
		GUIStartPageEventHandler.Instance.playMusic(sound);
		GUIStartPageEventHandler.Instance.updateState(attachComponentTo<GUIStartPageStateHandler>(gameObject));
		return true;
	}
}

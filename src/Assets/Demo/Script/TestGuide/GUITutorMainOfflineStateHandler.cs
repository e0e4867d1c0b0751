/*
 * Offline main-screen tutorial with one state and two sub-steps. Pressing btnZhengTao in the menu
 * group moves to sub-step 1, and pressing btnZhengTao in zhengTaoA ends the MAIN tutorial. Each
 * draw redraws the button for the current sub-step above the overlay, with a blinking highlight
 * and a tip.
 */
using UnityEngine;

using Lang = TextResLang;

public class GUITutorMainOfflineStateHandler:GUITutorBaseHandler
{
	public enum TutorState
	{
		DEFAULT,
	};

	private GUIMain.GUIComponentGroup _menu;
	private GUIMain.GUIComponentGroup _zhengTaoA;
	private GUIMain.GUIComponent _btnZhengTao;
	private GUIMain.GUIComponent _menuBtnZhengTao;

	public GUITutorMainOfflineStateHandler ()
	{
	}

	public override string getName ()
	{
		return "TutorMainStateOffline";
	}

	public override void init ()
	{
		_menu = GUIMain.Instance.getGUIComponentGroup ("menu");
		_menuBtnZhengTao = GUIMain.Instance.getGUIComponent (_menu, "btnZhengTao");
		_zhengTaoA = GUIMain.Instance.getGUIComponentGroup ("zhengTaoA");
		_btnZhengTao = GUIMain.Instance.getGUIComponent (_zhengTaoA, "btnZhengTao");
	}

	public override void enterState (EnterStateParam param)
	{		
		setTutorState ((int)TutorState.DEFAULT);
	}

	public override bool onButtonPressed (GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component)
	{
		string groupName = componentGroup._groupName;
		string componentName = component._name;
		// Returns false for the two presses it acts on and true for the rest; the menu press is
		// acted on in any sub-step.
		if (groupName == "menu") {
			if (componentName == "btnZhengTao") {
				nextTutorSubStep ();
				return false;
			}
		} else if (groupName == "zhengTaoA") {
			if (componentName == "btnZhengTao") {
				GUITutorStateHandler.Instance.finishedTutorMode (GUITutorStateHandler.TutorFlag.MAIN, true);
				return false;
			}
		}
		return true;
	}

	public override bool onDummyDrawComponent (GUIMain.GUIComponentGroup componentGroup,int listItemIndex, GUIMain.GUIComponent component)
	{
		Texture2D texDummyButton = component._texture2DList[0];
		Texture2D texDummyBackground = component._texture2DList[1];
		if (_tutorState == (int)TutorState.DEFAULT) {
			if (_tutorSubStep == (int)GUITutorConst.TutorSubStep.SUB_STEP_0) {
				GUI.BeginGroup (_menu._groupRect);
				GUIMain.Instance.drawGUIComponent (_menu, 0, _menuBtnZhengTao);
				// The highlight is inset inside the button: 10 px from the left and 15 px from the
				// top, with width and height shrunk by twice that so it stays centred. A 120×80
				// rect at (100, 50) becomes 100×50 at (110, 65).
				Rect btnRect = _menuBtnZhengTao._rect;
				btnRect.x += 10;
				btnRect.y += 15;
				btnRect.width -= 20;
				btnRect.height -= 30;
				drawBlinkTexture (btnRect, texDummyButton);
				GUI.EndGroup ();
				Rect dummyTextLable = new Rect (100, 200, 400, 120);
                drawTips(dummyTextLable, Lang.get(GameConfig.TextResGroupEnum.GuiTutor, 40), texDummyBackground);
			} else if (_tutorSubStep == (int)GUITutorConst.TutorSubStep.SUB_STEP_1) {
				GUI.BeginGroup (_zhengTaoA._groupRect);
				GUIMain.Instance.drawGUIComponent (_zhengTaoA, 0, _btnZhengTao);
				drawBlinkTexture (_btnZhengTao._rect, texDummyButton);
				GUI.EndGroup ();
				Rect dummyTextLable = new Rect (100, 200, 400, 120);
                drawTips(dummyTextLable, Lang.get(GameConfig.TextResGroupEnum.GuiTutor, 44), texDummyBackground);
			}
		}
		
		// The full-screen dummy button is drawn while either next flag is set, and updatePending
		// runs on every draw.
		if (_enableDummyButtonNextState || _enableDummyButtonNextSubStep) {
			drawDummyButton (_screenRect, string.Empty);
		}
		updatePending ();
		return true;
	}
}

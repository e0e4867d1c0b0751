/*
 * Runs the main-screen tutorial as two separate flows, chosen by GameConfig.OnlineMode on every
 * press and every draw. Online, it steps through HEAD_ICON, CARD and CHAR_INFO: the four head
 * icons are shown, headIcon1 is to be pressed, the card group is pressed twice, and a press in
 * charInfo or on mainB's btnZhengTao ends the MAIN tutorial. Offline, it stays in HEAD_ICON and
 * walks sub-steps 0 to 4, mostly on timers, with one press on the menu's btnBuZheng, and the draw
 * code ends the tutorial once sub-step 4 is reached. In both flows, the press handler decides when
 * to advance and the draw handler redraws the current target above the overlay.
 */
using UnityEngine;

using Lang = TextResLang;


public class GUITutorMainStateHandler:GUITutorBaseHandler
{
	public enum TutorState
	{
		HEAD_ICON,
		CARD,
		CHAR_INFO,
	};

	private GUIMain.GUIComponentGroup _mainA;
	private GUIMain.GUIComponentGroup _mainB;
	private GUIMain.GUIComponentGroup _mainOffline;
	private GUIMain.GUIComponentGroup _charInfo;
	private GUIMain.GUIComponentGroup _mainCard;
	private GUIMain.GUIComponentGroup _menu;
	private GUIMain.GUIComponentGroup _buZhengA;
	private GUIMain.GUIComponent _btnZhengTao;
	private GUIMain.GUIComponent _headIcon1;
	private GUIMain.GUIComponent _headIcon2;
	private GUIMain.GUIComponent _headIcon3;
	private GUIMain.GUIComponent _headIcon4;
	private GUIMain.GUIComponent _btnZhengTaoOffline;		//offline
	private GUIMain.GUIComponent _menubtnBuZheng;		//offline
	private GUIMain.GUIComponent _cardFront;		//offline
	private GUIMain.GUIComponent _cardBack;		//offline

	public GUITutorMainStateHandler ()
	{
	}

	public override string getName ()
	{
		return "TutorMainState";
	}

	public override void init ()
	{
		_mainB = GUIMain.Instance.getGUIComponentGroup ("mainB");
		_btnZhengTao = GUIMain.Instance.getGUIComponent (_mainB, "btnZhengTao");
		_charInfo = GUIMain.Instance.getGUIComponentGroup ("charInfo");
		_mainA = GUIMain.Instance.getGUIComponentGroup ("mainA");
		_headIcon1 = GUIMain.Instance.getGUIComponent (_mainA, "headIcon1");
		_headIcon2 = GUIMain.Instance.getGUIComponent (_mainA, "headIcon2");
		_headIcon3 = GUIMain.Instance.getGUIComponent (_mainA, "headIcon3");
		_headIcon4 = GUIMain.Instance.getGUIComponent (_mainA, "headIcon4");
		_mainCard = GUIMain.Instance.getGUIComponentGroup ("mainCard");
		_menu = GUIMain.Instance.getGUIComponentGroup ("menu");
		_menubtnBuZheng = GUIMain.Instance.getGUIComponent (_menu, "btnBuZheng");
		_buZhengA = GUIMain.Instance.getGUIComponentGroup ("buZhengA");
		_cardFront = GUIMain.Instance.getGUIComponent (_buZhengA, "cardFront");
		_cardBack = GUIMain.Instance.getGUIComponent (_buZhengA, "cardBack");
	}

	public override void enterState (EnterStateParam param)
	{		
		setTutorState ((int)TutorState.HEAD_ICON);
	}

	/// <summary>
	/// Returns false for the presses it acts on and true for the rest; offline, every press goes to
	/// onButtonOfflinePressed instead.
	/// </summary>
	public override bool onButtonPressed (GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component)
	{
		if (!GameConfig.OnlineMode) {
			return onButtonOfflinePressed (componentGroup, listItemIndex, component);
		} else {
			string groupName = componentGroup._groupName;
			string componentName = component._name;

			// Any component in charInfo ends the tutorial whatever the state, as does btnZhengTao
			// in mainB.
			if (groupName == "charInfo") {
				GUITutorStateHandler.Instance.finishedTutorMode (GUITutorStateHandler.TutorFlag.MAIN, true);
				return false;
			} else if (groupName == "mainA") {
				if (_tutorState == (int)TutorState.HEAD_ICON) {
					if (componentName == "headIcon1") {
						nextTutorState ();
						return false;
					}
				}
			} else if (groupName == "mainCard") {
				// Any component of mainCard counts: the first press in CARD moves to sub-step 1,
				// and the second moves on to the next state.
				if (_tutorState == (int)TutorState.CARD) {
					if (_tutorSubStep == (int)GUITutorConst.TutorSubStep.SUB_STEP_0) {
						nextTutorSubStep ();
						return false;
					} else if (_tutorSubStep == (int)GUITutorConst.TutorSubStep.SUB_STEP_1) {
						nextTutorState ();
						return false;
					}
				}
			} else if (groupName == "mainB") {
				if (componentName == "btnZhengTao") {
					GUITutorStateHandler.Instance.finishedTutorMode (GUITutorStateHandler.TutorFlag.MAIN, true);
					return false;
				}
			} 

			return true;
		}
	}

	public override bool onDummyDrawComponent (GUIMain.GUIComponentGroup componentGroup,int listItemIndex, GUIMain.GUIComponent component)
	{
		if (!GameConfig.OnlineMode) {
			return onDummyDrawOfflineComponent (componentGroup, listItemIndex, component);
		}

		// The component passed in must carry at least two textures: index 0 is the highlight and
		// index 1 is the tip background.
		Texture2D texDummyButton = component._texture2DList[0];
		Texture2D texDummyBackground = component._texture2DList[1];
		if (_tutorState == (int)TutorState.HEAD_ICON) {
			// Sub-step 0 highlights all four head icons and moves on through waitTimeNextSubStep.
			// Sub-step 1 blinks only headIcon1, and pressing it is the only way out of HEAD_ICON.
			if (_tutorSubStep == (int)GUITutorConst.TutorSubStep.SUB_STEP_0) {
				GUI.BeginGroup (_mainA._groupRect);
				GUIMain.Instance.drawGUIComponent (_mainA, 0, _headIcon1);
				GUIMain.Instance.drawScaleTexture (_headIcon1._rect, texDummyButton);
				GUIMain.Instance.drawGUIComponent (_mainA, 0, _headIcon2);
				GUIMain.Instance.drawScaleTexture (_headIcon2._rect, texDummyButton);
				GUIMain.Instance.drawGUIComponent (_mainA, 0, _headIcon3);
				GUIMain.Instance.drawScaleTexture (_headIcon3._rect, texDummyButton);
				GUIMain.Instance.drawGUIComponent (_mainA, 0, _headIcon4);
				GUIMain.Instance.drawScaleTexture (_headIcon4._rect, texDummyButton);
				GUI.EndGroup ();
				Rect dummyTextLable = new Rect (100, 200, 400, 120);
                drawTips(dummyTextLable, Lang.get(GameConfig.TextResGroupEnum.GuiTutor, 0), texDummyBackground);
				waitTimeNextSubStep ();
			} else if (_tutorSubStep == (int)GUITutorConst.TutorSubStep.SUB_STEP_1) {
				GUI.BeginGroup (_mainA._groupRect);
				GUIMain.Instance.drawGUIComponent (_mainA, 0, _headIcon1);
				drawBlinkTexture (_headIcon1._rect, texDummyButton);
				GUI.EndGroup ();
				Rect dummyTextLable = new Rect (100, 200, 400, 120);
                drawTips(dummyTextLable, Lang.get(GameConfig.TextResGroupEnum.GuiTutor, 1), texDummyBackground);
			}
		} else if (_tutorState == (int)TutorState.CARD) {
			if (_tutorSubStep == (int)GUITutorConst.TutorSubStep.SUB_STEP_0
				|| _tutorSubStep == (int)GUITutorConst.TutorSubStep.SUB_STEP_1) {
				// headIcon1 is drawn again so it stays visible above the overlay while the card
				// group is shown.
				GUI.BeginGroup (_mainA._groupRect);
				GUIMain.Instance.drawGUIComponent (_mainA, 0, _headIcon1);
				GUI.EndGroup ();
				GUI.BeginGroup (_mainCard._groupRect);
				GUIMain.Instance.drawGUIComponentGroup (_mainCard);
				GUI.EndGroup ();
				// The blink is drawn after EndGroup, so the group rect is read in the outer
				// coordinate space and the highlight covers the whole card group.
				drawBlinkTexture (_mainCard._groupRect, texDummyButton);
				Rect dummyTextLable = new Rect (100, 200, 400, 120);
                drawTips(dummyTextLable, Lang.get(GameConfig.TextResGroupEnum.GuiTutor, 2), texDummyBackground);
			}
		} else if (_tutorState == (int)TutorState.CHAR_INFO) {
			if (_tutorSubStep == (int)GUITutorConst.TutorSubStep.SUB_STEP_0) {
				// The whole charInfo group is highlighted, since a press on any part of it ends
				// the tutorial.
				GUI.BeginGroup (_charInfo._groupRect);
				GUIMain.Instance.drawGUIComponentGroup (_charInfo);
				GUI.EndGroup ();
				drawBlinkTexture (_charInfo._groupRect, texDummyButton);
				Rect dummyTextLable = new Rect (100, 200, 400, 120);
                drawTips(dummyTextLable, Lang.get(GameConfig.TextResGroupEnum.GuiTutor, 3), texDummyBackground);
			}
		}

		// The full-screen dummy button is drawn while either next flag is set, and updatePending
		// runs on every draw, online or offline.
		if (_enableDummyButtonNextState || _enableDummyButtonNextSubStep) {
			drawDummyButton (_screenRect, string.Empty);
		}
		updatePending ();
		return true;
	}
	
	/// <summary>
	/// Offline, only btnBuZheng in the menu group is acted on, in any sub-step; the timed sub-steps
	/// of the offline draw need no press.
	/// </summary>
	public bool onButtonOfflinePressed (GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component)
	{
		string groupName = componentGroup._groupName;
		string componentName = component._name;
		if (groupName == "menu") {
			if (componentName == "btnBuZheng") {
				nextTutorSubStep ();
				return false;
			}
		} 
		return true;
	}
	
	/// <summary>
	/// Offline draw flow, in HEAD_ICON only. Sub-step 0 shows a tip and waits. Sub-step 1
	/// highlights btnBuZheng until it is pressed. Sub-steps 2 and 3 highlight the card front and
	/// back on timers, both with tip 2. From sub-step 4 on, the MAIN tutorial is ended.
	/// </summary>
	public bool onDummyDrawOfflineComponent (GUIMain.GUIComponentGroup componentGroup,int listItemIndex, GUIMain.GUIComponent component)
	{
		Texture2D texDummyButton = component._texture2DList[0];
		Texture2D texDummyBackground = component._texture2DList[1];
		if (_tutorState == (int)TutorState.HEAD_ICON) {
			if (_tutorSubStep == (int)GUITutorConst.TutorSubStep.SUB_STEP_0) {
				// Offline tips each use their own screen position, unlike the fixed (100, 200)
				// used by every online tip here.
				Rect dummyTextLable = new Rect (280, 260, 400, 120);
                drawTips(dummyTextLable, Lang.get(GameConfig.TextResGroupEnum.GuiTutor, 0), texDummyBackground);
				waitTimeNextSubStep ();
			} else if (_tutorSubStep == (int)GUITutorConst.TutorSubStep.SUB_STEP_1) {
				GUI.BeginGroup (_menu._groupRect); 
				GUIMain.Instance.drawGUIComponent (_menu, 0, _menubtnBuZheng);
				GUIMain.Instance.drawScaleTexture (_menubtnBuZheng._rect, texDummyButton);
				GUI.EndGroup ();
				Rect dummyTextLable = new Rect (260, 410, 400, 120);
                drawTips(dummyTextLable, Lang.get(GameConfig.TextResGroupEnum.GuiTutor, 1), texDummyBackground);
			} else if (_tutorSubStep == (int)GUITutorConst.TutorSubStep.SUB_STEP_2) {
				GUI.BeginGroup (_buZhengA._groupRect);
				GUIMain.Instance.drawGUIComponent (_buZhengA, 0, _cardFront);
				GUIMain.Instance.drawScaleTexture (_cardFront._rect, texDummyButton);
				GUI.EndGroup ();
				Rect dummyTextLable = new Rect (480, 210, 400, 120);
                drawTips(dummyTextLable, Lang.get(GameConfig.TextResGroupEnum.GuiTutor, 2), texDummyBackground);
				waitTimeNextSubStep ();
			} else if (_tutorSubStep == (int)GUITutorConst.TutorSubStep.SUB_STEP_3) {
				GUI.BeginGroup (_buZhengA._groupRect);
				GUIMain.Instance.drawGUIComponent (_buZhengA, 0, _cardBack);
				GUIMain.Instance.drawScaleTexture (_cardBack._rect, texDummyButton);
				GUI.EndGroup ();
				Rect dummyTextLable = new Rect (100, 210, 400, 120);
                drawTips(dummyTextLable, Lang.get(GameConfig.TextResGroupEnum.GuiTutor, 2), texDummyBackground);
				waitTimeNextSubStep ();
			} else if (_tutorSubStep >= (int)GUITutorConst.TutorSubStep.SUB_STEP_4) {
				GUITutorStateHandler.Instance.finishedTutorMode (GUITutorStateHandler.TutorFlag.MAIN, true);
			}
		} 
		
		if (_enableDummyButtonNextState || _enableDummyButtonNextSubStep) {
			drawDummyButton (_screenRect, string.Empty);
		}
		updatePending ();
		return true;
	}
}

/*
 * Leads the player to pick a stage and start it, in one state with sub-steps 0 to 6. Presses on
 * btnMain, on the main screen's btnZhengTao and on btnStageType (twice) each advance a sub-step
 * through onButtonPressed. Sub-step 4 is passed inside the draw code: it asks the stage handler to
 * select 401 and records which list row the selection landed on. A list press on btnSelectStage
 * then leads to the last step, where pressing zhengTaoA's btnZhengTao ends the TAO_FA tutorial.
 * Each draw redraws the control for the current sub-step with a blinking highlight and a tip.
 */
using UnityEngine;

using Lang = TextResLang;

public class GUITutorTaoFaStateHandler:GUITutorBaseHandler
{

	private GUIMain.GUIComponentGroup _menu;
	private GUIMain.GUIComponent _btnMain;
	private GUIMain.GUIComponentGroup _mainB;
	private GUIMain.GUIComponent _btnZhengTao;
	private GUIMain.GUIComponentGroup _mainOffline;
	private GUIMain.GUIComponent _btnZhengTaoOffline;
	private GUIMain.GUIComponentGroup _zhengTaoA;
	private GUIMain.GUIComponent _btnZhengTaoStage;
	private GUIMain.GUIComponentGroup _zhengTaoB;
	private GUIMain.GUIComponent _btnStageType;
	private GUIMain.GUIComponentGroup _zhengTaoVScroll;
	private GUIMain.GUIComponent _btnSelectStage;
	/// <summary>
	/// The stage-list row redrawn in sub-step 5: 1 when the selected stage id is 402, otherwise 0.
	/// It is set in sub-step 4.
	/// </summary>
	private int _stageIndexSelected = 0;


	public GUITutorTaoFaStateHandler ()
	{
	}

	public enum TutorState
	{
		SELECT_TAO_FA,
	};
		
	public override string getName ()
	{
		return "TutorTaoFaState";
	}

	public override void init ()
	{
		_menu = GUIMain.Instance.getGUIComponentGroup ("menu");
		_btnMain = GUIMain.Instance.getGUIComponent (_menu, "btnMain");
		_mainB = GUIMain.Instance.getGUIComponentGroup ("mainB");
		_btnZhengTao = GUIMain.Instance.getGUIComponent (_mainB, "btnZhengTao");
		_zhengTaoA = GUIMain.Instance.getGUIComponentGroup ("zhengTaoA");
		_btnZhengTaoStage = GUIMain.Instance.getGUIComponent (_zhengTaoA, "btnZhengTao");
		_zhengTaoB = GUIMain.Instance.getGUIComponentGroup ("zhengTaoB");
		_btnStageType = GUIMain.Instance.getGUIComponent (_zhengTaoB, "btnStageType");
		_zhengTaoVScroll = GUIMain.Instance.getGUIComponentGroup ("zhengTaoVScroll");
		_btnSelectStage = GUIMain.Instance.getGUIComponent (_zhengTaoVScroll, "btnSelectStage");

		// The offline main group is looked up as well, because sub-step 1 draws whichever of the
		// two main screens matches the server.
		_mainOffline = GUIMain.Instance.getGUIComponentGroup ("mainOffline");
		_btnZhengTaoOffline = GUIMain.Instance.getGUIComponent (_mainOffline, "btnZhengTao");
		
	}
	
	public override void enterState (EnterStateParam param)
	{		
		setTutorState ((int)TutorState.SELECT_TAO_FA);
	}

	public override void leaveState ()
	{
	}

	/// <summary>
	/// List presses arrive here rather than in onButtonPressed; btnSelectStage advances the
	/// sub-step without checking the state or sub-step.
	/// </summary>
	public override bool onListItemPressed (GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component)
	{
		string groupName = componentGroup._groupName;
		string componentName = component._name;

		if (groupName == "zhengTaoVScroll") {
			if (componentName == "btnSelectStage") {
				nextTutorSubStep ();
				return false;
			}
		}

		return true;
	}

	public override bool onButtonPressed (GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component)
	{
		string groupName = componentGroup._groupName;
		string componentName = component._name;

		// Both main-screen groups are handled, so the press counts on whichever screen is showing;
		// each advance happens only in SELECT_TAO_FA.
		if (groupName == "menu") {
			if (componentName == "btnMain") {
				if (_tutorState == (int)TutorState.SELECT_TAO_FA) {
					nextTutorSubStep ();
					return false;
				}
			}
		} else if (groupName == "mainB") {
			if (componentName == "btnZhengTao") {
				if (_tutorState == (int)TutorState.SELECT_TAO_FA) {
					nextTutorSubStep ();
					return false;
				}
			}
		} else if (groupName == "mainOffline") {
			if (componentName == "btnZhengTao") {
				if (_tutorState == (int)TutorState.SELECT_TAO_FA) {
					nextTutorSubStep ();
					return false;
				}
			}
		} else if (groupName == "zhengTaoA") {
			// This press ends the tutorial in any state or sub-step and returns false.
			if (componentName == "btnZhengTao") {
				GUITutorStateHandler.Instance.finishedTutorMode (GUITutorStateHandler.TutorFlag.TAO_FA, true);
				return false;
			}
		} else if (groupName == "zhengTaoB") {
			if (componentName == "btnStageType") {
				if (_tutorState == (int)TutorState.SELECT_TAO_FA) {
					nextTutorSubStep ();
					return false;
				}
			}
		}

		return true;
	}

	public override bool onDummyDrawComponent (GUIMain.GUIComponentGroup componentGroup,int listItemIndex, GUIMain.GUIComponent component)
	{
		Texture2D texDummyButton = component._texture2DList[0];
		Texture2D texDummyBackground = component._texture2DList[1];
		if (_tutorState == (int)TutorState.SELECT_TAO_FA) {
			if (_tutorSubStep == (int)GUITutorConst.TutorSubStep.SUB_STEP_0) {
				GUI.BeginGroup (_menu._groupRect);
				GUIMain.Instance.drawGUIComponent (_menu, 0, _btnMain);
				drawBlinkTexture (_btnMain._rect, texDummyButton);
				GUI.EndGroup ();
				Rect dummyTextLable = new Rect (100, 200, 400, 120);
                drawTips(dummyTextLable, Lang.get(GameConfig.TextResGroupEnum.GuiTutor, 39), texDummyBackground);
			} else if (_tutorSubStep == (int)GUITutorConst.TutorSubStep.SUB_STEP_1) {
				// The choice here uses GameConfig.GameServerID, not GameConfig.OnlineMode as the
				// other tutorial handlers do.
				if (GameConfig.GameServerID == GameConfig.ServerID.SERVER_OFFLINE) {
					GUI.BeginGroup (_mainOffline._groupRect);
					GUIMain.Instance.drawGUIComponent (_mainOffline, 0, _btnZhengTaoOffline);
					drawBlinkTexture (_btnZhengTaoOffline._rect, texDummyButton);
					GUI.EndGroup ();
					Rect dummyTextLable = new Rect (280, 200, 400, 120);
                    drawTips(dummyTextLable, Lang.get(GameConfig.TextResGroupEnum.GuiTutor, 40), texDummyBackground);
				} else {
					GUI.BeginGroup (_mainB._groupRect);
					GUIMain.Instance.drawGUIComponent (_mainB, 0, _btnZhengTao);
					drawBlinkTexture (_btnZhengTao._rect, texDummyButton);
					GUI.EndGroup ();
					Rect dummyTextLable = new Rect (100, 200, 400, 120);
                    drawTips(dummyTextLable, Lang.get(GameConfig.TextResGroupEnum.GuiTutor, 40), texDummyBackground);
				}
			} else if (_tutorSubStep == (int)GUITutorConst.TutorSubStep.SUB_STEP_2) {
				// Sub-steps 2 and 3 highlight the same btnStageType with tips 41 and 42, so it
				// takes two presses on it to reach sub-step 4.
				GUI.BeginGroup (_zhengTaoB._groupRect);
				GUIMain.Instance.drawGUIComponent (_zhengTaoB, 0, _btnStageType);
				drawBlinkTexture (_btnStageType._rect, texDummyButton);
				GUI.EndGroup ();
				Rect dummyTextLable = new Rect (200, 200, 400, 120);
                drawTips(dummyTextLable, Lang.get(GameConfig.TextResGroupEnum.GuiTutor, 41), texDummyBackground);
			} else if (_tutorSubStep == (int)GUITutorConst.TutorSubStep.SUB_STEP_3) {
				GUI.BeginGroup (_zhengTaoB._groupRect);
				GUIMain.Instance.drawGUIComponent (_zhengTaoB, 0, _btnStageType);
				drawBlinkTexture (_btnStageType._rect, texDummyButton);
				GUI.EndGroup ();
				Rect dummyTextLable = new Rect (200, 200, 400, 120);
                drawTips(dummyTextLable, Lang.get(GameConfig.TextResGroupEnum.GuiTutor, 42), texDummyBackground);
			} else if (_tutorSubStep == (int)GUITutorConst.TutorSubStep.SUB_STEP_4) {
				// Sub-step 4 draws nothing. On its first frame it selects 401, reads back the
				// selected id and advances at once, so this block runs only once per pass.
				GUIZhengTaoStateHandler zhengTaoStateHandler = GUIZhengTaoStateHandler.attachComponentTo<GUIZhengTaoStateHandler> (gameObject);
				zhengTaoStateHandler.autoStageSelect (401, true);
				 // For example, a selected id of 402 gives row 1, while 401 or any other id gives
				 // row 0.
				 _stageIndexSelected = zhengTaoStateHandler.getSelectedStageId () != 402 ? 0 : 1;
				nextTutorSubStep ();
			} else if (_tutorSubStep == (int)GUITutorConst.TutorSubStep.SUB_STEP_5) {
				GUI.BeginGroup (_zhengTaoVScroll._groupRect);
				// Every list component is drawn with row _stageIndexSelected, so only that row
				// appears above the overlay.
				for (int i = 0; i < _zhengTaoVScroll._guiComponentList.Length; i++) {
					GUIMain.Instance.drawGUIComponent (_zhengTaoVScroll, _stageIndexSelected, _zhengTaoVScroll._guiComponentList [i], i);
				}
				drawBlinkTexture (_btnSelectStage._rect, texDummyButton);
				GUI.EndGroup ();
				Rect dummyTextLable = new Rect (100, 200, 400, 120);
                drawTips(dummyTextLable, Lang.get(GameConfig.TextResGroupEnum.GuiTutor, 43), texDummyBackground);
			} else if (_tutorSubStep == (int)GUITutorConst.TutorSubStep.SUB_STEP_6) {
				GUI.BeginGroup (_zhengTaoA._groupRect);
				GUIMain.Instance.drawGUIComponent (_zhengTaoA, 0, _btnZhengTaoStage);
				drawBlinkTexture (_btnZhengTaoStage._rect, texDummyButton);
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

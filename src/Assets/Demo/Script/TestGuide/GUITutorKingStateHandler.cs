/*
 * Guides the player through the king screen: collect salary, look at the rank-up button, then go
 * back. onButtonPressed advances _tutorState when the highlighted button is pressed.
 * onDummyDrawComponent redraws the current state's button above the overlay along with a tip. The
 * RANK step needs no press, because its draw calls waitTimeNextState every frame. The back button
 * ends the KING tutorial from any state.
 */
using UnityEngine;

using Lang = TextResLang;

public class GUITutorKingStateHandler:GUITutorBaseHandler
{
	private GUIMain.GUIComponentGroup _kingA;
	private GUIMain.GUIComponentGroup _kingDetail;
	private GUIMain.GUIComponent _btnBack;
	private GUIMain.GUIComponent _btnGainSalary;
	private GUIMain.GUIComponent _btnUpRank;

	public GUITutorKingStateHandler ()
	{
	}

	public enum TutorState
	{
		SALARY,
		RANK,
		BACK,
	};

	public override string getName ()
	{
		return "TutorMainState";
	}

	public override void init ()
	{
		_kingA = GUIMain.Instance.getGUIComponentGroup ("kingA");
		_btnBack = GUIMain.Instance.getGUIComponent (_kingA, "btnBack");
		_kingDetail = GUIMain.Instance.getGUIComponentGroup ("kingDetail");
		_btnGainSalary = GUIMain.Instance.getGUIComponent (_kingDetail, "btnGainSalary");
		_btnUpRank = GUIMain.Instance.getGUIComponent (_kingDetail, "btnUpRank");
	}

	public override void enterState (EnterStateParam param)
	{
		setTutorState ((int)TutorState.SALARY);
	}

	/// <summary>
	/// Returns false for the presses it acts on and true for the rest; btnGainSalary only counts in
	/// SALARY, and btnUpRank only in RANK at sub-step 0.
	/// </summary>
	public override bool onButtonPressed (GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component)
	{
		string groupName = componentGroup._groupName;
		string componentName = component._name;

		if (groupName == "kingDetail") {
			if (componentName == "btnGainSalary") {
				if (_tutorState == (int)TutorState.SALARY) {					
					nextTutorState ();
					return false;
				}
			} else if (componentName == "btnUpRank") {
				if (_tutorState == (int)TutorState.RANK 
					&& _tutorSubStep == (int)GUITutorConst.TutorSubStep.SUB_STEP_0) {					
					nextTutorState ();
					return false;
				}
			}
		} else if (groupName == "kingA") {
			// btnBack is not checked against the state, so pressing it early still ends the KING
			// tutorial.
			if (componentName == "btnBack") {
				GUITutorStateHandler.Instance.finishedTutorMode (GUITutorStateHandler.TutorFlag.KING, true);
				return false;
			}
		}
		return true;
	}

	public override bool onDummyDrawComponent (GUIMain.GUIComponentGroup componentGroup,int listItemIndex, GUIMain.GUIComponent component)
	{
		// The component passed in must carry at least two textures: index 0 is the highlight drawn
		// over buttons and index 1 is the tip background.
		Texture2D texDummyButton = component._texture2DList[0];
		Texture2D texDummyBackground = component._texture2DList[1];
		if (_tutorState == (int)TutorState.SALARY) {
			if (_tutorSubStep == (int)GUITutorConst.TutorSubStep.SUB_STEP_0) {
				GUI.BeginGroup (_kingDetail._groupRect);
				GUIMain.Instance.drawGUIComponent (_kingDetail, 0, _btnGainSalary);
				drawBlinkTexture (_btnGainSalary._rect, texDummyButton);
				GUI.EndGroup ();
				Rect dummyTextLable = new Rect (100, 200, 400, 120);
                drawTips(dummyTextLable, Lang.get(GameConfig.TextResGroupEnum.GuiTutor, 4), texDummyBackground);
			}
		} else if (_tutorState == (int)TutorState.RANK) {
			if (_tutorSubStep == (int)GUITutorConst.TutorSubStep.SUB_STEP_0) {
				GUI.BeginGroup (_kingDetail._groupRect);
				GUIMain.Instance.drawGUIComponent (_kingDetail, 0, _btnUpRank);
				// Unlike the other steps, this one draws a plain scaled texture rather than a
				// blinking one, and it leaves the move to BACK to waitTimeNextState instead of a
				// press.
				GUIMain.Instance.drawScaleTexture (_btnUpRank._rect, texDummyButton);
				GUI.EndGroup ();
				Rect dummyTextLable = new Rect (100, 200, 400, 120);
                drawTips(dummyTextLable, Lang.get(GameConfig.TextResGroupEnum.GuiTutor, 5), texDummyBackground);
				waitTimeNextState ();
			}
		} else if (_tutorState == (int)TutorState.BACK) {
			if (_tutorSubStep == (int)GUITutorConst.TutorSubStep.SUB_STEP_0) {
				GUI.BeginGroup (_kingA._groupRect);
				GUIMain.Instance.drawGUIComponent (_kingA, 0, _btnBack);
				drawBlinkTexture (_btnBack._rect, texDummyButton);
				GUI.EndGroup ();
			}
		}

		// The full-screen dummy button is drawn while either next flag is set, and updatePending
		// runs on every draw.
		if(_enableDummyButtonNextState || _enableDummyButtonNextSubStep)
		{
			drawDummyButton(_screenRect, string.Empty);
		}
		updatePending ();
		return true;		
	}
}

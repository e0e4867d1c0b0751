/*
 * Walks the player through a first item-mall purchase as three presses: the menu's btnShangCheng,
 * the shop's radItem tab, then the buy button beside the slot holding 4001. onButtonPressed
 * advances _tutorSubStep when the expected control is pressed. onDummyDrawComponent redraws that
 * control above the tutorial overlay with a blinking highlight on every frame. Offline, the buy
 * press ends the tutorial at once. Online, the handler waits for buyItemmallEvent, which
 * enterState subscribes and leaveState unsubscribes, and buyItemmallResult finishes the tutorial
 * when the reply is a success.
 */
using UnityEngine;
public class GUITutorBuyItemmallStateHandler:GUITutorBaseHandler
{
	private GUIMain.GUIComponentGroup _menu;
	private GUIMain.GUIComponent _btnShangCheng;
	private GUIMain.GUIComponentGroup _shangChengRad;
	private GUIMain.GUIComponent _radItem;
	private GUIMain.GUIComponentGroup _shangChengScroll;
	private GUIMain.GUIComponent _btnBuy;
	/// <summary>
	/// Set by the first online buy press and cleared by buyItemmallResult on any server reply;
	/// while it is set, further buy presses return true instead of being acted on again.
	/// </summary>
	private bool _waitServerResult;

	public GUITutorBuyItemmallStateHandler ()
	{
	}

	public enum TutorState
	{
		BUY_ITEM,
	}

	public override string getName ()
	{
		return "TutorBuyItemmallState";
	}

	/// <summary>
	/// Caches the groups and components by name; the draw code reads their rects every frame, so
	/// init has to run before the first draw.
	/// </summary>
	public override void init ()
	{
		_menu = GUIMain.Instance.getGUIComponentGroup ("menu");
		_btnShangCheng = GUIMain.Instance.getGUIComponent (_menu, "btnShangCheng");
		_shangChengRad = GUIMain.Instance.getGUIComponentGroup ("shangChengRad");
		_radItem = GUIMain.Instance.getGUIComponent (_shangChengRad, "radItem");
		_shangChengScroll = GUIMain.Instance.getGUIComponentGroup ("shangChengScroll");
		_btnBuy = GUIMain.Instance.getGUIComponent (_shangChengScroll, "btnBuy");
	}

	public override void enterState (EnterStateParam param)
	{
		setTutorState ((int)TutorState.BUY_ITEM);

		// Paired with the removal in leaveState; a delegate added twice is invoked twice, so each
		// enter must be matched by a leave.
		GameConnectionEvent.Instance.buyItemmallEvent += buyItemmallResult;
	}

	public override void leaveState ()
	{
		GameConnectionEvent.Instance.buyItemmallEvent -= buyItemmallResult;
	}

	/// <summary>
	/// Returns false for the press it acts on and true for every other press. The menu and radio
	/// presses only count in their own sub-step, while the buy press is acted on in any sub-step.
	/// </summary>
	public override bool onButtonPressed (GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component)
	{
		string groupName = componentGroup._groupName;
		string componentName = component._name;

		if (groupName == "menu") {
			if (componentName == "btnShangCheng" && _tutorState == (int)TutorState.BUY_ITEM 
				&& _tutorSubStep == (int)GUITutorConst.TutorSubStep.SUB_STEP_0) {
				nextTutorSubStep ();
				return false;
			}
		} else if (groupName == "shangChengRad") {
			if (componentName == "radItem" && _tutorState == (int)TutorState.BUY_ITEM 
				&& _tutorSubStep == (int)GUITutorConst.TutorSubStep.SUB_STEP_1) {
				nextTutorSubStep ();
				return false;
			}
		} else if (groupName == "shangChengScroll") {
			if (componentName == "btnBuy") {
				// Offline there is no server reply to wait for, so the tutorial ends right here,
				// after the shop handler's static _tutorForceIgnoreBuyConfirm flag is set.
				if (!GameConfig.OnlineMode) {
					GUIShangChengStateHandler._tutorForceIgnoreBuyConfirm = true;
					GUITutorStateHandler.Instance.finishedTutorMode (GUITutorStateHandler.TutorFlag.BUY_ITEMMALL, true);
					nextTutorSubStep ();
					return false;
				} else {
					// The first online press sets the same flag and starts waiting; a press while
					// a reply is still pending falls through with true.
					if (!_waitServerResult) {
						GUIShangChengStateHandler._tutorForceIgnoreBuyConfirm = true;
						_waitServerResult = true;
						return false;
					} else {
						return true;
					}
				}
			}
		}

		return true;
	}

	public override bool onDummyDrawComponent (GUIMain.GUIComponentGroup componentGroup,int listItemIndex, GUIMain.GUIComponent component)
	{
		Texture2D texDummyButton = component._texture2DList[0];
		Texture2D texDummyBackground = component._texture2DList[1];
		if (_tutorState == (int)TutorState.BUY_ITEM) {
			if (_tutorSubStep == (int)GUITutorConst.TutorSubStep.SUB_STEP_0) {
				GUI.BeginGroup (_menu._groupRect);
				GUIMain.Instance.drawGUIComponent (_menu, 0, _btnShangCheng);
				drawBlinkTexture (_btnShangCheng._rect, texDummyButton);
				GUI.EndGroup ();

				Rect dummyTextLable = new Rect (100, 200, 400, 120);
				drawTips (dummyTextLable, TextResLang.get (GameConfig.TextResGroupEnum.GuiTutor, 21), texDummyBackground);
			} else if (_tutorSubStep == (int)GUITutorConst.TutorSubStep.SUB_STEP_1) {
				GUI.BeginGroup (_shangChengRad._groupRect);
				GUIMain.Instance.drawGUIComponent (_shangChengRad, 0, _radItem);
				drawBlinkTexture (_radItem._rect, texDummyButton);
				GUI.EndGroup ();
			} else if (_tutorSubStep == (int)GUITutorConst.TutorSubStep.SUB_STEP_2
			          || _tutorSubStep == (int)GUITutorConst.TutorSubStep.SUB_STEP_3
			          || _tutorSubStep == (int)GUITutorConst.TutorSubStep.SUB_STEP_4) {
				// Gets the shop handler on this game object and looks up the slot index of 4001;
				// -1 means no such slot, and then nothing of the list is drawn this frame.
				GUIShangChengStateHandler shangChengStateHandler = GUIShangChengStateHandler.attachComponentTo<GUIShangChengStateHandler> (gameObject);
				if (shangChengStateHandler != null) {
					int itemIndex = shangChengStateHandler.findItemmallSlotIndex (4001);
					if (itemIndex != -1) {
						// Slots are laid out two per row: index 5 gives column 1 and row 2.
						int indexOfLine = itemIndex % 2;
						int indexOfV = itemIndex / 2;
						// Scrolling happens only on the frame that arrives in sub-step 2. Forcing
						// the step to 3 right after keeps later frames from scrolling again, and a
						// sub-step of 4 is also pulled back to 3.
						if (_tutorSubStep == (int)GUITutorConst.TutorSubStep.SUB_STEP_2) {
							shangChengStateHandler.scrollPos (indexOfV);
						}
						_tutorSubStep = (int)GUITutorConst.TutorSubStep.SUB_STEP_3;

						GUI.BeginGroup (_shangChengRad._groupRect);
						GUIMain.Instance.drawGUIComponent (_shangChengRad, 0, _radItem);
						GUI.EndGroup ();

						GUI.BeginGroup (_shangChengScroll._groupRect);

						// The calls with itemIndex and then -1 bracket the redraw of that one row,
						// which passes row indexOfV to every component in the scroll group.
						shangChengStateHandler.tutorDrawComponent (itemIndex);

						for (int i = 0; i < _shangChengScroll._guiComponentList.Length; i++) {
							GUIMain.Instance.drawGUIComponent (_shangChengScroll, indexOfV, _shangChengScroll._guiComponentList [i], i);
						}

						shangChengStateHandler.tutorDrawComponent (-1);

						// The buy button's rect belongs to the first slot, so it is shifted one
						// column width per column and one row step per row; column 1, row 2 moves
						// it by _item2DeltaX and by 2 × _nextItemDeltaY.
						Rect btnDummyRect = _btnBuy._rect;
						btnDummyRect.x += indexOfLine * shangChengStateHandler._item2DeltaX;
						btnDummyRect.y += indexOfV * _shangChengScroll._listItemDetail._nextItemDeltaY;
						drawBlinkTexture (btnDummyRect, texDummyButton);

						GUI.EndGroup ();
					}
				}
			}
		}

		// Runs on every draw, whatever the step: the full-screen dummy button appears while either
		// next flag is set, and updatePending is called each frame.
		if (_enableDummyButtonNextState || _enableDummyButtonNextSubStep) {
			drawDummyButton (_screenRect, string.Empty);
		}
		updatePending ();
		return true;	
	}

	/// <summary>
	/// Any reply clears the wait flag so the buy button can be pressed again; only a successful
	/// result while still in BUY_ITEM completes the tutorial.
	/// </summary>
	public void buyItemmallResult (bool result, string statusCode, GameBuyItemmallData buyItemmallData)
	{
		_waitServerResult = false;
		if (result) {
			if (_tutorState == (int)TutorState.BUY_ITEM) {
				GUITutorStateHandler.Instance.finishedTutorMode (GUITutorStateHandler.TutorFlag.BUY_ITEMMALL, true);
			}
		}
	}
}

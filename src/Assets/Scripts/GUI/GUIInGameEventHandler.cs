/*
 * Handles GUI events for the in-game canvas: button presses and dummy draws go first to the
 * inherited GUIStateHandler logic, then to a popup state handler attached in Start, and the first
 * one to return true consumes the event. Pressing Escape, when the popup handler allows replacing
 * the current popup, queues an exit confirmation whose OK answer quits and then kills the process.
 */
using UnityEngine;
using System.Diagnostics;

/// <summary>
/// 戦場canvasのGUIイベントを処理します。
/// </summary>
public class GUIInGameEventHandler : GUIStateHandler, PopupHandler {

	private GUIStateHandler _popupHandler;

	public GUIInGameEventHandler() {
	}
	// Use this for initialization
	void  Start() {
		initGUIStateHandler();
		// Kept so both overrides can forward events the base did not handle; until Start runs it
		// is null and the null checks skip it.
		_popupHandler=attachComponentTo<GUIPopupStateHandler>(gameObject);
	}
	public override bool onButtonPressed(GUIMain.GUIComponentGroup componentGroup,int listItemIndex,GUIMain.GUIComponent component) {
		if (base.onButtonPressed(componentGroup,listItemIndex,component)) {
			return true;
		}
		if (_popupHandler!=null && _popupHandler.onButtonPressed(componentGroup, listItemIndex, component)) {
			return true;
		}
		return false;
	}
	public override bool onDummyDrawComponent(GUIMain.GUIComponentGroup componentGroup,int listItemIndex,GUIMain.GUIComponent component) {
		if (base.onDummyDrawComponent(componentGroup,listItemIndex,component)) {
			return true;
		}
		if (_popupHandler!=null && _popupHandler.onDummyDrawComponent(componentGroup,listItemIndex,component)) {
			return true;
		}
		return false;
	}

	/// <summary>
	/// Called back for popups created with this handler; only the exitGame popup with OK acts, and
	/// the button is always reported as handled.
	/// </summary>
	public bool onPopupButtonPressed(string popupId, PopupButtonType popupButton) {
		if ("exitGame"==popupId) {
			if(PopupButtonType.OK==popupButton){
				Application.Quit();
				if (GameConfig.ENABLE_UMENG) {
					Umeng.Analytics.onKillProcess();
				}
				Process.GetCurrentProcess().Kill();
			}
		}
		return true;
	}

	// Update is called once per frame
	void Update() {
		if(Input.GetKeyDown(KeyCode.Escape) && GUIPopupStateHandler.Instance.canReplacePopup()){
			PopupInfo popupInfo=PopupInfo.Create(this, "exitGame", TextResLang.get(GameConfig.TextResGroupEnum.Popup, 50), PopupType.MANUAL_CANCEL, PopupButtonType.OK, PopupButtonType.CANCEL, 1);
			GUIPopupStateHandler.Instance.addPopup(popupInfo);
			return;
		}
	}
}

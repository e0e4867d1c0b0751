/*
 * Base controller for a cut scene advanced step by step. Start subscribes to connection events,
 * caches dialog text templates and the language instance, then enters the initial step; subclasses
 * override startStep, endStep, Update and enumAnimation to script each step, and
 * CutSceneEvent.stepProceed calls startNextStep. One confirm dialog is shared by the Escape quit
 * prompt, the end message and connection error popups; while it shows, step clicks are ignored and
 * it may pause time. Connection errors become one delayed coroutine at a time, stepped each Update
 * until the dialog is free.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


/// <summary>
/// 專屬動畫執行程式，控制進程。
/// </summary>
public class CutSceneProgramme : MonoBehaviour {
    protected const int POPUP_NAME_GROUP_ID = 16;
    protected const int CUTSCENE_NAME_GROUP_ID = 17;
    
    #region Delegates:grammar:编著:CutSceneProgramme.cs
	public delegate void CutSceneEndDelegate();
	/// <summary>
	/// Static, so subscribers are shared by all instances; OnCutSceneEnd raises it and then clears
	/// every subscriber.
	/// </summary>
	public static event CutSceneEndDelegate cutSceneEndEvent;
	#endregion Delegates:grammar:编著:CutSceneProgramme.cs
    #region Name:grammar:编著:CutSceneProgramme.cs
	private delegate void DialogCallBack();

    /// <summary>
    /// 文字資訊（相當於遊戲中文字透過封裝GetString的GUIText組件）
    /// </summary>
    public LanguageString textRes;

    /// <summary>
    /// 劇情中人物的Protrait顯示物件
    /// </summary>
    public Transform protraitRoot = null;
    public GUITexture protraitGuiTexture = null;

    /// <summary>
    /// 文字顯示物件
    /// </summary>
    public Transform dialogRoot = null;
    public GUIText dialogTextLine = null;
    
    /// <summary>
    /// 顯示文字的行數
    /// </summary>
    public int dialogTextMaxLine;
    
    /// <summary>
    /// Confirm訊息的對話框背景
    /// </summary>
    public GUITexture confirmBackground = null;
    
    /// <summary>
    /// 對話框上的YES，NO按鍵按對話框
    /// </summary>
    public GuiButton confirmYesButton = null;
    public GuiButton confirmNoButton = null;

    /// <summary>
    /// Confirm訊息顯示
    /// </summary>
    public GUIText confirmDialogText = null;

	/// <summary>
	/// 當前劇情播放的步驟狀態
	/// </summary>
	public int step;
	/// <summary>
	/// 此步驟累加的時間長度
	/// </summary>
	protected float stepRealTime = 0f;

	/// <summary>
	/// 對話框的Test長度
	/// </summary>
	protected string dialogTestLengthStr;

	/// <summary>
	/// 曾存的本機語言，用來比較玩家是否更換語言了
	/// </summary>
	public static LanguageString textResInstance;
	#endregion Name:grammar:编著:CutSceneProgramme.cs
	#region Functions:grammar:编著:CutSceneProgramme.cs
    protected virtual void Start() {
        setGameConnectionEventHandler(true);
        startInit();
        startStep(step, true);
    }
    protected virtual void OnDestroy() {
        setGameConnectionEventHandler(false);
    }

    #region confirmDialog, delayedPopupDialog
    private string confirmDialogTestStr;
    /// <summary>
    /// Holds at most one pending connection popup coroutine; new connection events are dropped
    /// while it is non-null.
    /// </summary>
    private IEnumerator delayedPopupDialog = null;
    private bool confirmDialogVisible = false;
    private bool confirmDialogResultFail = false;
    /// <summary>
    /// Time scale to put back when the dialog closes; -1 marks a dialog that did not pause.
    /// </summary>
    private float confirmDialogRestoreTimeScale;
    private DialogCallBack confirmDialogYesCallback = null;
    private DialogCallBack confirmDialogNoCallback = null;

    protected virtual void Update() {
        if (confirmDialogVisible) {
            DialogCallBack callback = null;
            // An answer first hides the dialog, restoring time, and only then runs the callback,
            // so a callback that changes timeScale or opens another dialog is not undone.
            if (confirmYesButton.GetButtonPress()) {
                callback = confirmDialogYesCallback;
                setConfirmDialogVisibleOff();
            } else if (confirmNoButton.GetButtonPress() || Input.GetKeyDown(KeyCode.Escape)) {
                callback = confirmDialogNoCallback;
                setConfirmDialogVisibleOff();
            }
            if (callback != null) {
                callback();
            }
        } else if (Input.GetKeyDown(KeyCode.Escape)) {
            // Escape with no dialog open asks to quit with the No button enabled and time paused;
            // the text index depends on the Android pay method.
            int callRez = 50;
            if (GameConfig.androidPayMethod == ItemMallManager.AndroidPayMethod.PAY_CM) {
                callRez = 115;
            }
            setConfirmDialogVisibleOn(textResInstance.defLang[POPUP_NAME_GROUP_ID][callRez], true, false, true,
                    new DialogCallBack(Application.Quit), null);
        }
        // Advances the queued popup coroutine one step per frame and drops it when it finishes,
        // letting the next connection event queue another.
        if (delayedPopupDialog != null && !delayedPopupDialog.MoveNext()) {
            delayedPopupDialog = null;
        }
    }

    /// <summary>
    /// A missing GameConnectionEvent instance skips both subscribing and unsubscribing; OnDestroy
    /// undoes what Start added.
    /// </summary>
    private void setGameConnectionEventHandler(bool flag) {
        if (GameConnectionEvent.Instance == null) {
            return;
        }
        if (flag) {
            GameConnectionEvent.Instance.checkGameStatusEvent += onCheckGameStatus;
            GameConnectionEvent.Instance.resultStateEvent += onGameConnectionResultState;
        } else {
            GameConnectionEvent.Instance.checkGameStatusEvent -= onCheckGameStatus;
            GameConnectionEvent.Instance.resultStateEvent -= onGameConnectionResultState;
        }
    }
	#endregion

    /// <summary>
    /// 初始化資料或其他相關準備工作(被包好的Start())
    /// </summary>
	public virtual void startInit() {
	    // The text placed on these GUIText objects in the scene is kept as the template argument
	    // for every later DialogMenu.setDialogText call, so it is read before any dialog is shown.
	    dialogTestLengthStr = dialogTextLine.text;
	    dialogOff();
	    
        confirmDialogTestStr = confirmDialogText.text;

		// 劇情語言包
		textResInstance = TextResLang.findTextResInstance(textRes);
	}

	/// <summary>
	/// 開始一個步驟的初期動作
	/// </summary>
	/// <param name="newStep">
	/// 要進行的步驟
	/// </param>
	/// <param name="isInit">
	/// 是否為初始化時呼叫
	/// </param>
	public virtual void startStep(int newStep, bool isInit = false) {
		// The call from Start skips endStep since no step has run yet; later calls end the current
		// step before step changes, so endStep sees the old number.
		if (!isInit) {
			endStep();
		}
		
		this.step = newStep;
	
		// Real time ignores timeScale, so step timers keep counting while a dialog pauses time or
		// fast forward runs.
		this.stepRealTime = Time.realtimeSinceStartup;
	}

	/// <summary>
	/// 結束一個步驟的最終動作
	/// </summary>
	public virtual void endStep() {}

    /// <summary>
    /// 進行下一個步驟，用於在cutsceneEvent中呼叫
    /// </summary>
	public void startNextStep() {
		startStep(step + 1);
	}
    
    /// <summary>
    /// 等待用戶新增到下一個步驟，mouse左鍵。
    /// </summary>
    public bool waitPressToNextStep() {
        // Clicks are ignored while the confirm dialog is up; the return value tells whether the
        // step advanced.
        if (!confirmDialogVisible && Input.GetMouseButtonDown(0)) {
            startNextStep();
            return true;
        }
        return false;
    }
    
    /// <summary>
    /// 包冊animation動畫（啟用動畫使用）
    /// 当要进行播放（下面syncPlay）时，找到需要播放的动作
    /// </summary>
    protected virtual IEnumerable<Animation> enumAnimation() { yield break; }
	
	/// <summary>
	/// 執行animationcomponent中相同命名的動畫
	/// </summary>
	/// <param name="animName">
	/// 要播放的動畫
	/// </param>
	protected void syncPlay(string animName) {
		// Each Animation plays the clip only if it is non-null and has a clip by that name, so
		// missing actors or clips are skipped.
		foreach (Animation component in enumAnimation()) {
		    if (component != null && component[animName] != null) {
		        component.Play(animName);
		    }
		}
	}
	

	/// <summary>
	/// slot程式啟動對話框
	/// </summary>
	public void dialogOn(Texture2D protraitTex, string dialogText) {
		// A null portrait hides the portrait root, giving a text-only dialog.
		if (protraitTex != null) {
		    this.protraitGuiTexture.texture = protraitTex;
		    this.protraitRoot.gameObject.SetActiveRecursively(true);
		} else {
		    this.protraitRoot.gameObject.SetActiveRecursively(false);
		}
		DialogMenu.setDialogText(dialogTextLine, dialogTestLengthStr, dialogText);
		this.dialogRoot.gameObject.SetActiveRecursively(true);
	}
	
	/// <summary>
	/// 關閉對話框
	/// </summary>
	public void dialogOff() {
		this.protraitRoot.gameObject.SetActiveRecursively(false);
		this.dialogRoot.gameObject.SetActiveRecursively(false);
	}
    
    /// <summary>
    /// 長工時快速快轉
    /// </summary>
    protected void holdButtonFastForward() {
        if (!confirmDialogVisible && Input.GetMouseButtonDown(0)) {
            // Only the press frame sets 5x speed; it stays until endHoldFastForward sets it back
            // to 1.
            Time.timeScale = 5.0f;
        }
    }

    /// <summary>
    /// 恢復正常時間
    /// </summary>
    protected void endHoldFastForward() {
        Time.timeScale = 1.0f;
    }

    /// <summary>
    /// cutsceneprogramme全部劇情結束，顯示結束對話框
    /// </summary>
    protected void OnCutSceneEnd() {
        // The end message shows with both buttons hidden, no pause and no callbacks.
        setConfirmDialogVisibleOn(textResInstance.defLang[POPUP_NAME_GROUP_ID][11], false, false, false, null, null);
        confirmYesButton.gameObject.active = false;
        confirmNoButton.gameObject.active = false;
        
		if (cutSceneEndEvent != null) {
            cutSceneEndEvent();
		}
		// Cleared after raising, so each subscriber is called at most once.
		cutSceneEndEvent = null;
    }

    private void setConfirmDialogVisibleOn(string statusCodeText, bool confirmNoButtonEnable, bool isResultFail,
				bool paused, DialogCallBack yesCallback, DialogCallBack noCallback) {
        // Closing an open dialog first restores its saved scale, so the value saved below is the
        // running one rather than 0.
        setConfirmDialogVisibleOff();
        this.confirmDialogVisible = true;
        DialogMenu.setDialogText(confirmDialogText, confirmDialogTestStr, statusCodeText);
        confirmNoButton.SetEnable(confirmNoButtonEnable);
        this.confirmDialogResultFail = isResultFail;
        if (paused) {
            confirmDialogRestoreTimeScale = Time.timeScale;
            // Example: during fast forward at 5, pausing saves 5 and closing the dialog puts 5
            // back.
            Time.timeScale = 0;
        } else {
            confirmDialogRestoreTimeScale = -1;
        }
        this.confirmDialogYesCallback = yesCallback;
        this.confirmDialogNoCallback = noCallback;
        this.confirmBackground.gameObject.SetActiveRecursively(true);
    }
    private void setConfirmDialogVisibleOff() {
        if (!this.confirmDialogVisible) {
            return;
        }
        this.confirmDialogVisible = false;
        this.confirmBackground.gameObject.SetActiveRecursively(false);
        confirmDialogResultFail = false;
        // Only pausing dialogs saved a scale of 0 or more; -1 leaves the current scale alone.
        if (confirmDialogRestoreTimeScale >= 0) {
            Time.timeScale = confirmDialogRestoreTimeScale;
        }
    }

    private void onCheckGameStatus(bool result,string statusCode) {
        // A second status event while one popup is pending is dropped. MoveNext runs the coroutine
        // at once, so if the dialog is free it shows in this call and the coroutine is cleared.
        if (delayedPopupDialog == null) {
            delayedPopupDialog = checkGameStatusDialog(result,statusCode);
            if (!delayedPopupDialog.MoveNext()) {
                delayedPopupDialog = null;
            }
        }
    }
    private IEnumerator checkGameStatusDialog(bool result,string statusCode) {
        string statusCodeText;
        // Each listed status code picks its own message; any other code uses the generic one.
        if (statusCode == "-1") {
            statusCodeText = textResInstance.defLang[POPUP_NAME_GROUP_ID][5];
        } else if (statusCode == "-2") {
            statusCodeText = textResInstance.defLang[POPUP_NAME_GROUP_ID][4];
        } else if (statusCode == "-3") {
        	statusCodeText = textResInstance.defLang[POPUP_NAME_GROUP_ID][56];
        } else if (statusCode == "-4") {
        	statusCodeText = textResInstance.defLang[POPUP_NAME_GROUP_ID][57];
        } else if (statusCode == "-99") {
            statusCodeText = textResInstance.defLang[POPUP_NAME_GROUP_ID][60];
        } else {
            statusCodeText = textResInstance.defLang[POPUP_NAME_GROUP_ID][3];
        }

        while (true) {
            // Waits until no dialog shows or the shown one is marked as a failed result, then
            // replaces it; Yes reloads the login scene.
            if (!confirmDialogVisible || confirmDialogResultFail) {
                setConfirmDialogVisibleOn(statusCodeText, false, false, true,
                        new DialogCallBack(goReloginScene), null);
                break;
            }
            yield return null;
        }
    }

    private void onGameConnectionResultState(GameConnection.ResultState resultState) {
        // Busy and finished states raise no popup.
        if (resultState == GameConnection.ResultState.STATE_BUSY
                || resultState == GameConnection.ResultState.STATE_FINISHED) {
            return;
        }
        if (delayedPopupDialog == null) {
            delayedPopupDialog = gameConnectionResultStateDialog(resultState);
            if (!delayedPopupDialog.MoveNext()) {
                delayedPopupDialog = null;
            }
        }
    }
    private IEnumerator gameConnectionResultStateDialog(GameConnection.ResultState resultState) {
        bool retryDialog = false;
        string statusCodeText;
        switch (resultState) {
        case GameConnection.ResultState.STATE_LOGIN_REQUIRE:
            statusCodeText = textResInstance.defLang[POPUP_NAME_GROUP_ID][5];
            break;
        case GameConnection.ResultState.STATE_BUSY:
        case GameConnection.ResultState.STATE_FINISHED:
            yield break;
        case GameConnection.ResultState.STATE_NETWORK_ERROR:
            statusCodeText = textResInstance.defLang[POPUP_NAME_GROUP_ID][6];
            // Only network errors enable the No button, which like Escape goes to the login scene;
            // Yes always calls reconnect.
            retryDialog = true;
            break;
        default:
            statusCodeText = textResInstance.defLang[POPUP_NAME_GROUP_ID][3];
            break;
        }
        while (true) {
            if (!confirmDialogVisible || confirmDialogResultFail) {
                setConfirmDialogVisibleOn(statusCodeText, retryDialog, false, true,
                        new DialogCallBack(resumeGameConnection), new DialogCallBack(goReloginScene));
                break;
            }
            yield return null;
        }
    }

    private void goReloginScene() {
        // Forces normal speed before leaving, whatever scale the closed dialog restored, such as 5
        // from fast forward.
        Time.timeScale = 1;
        GameConnectionEvent.Instance.relogin();
        Application.LoadLevel("Rfo_chi_begin");
    }

    private void resumeGameConnection() {
        GameConnectionEvent.Instance.reconnect();
    }
	#endregion Functions:grammar:编著:CutSceneProgramme.cs ---END
}

/*
 * Plays a boss banner, then shows a timed portrait-and-message dialog. SetMesgAndIcon stores the
 * text, a cleaned Resources path and two delays, then shows the banner. AnimationCallBack
 * schedules FadeIn, which loads the portrait, fills the text, shows the dialog and schedules
 * FadeOut to hide it.
 */
using UnityEngine;

public class BossMsgBox : MonoBehaviour {
	
	public Transform dialogRoot;
	public GUIText  dialogText;
	private string dialogTestStr;
	public Transform bossBox;
	public GameObject bossBoxIcon;
	public GUITexture actorTexture;
	
	public string msg = string.Empty;
	public string path = string.Empty;
	
	float fadeIn;
	float fadeOut;
	
	int testIndex = 0;
	
	void Awake() {
		bossBox.gameObject.SetActiveRecursively(false);
		dialogRoot.gameObject.SetActiveRecursively(false);
		// Keeps the authored text, which is passed with each message to DialogMenu.setDialogText.
		dialogTestStr = dialogText.text;
	}

	[ContextMenu("Test_DisplayMsgBox")]
	public void Test() {
		ShowBossImageEffect();
		
		msg = TextResLang.get(GameConfig.TextResGroupEnum.BossMessage, testIndex++);
		if (msg == string.Empty || path == string.Empty) {
			SetMesgAndIcon("1243\n21\n2\n3", "headIcon/KG002", 0f, 2f);
		} else {
			SetMesgAndIcon(msg, path, 0f, 2f);
		}
	}
	
	void Update () {
	}
	
	void ShowBossImageEffect() {
		bossBox.gameObject.SetActiveRecursively(true);
		bossBoxIcon.animation["BossAnimation"].speed = 1.6f;
	}
	
	public void AnimationCallBack() {
		// A message of "-1" or an empty path hides the dialog instead of scheduling it; fadeIn is
		// a delay in seconds.
		if (msg != "-1" && path != string.Empty)
			Invoke("FadeIn", fadeIn);
		else
			dialogRoot.gameObject.SetActiveRecursively(false);
	}
	
	public void SetMesgAndIcon(string _dialogText, string _path, float _in, float _out) {
		
		// Strips whitespace and the Assets/, Resources/ and .png fragments anywhere in the string,
		// so "Assets/Resources/headIcon/KG002.png" becomes "headIcon/KG002" for Resources.Load.
		_path = _path.Replace(" ", string.Empty);
		_path = _path.Replace("\n", string.Empty);
		_path = _path.Replace("\r", string.Empty);
		_path = _path.Replace("\t", string.Empty);
		
		_path = _path.Replace("Assets/", string.Empty);
		_path = _path.Replace("Resources/", string.Empty);
		_path = _path.Replace(".png", string.Empty);
		
		msg = _dialogText;
		path = _path;
		fadeIn = _in;
		fadeOut = _out;
		
		ShowBossImageEffect();
	}
	
	private bool IsShow(){
		return dialogRoot.gameObject.active;
	}
	private void FadeIn(){
		// Skipped while the dialog is visible, so a repeat call neither reloads the portrait nor
		// reschedules FadeOut.
		if (!IsShow()) {
			Texture2D tex2d = Resources.Load(path, typeof(Texture2D)) as Texture2D;
			actorTexture.texture = tex2d;
			
			DialogMenu.setDialogText(dialogText, dialogTestStr, msg);			
			dialogRoot.gameObject.SetActiveRecursively(true);
			Invoke("FadeOut", fadeOut);
		}
	}
	
	private void FadeOut() {
		if (IsShow()) {
			dialogRoot.gameObject.SetActiveRecursively(false);
		}
	}
	
}

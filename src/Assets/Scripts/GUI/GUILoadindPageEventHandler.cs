/*
 * Drives the loading scene: static helpers record the target level, an optional additive battle
 * wave and a story text id, then load the loading scene. Once this handler runs and no level load
 * is in progress, Update starts a coroutine that unloads unused assets, forces garbage collection
 * and loads the recorded levels. A static instance keeps only the first copy alive. The draw
 * override paints the loading2 group, showing story text when the story id is in range and a
 * random loading tip otherwise.
 */
using System;
using System.Collections;
using UnityEngine;

//-----------------------------------------------------------------------------
// ロード画面用のイベントハンドラです。
public class GUILoadindPageEventHandler : GUIStateHandler {
	#region Functions:grammar:编著:GUILoadindPageEventHandler.cs
	
	void Awake()
	{
		// A second copy destroys its whole game object, so only one handler backs the static
		// Instance.
		if(_instance != null)
		{
			Destroy(this.gameObject);
			return;
		}
		_instance = this;
	}
	
	void OnDestroy()
	{
		// Only the live instance clears the static slot, so a duplicate destroyed in Awake leaves
		// it in place; the inherited current state handler is told to leave its state first.
		if(_instance == this)
		{
			if(_curStateHandler != null)
			{
				_curStateHandler.leaveState();	
			}
			_instance = null;
		}
	}
	#endregion Functions:grammar:编著:GUILoadindPageEventHandler.cs
	
	public static GUILoadindPageEventHandler Instance
	{
		get { return _instance; }
	}
	
	// Use this for initialization
	void  Start() {
		initGUIStateHandler();
		// Random.Range with ints excludes the upper bound, so with 10 tips the index runs from 0
		// to 9.
		_loadingTipsIndex = UnityEngine.Random.Range(0, TextResLang.getArraySize(GameConfig.TextResGroupEnum.LoadingTips));
	}

	// Update is called once per frame
	void  Update() {
		// The _loading flag makes the load coroutine start only once per handler.
		if (!_loading && !Application.isLoadingLevel) {
			_loading=true;
			StartCoroutine(loadLevel());
		}
	}
	IEnumerator loadLevel() {

		AsyncOperation unloadOperation=Resources.UnloadUnusedAssets();
		// Level switching waits until the asset unload has finished, and collection runs after it.
		while (!unloadOperation.isDone) {
			yield return unloadOperation;
		}
		System.GC.Collect();
		_loading=true;
		if (_levelName!=null) {
			Application.LoadLevel(_levelName);
		}
		// The battle wave is loaded additively on top of the main level, and only when a caller
		// supplied one.
		if (_battleWaveName!=null) {
			Application.LoadLevelAdditive(_battleWaveName);
		}
	}
    
    /// <summary>
    /// 进入掌通关卡鏈接起始点
    /// </summary>
    private static string _levelName=null;
    /// <summary>
    /// 掌通关卡鏈接起始点
    /// </summary>
    public static void helpLoadZhengTaoLevel(string levelName,string battleWaveName){
        _levelName=levelName;
        _battleWaveName=battleWaveName;
        Application.LoadLevel("Rfo_chi_loading");
    }
    public static void helpLoadZhengTaoLevelWithStory(string levelName,string battleWaveName,int storyId){
        _levelName=levelName;
        _battleWaveName=battleWaveName;
		_storyId = storyId;
        Application.LoadLevel("Rfo_chi_loading");
    }

    /// <summary>
    /// 進入地方關卡鏈接起始點
    /// </summary>
    public static void helpLoadLevel(string levelName){
        _levelName=levelName;
        _battleWaveName=null;
		// Resetting both keeps a wave name or story id from an earlier call from carrying into
		// this load.
		_storyId = 0;
        Application.LoadLevel("Rfo_chi_loading");
    }
    
    /// <summary>
    /// 附加载入的战斗关卡名
    /// </summary>
	private static string _battleWaveName;
    /// <summary>
    /// 加载劇情文字用ID
    /// </summary>
	public static int _storyId;
	private static GUILoadindPageEventHandler _instance;
	private bool _loading;
	private int _loadingTipsIndex = 0;

	#region overrided methods:
	public override bool onDummyDrawComponent(GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component) {
		string groupName = componentGroup._groupName;
		string componentName = component._name;
		Rect rc = component._rect;
		
		if (componentGroup._groupName == "loading2") {
			// Story ids count from 1, so a valid id lies between 1 and the story array size; 0, as
			// set by helpLoadLevel, falls through to the tips branch.
			if (_storyId > 0 
			&& _storyId <= TextResLang.getArraySize(GameConfig.TextResGroupEnum.Story)) {
				
				if (component._name == "icon" || component._name == "text") {
		            GUI.DrawTexture(rc, component._texture2DList[0]);
					return true;
				}
	            else if (component._name == "label") {
		            if (GUIMain._loadingLabel != null) {
			            GUI.Label(rc, TextResLang.get(GameConfig.TextResGroupEnum.Story, _storyId), GUIMain._loadingLabel);
		            }
					return true;
				}
			
			} else {
				if (component._name == "icon") {
		            Rect iconRect = new Rect(178, 30, 601, 328);
		            GUI.DrawTexture(iconRect, component._texture2DList[0]);
					return true;
				}
				else if (component._name == "text") {
		            Rect textRect = new Rect(0, 416, 960, 100);
		            if (GUIMain._middleCenterLabel != null) {
						// The shared style's wrap and colour are saved and restored around this
						// label so other users of _middleCenterLabel keep their settings.
						bool tmpWordWrap = GUIMain._middleCenterLabel.wordWrap;
						Color tmpColor = GUIMain._middleCenterLabel.normal.textColor;
						GUIMain._middleCenterLabel.normal.textColor = Color.white;
			            GUIMain._middleCenterLabel.wordWrap = true;
			            GUI.Label(textRect, TextResLang.get(GameConfig.TextResGroupEnum.LoadingTips, _loadingTipsIndex), GUIMain._middleCenterLabel);
						GUIMain._middleCenterLabel.normal.textColor = tmpColor;
						GUIMain._middleCenterLabel.wordWrap = tmpWordWrap;
					}
					return true;
				}				
				else if (component._name == "label") {
					return true;
				}
			}
			if (component._name == "label2") {
				if (GUIMain._loadingCenterLabel != null) {
					GUI.Label(rc, TextResLang.get(GameConfig.TextResGroupEnum.Popup, 158), GUIMain._loadingCenterLabel);
				}	
			    return true;
			}
		}
		return false;
	}
	#endregion:overrided methods
}

/*
 * Scripts a five-step cut scene on top of CutSceneProgramme: step 0 waits one real second, steps
 * 1, 3 and 4 show portrait dialogs that advance on a click, step 2 plays clip s2 on every listed
 * actor with click fast forward and waits for startNextStep from outside, and step 5 shows the end
 * message. startStep sets up each step, endStep tears down the step being left, and Update polls
 * the current step's exit condition. The resource interface methods report nothing to load.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 專屬動畫執行程式，控制進程。
/// </summary>
public class CutSceneProgramme1 : CutSceneProgramme, IStoreAssetPath {
    #region Name:grammar:编著:CutSceneProgramme1.cs
	/// <summary>
	/// Component
	/// </summary>
	public Animation cameraPivot = null;
	public Animation mainChar = null;
	public Animation mob1 = null;
	public Animation[] mobOthers = null;
	
	/// <summary>
	/// 每個slot上戴著的Protiat
	/// </summary>
	public ResourcesLoadedInlineTexture2D mainCharProtrait = null;
	public ResourcesLoadedInlineTexture2D mobProtrait = null;
	#endregion Name:grammar:编著:CutSceneProgramme1.cs
	#region Functions:grammar:编著:CutSceneProgramme1.cs
	/// <summary>
	/// 進行下一個步驟
	/// </summary>
	/// <param name='newStep'>
	/// New step.
	/// </param>
	/// <param name='isInit'>
	/// Is init.
	/// </param>
	public override void startStep(int newStep, bool isInit) {
		base.startStep(newStep, isInit);
		switch (step) {
		case 1:
		    dialogOn(mainCharProtrait.getResLoaded(), textResInstance.defLang[CUTSCENE_NAME_GROUP_ID][1]);
		    break;
		case 2:
            syncPlay("s2");
		    break;
		case 3:
		    dialogOn(mobProtrait.getResLoaded(), textResInstance.defLang[CUTSCENE_NAME_GROUP_ID][2]);
			break;
		case 4:
		    dialogOn(mainCharProtrait.getResLoaded(), textResInstance.defLang[CUTSCENE_NAME_GROUP_ID][3]);
		    break;
		case 5:
		    OnCutSceneEnd();
		    break;
		}
	}
	
	public override void endStep() {
		switch (step) {
		case 1:
		    dialogOff();
			break;
		case 2:
            // Leaving step 2 puts timeScale back to 1 in case click fast forward was used.
            endHoldFastForward();
		    break;
		case 3:
		    dialogOff();
			break;
		case 4:
		    dialogOff();
		    break;
		}
		base.endStep();
	}

	protected override IEnumerable<Animation> enumAnimation() {
	    // Null entries pass through here and syncPlay skips them.
	    yield return cameraPivot;
		yield return mainChar;
		yield return mob1;
		foreach (Animation mob in mobOthers) {
		    yield return mob;
		}
	}
	
	// Update is called once per frame
	protected override void Update() {
		base.Update();
		
	    switch (step) {
	    case 0:
		    // Example: if step 0 began at real time 3.2, step 1 starts on the first frame at or
		    // after 4.2.
		    if (Time.realtimeSinceStartup - stepRealTime >= 1) {
			    startNextStep();
		    }
		    break;
	    case 1:
		    waitPressToNextStep();
		    break;
	    case 2:
            holdButtonFastForward();
		    break;
	    case 3:
		    waitPressToNextStep();
		    break;
	    case 4:
		    waitPressToNextStep();
	        break;
	    }
	}
	#endregion Functions:grammar:编著:CutSceneProgramme1.cs ---END

    #region IStoreAssetPath
    public IEnumerator loadRes() {
        yield break;
    }
    public void freeRes() {
    }
    public void addLoadResRefCount() {
    }
    public bool isLoadResSuccess() {
        return true;
    }
    public bool isLoadResFinish() {
        return true;
    }
    public bool isLoadResInProgress() {
        return false;
    }
    #endregion
}

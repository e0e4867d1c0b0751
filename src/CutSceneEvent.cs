using UnityEngine;

/// <summary>
/// 專屬動畫事件
/// </summary>
public class CutSceneEvent : MonoBehaviour {
    #region Name:grammar:编著:CutSceneEvent.cs
    /// <summary>
    /// 角色置換名稱對應的animaitonComponent資訊
    /// </summary>
    public Animation unitAnimComponent = null;

    /// <summary>
    /// 對應的weapon
    /// </summary>
    public Transform weapon = null;

    /// <summary>
    /// 攝影機對應的pivot
    /// </summary>
    public Transform cameraPivot = null;

    /// <summary>
    /// 負責連接所屬角色的ShowNextStep進行下一個動畫場景的指令
    /// </summary>
    public CutSceneProgramme cutSceneProgramme = null;
    #endregion Name:grammar:编著:CutSceneEvent.cs ---END

    /// <summary>
    /// idle1h is set to loop so it keeps playing between clips. This is skipped when the component
    /// or that clip is missing.
    /// </summary>
    private void Awake() {
        if (unitAnimComponent != null 
                && unitAnimComponent["idle1h"] != null) {
            unitAnimComponent["idle1h"].wrapMode = WrapMode.Loop;
        }
    }

    #region Functions:grammar:编著:CutSceneEvent.cs
    /// <summary>
    /// 播放對應的action
    /// </summary>
    /// <param name='animName'>
    /// Ani name.
    /// </param>
    void Play(string animName) {
        // No null check here: unitAnimComponent must be assigned.
        this.unitAnimComponent.Play(animName);
    }

    /// <summary>
    /// 播放對應的weapon顯示或不顯示
    /// </summary>
    /// <param name='weaponShowFlag'>
    /// Weapon show flag.
    /// </param>
    void ShowWeapon(bool weaponShowFlag) {
        if (this.weapon != null) {
            this.weapon.gameObject.SetActiveRecursively(weaponShowFlag);
        }
    }

    /// <summary>
    /// 進行連結的CutSceneProgramme中的下一個動作
    /// </summary>
    /// <param name='s'>
    /// S.
    /// </param>
    void stepProceed(int s) {
        // The argument is ignored; the linked programme always advances by exactly one step.
        if (this.cutSceneProgramme != null) {
            this.cutSceneProgramme.startNextStep();
        }
    }
    #endregion Functions:grammar:编著:CutSceneEvent.cs ---END
}

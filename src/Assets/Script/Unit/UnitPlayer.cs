/*
 * Turns on-screen joystick and button input into actions for the player's unit each frame, and
 * keeps the camera pivot on the unit. When the unit accepts a new action, Update picks one command
 * by priority: skill, double-tapped step, dash, melee, then a remembered step or dash, then walk
 * or idle. When the unit is busy, it queues a follow-up skill or melee combo hit, and it remembers
 * a step or dash for a short window. Attack directions come from an auto-aim target when enabled,
 * otherwise from the joystick relative to the camera. The current target is tracked both here and
 * in that target's TargetByList.
 */
using UnityEngine;
using System.Collections.Generic;

[AddComponentMenu("unit/UnitPlayer")]
public class UnitPlayer : UnitControllerBase {
    const bool doubleClickDash = true;
    /// <summary>
    /// A first step tap, or a remembered command, stays live until more than 6 frames and more than
    /// 0.25 real seconds have both passed since it was recorded.
    /// </summary>
    const int stepSeqFrameCountTheshold = 6;
    const float stepSeqTimeTheshold = 0.25f;
    /// <summary>
    /// Seconds of extra damage protection granted by a double-tap step.
    /// </summary>
    const float STEP_DASH_INVINCIBLE_TIME = 0.3f;

    protected Transform cameraPivot;

    protected BattleMain battleMain;
    protected Joystick moveJoystick;
    protected GuiButton attackButton;
    protected GuiButton skillButton;
    protected GuiButton dashButton;
    protected GuiButton stepLeftButton;
    protected GuiButton stepRightButton;
    protected GuiButton stepUpButton;
    protected GuiButton stepDownButton;

    float normalAttackRange;
    bool isNormalAttackBullet;
    bool isAutoAim;

    /// <summary>
    /// The auto-aim target. While it is held, this controller is listed in the target's
    /// TargetByList.
    /// </summary>
    IAttacked curTarget;
    
    enum StepKeyEnum
    {
        NONE,
        UP,
        DOWN,
        LEFT,
        RIGHT
    }
    /// <summary>
    /// The last step key pressed, used to spot a second press of the same key as a double tap.
    /// </summary>
    StepKeyEnum prevStepKey = StepKeyEnum.NONE;
    int prevStepSeqFrameCount;
    float prevStepSeqTime;
    /// <summary>
    /// A step or dash pressed while the unit was busy, replayed once the unit accepts actions. Para
    /// -1 marks a double-tap step and -2 the dash button.
    /// </summary>
    ActionEnum bufferedCommandEnum;
    SkillInfo bufferedCommandSkill;
    float bufferedCommandDir;
    int bufferedCommandPara;
    int bufferedCommandFrameCount;
    float bufferedCommandTime;

    public WeaponOnHand startWeaponPrefab;
    public SkinnedMeshRenderer startBodyPrefab;
    bool testStartDone;

    public override void onStart()
    {
        // The input controls come from BattleMain. Without it they stay null and Update returns at
        // once.
        battleMain = BattleMain.findInstance;
        var cameraMainObj = GameObject.FindWithTag("MainCamera");
        if (cameraMainObj != null) {
            // The camera's root transform is the pivot that LateUpdate moves onto the unit.
            cameraPivot = cameraMainObj.transform.root;
        }

        if (battleMain != null) {
            moveJoystick = battleMain.moveJoystick;
            attackButton = battleMain.attackButton;
            skillButton = battleMain.skillButton;
            dashButton = battleMain.dashButton;
            stepLeftButton = battleMain.stepLeftButton;
            stepRightButton = battleMain.stepRightButton;
            stepUpButton = battleMain.stepUpButton;
            stepDownButton = battleMain.stepDownButton;
        }

        var charInfo = unitComponent.unitAttribComponent.getCharInfo();
        var bodyRadius = charInfo.bodyRadius;
        float attackSearch;
        // The auto-aim search range adds the body radius to the weapon's normal attack range.
        normalAttackRange = bodyRadius + unitComponent.calcNormalAttackRange(out isNormalAttackBullet, out attackSearch);
        // Offline play always auto-aims. Otherwise only units whose normal attack fires bullets
        // do.
        isAutoAim = GameConfig.GameServerID == GameConfig.ServerID.SERVER_OFFLINE ? true : isNormalAttackBullet;
    }
    public void Update()
    {
        if (battleMain == null) return;
        var charInfo = unitComponent.unitAttribComponent.getCharInfo();
        var meleeAttack = unitComponent.meleeWeaponMotion != null &&
            unitComponent.meleeWeaponMotion.normalAttackSeq.Length > 0;
        // Only the first skill slot is bound to the skill button, and hasSkillAttack also requires
        // its cost to be payable now.
        int skillAttackIndex = 0;
        SkillInfo skillAttack = null;
        bool hasSkillAttack = false;
        if (charInfo != null && charInfo.skillAttacks.Length > skillAttackIndex) {
            var skillAttackCand = charInfo.skillAttacks[skillAttackIndex];
            skillAttack = skillAttackCand;
            if (skillAttackCand != null && unitComponent.canPaySkillCost(
                ActionEnum.SKILL_ATTACK, skillAttack, skillAttackIndex)) {
                hasSkillAttack = true;
            }
        }

        var hAxis = moveJoystick != null ? moveJoystick.GetXAxis() : 0f;
        var vAxis = moveJoystick != null ? moveJoystick.GetYAxis() : 0f;
        var sqrMov = hAxis * hAxis + vAxis * vAxis;

        // Only one step key is read per frame, in up, down, left, right order. curStepDown is true
        // on a press and false on a release.
        StepKeyEnum curStepKey = StepKeyEnum.NONE;
        bool curStepDown = false;
        if (stepUpButton.GetButtonDown() || stepUpButton.GetButtonUp()) {
            curStepKey = StepKeyEnum.UP;
            curStepDown = stepUpButton.GetButtonDown();
        }
        else if (stepDownButton.GetButtonDown() || stepDownButton.GetButtonUp()) {
            curStepKey = StepKeyEnum.DOWN;
            curStepDown = stepDownButton.GetButtonDown();
        }
        else if (stepLeftButton.GetButtonDown() || stepLeftButton.GetButtonUp()) {
            curStepKey = StepKeyEnum.LEFT;
            curStepDown = stepLeftButton.GetButtonDown();
        }
        else if (stepRightButton.GetButtonDown() || stepRightButton.GetButtonUp()) {
            curStepKey = StepKeyEnum.RIGHT;
            curStepDown = stepRightButton.GetButtonDown();
        }

        // Expires a pending first tap and any remembered command once both windows have passed.
        // For example, at 60 fps 6 frames last 0.1 s, so the 0.25 s limit is the one that decides.
        if (prevStepKey != StepKeyEnum.NONE
            && Time.frameCount - prevStepSeqFrameCount > stepSeqFrameCountTheshold
            && Time.realtimeSinceStartup - prevStepSeqTime > stepSeqTimeTheshold) {
            prevStepKey = StepKeyEnum.NONE;
        }
        if (bufferedCommandEnum != ActionEnum.NONE
            && Time.frameCount - bufferedCommandFrameCount > stepSeqFrameCountTheshold
            && Time.realtimeSinceStartup - bufferedCommandTime > stepSeqTimeTheshold) {
            bufferedCommandEnum = ActionEnum.NONE;
            bufferedCommandSkill = null;
        }
        // When the unit is free, the first matching branch becomes the pending action. The
        // remembered command is cleared afterwards whether or not it was used.
        if (unitComponent.isAcceptingAction()) {
            if (hasSkillAttack && skillButton.GetButton()) {
                battleMain.onSkillButton();
                unitComponent.setPendingAction(ActionEnum.SKILL_ATTACK, skillAttack,
                    getAttackDir(hAxis , vAxis), skillAttackIndex);
            }
            else if (curStepKey != StepKeyEnum.NONE && curStepKey == prevStepKey
                && curStepDown && unitComponent.canPaySkillCost(ActionEnum.DASH_STEP, stepSkillInfo)) {
                unitComponent.setPendingAction(ActionEnum.DASH_STEP, stepSkillInfo, getStepDir(curStepKey));
                unitComponent.addProtectFurtherDamage(STEP_DASH_INVINCIBLE_TIME);
            }
            else if (dashButton.GetButtonDown() && unitComponent.canPaySkillCost(ActionEnum.DASH_STEP, stepSkillInfo)) {
                unitComponent.setPendingAction(ActionEnum.DASH_STEP, stepSkillInfo, getDashDir(hAxis, vAxis));
            }
            else if (meleeAttack && attackButton.GetButton()) {
                unitComponent.setPendingAction(ActionEnum.MELEE_ATTACK, 
                    unitComponent.meleeWeaponMotion.normalAttackSeq != null ? unitComponent.meleeWeaponMotion.normalAttackSeq[0] : null,
                    getAttackDir(hAxis, vAxis));
            }
            else if (bufferedCommandEnum != ActionEnum.NONE) {
                if (unitComponent.canPaySkillCost(bufferedCommandEnum, stepSkillInfo, bufferedCommandPara)) {
                    unitComponent.setPendingAction(bufferedCommandEnum, bufferedCommandSkill,
                        bufferedCommandDir, bufferedCommandPara);
                    // Only a double-tap step (para -1) gets protection, as in the direct step
                    // branch. A dash-button dash does not.
                    if (bufferedCommandEnum == ActionEnum.DASH_STEP && bufferedCommandPara == -1) {
                        unitComponent.addProtectFurtherDamage(STEP_DASH_INVINCIBLE_TIME);
                    }
                }
            }
            else {
                var walkMovement = Vector3.zero;
                // The stick deflection is rotated by the camera's yaw into world x/z, and full
                // speed is reached at 80% deflection. For example, a magnitude of 0.4 gives 0.5 of
                // CurMoveSpeedW, and dividing by sqrMov makes the direction unit length before
                // that speed is applied.
                if (sqrMov > 0f) {
                    sqrMov = Mathf.Sqrt(sqrMov);
                    var speed = Mathf.Min(sqrMov * 1.25f, 1.0f) * unitComponent.CurMoveSpeedW;
                    var camYA = Camera.main.transform.eulerAngles.y * Mathf.Deg2Rad;
                    var camRot = new Vector2(Mathf.Cos(camYA), Mathf.Sin(camYA));
                    walkMovement.x = (hAxis * camRot.x + vAxis * camRot.y) * speed / sqrMov;
                    walkMovement.z = (vAxis * camRot.x - hAxis * camRot.y) * speed / sqrMov;
                    unitComponent.setPendingAction(ActionEnum.WALK, walkMovement);
                }
                else if (unitComponent.LatestActionEnum == ActionEnum.WALK) {
                    unitComponent.setPendingAction(ActionEnum.IDLE);
                }
            }
            bufferedCommandEnum = ActionEnum.NONE;
            bufferedCommandSkill = null;
        }
        else {
            // While the unit is busy, a held skill or attack button queues a follow-up in the
            // unit's own buffer. A skill may override a buffered melee hit or dash, but a melee
            // hit is queued only when nothing is buffered.
            if (unitComponent.isAcceptingBufferedAction()) {
                if (hasSkillAttack && skillButton.GetButton()) {
                    if (unitComponent.BufferedActionEnum == ActionEnum.NONE ||
                        unitComponent.BufferedActionEnum == ActionEnum.MELEE_ATTACK ||
                        unitComponent.BufferedActionEnum == ActionEnum.DASH_STEP) {
                        unitComponent.setBufferedAction(ActionEnum.SKILL_ATTACK, skillAttack,
                            getAttackDir(hAxis, vAxis), skillAttackIndex);
                        battleMain.onSkillButton();
                    }
                }
                else if (meleeAttack && attackButton.GetButton()) {
                    if (unitComponent.BufferedActionEnum == ActionEnum.NONE) {
                        // Queues the next hit of the combo and wraps to the first. For example,
                        // with 3 hits and current index 2 it queues index 0.
                        var attackSeqIndex = unitComponent.CurNormalAttackSeq() + 1;
                        if (attackSeqIndex >= unitComponent.meleeWeaponMotion.normalAttackSeq.Length) {
                            attackSeqIndex = 0;
                        }
                        unitComponent.setBufferedAction(ActionEnum.MELEE_ATTACK,
                            unitComponent.meleeWeaponMotion.normalAttackSeq != null ?
                                unitComponent.meleeWeaponMotion.normalAttackSeq[attackSeqIndex] : null,
                            getAttackDir(hAxis, vAxis), attackSeqIndex);
                    }
                }
                else if (unitComponent.BufferedActionEnum == ActionEnum.MELEE_ATTACK ||
                    unitComponent.BufferedActionEnum == ActionEnum.SKILL_ATTACK) {
                    unitComponent.clearBufferedAction();
                }
            }
            // A step or dash pressed while busy goes into this controller's remembered command
            // rather than the unit's buffer, and the free branch replays it if the unit frees up
            // within the window.
            if (curStepKey != StepKeyEnum.NONE && curStepKey == prevStepKey && curStepDown) {
                setBufferedCommand(ActionEnum.DASH_STEP, stepSkillInfo, getStepDir(curStepKey), -1);
            }
            else if (dashButton.GetButtonDown()) {
                setBufferedCommand(ActionEnum.DASH_STEP, stepSkillInfo, getDashDir(hAxis, vAxis), -2);
            }
        }

        // Auto-aim drops its target once both attack and skill are released, so each new press
        // picks the nearest target afresh.
        if (isAutoAim && curTarget != null && !attackButton.GetButton() && !skillButton.GetButton()) {
            aimClearTarget();
        }

        // A matching second press resets the tap state, so a third press starts a new pair. A
        // first press records its frame and time, and releases leave the state unchanged.
        if (curStepKey != StepKeyEnum.NONE) {
            if (curStepKey == prevStepKey && curStepDown) {
                prevStepKey = StepKeyEnum.NONE;
            }
            else if (curStepDown) {
                prevStepKey = curStepKey;
                prevStepSeqFrameCount = Time.frameCount;
                prevStepSeqTime = Time.realtimeSinceStartup;
            }
        }
    }
    public override void onUpdate()
    {
    }

    /// <summary>
    /// Returns a world yaw in degrees. With auto-aim, a missing or dead target is replaced by the
    /// nearest valid one within normalAttackRange, and without auto-aim any held target is dropped.
    /// The direction to a target takes precedence, then the stick relative to the camera, then the
    /// unit's current facing.
    /// </summary>
    float getAttackDir(float hAxis, float vAxis)
    {
        if (isAutoAim) {
            if (curTarget == null || curTarget.UnitAttribComponent.IsDead) {
                var curTargetCand = searchNearestTarget(normalAttackRange, defaultValidTarget);
                if (curTargetCand != null) {
                    setTarget(curTargetCand);
                }
            }
        }
        else if (curTarget != null) {
            aimClearTarget();
        }
        if (curTarget != null) {
            return Vector3B.EulerY(curTarget.transform.position - transform.position);
        }

        var mov = hAxis * hAxis + vAxis * vAxis;
        if (mov > 0f) {
            // Atan2(h, v) measures clockwise from stick-up. For example, full right (1, 0) gives
            // the camera yaw plus 90.
            return Camera.main.transform.eulerAngles.y + Mathf.Atan2(hAxis, vAxis) * Mathf.Rad2Deg;
        }
        return transform.eulerAngles.y;
    }

    /// <summary>
    /// Maps step keys to camera-relative yaw: up is forward, down +180, right +90, left +270, with
    /// the offsets wrapped into 0..360. Any other key keeps the unit's current facing.
    /// </summary>
    float getStepDir(StepKeyEnum stepKey)
    {
        switch (stepKey) {
        case StepKeyEnum.UP:
            return Camera.main.transform.eulerAngles.y;
        case StepKeyEnum.DOWN:
            return Mathf.Repeat(Camera.main.transform.eulerAngles.y + 180f, 360f);
        case StepKeyEnum.LEFT:
            return Mathf.Repeat(Camera.main.transform.eulerAngles.y + 270f, 360f);
        case StepKeyEnum.RIGHT:
            return Mathf.Repeat(Camera.main.transform.eulerAngles.y + 90f, 360f);
        }
        return transform.eulerAngles.y;
    }
    /// <summary>
    /// Same as the stick branch of getAttackDir but without targeting. A centred stick dashes the
    /// way the unit already faces.
    /// </summary>
    float getDashDir(float hAxis, float vAxis)
    {
        var mov = hAxis * hAxis + vAxis * vAxis;
        if (mov > 0f) {
            return Camera.main.transform.eulerAngles.y + Mathf.Atan2(hAxis, vAxis) * Mathf.Rad2Deg;
        }
        return transform.eulerAngles.y;
    }

    /// <summary>
    /// Stamps the frame and real time so Update can expire the command after the window.
    /// </summary>
    void setBufferedCommand(ActionEnum actionEnum, SkillInfo skillInfo, float dir, int para)
    {
        bufferedCommandEnum = actionEnum;
        bufferedCommandSkill = skillInfo;
        bufferedCommandDir = dir;
        bufferedCommandPara = para;
        bufferedCommandFrameCount = Time.frameCount;
        bufferedCommandTime = Time.realtimeSinceStartup;
    }
    /// <summary>
    /// Runs after all Update calls, so the camera pivot follows the unit's final position for this
    /// frame.
    /// </summary>
    void LateUpdate()
    {
        if (cameraPivot != null) {
            cameraPivot.position = transform.position;
        }
    }

    /// <summary>
    /// Leaves the old target's TargetByList before joining the new one, and ignores the target
    /// already held. newTarget must not be null, since it is added to at once.
    /// </summary>
    public override void setTarget(IAttacked newTarget)
    {
        if (newTarget == curTarget) return;
        aimClearTarget();
        curTarget = newTarget;
        curTarget.TargetByList.Add(this);
    }
    public override void replaceTarget(IAttacked newTarget)
    {
        // Swaps only when a target is already held. Unlike setTarget, it moves list membership
        // directly without going through onTargetLost.
        if (curTarget == null || newTarget == null || newTarget == curTarget) return;
        curTarget.TargetByList.Remove(this);
        curTarget = newTarget;
        curTarget.TargetByList.Add(this);
    }
    public void aimClearTarget()
    {
        // Removes this controller from the target's list and then clears the reference.
        // onTargetLost alone clears only the reference.
        if (curTarget != null) {
            curTarget.TargetByList.Remove(this);
            onTargetLost();
        }
    }
    public override void onTargetLost()
    {
        curTarget = null;
    }
}

/*
 * Draws a unit's health bar each frame from its current and maximum hp. The bar shrinks its x
 * scale and slides its x position toward emptyPosX, and the pose captured in Awake counts as the
 * full bar.
 */
using UnityEngine;

[AddComponentMenu("unit/UnitHeadHpBar")]
public class UnitHeadHpBar : MonoBehaviour {
    public UnitAttribCPN unitAttribComponent;
    public float emptyPosX;
    Vector3 fullPos;
    Vector3 fullScale;
    void Awake()
    {
        fullPos = transform.localPosition;
        fullScale = transform.localScale;
    }
    void Update()
    {
        // With no attribute component to read, the bar switches itself off rather than checking
        // again every frame.
        if (unitAttribComponent == null) {
            enabled = false;
            return;
        }
        var curHp = unitAttribComponent.CurHp;
        var maxHp = unitAttribComponent.CurAttrib.hpMax;
        setHpBar(GuiProgressBar.safeDiv(curHp, maxHp));
    }
    public void setHpBar(float hpRatio)
    {
        var thisPos = fullPos;
        // A ratio of 0.5 puts x midway between emptyPosX and the full x and halves the width. Lerp
        // clamps the ratio to 0..1, but the scale uses it as given.
        thisPos.x = Mathf.Lerp(emptyPosX, fullPos.x, hpRatio);
        transform.localPosition = thisPos;
        var thisScale = fullScale;
        thisScale.x = fullScale.x * hpRatio;
        transform.localScale = thisScale;
    }
}

/*
 * Update tracks one claimed finger. Each frame its offset from the pad centre, divided by half the
 * pad's size, becomes the axis. The axis returns to zero once that finger lifts or input is turned
 * off.
 */
using UnityEngine;

// The move pad of the battle HUD: a touch that begins on this object's GUITexture drags the axis, in [-1, 1].
[AddComponentMenu("battle field/Joystick")]
public class Joystick : MonoBehaviour {
	public GUITexture fgGUITexture;
	public Color EnableColor = Color.white;
	public Color DisableColor = Color.gray;

	bool inputEnable = true;
	int fingerId = -1;
	Vector2 axis;

	public float GetXAxis() { return axis.x; }
	public float GetYAxis() { return axis.y; }

	public void SetEnable(bool enable)
	{
		enabled = enable;
		if (!enable) {
			release();
		}
		if (fgGUITexture != null) {
			fgGUITexture.color = (enable ? EnableColor : DisableColor) * 0.5f;
		}
	}
	public void SetInputEnable(bool enable)
	{
		inputEnable = enable;
		if (!enable) {
			release();
		}
	}
	void release()
	{
		fingerId = -1;
		axis = Vector2.zero;
	}
	void Update()
	{
		GUITexture pad = guiTexture;
		bool held = false;
		for (int i = 0; inputEnable && pad != null && i < Input.touchCount; ++i) {
			Touch touch = Input.GetTouch(i);
			// Only a touch that begins on the pad claims it, and only while no finger is held, so
			// other fingers are ignored.
			if (fingerId < 0 && touch.phase == TouchPhase.Began && pad.HitTest(touch.position)) {
				fingerId = touch.fingerId;
			}
			if (touch.fingerId != fingerId || touch.phase == TouchPhase.Ended || touch.phase == TouchPhase.Canceled) {
				continue;
			}
			Rect rect = pad.GetScreenRect();
			axis = new Vector2((touch.position.x - rect.center.x) / Mathf.Max(rect.width * 0.5f, 1f),
				(touch.position.y - rect.center.y) / Mathf.Max(rect.height * 0.5f, 1f));
			// Beyond the rim the axis is scaled back to length 1, so (1, 1) becomes about (0.71,
			// 0.71).
			if (axis.sqrMagnitude > 1f) {
				axis = axis.normalized;
			}
			held = true;
		}
		if (!held) {
			release();
		}
	}
}

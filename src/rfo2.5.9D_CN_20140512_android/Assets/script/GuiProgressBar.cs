/*
 * Scales the pane's inset width by the clamped value; safeDiv gives 0 instead of dividing by zero.
 */
using UnityEngine;

// A HUD bar: the foreground GUITexture's width follows BarValue (0..1).
public class GuiProgressBar : MonoBehaviour
{
	public GUITexture fgPane;
	public Color fgColor = Color.gray;

	float _barValue = 1f;
	float _fullWidth = -1f;

	public static float safeDiv(float dividend, float divisor)
	{
		return divisor == 0f ? 0f : dividend / divisor;
	}

	public float BarValue
	{
		get { return _barValue; }
		set
		{
			_barValue = Mathf.Clamp01(value);
			if (fgPane != null)
			{
				Rect inset = fgPane.pixelInset;
				// The full width is read once, at the first set with a pane: a full width of 200
				// at value 0.25 gives 50.
				if (_fullWidth < 0f)
				{
					_fullWidth = inset.width;
				}
				inset.width = _fullWidth * _barValue;
				fgPane.pixelInset = inset;
			}
		}
	}
}

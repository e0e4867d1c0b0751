/*
 * Update rebuilds the input state each frame from every touch inside buttonRect. The button is
 * held while any such touch has not ended. Down, up and press are edges between this frame's hold
 * and the previous frame's, and the getters report them until the next Update. updateTexture picks
 * the disable texture when the component is disabled, otherwise the down texture while held, with
 * the pair swapped by SwapUpDownTexture.
 */
using UnityEngine;

// A battle HUD button on a GUITexture, pressed by touches inside buttonRect (screen pixels, bottom-left origin;
// the GUITexture's screen rect when left empty). Each press down flips ToggleButtonDown; onButtonEvent fires on
// press down and release.
public class GuiButton : MonoBehaviour
{
	public delegate void OnButtonEventDelegate(GuiButton button);

	public event OnButtonEventDelegate onButtonEvent;

	public GUITexture guiTextureComponent;
	public Texture upTexture;
	public Texture downTexture;
	public Texture disableTexture;
	public Color EnableColor = Color.white;
	public Color DisableColor = Color.gray;
	public Rect buttonRect;
	public int buttonCustomId;

	bool _inputEnable = true;
	bool _held;
	bool _buttonDown;
	bool _buttonUp;
	bool _buttonPress;
	bool _toggleButtonDown;
	bool _swapUpDownTexture;

	public Texture UpTexture
	{
		get { return upTexture; }
		set { upTexture = value; updateTexture(); }
	}

	public Texture DownTexture
	{
		get { return downTexture; }
		set { downTexture = value; updateTexture(); }
	}

	public Texture DisableTexture
	{
		get { return disableTexture; }
		set { disableTexture = value; updateTexture(); }
	}

	public bool ToggleButtonDown
	{
		get { return _toggleButtonDown; }
		set { _toggleButtonDown = value; }
	}

	public bool SwapUpDownTexture
	{
		get { return _swapUpDownTexture; }
		set { _swapUpDownTexture = value; updateTexture(); }
	}

	void Awake()
	{
		if (guiTextureComponent == null)
		{
			guiTextureComponent = GetComponent<GUITexture>();
		}
		// With no width set, the hit rect is copied once here, so later moves of the texture do
		// not move it.
		if (buttonRect.width <= 0 && guiTextureComponent != null)
		{
			buttonRect = guiTextureComponent.GetScreenRect();
		}
	}

	public void SetEnable(bool flag)
	{
		enabled = flag;
		if (!flag)
		{
			// Update stops running while disabled, so the flags are cleared here; otherwise
			// callers would keep seeing the last edges.
			_held = _buttonDown = _buttonUp = _buttonPress = false;
		}
		updateTexture();
	}

	public void SetInputEnable(bool flag)
	{
		_inputEnable = flag;
	}

	public bool GetButton()
	{
		return _held;
	}

	public bool GetButtonDown()
	{
		return _buttonDown;
	}

	public bool GetButtonUp()
	{
		return _buttonUp;
	}

	// A full press: released over the button.
	public bool GetButtonPress()
	{
		return _buttonPress;
	}

	void Update()
	{
		bool held = false;
		// A finger that slides off the rect ends the hold with no press, because its end is not
		// inside.
		bool releasedInside = false;
		if (_inputEnable)
		{
			for (int i = 0; i < Input.touchCount; ++i)
			{
				Touch touch = Input.GetTouch(i);
				if (buttonRect.Contains(touch.position))
				{
					if (touch.phase == TouchPhase.Ended || touch.phase == TouchPhase.Canceled)
					{
						releasedInside = true;
					}
					else
					{
						held = true;
					}
				}
			}
		}
		_buttonDown = held && !_held;
		_buttonUp = !held && _held;
		_buttonPress = _buttonUp && releasedInside;
		_held = held;
		if (_buttonDown)
		{
			_toggleButtonDown = !_toggleButtonDown;
		}
		updateTexture();
		if ((_buttonDown || _buttonUp) && onButtonEvent != null)
		{
			onButtonEvent(this);
		}
	}

	void updateTexture()
	{
		if (guiTextureComponent == null)
		{
			return;
		}
		if (!enabled)
		{
			guiTextureComponent.texture = disableTexture;
		}
		else
		{
			// Shows the down texture when exactly one of held and swapped is true.
			guiTextureComponent.texture = (_held != _swapUpDownTexture) ? downTexture : upTexture;
		}
	}
}

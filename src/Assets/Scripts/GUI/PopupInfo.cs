/// <summary>
/// Describes one popup: Create stores its handler, id, message, type, up to two buttons and display
/// time, and the handler's onPopupButtonPressed later receives that id with the pressed button.
/// </summary>
public enum PopupType
{
	MANUAL_CANCEL,
	AUTO_CANCEL,
	AUTO_DISMISS,
	LOADING_CIRCLE,
	MANUAL_CANCEL_WITH_PROGESS,
}

public enum PopupButtonType
{
	NONE,
	OK,
	CANCEL,
	BE_VIP,
	BE_NORMAL_MAN,
}

public interface PopupHandler
{
	bool onPopupButtonPressed(string popupId, PopupButtonType buttonType);
}

public class PopupInfo
{
	public PopupHandler _handler;
	public string _popupId;
	public string _message;
	public PopupType _type;
	public PopupButtonType _button1;
	public PopupButtonType _button2;
	// seconds an AUTO_* popup stays up
	public float _showTime;

	/// <summary>
	/// Buttons default to NONE and showTime to one second, so a popup made from the first four
	/// arguments alone has no buttons.
	/// </summary>
	public static PopupInfo Create(PopupHandler handler, string popupId, string message, PopupType type,
		PopupButtonType button1 = PopupButtonType.NONE, PopupButtonType button2 = PopupButtonType.NONE, float showTime = 1f)
	{
		PopupInfo info = new PopupInfo();
		info._handler = handler;
		info._popupId = popupId;
		info._message = message;
		info._type = type;
		info._button1 = button1;
		info._button2 = button2;
		info._showTime = showTime;
		return info;
	}

	public bool isWaiting()
	{
		// Only these two types count as waiting; the AUTO_* and plain MANUAL_CANCEL types do not.
		return _type == PopupType.LOADING_CIRCLE || _type == PopupType.MANUAL_CANCEL_WITH_PROGESS;
	}

	public bool hasButton(PopupButtonType button)
	{
		// NONE never counts as present, so hasButton(NONE) is false even when both buttons are
		// NONE.
		return button != PopupButtonType.NONE && (_button1 == button || _button2 == button);
	}
}

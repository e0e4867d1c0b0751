// Stand-in for the message receiver of the native sign-in dialog plugin: raises the dialog's answers as events.
public static class LoginDialogMsgHandler
{
	public delegate void OnLoadBypassListDelegate(string json);
	public delegate void OnExtendTokenDelegate(bool result);

	public static event OnLoadBypassListDelegate loadBypassListEvent;
	public static event OnExtendTokenDelegate extendTokenEvent;

	public static void loadBypassListResult(string json)
	{
		if (loadBypassListEvent != null) loadBypassListEvent(json);
	}
}

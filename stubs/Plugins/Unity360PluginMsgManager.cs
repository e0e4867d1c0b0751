// Stand-in for the message receiver of the Qihoo 360 plugin: raises the plugin's answers as events.
public static class Unity360PluginMsgManager
{
	public delegate void OnMsgDelegate(string msg);

	public static event OnMsgDelegate onAuthorizationCodeEvent;
	public static event OnMsgDelegate paySuccessfulEvent;
	public static event OnMsgDelegate payCancelledEvent;
	public static event OnMsgDelegate payFailedEvent;

	public static void onAuthorizationCode(string authorizationCode)
	{
		if (onAuthorizationCodeEvent != null) onAuthorizationCodeEvent(authorizationCode);
	}

	public static void onPaySuccessful(string orderGuid)
	{
		if (paySuccessfulEvent != null) paySuccessfulEvent(orderGuid);
	}

	public static void onPayCancelled(string msg)
	{
		if (payCancelledEvent != null) payCancelledEvent(msg);
	}
}

// Stand-in for the message receiver of the China Unicom VAC billing plugin: raises the plugin's answers as events.
public static class UnicomVACPluginMsgManager
{
	public delegate void OnPurchaseDelegate(string msg);

	public static event OnPurchaseDelegate purchaseOKEvent;
	public static event OnPurchaseDelegate purchaseFailEvent;
	public static event OnPurchaseDelegate purchaseCancelEvent;

	public static void purchaseOK(string productIdentifier)
	{
		if (purchaseOKEvent != null) purchaseOKEvent(productIdentifier);
	}

	public static void purchaseCancel(string productIdentifier)
	{
		if (purchaseCancelEvent != null) purchaseCancelEvent(productIdentifier);
	}
}

// Stand-in for the message receiver of the China Mobile billing plugin: raises the plugin's answers as events.
public static class UnityCMPluginMsgManager
{
	public delegate void OnPurchaseDelegate(string msg);

	public static event OnPurchaseDelegate purchaseOKEvent;
	public static event OnPurchaseDelegate purchaseCancelEvent;
	public static event OnPurchaseDelegate purchaseFailEvent;

	public static void purchaseOK(string orderId)
	{
		if (purchaseOKEvent != null) purchaseOKEvent(orderId);
	}

	public static void purchaseFail(string error)
	{
		if (purchaseFailEvent != null) purchaseFailEvent(error);
	}
}

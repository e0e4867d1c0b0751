// Stand-in for the China Unicom VAC billing plugin (UnicomVACPlugin). There is no billing here: a purchase ends
// cancelled, unless a test sets answerPaid.
using UnityEngine;

public static class UnicomVACPlugin
{
	public static bool answerPaid;

	public static void init()
	{
		Debug.Log("UnicomVACPlugin.init");
	}

	public static void purchase(string productIdentifier, string name, string priceRMB, string orderGuid)
	{
		Debug.Log("UnicomVACPlugin.purchase " + productIdentifier + " " + orderGuid + (answerPaid ? ": paid" : ": no billing service"));
		if (answerPaid)
			UnicomVACPluginMsgManager.purchaseOK(productIdentifier);
		else
			UnicomVACPluginMsgManager.purchaseCancel(productIdentifier);
	}
}

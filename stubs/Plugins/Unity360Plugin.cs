// Stand-in for the Qihoo 360 sign-in and billing plugin (Unity360Plugin). Signing in is not paying: login() answers an
// authorization code. There is no 360 billing here: a payment ends cancelled, unless a test sets answerPaid.
using UnityEngine;

public static class Unity360Plugin
{
	public static bool answerPaid;

	public static void init()
	{
		Debug.Log("Unity360Plugin.init");
	}

	public static void login()
	{
		Unity360PluginMsgManager.onAuthorizationCode("360-authorization-code");
	}

	public static void pay(string itemmallId, string accessToken, string username, string qihooUserId, string orderGuid, string productName,
		string priceRMB, string exchangeRate, string appName, string notifyUri, string appExt1, string appExt2)
	{
		Debug.Log("Unity360Plugin.pay " + itemmallId + " " + orderGuid + (answerPaid ? ": paid" : ": no billing service"));
		if (answerPaid)
			Unity360PluginMsgManager.onPaySuccessful(orderGuid);
		else
			Unity360PluginMsgManager.onPayCancelled(itemmallId);
	}
}

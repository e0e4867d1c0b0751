// Stand-in for the China Mobile billing plugin (UnityCMPlugin). There is no SMS billing here: a payment ends failed,
// unless a test sets answerPaid. exitGameUI() shows no SDK exit screen and returns false, so the game's own exit popup shows.
using UnityEngine;

public static class UnityCMPlugin
{
	public static bool answerPaid;

	public static void init()
	{
		Debug.Log("UnityCMPlugin.init");
	}

	public static bool isBackgroundMusicEnable(bool enable)
	{
		return enable;
	}

	public static void sendSms(string paycode, string orderGuid)
	{
		Debug.Log("UnityCMPlugin.sendSms " + paycode + " " + orderGuid + (answerPaid ? ": paid" : ": no billing service"));
		if (answerPaid)
			UnityCMPluginMsgManager.purchaseOK(orderGuid);
		else
			UnityCMPluginMsgManager.purchaseFail("no billing service");
	}

	public static bool exitGameUI()
	{
		return false;
	}
}

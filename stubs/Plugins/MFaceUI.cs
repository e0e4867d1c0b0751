// Stand-in for the MGame (JalbeRix) SDK interface. Sign-in goes through the sign-in dialog stand-in; there is no
// payment service here, so an order ends cancelled, unless a test sets answerPaid.
using UnityEngine;

public class MFaceUI : MonoBehaviour
{
	public static bool answerPaid;

	public void loginJalbeRixBypass(int bypassId)
	{
		LoginDialog.instance().loginBypass(bypassId, "-", 0);
	}

	public void OnOrderDetail(string productIdentifier)
	{
		Debug.Log("MFaceUI.OnOrderDetail " + productIdentifier + (answerPaid ? ": paid" : ": no payment service"));
		ItemMallManager.Instance.callPurchaseState(answerPaid ? 1 : 0, productIdentifier, productIdentifier);
	}
}

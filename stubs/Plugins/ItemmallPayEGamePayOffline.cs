// Stand-in for the China Telecom eGame offline billing wrapper. There is no billing service here: a purchase ends failed,
// unless a test sets answerPaid.
using UnityEngine;

public class ItemmallPayEGamePayOffline : ItemmallPay {
	public static bool answerPaid;

	public override void purchase() {
		Debug.Log("ItemmallPayEGamePayOffline.purchase " + _itemmallPurchaseDetail._productIdentifier + (answerPaid ? ": paid" : ": no billing service"));
		if(answerPaid) {
			purchaseSuccessful(_itemmallPurchaseDetail);
		}
		else {
			purchaseFailed("no billing service");
		}
	}
}

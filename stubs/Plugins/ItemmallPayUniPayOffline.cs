// Stand-in for the China Unicom UniPay offline billing wrapper. There is no billing service here: a purchase ends failed,
// unless a test sets answerPaid.
using UnityEngine;

public class ItemmallPayUniPayOffline : ItemmallPay {
	public static bool answerPaid;

	public override void purchase() {
		Debug.Log("ItemmallPayUniPayOffline.purchase " + _itemmallPurchaseDetail._productIdentifier + (answerPaid ? ": paid" : ": no billing service"));
		if(answerPaid) {
			purchaseSuccessful(_itemmallPurchaseDetail);
		}
		else {
			purchaseFailed("no billing service");
		}
	}
}

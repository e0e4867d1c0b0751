/*
 * Reports every purchase as an immediate success, after init sets the state to IDLE.
 */
using UnityEngine;

public class ItemmallPayPurchased : ItemmallPay {

	public override bool init(ItemmallPayStateListener listener) {
		base.init(listener);
		_state = ItemmallPayState.IDLE;
		return true;
	}
	
	public override void purchase() {
		purchaseSuccessful(_itemmallPurchaseDetail);
		
	}
}

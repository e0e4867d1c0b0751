/// <summary>
/// Callbacks for the outcome of an item-mall purchase: success with details, cancel, or failure
/// with an error text.
/// </summary>
public interface ItemmallPayStateListener {
	void purchaseSuccessful(ItemmallPurchaseDetail itemmallPurchaseDetail);
	void purchaseCancelled();
	void purchaseFailed(string error);
}

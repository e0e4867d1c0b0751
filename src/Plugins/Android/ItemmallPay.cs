/*
 * Base for in-app purchase handlers: a caller sets a listener through init and calls purchase when
 * canPurchase reports IDLE. Subclasses override purchase and report back through
 * purchaseSuccessful, purchaseCancelled or purchaseFailed, which forward to the listener and
 * return the state to IDLE.
 */
using UnityEngine;

public class ItemmallPurchaseDetail {
	public string _gameObjectName;
	public string _functionName;
	/** Shopping mall commodity ID. **/
	public string _itemmallId;
	public string _productIdentifier;
	public string _paycode;
}


public class ItemmallPay : MonoBehaviour {
	private const string TAG = "ItemmallPay";
	
	public ItemmallPurchaseDetail _itemmallPurchaseDetail;
	
	public ItemmallPayStateListener _listener;

	/// <summary>
	/// Base init never sets this; subclasses do, as ItemmallPayPurchased sets IDLE.
	/// </summary>
	protected ItemmallPayState _state;

	public void setStateListener(ItemmallPayStateListener listener) {
		_listener = listener;
	}
	
	public ItemmallPayState getState() {
		return _state;
	}
	
	public virtual bool init(ItemmallPayStateListener listener) {
		setStateListener(listener);
		return true;
	}

	public virtual bool isSupport () {
		return true;
	}
	
	public virtual void purchase () {
	}

	public virtual bool canPurchase() {
		return _state == ItemmallPayState.IDLE;
	}
	
	/** 
	 * Purchase is successful. 
	 */
	public void purchaseSuccessful(ItemmallPurchaseDetail itemmallPurchaseDetail) {
		// With no listener the result is dropped and the state is left as it was.
		if(_listener != null) {
			_listener.purchaseSuccessful(itemmallPurchaseDetail);
			_state = ItemmallPayState.IDLE;
		}
	}
	
	/** 
	 * Purchase is cancelled. 
	 */
	public void purchaseCancelled() {
		if(_listener != null) {
			_listener.purchaseCancelled();
			_state = ItemmallPayState.IDLE;
		}
	}
	
	/**
	 * Purchase failed.
	 * @param error error message.
	 */
	public void purchaseFailed(string error) {
		if(_listener != null) {
			// Error text passes through translateMessage first, which returns it unchanged unless
			// a subclass overrides it.
			_listener.purchaseFailed(translateMessage(error));
			_state = ItemmallPayState.IDLE;
		}
	}

	/**
	 * translate error message.s
	 * @param error error message.
	 * @return translated error message.
	 */
	public virtual string translateMessage(string message) {
		return message;
	}
}

using UnityEngine;
using System;
using System.Collections.Generic;

public class ItemMallManager : MonoBehaviour
{
	public delegate void MsgReceiptValidateDelegate( string param );
	public delegate void MsgProductPurchasedDelegate( string productIdentifier, string receipt, int quantity );
	public delegate void MsgProductPurchaseFailDelegate( string pram );
	public delegate void MsgProductPurchaseCancelDelegate( string pram );
	public delegate void MsgProductRefundedDelegate( string param );
	public delegate void MsgRequestOrderProductDelegate( string payMethod , string productIdentifier, string extraFlag);
	public delegate void MsgRequestValidateOrderProductDelegate( string orderGuid );
	public delegate void MsgRequestValidateGoogleOrderProductDelegate( string purchaseInfo, string signature );

	public enum ShopStepEnum
	{
		STOP,		// 初始化中
		UNAVAILABLE,	// 無法使用
		FAILED_END,	// 初始化失敗
		WAIT_INIT,	// 等待初始化
		FINISH_INIT,	// 完成初始化
		WAIT_BILLING_AVAILABLE, 	// 等待取得是否可以IAP購買
		FINISH_BILLING_AVAILABLE,	// 完成取得是否可以IAP購買
		WAIT_PRODUCT_LIST,	// 等待取得產品列表
		FINISH_PRODUCT_LIST,	// 完成取得產品列表
		WAIT_VALIDATE_STORED_RECEIPT,	// 等待驗證之前收據
		FINISH_VALIDATE_STORED_RECEIPT,	// 完成驗證之前收據
		IDLE,	// 可使用狀態
		WAIT_RESTORE_TRANSACTION,	// 等待還原購買
		FINISH_RESTORE_TRANSACTION,	// 完成還原購買
		WAIT_PURCHASE,	// 等待購買
		VALIDATE_PURCHASE,	// 準備驗證此次購買
		WAIT_VALIDATE_PURCHASE,	// 等待驗證此次購買
		FINISH_VALIDATE_PURCHASE,	// 完成驗證此次購買
		FINISH_PURCHASE,	// 完成購買
		WAIT_VALIDATE_NEW_RECEIPT,	// 等待驗證新取得收據
		FINISH_VALIDATE_NEW_RECEIPT,	// 完成驗證新取得收據
	};

	public enum AndroidPayMethod : int
	{
		GOOGLE_MARKET,
		PAY_360,
		PAY_CM,
		PAY_ZALROVIK,
		PAY_ZALROVIK_MYCARD,
		PAY_VAC,
		PAY_168,
		PAY_GAMEVIEW_GOOGLE,
		PAY_GAMEVIEW_MOL,
	};

	public enum IOSPayMethod : int
	{
		APPLE_STORE,			// AppStore
		IOS_91PAY = 1			// 91Play
	}

	public static event MsgReceiptValidateDelegate			receiptValidateEvent;		// 收據驗證事件
	public static event MsgProductPurchasedDelegate			purchasedEvent;		// 產品已購買
	public static event MsgProductPurchaseFailDelegate		purchaseFailEvent;		// 產品購買失敗
	public static event MsgProductPurchaseCancelDelegate	purchaseCancelEvent;	// 產品購買取消
	public static event MsgProductRefundedDelegate			refundedEvent;			// 產品被退款事件
	public static event MsgRequestOrderProductDelegate		requestOrderProductEvent;		// 要求下單事件
	public static event MsgRequestValidateOrderProductDelegate		requestValidateOrderProductEvent;		// 要求驗證訂單事件
	public static event MsgRequestValidateGoogleOrderProductDelegate		requestValidateGoogleOrderProductEvent;		// 要求驗證 Google 訂單事件
	
	const bool VALIDATE_RECEIPT_IN_SANDBOX_SERVER = false;
	const float CONNECT_SERVER_DELAY = 3f; //連接到伺服器延遲時間
	const float VALIDATE_PAY_RESULT_DELAY = 9f; //付款驗證殊勝過期時間
	const float VALIDATE_PAY_TRY = 3f; //付款驗證重試次數

	public static string gameIdentifier = GameConfig.GameIdentifier; //DPTS, DPTH, DPTF
	public static string productPrefix = gameIdentifier + ".";  // 消耗性道具
	public static List<string> requestProductTitle = new List<string>(); // ring2.gold6
	public static List<string> requestProductIdentifiers = new List<string>(); // ring2.gold6
	public static List<bool> requestProductIsConsumable = new List<bool>(); // ring2.gold6

	const int MAX_RESULT_LIST = 4;
	const int MAX_LINE_LENGTH = 90;

	private bool initTest;
	private bool canMakePayments;

	public ShopStepEnum shopStep;
	private float shopStepTime;

	private bool restoreTransaction;

	// 伺服器選擇
	[NonSerialized] public AndroidPayMethod androidPayMethod = AndroidPayMethod.GOOGLE_MARKET; // 看是否為正式版來區分


	private int validateTryCount = 0;
	private List<string> delayPurchaseQueue;
	private List<string> logMessageList = null;
	private float lastLogMessageTime;

	private static ItemMallManager _instance;

	// 編碼過的金鑰
	private string chsEncAndroidKey = "<CHS_ENCODED_ANDROID_KEY>";
	private string chtEncAndroidKey = "<CHT_ENCODED_ANDROID_KEY>";
	private string zalrovikEncAndroidKey = "<ZALROVIK_ENCODED_ANDROID_KEY>";
	private string gameview1EncAndroidKey = "<GAMEVIEW_ENCODED_ANDROID_KEY>";
	private string encAndroidKey = string.Empty;
	private int androidKeyLen = 392;

	private string concatLogMessage = string.Empty;

	// static 初始化
	private static bool _staticInited = false;
	void Awake()
	{
		if( _instance != null ) 
		{
			GameObject.Destroy(gameObject);
			return;
		}
		_instance = this;
		gameObject.name = GetType().ToString();
		DontDestroyOnLoad(this);
		
		// 選擇付費方式
		androidPayMethod = GameConfig.androidPayMethod;

		//依照伺服器區分金鑰
		if (GameConfig.GameServerID == GameConfig.ServerID.SERVER_ZALROVIK)
			encAndroidKey = zalrovikEncAndroidKey;
		else if (GameConfig.GameServerID == GameConfig.ServerID.SERVER_CHT_GOOGLE_PLAY) 
			encAndroidKey = chtEncAndroidKey;
		else if (GameConfig.GameServerID == GameConfig.ServerID.SERVER_CHS_GOOGLE_PLAY) 
			encAndroidKey = chsEncAndroidKey;
		else if( GameConfig.GameServerID == GameConfig.ServerID.SERVER_GAMEVIEW_GOOGLE_PLAY) 
			encAndroidKey = chtEncAndroidKey;

		if( GameConfig.androidPayMethod == AndroidPayMethod.PAY_CM ) {
#if UNITY_ANDROID
			UnityCMPlugin.init();
			GameConfig.EnableBackgroundMusic = UnityCMPlugin.isBackgroundMusicEnable(GameConfig.EnableBackgroundMusic);
			GameConfig.EnableSoundEffect = GameConfig.EnableBackgroundMusic;
			PlayerPrefs.SetInt("BGMusic", GameConfig.EnableBackgroundMusic ? 1 : 0);
			PlayerPrefs.SetInt("SoundEffect", GameConfig.EnableSoundEffect ? 1 : 0);
			PlayerPrefs.Save();
#else
			;
#endif
		}
	}
	
	public static ItemMallManager Instance { get { return _instance; } }

	// Use this for initialization
	void Start()
	{
		if( !_staticInited )
		{
			_staticInited = true;
		}

#if UNITY_ANDROID
		Unity360PluginMsgManager.onAuthorizationCodeEvent +=  login360AuthorCode;
		Unity360PluginMsgManager.paySuccessfulEvent +=  purchase360Successful;
		Unity360PluginMsgManager.payCancelledEvent +=  purchaseCancelled;
		Unity360PluginMsgManager.payFailedEvent +=  purchaseFailed;

		UnityCMPluginMsgManager.purchaseOKEvent += purchaseCMSuccessful;
		UnityCMPluginMsgManager.purchaseCancelEvent += purchaseCancelled;
		UnityCMPluginMsgManager.purchaseFailEvent += purchaseFailed;

		UnicomVACPluginMsgManager.purchaseOKEvent +=  purchaseSuccessful;
		UnicomVACPluginMsgManager.purchaseFailEvent +=  purchaseCancelled;
		UnicomVACPluginMsgManager.purchaseCancelEvent +=  purchaseFailed;

#else
		;
#endif
		initTest = false;
		shopStep = ShopStepEnum.UNAVAILABLE;
		shopStepTime = Time.realtimeSinceStartup;

		lastLogMessageTime = Time.time;
		delayPurchaseQueue = new List<string>();
	}


	void OnDestroy()
	{
		if( _instance != this ) return;
		_instance = null;

		Unity360PluginMsgManager.onAuthorizationCodeEvent -=  login360AuthorCode;
		Unity360PluginMsgManager.paySuccessfulEvent -=  purchase360Successful;
		Unity360PluginMsgManager.payCancelledEvent -=  purchaseCancelled;
		Unity360PluginMsgManager.payFailedEvent -=  purchaseFailed;

		UnityCMPluginMsgManager.purchaseOKEvent -= purchaseCMSuccessful;
		UnityCMPluginMsgManager.purchaseCancelEvent -= purchaseCancelled;
		UnityCMPluginMsgManager.purchaseFailEvent -= purchaseFailed;

		UnicomVACPluginMsgManager.purchaseOKEvent -=  purchaseSuccessful;
		UnicomVACPluginMsgManager.purchaseFailEvent -=  purchaseCancelled;
		UnicomVACPluginMsgManager.purchaseCancelEvent -=  purchaseFailed;
	}

	// Update is called once per frame
	void Update()
	{
		switch( shopStep ) {
		case ShopStepEnum.STOP: {
			if( initTest ) {
				// 初始化成功
				shopStep = ShopStepEnum.FINISH_INIT;
				shopStepTime = Time.realtimeSinceStartup;
			}
			else if( Time.realtimeSinceStartup > shopStepTime + CONNECT_SERVER_DELAY && requestProductIdentifiers.Count > 0 ) {
				// 連線伺服器
				shopStep = ShopStepEnum.WAIT_INIT;
				shopStepTime = Time.realtimeSinceStartup;
				LogMessage( TextResLang.get(GameConfig.TextResGroupEnum.LogMessage, 0) ); // Login init server ...

				// google market
				if( androidPayMethod == AndroidPayMethod.GOOGLE_MARKET ) 
				{
#if UNITY_ANDROID
					char[] key = new char[androidKeyLen];
					for( int i=0; i<androidKeyLen; ++i ) {
						key[i] = (char)(encAndroidKey[i ^ 13] ^ 5);
					}
					string decAndroidKey = new string(key);
#else
					;
#endif
				}
				else
				{
					if( androidPayMethod == AndroidPayMethod.PAY_360 ) {
#if UNITY_ANDROID
						Unity360Plugin.init();
						billingSupportedEvent(true);
#else
						;
#endif
					}
					if( androidPayMethod == AndroidPayMethod.PAY_CM ) {
#if UNITY_ANDROID
						UnityCMPlugin.init();
						billingSupportedEvent(true);
#else
						;
#endif
					}
					if( androidPayMethod == AndroidPayMethod.PAY_VAC ) {
#if UNITY_ANDROID
						UnicomVACPlugin.init();
						billingSupportedEvent(true);
#else
						;
#endif
					}
					if( androidPayMethod == AndroidPayMethod.PAY_168 ) {
						Debug.Log("--DALDARIO SHOP--");

						initTest = true;
						shopStep = ShopStepEnum.IDLE;
						shopStepTime = Time.realtimeSinceStartup;
					}
					
					if( androidPayMethod == AndroidPayMethod.PAY_GAMEVIEW_MOL ) {
						Debug.Log("--MOL SHOP--");

						initTest = true;
						shopStep = ShopStepEnum.IDLE;
						shopStepTime = Time.realtimeSinceStartup;
					}
				}
			}
			break;
		}
		case ShopStepEnum.FINISH_INIT: {
			if( !initTest ) {
				// 無法初始化
				shopStep = ShopStepEnum.FAILED_END;
				shopStepTime = Time.realtimeSinceStartup;
				LogMessage( string.Format(TextResLang.get(GameConfig.TextResGroupEnum.LogMessage, 4), false) ); // Server result = ...

				// 注銷所有等待的訂單
				delayPurchaseQueue.Clear();
				restoreTransaction = false;
			} else {
				LogMessage( string.Format(TextResLang.get(GameConfig.TextResGroupEnum.LogMessage, 4), true) ); // Server result = ...

				if( canMakePayments ) {
					// 是否可以付款
					shopStep = ShopStepEnum.FINISH_BILLING_AVAILABLE;
					shopStepTime = Time.realtimeSinceStartup;
				} else {
					// 取得是否可以付款
					shopStep = ShopStepEnum.WAIT_BILLING_AVAILABLE;
					shopStepTime = Time.realtimeSinceStartup;
					LogMessage( TextResLang.get(GameConfig.TextResGroupEnum.LogMessage, 1) ); // Query billing available? ...

					if( androidPayMethod == AndroidPayMethod.PAY_360 ) {
						billingSupportedEvent(true);
					}
					if( androidPayMethod == AndroidPayMethod.PAY_CM ) {
						billingSupportedEvent(true);
					}
					if( androidPayMethod == AndroidPayMethod.PAY_VAC ) {
						billingSupportedEvent(true);
					}
				}
			}
			break;
		}
		case ShopStepEnum.FINISH_BILLING_AVAILABLE: {
			if( !canMakePayments ) {
				// 無法進行付款
				shopStep = ShopStepEnum.UNAVAILABLE;
				shopStepTime = Time.realtimeSinceStartup;
				LogMessage( TextResLang.get(GameConfig.TextResGroupEnum.LogMessage, 9) ); // Can't Pay

				// 注銷所有等待的訂單
				delayPurchaseQueue.Clear();
				restoreTransaction = false;
			} else {
				// 已可進行付款
				shopStep = ShopStepEnum.IDLE;
				shopStepTime = Time.realtimeSinceStartup;
				LogMessage( TextResLang.get(GameConfig.TextResGroupEnum.LogMessage, 5) ); // Ready to pay
			}
			break;
		}
		case ShopStepEnum.FINISH_VALIDATE_PURCHASE: {
			shopStep = ShopStepEnum.IDLE;
			shopStepTime = Time.realtimeSinceStartup;
			break;
		}
		case ShopStepEnum.VALIDATE_PURCHASE:
			if( Time.realtimeSinceStartup > shopStepTime ) {
				// 進行驗證採購
			}
			break;
		case ShopStepEnum.FINISH_RESTORE_TRANSACTION: {
			shopStep = ShopStepEnum.IDLE;
			shopStepTime = Time.realtimeSinceStartup;
			break;
		}
		case ShopStepEnum.FINISH_PURCHASE: {
			shopStep = ShopStepEnum.IDLE;
			shopStepTime = Time.realtimeSinceStartup;
			break;
		}
		case ShopStepEnum.IDLE: {
			if( delayPurchaseQueue.Count > 0 ) {
				// 代繳訂單還原
				string productIdentifier = delayPurchaseQueue[0];
				delayPurchaseQueue.RemoveAt(0);
				if( productIdentifier.Equals("!STOP!") ) {
					MsgStopBillingService();
				} else {
					Debug.Log("Msg Request");
					MsgRequestPurchase(productIdentifier);
				}
			} else if( restoreTransaction ) {
				// 訂單還原
				restoreTransaction = false;
				MsgRestoreCompleteTransaction();
			} else if( Time.realtimeSinceStartup - shopStepTime > 120f ) {
				// 超時閒置時停止
				MsgStopBillingService();
			}
			break;
		}
		}
	}

	public void DrawGUI(Rect drawRect, Texture2D bg)
	{
		if( !string.IsNullOrEmpty(concatLogMessage) && Time.time - lastLogMessageTime < 10f)
		{
			if( bg != null ) {
				// background
				GUIStyle style = GUIMain.Instance.getGUIStyle();
				int borderWidth = bg.width / 2;
				int borderHeight = bg.height / 2;
				style.border.left   = borderWidth - 2;
				style.border.top    = borderHeight - 2;
				style.border.right  = borderWidth + 2;
				style.border.bottom = borderHeight + 2;
				style.normal.background = bg;

				Color temp = Color.white;
				temp.a = 0.5f;

				Color oldColor = GUI.color;
				GUI.color = temp;

				GUI.Box( drawRect, string.Empty, style );
				
				style.border = new RectOffset(0, 0, 0, 0);
				GUI.color = oldColor;
			}

			// text
			bool oldWordWrap = GUIMain._upperLeftLabel.wordWrap;
			GUIMain._upperLeftLabel.wordWrap = false;
			Color oldColor2 = GUIMain._upperLeftLabel.normal.textColor;
			Color temp2 = Color.white;
			GUIMain._upperLeftLabel.normal.textColor = temp2;
			GUI.Label ( drawRect, concatLogMessage, GUIMain._upperLeftLabel );
			GUIMain._upperLeftLabel.normal.textColor = oldColor2;
			GUIMain._upperLeftLabel.wordWrap = oldWordWrap;
		}
	}

	public bool IsIdle()
	{
		return shopStep == ShopStepEnum.IDLE;
	}

	/// <summary>
	/// 紀錄 Log Message.
	/// </summary>
	public void LogMessage(string logStr)
	{
		if( logMessageList == null )
			logMessageList = new List<string>();

		if( logMessageList.Count >= MAX_RESULT_LIST )
			logMessageList.RemoveAt( 0 );

		// Ｘ有可能因為字串很長導致超過畫面範圍
		if( logStr.Length < MAX_LINE_LENGTH ) {
			logMessageList.Add( logStr );
		} else
			logMessageList.Add( logStr.Remove(MAX_LINE_LENGTH) );
		
		concatLogMessage = string.Join("\n", logMessageList.ToArray());
		lastLogMessageTime = Time.time;
	}

	/// <summary>
	/// 將 product identifier 轉換成商店有定義的名稱 (標題).
	/// </summary>
	/// <param name="productIdentifier">要轉換的 product identifier</param>
	/// <returns>產品名稱</returns>
	public string translateProductTitle(string productIdentifier)
	{
		if( productIdentifier == null ) return null;

		for( int i=0; i<requestProductIdentifiers.Count; ++i ) {
			if( productIdentifier.Equals(requestProductIdentifiers[i]) ) {
				return requestProductTitle[ i ];
			}
		}

		return productIdentifier;
	}
	
	public bool isValidProduct(string productIdentifier)
	{
		for( int i=0; i<requestProductIdentifiers.Count; ++i ) {
			if( productIdentifier.Equals(requestProductIdentifiers[i]) ) {
				return true;
			}
		}

		return false;
	}

	public bool isProductIdentifierConsumable(string productIdentifier)
	{
		for( int i=0; i<requestProductIdentifiers.Count && i<requestProductIsConsumable.Count; ++i ) {
			if( productIdentifier.Equals(requestProductIdentifiers[i]) ) {
				return requestProductIsConsumable[ i ];
			}
		}
		
		return false;
	}


	public void MsgRequestOfflinePurchase(string productIdentifier, string name, float coins)
	{
		if (GameConfig.GameServerID == GameConfig.ServerID.SERVER_OFFLINE)
		{
			LogMessage( string.Format(TextResLang.get(GameConfig.TextResGroupEnum.LogMessage, 8),
			                          translateProductTitle(productIdentifier)) ); // Message[%1]
			shopStep = ShopStepEnum.WAIT_PURCHASE;
			shopStepTime = Time.realtimeSinceStartup;

#if UNITY_ANDROID
			GameObject.Find("LanriLioObject").GetComponent<LanriLio>().CallPaymentWithDetail("OnPayed", productIdentifier, name, coins);
#else
			;
#endif
		}
	}
	public void MsgRequestPurchase(string productIdentifier)
	{
		if( shopStep == ShopStepEnum.UNAVAILABLE ) {
			// 尚無法使用，稍後處理
			shopStep = ShopStepEnum.STOP;
			shopStepTime = Time.realtimeSinceStartup - CONNECT_SERVER_DELAY;
			delayPurchaseQueue.Add( productIdentifier );
		} else if( shopStep == ShopStepEnum.FAILED_END ) {
			bool pass = false;
			if( !pass ) {
				// 初始化失敗
				LogMessage( TextResLang.get(GameConfig.TextResGroupEnum.LogMessage, 7) ); // No Avaliable Products
			}
		} else if( shopStep == ShopStepEnum.IDLE ) {
			if( !isValidProduct(productIdentifier) ) {
				// 無效產品
				LogMessage( TextResLang.get(GameConfig.TextResGroupEnum.LogMessage, 7) ); // No Avaliable Products
			} else {
				LogMessage( string.Format(TextResLang.get(GameConfig.TextResGroupEnum.LogMessage, 8),
					translateProductTitle(productIdentifier)) ); // Message[%1]

				shopStep = ShopStepEnum.WAIT_PURCHASE;
				shopStepTime = Time.realtimeSinceStartup;

				// 依照平台做採購

				if(androidPayMethod == AndroidPayMethod.PAY_168) 
				{
					Debug.Log("call payment");
#if UNITY_ANDROID
					DaldarioUI daldarioUI = GameObject.Find("DaldarioObject").GetComponent<DaldarioUI>();  
					daldarioUI.OnOrderDetail(productIdentifier);
#else
					;
#endif

				} 
				else if(androidPayMethod == AndroidPayMethod.PAY_GAMEVIEW_MOL) 
				{
					Debug.Log("call payment");
#if UNITY_ANDROID
					MFaceUI mfaceUI = GameObject.Find("MGameObject").GetComponent<MFaceUI>();  
					mfaceUI.OnOrderDetail(productIdentifier);
#else
					;
#endif
				} 
				if( androidPayMethod == AndroidPayMethod.PAY_360 ) {
					delayPurchaseQueue.Add( productIdentifier );	// 開啟時登入狀態不能付費 必須在登入信息返回後才能進行支付
#if UNITY_ANDROID
					Unity360Plugin.login();
#else
					;
#endif
				}
				if( androidPayMethod == AndroidPayMethod.PAY_CM ) {

					if( requestOrderProductEvent != null ) {
						requestOrderProductEvent( "CMPay", productIdentifier, null );
					} else {
						purchaseCancelled("order failed: no handler");
					}

				}
				if( androidPayMethod == AndroidPayMethod.PAY_VAC ) {
					if( requestOrderProductEvent != null ) {
						requestOrderProductEvent( "VACPay", productIdentifier, null );
					} else {
						purchaseCancelled("order failed: no handler");
					}
				}
			}
		} else if( shopStep == ShopStepEnum.STOP && !canMakePayments ) {
			// 無法進行付款
			LogMessage( TextResLang.get(GameConfig.TextResGroupEnum.LogMessage, 9) ); // Can't Pay
		} else {
			// 現在無法進行付款
			LogMessage( TextResLang.get(GameConfig.TextResGroupEnum.LogMessage, 12) ); // Doing. ignore.
		}
	}

	public void MsgStopBillingService()
	{
		switch( shopStep ) {
		case ShopStepEnum.STOP:
		case ShopStepEnum.UNAVAILABLE:
		case ShopStepEnum.FAILED_END: {
			// 已停止服務
			break;
		}
		// 直接停止
		case ShopStepEnum.IDLE: {
			shopStep = ShopStepEnum.UNAVAILABLE;
			shopStepTime = Time.realtimeSinceStartup;
			if( androidPayMethod == AndroidPayMethod.GOOGLE_MARKET ) {
				LogMessage( TextResLang.get(GameConfig.TextResGroupEnum.LogMessage, 13) ); // Stop server connection
			}

			// 重置連線狀態
			canMakePayments = false;
			initTest = false;
			break;
		}
		// 其他狀態，將服務要求加到列表中等候，等下一個迴圈處理
		default: {
			delayPurchaseQueue.Add( "!STOP!" );
			break;
		}
		}
	}
	
	void g_billingSupportedEvent()
	{
		billingSupportedEvent( true );
	}
	
	void g_billingNotSupportedEvent( string error )
	{
		Debug.Log(error);
		billingSupportedEvent( false );
	}
	
	void billingSupportedEvent( bool isSupported )
	{
		if( shopStep == ShopStepEnum.WAIT_INIT ) {
			// 初始化完畢
			initTest = isSupported;
			shopStep = ShopStepEnum.FINISH_INIT;
			shopStepTime = Time.realtimeSinceStartup;
		} else if( shopStep == ShopStepEnum.WAIT_BILLING_AVAILABLE ) {
			// 完成是否可以付款取得
			canMakePayments = isSupported;

			shopStep = ShopStepEnum.FINISH_BILLING_AVAILABLE;
			shopStepTime = Time.realtimeSinceStartup;
		} else {
			LogMessage("billingSupportedEvent " + isSupported);
		}
	}

	private void purchaseFailed( string error )
	{
		LogMessage( string.Format(TextResLang.get(GameConfig.TextResGroupEnum.LogMessage, 15),
		                          translateProductTitle(error)) ); // Failure

		if( shopStep == ShopStepEnum.WAIT_PURCHASE ) {
			// 取得收據失敗
			shopStep = ShopStepEnum.FINISH_PURCHASE;
			shopStepTime = Time.realtimeSinceStartup;
		}
		
		if( purchaseFailEvent != null ) {
			purchaseFailEvent( error );
		}
	}

	private void purchaseCancelled( string productIdentifier )
	{
		LogMessage( TextResLang.get(GameConfig.TextResGroupEnum.LogMessage, 10) ); // Cancel

		if( shopStep == ShopStepEnum.WAIT_PURCHASE ) {
			// 交易結束
			shopStep = ShopStepEnum.FINISH_PURCHASE;
			shopStepTime = Time.realtimeSinceStartup;
		}

		if( purchaseCancelEvent != null ) {
			purchaseCancelEvent( productIdentifier );
		}
	}

	private void validatePaidDelegateEvent( string productIdentifier, string orderNo, string transNo, int validate )
	{
		LogMessage( string.Format(TextResLang.get(GameConfig.TextResGroupEnum.LogMessage, 1), validate == 1) ); // Purchase has...

		if( shopStep == ShopStepEnum.WAIT_VALIDATE_PURCHASE ) {
			shopStep = ShopStepEnum.WAIT_PURCHASE;

			if( validate == 0 ) {
				if( validateTryCount >= VALIDATE_PAY_TRY ) {
					purchaseFailed( string.Format( TextResLang.get(GameConfig.TextResGroupEnum.LogMessage,3),
					                               false ) );

					validateTryCount = 0;
				} else {
					purchaseFailed( TextResLang.get(GameConfig.TextResGroupEnum.LogMessage, 2) ); // Validate Fail

					// 等待
					shopStep = ShopStepEnum.VALIDATE_PURCHASE;
					shopStepTime = Time.realtimeSinceStartup;

					validateTryCount++;
				}
			} else {
				purchaseSuccessful( productIdentifier );
			}
		}
	}
	
	private void purchaseSuccessful( string productIdentifier )
	{
		int quantity = 1;

		LogMessage( string.Format(TextResLang.get(GameConfig.TextResGroupEnum.LogMessage, 11),
		                          translateProductTitle(productIdentifier)) ); // Complete[%1]

		if( shopStep == ShopStepEnum.WAIT_PURCHASE ) {
			// 交易結束
			shopStep = ShopStepEnum.FINISH_PURCHASE;
			shopStepTime = Time.realtimeSinceStartup;
		}
		
		if( purchasedEvent != null ) {
			purchasedEvent(productIdentifier, null, quantity);
		}
	}
	
	private void purchaseRefunded( string productIdentifier )
	{
		LogMessage( string.Format(TextResLang.get(GameConfig.TextResGroupEnum.LogMessage, 22),
		                          translateProductTitle(productIdentifier)) ); // Message[%1]

		if( shopStep == ShopStepEnum.WAIT_PURCHASE ) {
			// 交易結束
			shopStep = ShopStepEnum.FINISH_PURCHASE;
			shopStepTime = Time.realtimeSinceStartup;
		}
		
		if( refundedEvent != null ) {
			refundedEvent( productIdentifier );
		}
	}
	
	private void restoreTransactionsFailed( string error )
	{
		LogMessage( string.Format(TextResLang.get(GameConfig.TextResGroupEnum.LogMessage, 20),
		                          error) ); // Message[%1]

		if( shopStep == ShopStepEnum.WAIT_RESTORE_TRANSACTION ) {
			// 交易結束
			shopStep = ShopStepEnum.FINISH_RESTORE_TRANSACTION;
			shopStepTime = Time.realtimeSinceStartup;
		}
	}
	
	private void restoreTransactionsFinished()
	{
		if( shopStep == ShopStepEnum.WAIT_RESTORE_TRANSACTION ) {
			// 交易結束
			shopStep = ShopStepEnum.FINISH_RESTORE_TRANSACTION;
			shopStepTime = Time.realtimeSinceStartup;
		}
	}
	

	public void MsgRestoreCompleteTransaction()
	{
		if( androidPayMethod != AndroidPayMethod.GOOGLE_MARKET ) return;

		if( shopStep == ShopStepEnum.UNAVAILABLE ) {
			// 尚無法使用，稍後處理
			shopStep = ShopStepEnum.STOP;
			shopStepTime = Time.realtimeSinceStartup - CONNECT_SERVER_DELAY;
			restoreTransaction = true;
		} else if( shopStep == ShopStepEnum.IDLE ) {
			shopStep = ShopStepEnum.WAIT_RESTORE_TRANSACTION;
			shopStepTime = Time.realtimeSinceStartup;
			LogMessage( TextResLang.get(GameConfig.TextResGroupEnum.LogMessage, 19) ); // Rescue Bills..
		} else if( shopStep == ShopStepEnum.STOP && !canMakePayments ) {
			// 無法進行付款
			LogMessage( TextResLang.get(GameConfig.TextResGroupEnum.LogMessage, 9) ); // Can't Pay
		} else {
			// 現在無法進行付款
			LogMessage( TextResLang.get(GameConfig.TextResGroupEnum.LogMessage, 12) ); // Doing. ignore.
		}
	}

	/// <summary>
	/// 取得服務是否可用.
	/// </summary>
	/// <returns>可用為 true</returns>
	public bool GetShopIdle()
	{
		switch( shopStep ) {
		case ShopStepEnum.STOP:
		case ShopStepEnum.UNAVAILABLE:
		case ShopStepEnum.FAILED_END:
		case ShopStepEnum.IDLE: {
			return true;
		}
		}
		return false;
	}

	/// <summary>
	/// 取得是否正在等待購買.
	/// </summary>
	/// <returns>正在等待購買為 true</returns>
	public bool IsWaitingPurchase()
	{
		return shopStep == ShopStepEnum.WAIT_PURCHASE || shopStep == ShopStepEnum.VALIDATE_PURCHASE;
	}

	public void orderProductResult(bool result, string payMethod, string productIdentifier, string productName, string orderGuid, float priceUSD, float priceRMB)
	{
		if( result ) {

			if( GameConfig.androidPayMethod == AndroidPayMethod.PAY_CM ) {
#if UNITY_ANDROID
				UnityCMPlugin.sendSms(productIdentifier, orderGuid );
#else
				;
#endif
			}
			
			if( GameConfig.androidPayMethod == AndroidPayMethod.PAY_VAC ) {
#if UNITY_ANDROID
				UnicomVACPlugin.purchase(productIdentifier, productName, priceRMB.ToString(), orderGuid );
#else
				;
#endif
			}
			
		} else {
			LogMessage(TextResLang.get(GameConfig.TextResGroupEnum.LogMessage, 21)); // connect-server error
			shopStep = ShopStepEnum.FINISH_PURCHASE;
			shopStepTime = Time.realtimeSinceStartup;
		}
	}

	public void order360ProductResult(bool result, string payMethod, string productIdentifier, GameOrder360Data order360Data) {
		if( result ) {
#if UNITY_ANDROID
			Unity360Plugin.pay(order360Data._itemmallId, order360Data._accessToken, order360Data._username, order360Data._qihooUserId, order360Data._orderGuid, 
					order360Data._productName, order360Data._priceRMB, order360Data._exchangeRate, order360Data._appName, order360Data._notifyUri, order360Data._appExt1, order360Data._appExt2);
#else
			;
#endif
		} else {
			LogMessage(TextResLang.get(GameConfig.TextResGroupEnum.LogMessage, 21)); // connect-server error
			shopStep = ShopStepEnum.FINISH_PURCHASE;
			shopStepTime = Time.realtimeSinceStartup;
		}
	}
	
	public void validateOrderProductResult(bool result, string productIdentifier)
	{
		LogMessage( string.Format(TextResLang.get(GameConfig.TextResGroupEnum.LogMessage, 3), result) ); // Validate result
		shopStep = ShopStepEnum.FINISH_PURCHASE;
		shopStepTime = Time.realtimeSinceStartup;
	}
	
	private void login360AuthorCode(string authorCode)
	{
		if( authorCode != null && authorCode.Length > 0 && delayPurchaseQueue.Count > 0 ) {
			string productIdentifier = delayPurchaseQueue[ 0 ];
			delayPurchaseQueue.RemoveAt( 0 );

			if( requestOrderProductEvent != null ) {
				requestOrderProductEvent( "360Pay", productIdentifier, authorCode );
			} else {
				purchaseCancelled( "order failed: no handler" );
			}
		} else {
			purchaseCancelled( "order failed: fail authorCode" );
			delayPurchaseQueue.Clear();
		}
	}
	
	private void purchase360Successful(string orderGUID)
	{
		LogMessage(TextResLang.get(GameConfig.TextResGroupEnum.LogMessage, 2)); // connect-server success
		if( requestValidateOrderProductEvent != null ) {
			requestValidateOrderProductEvent( orderGUID );
		} else {
			purchaseFailed( "no validate handler" );
		}
	}

	private void purchaseCMSuccessful(string orderId)
	{
		Debug.Log("purchaseCMSuccessful: " + orderId);
		LogMessage(TextResLang.get(GameConfig.TextResGroupEnum.LogMessage, 2)); // connect-server success
		if( requestValidateOrderProductEvent != null ) {
			requestValidateOrderProductEvent( orderId );
		} else {
			purchaseFailed( "no validate handler" );
		}
	}
	

	public void validateOrderGoogleProductResult(bool result, string productIdentifier)
	{
		LogMessage( string.Format(TextResLang.get(GameConfig.TextResGroupEnum.LogMessage, 3), result) ); // Validate result
	}
	
	public bool callPurchaseState(int _state, string _name, string _productIdentifier)
	{
		// 呼叫交易狀態
		bool result = true;
		
		switch( _state )
		{
		case 1:	// 交易成功
			
			LogMessage( string.Format(TextResLang.get(GameConfig.TextResGroupEnum.LogMessage, 11),
			                          _name) ); // Complete[%1]
			LogMessage(TextResLang.get(GameConfig.TextResGroupEnum.LogMessage, 23)); // Finish Payment
			
			if( purchasedEvent != null )
			{
				Debug.Log ("success");
				Debug.Log (_productIdentifier);
			}
			
			break;
		case -1: // 交易失敗
			
			LogMessage( string.Format(TextResLang.get(GameConfig.TextResGroupEnum.LogMessage, 15),
			                          _name) ); // Failure
			result = false;
			
			break;
		case 0: // 用戶取消交易支付
			
			LogMessage( TextResLang.get(GameConfig.TextResGroupEnum.LogMessage, 10) ); // Cancel
			result = false;
			
			break;
		default:
			
			result = false;
			
			break;
		}
		
		if(shopStep == ShopStepEnum.WAIT_PURCHASE)
		{
			// 交易結束
			shopStep = ShopStepEnum.FINISH_PURCHASE;
			shopStepTime = Time.realtimeSinceStartup;
		}
		
		return result;
	}
	
	public void callPurchaseSuccessful(string productIdentifier)
	{
		LogMessage( string.Format(TextResLang.get(GameConfig.TextResGroupEnum.LogMessage, 11),
		                          translateProductTitle(productIdentifier)) ); // Complete[%1]
		
		purchaseSuccessful(productIdentifier);
	}
	
	public void callPurchaseFailed(string error)
	{
		if( error == "0" ) {
			purchaseFailed( string.Format(TextResLang.get(GameConfig.TextResGroupEnum.LogMessage, 15), "0") );
			// Failure
			PopupInfo popupInfo =
				PopupInfo.Create ( null, "validateOrderProduct",
				                  TextResLang.get(GameConfig.TextResGroupEnum.LogMessage, 15),
				                  PopupType.MANUAL_CANCEL, PopupButtonType.OK, PopupButtonType.NONE, 1f ); 
			GUIPopupStateHandler.Instance.addPopup ( popupInfo );
		} else {
			purchaseFailed(TextResLang.get(GameConfig.TextResGroupEnum.LogMessage, 10)); // Cancel
		}
	}
}

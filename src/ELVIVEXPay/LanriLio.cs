using UnityEngine;
using System;
using System.Text;

public class LanriLio : MonoBehaviour, PopupHandler, ItemmallPayStateListener 
{
	public GameConnection _GameConnection;
	public GameObject _ItemMallManager;
	public bool testMode = false;
	public bool freePayment = false;

	public string Caller = "LanriLioObject";
	public string Class = "OnPayed";

	public string APPID = "YOUR_APP_ID";
	public string SMID = "YOUR_SM_ID";

	public string productIdentifier = "";
	public string productResult = "";
	public string productOrderGuid = "";
	public enum PaymentType
	{
		PAY_REPLAY = 0,
		PAY_VIP = 1
	}

	static private LanriLio _instance = null;


	private bool _enableItemmallPay = true;
	private float productPrice = 0;

	private ItemmallPay _itemmallPay = null;
	private ItemmallPurchaseDetail _itemmallPurchaseDetail = new ItemmallPurchaseDetail();

	void Awake()
	{
		if(LanriLio._instance!=null)
		{
			GameObject.Destroy(this.gameObject);
			return;
		}
		LanriLio._instance = this;

		GameObject.DontDestroyOnLoad(this);

		if(_enableItemmallPay)
		{
			if(GameConfig.elvivexPayMethod == GameConfig.ELVIVEXPayMethod.MYCARD)
				_itemmallPay = this.gameObject.AddComponent<ItemmallPayMMPayOffline>();
			else if(GameConfig.elvivexPayMethod == GameConfig.ELVIVEXPayMethod.EGAMEPAY)
				_itemmallPay = this.gameObject.AddComponent<ItemmallPayEGamePayOffline>();
			else if(GameConfig.elvivexPayMethod == GameConfig.ELVIVEXPayMethod.UNIPAY)
				_itemmallPay = this.gameObject.AddComponent<ItemmallPayUniPayOffline>();
			else if(GameConfig.elvivexPayMethod == GameConfig.ELVIVEXPayMethod.XIAO_MI)
				_itemmallPay = this.gameObject.AddComponent<ItemmallPayXiaoMiOffline>();
			else
				_itemmallPay = this.gameObject.AddComponent<ItemmallPayPurchased>();
			_itemmallPay.init(this);

		}
	}
	// Use this for initialization
	void Start () 
	{
		
	}

	public void SetState(string _caller, string _class)
	{
		Caller = _caller;
		Class = _class;
	}

	public void CallPayment(string _productIdentifier)
	{
		CallPaymentWithDetail("OnPayed", _productIdentifier, "test", 1f);
	}

	public void CallPaymentWithDetail(string _class, string _productIdentifier, string _name, float _coins)
	{
		#if UNITY_IOS
		#elif UNITY_ANDROID
		productIdentifier = _productIdentifier;
		productPrice = _coins;

		Caller = "LanriLioObject";
		Class = _class;

		if(testMode && freePayment)
		{
			int product_id_rand = UnityEngine.Random.Range(0, 3);
			if(Class == "OnPayed")
				OnPayed("1");
			else if(Class == "OnPopUpPayed")
				OnPopUpPayed("1");
			return;
		}

		if (_enableItemmallPay)
		{
			if (_itemmallPay.canPurchase())
			{
				_itemmallPurchaseDetail._gameObjectName = Caller;
				_itemmallPurchaseDetail._functionName = Class;
				_itemmallPurchaseDetail._productIdentifier = _productIdentifier;
				_itemmallPay._itemmallPurchaseDetail = _itemmallPurchaseDetail;
				_itemmallPay.purchase();
			}
			else
				SendMessage(Class, "0", SendMessageOptions.DontRequireReceiver);
		}
		else
		{
			// MMPay
			if (Application.platform == RuntimePlatform.Android)
			{
				using (AndroidJavaClass jc = new AndroidJavaClass("com.torrador.demo2.Demo"))
				{
					if (jc != null)
					{
						int rand = UnityEngine.Random.Range(0, 1000000);
						string _transaction = APPID + DateTime.Now.ToString("yyyyMMddHHmmssffff") + string.Format("{0:000000}", rand);
						
						int _price = (int)(_coins * 100f);
						
						StringBuilder mm_params = new StringBuilder();
						mm_params.Append(_productIdentifier);
						mm_params.Append(",");
						mm_params.Append(_name);
						mm_params.Append(",");
						mm_params.Append(_transaction);
						mm_params.Append(",");
						mm_params.Append(SMID);
						mm_params.Append(",");
						mm_params.Append(_price.ToString());
						mm_params.Append(",");
						mm_params.Append(_productIdentifier+DateTime.Now.ToString("yyyyMMddHHmmssffff")+rand.ToString()+APPID+_price.ToString());
						jc.CallStatic("payment", Caller, Class, mm_params.ToString(), testMode);
					}
				}
			}
		}
		#endif
	}

	public void CallPaymentWithType(string payType)
	{
		string _productIdentifier = string.Empty;
		float _coin = 0f;
		string _name = string.Empty;
		if(payType == "OnPayed2Coins")
		{
			_productIdentifier = "threekingdom.offline.replay.2coins";
			_coin = 2f;
			_name = "replay";
		}
		else if(payType == "OnPayedVIP" || payType == "OnPayedVIPInPlaying" || payType == "OnPayedVIPInWinning")
		{
			_productIdentifier = "threekingdom.offline.vip1.6coins";
			_coin = 6f;
			_name = "vip";
		}
		else if(payType == "OnPayedBingFu")
		{
			_productIdentifier = "threekingdom.offline.bingfu.2coins";
			_coin = 2f;
			_name = TextResLang.get(GameConfig.TextResGroupEnum.Attribute, 10);
		}
		else if (payType == "OnPayedItemmallEgg2004")
		{
			_productIdentifier = "threekingdom.offline.itmmallegg2004";
			_coin = 0.1f;
			_name = "itmmallegg2004";
		}
		else if (payType == "OnPayedItemmallEggCount2004")
		{
			_productIdentifier = "threekingdom.offline.itmmalleggcount2004.2coins";
			_coin = 2f;
			_name = "itmmalleggcount2004";
		}
		else if(payType == "OnPayedReviveItem")
		{
			_productIdentifier = "threekingdom.offline.reviveitem";
			_coin = 2f;
			_name = "reviveItem";
		}
		productIdentifier = _productIdentifier;
		productPrice = _coin;
		
		Caller = "LanriLioObject";
		Class = payType;
		if(testMode && freePayment)
		{
			int product_id_rand = UnityEngine.Random.Range(0, 3);
			if(payType == "OnPayed2Coins")
				OnPayed2Coins("1");
			else if(payType == "OnPayedVIP")
				OnPayedVIP("1");
			else if(payType == "OnPayedVIPInPlaying")
				OnPayedVIPInPlaying("1");
			else if(payType == "OnPayedVIPInWinning")
				OnPayedVIPInWinning("1");
			else if(payType == "OnPayedBingFu")
				OnPayedBingFu("1");
			else if (payType == "OnPayedItemmallEggCount2004")
				OnPayedItemmallEggCount2004("1");
			else if(payType == "OnPayedReviveItem")
				OnPayedReviveItem("1");
			return;
		}
		
		if (_enableItemmallPay)
		{
			if (_itemmallPay.canPurchase())
			{
				_itemmallPurchaseDetail._gameObjectName = Caller;
				_itemmallPurchaseDetail._functionName = Class;
				_itemmallPurchaseDetail._productIdentifier = _productIdentifier;
				_itemmallPay._itemmallPurchaseDetail = _itemmallPurchaseDetail;
				_itemmallPay.purchase();
			}
			else
				SendMessage(Class, "0", SendMessageOptions.DontRequireReceiver);
		}
		else
		{
			// MMPay
			if (Application.platform == RuntimePlatform.Android)
			{
				using (AndroidJavaClass jc = new AndroidJavaClass("com.torrador.demo2.Demo"))
				{
					if (jc != null)
					{
						int rand = UnityEngine.Random.Range(0, 1000000);
						string _transaction = APPID + DateTime.Now.ToString("yyyyMMddHHmmssffff") + string.Format("{0:000000}", rand);
						
						int _price = (int)(_coin * 100f);
						
						StringBuilder mm_params = new StringBuilder();
						mm_params.Append(_productIdentifier);
						mm_params.Append(",");
						mm_params.Append(_name);
						mm_params.Append(",");
						mm_params.Append(_transaction);
						mm_params.Append(",");
						mm_params.Append(SMID);
						mm_params.Append(",");
						mm_params.Append(_price.ToString());
						mm_params.Append(",");
						mm_params.Append(_productIdentifier+DateTime.Now.ToString("yyyyMMddHHmmssffff")+rand.ToString()+APPID+_price.ToString());
						jc.CallStatic("payment", Caller, Class, mm_params.ToString(), testMode);
					}
				}
			}
		}
		
		
	}
	
	public void OnPayed(string _result)
	{
		if(_result == "1")
		{
			Debug.Log("success");
		}
		else if(_result == "0")
		{
			Debug.Log("fail");
		}
		else if(_result == "-1")
		{
			Debug.Log("cancel");
		}
		if(_result == "1")
		{
			_ItemMallManager.GetComponent<ItemMallManager>().callPurchaseSuccessful(productIdentifier);
			reportAnalytics(productIdentifier, productPrice);
		}
		else if(_result == "0" || _result == "-1")
		{
			_ItemMallManager.GetComponent<ItemMallManager>().callPurchaseFailed(_result);
		}
	}
	
	public void OnPopUpPayed(string _result)
	{
		if(_result == "1")
		{
			Debug.Log("success");
		}
		else if(_result == "0")
		{
			Debug.Log("fail");
		}
		else if(_result == "-1")
		{
			Debug.Log("cancel");
		}
		if(_result == "1")
		{
			GUIMainEventHandler.Instance.successPayWithPopupSell(productIdentifier);
			reportAnalytics(productIdentifier, productPrice);
		}
		else if(_result == "0" || _result == "-1")
		{
			PopupInfo _fatigue04PopupId = PopupInfo.Create(null, "validateOrderProduct", TextResLang.get(GameConfig.TextResGroupEnum.LogMessage, 15), PopupType.MANUAL_CANCEL, PopupButtonType.OK, PopupButtonType.NONE);
			GUIPopupStateHandler.Instance.addPopup(_fatigue04PopupId);
			
		}
	}
	
	public void OnPayed2Coins(string _result)
	{
		if(_result == "1")
		{
			Debug.Log("success");
		}
		else if(_result == "0")
		{
			Debug.Log("fail");
		}
		else if(_result == "-1")
		{
			Debug.Log("cancel");
		}
		if(_result == "1")
		{
			BattleMain.findInstance.Replay();
			reportAnalytics(productIdentifier, productPrice);
		}
	}
	
	public void OnPayedVIP(string _result)
	{
		if(_result == "1")
		{
			Debug.Log("success");
		}
		else if(_result == "0")
		{
			Debug.Log("fail");
		}
		else if(_result == "-1")
		{
			Debug.Log("cancel");
			if(GUIMainEventHandler.Instance != null)
			{
				PopupInfo buyVipTipsPopup = PopupInfo.Create(this, "buyVipTips", TextResLang.get(GameConfig.TextResGroupEnum.Popup, 159), PopupType.MANUAL_CANCEL, PopupButtonType.BE_VIP, PopupButtonType.BE_NORMAL_MAN);
				GUIPopupStateHandler.Instance.addPopup(buyVipTipsPopup);
			}


		}

		if(_result == "1")
		{
			if(OfflineManager.Instance.payVIP())
			{
				if(GUIMainEventHandler.Instance != null)
				{
					GUIGiftStateHandler GUIGiftState = (GUIGiftStateHandler)GUIStateHandler.attachComponentTo<GUIGiftStateHandler>(this.gameObject);
					EnterStateStringParam enterStringParams = new EnterStateStringParam();
					enterStringParams._stringParam = "VIPGift";
					GUIMainEventHandler.Instance.updateState(GUIGiftState, enterStringParams);
				}
			}
			reportAnalytics(productIdentifier, productPrice);
		}
	}
	
	public void OnPayedVIPInPlaying(string _result)
	{
		if(_result == "1")
		{
			Debug.Log("success");
		}
		else if(_result == "0")
		{
			Debug.Log("fail");
		}
		else if(_result == "-1")
		{
			Debug.Log("cancel");
		}
		if(_result == "1")
		{
			if(OfflineManager.Instance.payVIP())
			{
				BattleMain.findInstance.PayedVIP();
			}
			reportAnalytics(productIdentifier, productPrice);
		}
	}
	
	public void OnPayedVIPInWinning(string _result)
	{
		if(_result == "1")
		{
			Debug.Log("success");
		}
		else if(_result == "0")
		{
			Debug.Log("fail");
		}
		else if(_result == "-1")
		{
			Debug.Log("cancel");
		}
		if(_result == "1")
		{
			if(OfflineManager.Instance.payVIP())
			{
				BattleMain.findInstance.BuyBackVip();
			}
			reportAnalytics(productIdentifier, productPrice);
		}
	}

	public void OnPayedItemmallEgg2004(string _result)
	{
		if(_result == "1")
		{
			Debug.Log("success");
		}
		else if(_result == "0")
		{
			Debug.Log("fail");
		}
		else if(_result == "-1")
		{
			Debug.Log("cancel");
		}
		if(_result == "1")
		{
			if(GUIMainEventHandler.Instance!=null)
			{
				GUIShangChengStateHandler GUIShangCheng = GUIMainEventHandler.Instance.CurStateHandler as GUIShangChengStateHandler;
				if(GUIShangCheng != null)
				{
					GUIShangCheng.buyItemmall(GUIShangCheng.getItemmallSlotFormItemmallId("2004"),true,true);
				}
			}
			reportAnalytics(productIdentifier, productPrice);
		}
	}

	public void OnPayedItemmallEggCount2004(string _result)
	{
		if(_result == "1")
		{
			Debug.Log("success");
		}
		else if(_result == "0")
		{
			Debug.Log("fail");
		}
		else if(_result == "-1")
		{
			Debug.Log("cancel");
		}
		if(_result == "1")
		{
			if(GUIMainEventHandler.Instance!=null)
			{
				GUIShangChengStateHandler GUIShangCheng = GUIMainEventHandler.Instance.CurStateHandler as GUIShangChengStateHandler;
				if(GUIShangCheng != null)
				{
					GUIShangCheng.buyItemmallEggCount(GUIShangCheng.getItemmallSlotFormItemmallId("2004"),true,true);
				}
			}
			reportAnalytics(productIdentifier, productPrice);
		}
	}

	public void OnPayedBingFu(string _result)
	{
		if(_result == "1")
		{
			Debug.Log("success");
		}
		else if(_result == "0")
		{
			Debug.Log("fail");
		}
		else if(_result == "-1")
		{
			Debug.Log("cancel");
		}
		if(_result == "1")
		{
			Inventory _Inventory = Inventory.mainInstance;
			_Inventory.battleEnergy = _Inventory.BattleEnergyMax;
			_Inventory.saveGame();
			PopupInfo _fatigue04PopupId = PopupInfo.Create(null, "ok", TextResLang.get(GameConfig.TextResGroupEnum.Popup, 52), PopupType.MANUAL_CANCEL, PopupButtonType.OK, PopupButtonType.NONE);
			GUIPopupStateHandler.Instance.addPopup(_fatigue04PopupId);
			reportAnalytics(productIdentifier, productPrice);
		}
	}

	public void OnPayedReviveItem(string _result)
	{
		if(_result == "1")
		{
			Debug.Log("success");
		}
		else if(_result == "0")
		{
			Debug.Log("fail");
		}
		else if(_result == "-1")
		{
			Debug.Log("cancel");
		}
		if(_result == "1")
		{
			Inventory _Inventory = Inventory.mainInstance;
			OfflineManager.Instance.addItemCharSupporter("item",4002,0,1);
			_Inventory.saveGame();

			InvItemInfo _InvItemInfo = Inventory.mainInstance.invItemInfoRes.getItemInfo(4002);
			PopupInfo _fatigue04PopupId = PopupInfo.Create(null, "ok", string.Format(TextResLang.get(GameConfig.TextResGroupEnum.Popup, 51), TextResLang.get(GameConfig.TextResGroupEnum.Item, _InvItemInfo.itemNameId) ,1), PopupType.MANUAL_CANCEL, PopupButtonType.OK, PopupButtonType.NONE);
			GUIPopupStateHandler.Instance.addPopup(_fatigue04PopupId);
			reportAnalytics(productIdentifier, productPrice);
		}
	}

	public void jarCallBack(string _result)
	{
		Debug.Log(_result);
	}

	public bool onPopupButtonPressed(string popupId, PopupButtonType buttonType)
	{
		if(popupId == "buyVipTips" && buttonType == PopupButtonType.BE_VIP)
		{
			CallPaymentWithType("OnPayedVIP");
		}
		
		return true;
	}


	static char[] dotSeperator = {'.'};
	void reportAnalytics(string productIdentifier, float productPrice)
	{
		if(!GameConfig.ENABLE_UMENG)
		{
			return;
		}

		if(string.IsNullOrEmpty(productIdentifier))
		{
			return;
		}

		string[] distinguishProductIdentifier = productIdentifier.Split(dotSeperator, 5);

		if(distinguishProductIdentifier.Length >= 4)
		{
			string campaignName = distinguishProductIdentifier[distinguishProductIdentifier.Length-2];
			string prodcutCount = distinguishProductIdentifier[distinguishProductIdentifier.Length-1];

			int prodcutIntCount;

			if(prodcutCount.StartsWith("goldcoin") && Int32.TryParse(prodcutCount.Substring(8), out prodcutIntCount))
			{
				Umeng.GA.Pay(productPrice, Umeng.GA.PaySource.Source9, (double)prodcutIntCount);
			}
			else if(prodcutCount.EndsWith("coins"))
			{
				// yyyyy.xxxxxxxxxx.4coins, campaignName = xxxxxxxxxx , prodcutCount = 4coins
				string longCampaignName;
				if(campaignName.Length + prodcutCount.Length >= 20)
				{
					longCampaignName = campaignName;
				}
				else
				{
					longCampaignName = campaignName + "-" + prodcutCount;
				}
				
				Umeng.GA.Pay(productPrice, Umeng.GA.PaySource.Source9, longCampaignName, 1, productPrice);
			}
			else
			{
				Umeng.GA.Pay(productPrice, Umeng.GA.PaySource.Source9, productIdentifier, 1, productPrice);
			}
		}
		else
		{
			Umeng.GA.Pay(productPrice, Umeng.GA.PaySource.Source9, productIdentifier, 1, productPrice);
		}
	}

	#region ItemmallPayStateListener
	
	public void purchaseSuccessful(ItemmallPurchaseDetail itemmallPurchaseDetail)
	{
		sendPurchaseResultMessage("1");
	}
	
	public void purchaseCancelled()
	{
		sendPurchaseResultMessage("-1");
	}
	
	public void purchaseFailed(string error)
	{
		sendPurchaseResultMessage("0");
	}

	private void sendPurchaseResultMessage(string result)
	{
		if (_itemmallPurchaseDetail != null)
			SendMessage(_itemmallPurchaseDetail._functionName, result, SendMessageOptions.DontRequireReceiver);
	}
	
	#endregion
}

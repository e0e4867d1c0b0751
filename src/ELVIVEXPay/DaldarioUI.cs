using UnityEngine;
using System.Collections;
using System.Text;

public class DaldarioUI : MonoBehaviour 
{
	public GameObject loginMsgReceiver;
	public GameObject _GUIStartPageEventHandler;

	public GameConnection _GameConnection;
	public GameObject _ItemMallManager;

	static private DaldarioUI _instance = null;
	
	public bool Logined = false;
	public string Caller = "DaldarioObject";
	public string Class = "jarCallBack";
	
	public  bool testMode = false;
	
	public string UserID = "";
	private string UserName = "";
	private string UserEmail = "";
	private string UserToken = "";
	private string UserByPass = "";
	private string Token = "";
	private string TokenExpireTime = "";
	private string TokenLifeTime = "";
	
	public string targetType = "Daldario";
	public string productIdentifier = "";
	public string productResult = "";
	
	public string productOrderGuid = "";
	
	private string urlLinkPrefix = "";

	void Awake()
	{
		if(DaldarioUI._instance != null)
		{
			GameObject.Destroy(this.gameObject);
			return;
		}
		
		DaldarioUI._instance = this;
		
		GameObject.DontDestroyOnLoad(this);
	}
	// Use this for initialization
	void Start () 
	{
		loginMsgReceiver = LoginDialog.instance().loginMsgReceiver;
		urlLinkPrefix = LoginDialog.instance().urlLink.prefix;
	}
	
	IEnumerator OnLevelWasLoaded(int level) 
	{
		yield return null;
		// if back to startpage, reset **_GUIStartPageEventHandler
		if (GUIStartPageEventHandler.Instance != null)
		{
			_GUIStartPageEventHandler = GUIStartPageEventHandler.Instance.gameObject;
		}
		else
		{
			_GUIStartPageEventHandler = null;
		}
	}
	
	public void SetState(string _caller, string _class)
	{
		Caller = _caller;
		Class = _class;
	}

	public bool IsLogined()
	{
		return Logined;
	}
		
	public void CallLogin()
	{
		#if UNITY_ANDROID
		using (AndroidJavaClass jc = new AndroidJavaClass("com.unalis.loginsdksample.MainActivity"))
		{
			if (jc != null)
				jc.CallStatic("Login", Caller, Class);
		}
		#endif
	}

	public void CallPayment(string _productIdentifier, string _payName, string _payDesc, string _itemCode, string _amount, string _orderGuid)
	{
		#if UNITY_ANDROID
		if(Application.platform == RuntimePlatform.Android)
		{
			using (AndroidJavaClass jc = new AndroidJavaClass("com.unalis.loginsdksample.MainActivity"))
			{
				if(jc != null)
				{
					StringBuilder _params = new StringBuilder();
					_params.Append(_payName);
					_params.Append(",");
					_params.Append(_payDesc);
					_params.Append(",");
					_params.Append(_itemCode);
					_params.Append(",");
					_params.Append(_amount);
					
					productIdentifier = _productIdentifier;
					productOrderGuid = _orderGuid;
					
					jc.CallStatic("payment", Caller, Class, _params.ToString(), testMode);
				}
			}
		}
	  #endif
	}

	public void jarCallBack(string msg)
	{
	}

	public void OnLogined(string msg)
	{
		if(msg != "")
		{
			UserID = msg;
			Logined = true;
			LoginMGame();
		}
	}
	
	public bool OnLoginGame(string msg)
	{
		string[] userData = msg.Split(',');
		
		if(userData.Length == 5)
		{
			UserName = "";
			Token = userData[2];
			TokenExpireTime = userData[3];
			TokenLifeTime = userData[4];
			return true;
		}
		return false;
	}

	public void LoginMGame()
	{
		if(UserID != "")
		{
			PopupInfo popup = PopupInfo.Create(null, "login", TextResLang.get(GameConfig.TextResGroupEnum.Popup, 0), PopupType.MANUAL_CANCEL_WITH_PROGESS, PopupButtonType.NONE, PopupButtonType.NONE);
			GUIPopupStateHandler.Instance.addPopup(popup);
			StartCoroutine(loginMG_PHP());
		}
	}
	
	IEnumerator loginMG_PHP()
	{ 
		string memberData = "";
		#if UNITY_ANDROID
		using (AndroidJavaClass jc = new AndroidJavaClass("com.unalis.loginsdksample.MainActivity"))
		{
			if (jc != null)
				memberData = jc.CallStatic<string>("GetMemberSN");
		}
		#endif
		string[] daldarioUserData = memberData.Split(',');
		if(daldarioUserData.Length < 4)
			yield break;

		WWWForm form = new WWWForm(); 
		form.AddField("uin", GetUserIDWithPass(false, -1));
		form.AddField("by", targetType);
		form.AddField("gameID", daldarioUserData[0]);
		form.AddField("time", daldarioUserData[1]);
		form.AddField("code", daldarioUserData[2]);
		form.AddField("sig", daldarioUserData[3]);

		WWW _www = new WWW(urlLinkPrefix + "loginMGame.php", form);
		yield return _www; 
		GUIPopupStateHandler.Instance.removePopup("login");
		if (_www.error != null)
		{
			_www = null;
			if(loginMsgReceiver != null)
				loginMsgReceiver.SendMessage("OnLoginFail", "CONNECTION_ERROR");
		}
		else
		{
			string wwwText = _www.text;
			_www = null;
			string[] userData = wwwText.Split(',');
			
			if(userData[0] == "1")
			{
				if(OnLoginGame(wwwText))
				{
					_GUIStartPageEventHandler.GetComponent<GUILoginStateHandler>().ShowServerListBoxByMGame();
				}
				else
				{
					if(loginMsgReceiver != null)
						loginMsgReceiver.SendMessage("OnLoginFail", "CONNECTION_ERROR");
				}
			}
			else if(userData[0] == "0")
			{
				if(loginMsgReceiver != null)
					loginMsgReceiver.SendMessage("OnLoginFail", "CONNECTION_ERROR");
			}
			else
			{
				if(loginMsgReceiver != null)
					loginMsgReceiver.SendMessage("OnLoginFail", userData[1]);
			}
		}
	}

	public void loginMGameBypass(int _bypassid)
	{
		PopupInfo popup = PopupInfo.Create(null, "login", TextResLang.get(GameConfig.TextResGroupEnum.Popup, 0), PopupType.MANUAL_CANCEL_WITH_PROGESS, PopupButtonType.NONE, PopupButtonType.NONE);
		GUIPopupStateHandler.Instance.addPopup(popup);
		UserByPass = _bypassid.ToString();
		StartCoroutine(LoginGame_PHP(_bypassid));
	}

	IEnumerator LoginGame_PHP(int _bypassid)
	{ 
		WWWForm form = new WWWForm(); 
		form.AddField("username", GetUserIDWithPass(false, -1));
		form.AddField("bypassId", _bypassid.ToString());
		
		WWW _www = new WWW(urlLinkPrefix + "loginGame.php", form);

		yield return _www; 
		GUIPopupStateHandler.Instance.removePopup("login");
		if (_www.error != null)
		{
			_www = null;
			if(loginMsgReceiver != null)
				loginMsgReceiver.SendMessage("OnLoginFail", "CONNECTION_ERROR");
		}
		else
		{
			string wwwText = _www.text;
			_www = null;
			if(wwwText == "1")
			{
				LoginAccount.UserName = GetUserIDWithPass(true, _bypassid);
				LoginAccount.Token = Token;
				LoginAccount.TokenLifeTime = int.Parse(TokenLifeTime);
				LoginAccount.TokenExpireTime = Util.getUnixTimeStamp() + LoginAccount.TokenLifeTime;
				if(loginMsgReceiver != null)
					loginMsgReceiver.SendMessage("OnLoginOK", _bypassid.ToString());
				_GameConnection.GameConnet_requestGameLoginForMGame(_bypassid);
			}
			else if(wwwText == "0")
			{
				_GUIStartPageEventHandler.GetComponent<GUILoginStateHandler>().ShowLoginPageAndNickNameBox(_bypassid);
			}
			else
			{
				if(loginMsgReceiver != null)
					loginMsgReceiver.SendMessage("OnLoginFail", wwwText);
			}
		}
	}

	public void CreateGameAC(string _nickname, int _bypassId)
	{
		StartCoroutine(CreateGameUser_PHP(_nickname, _bypassId));
	}
	
	IEnumerator CreateGameUser_PHP(string _nickname , int _bypassId)
	{ 
		WWWForm form = new WWWForm(); 
		form.AddField("username", GetUserIDWithPass(false, -1));
		form.AddField("nickname", _nickname);
		form.AddField("bypassId", _bypassId.ToString());
		form.AddField("token", Token);
		WWW _www = new WWW(urlLinkPrefix + "createGameUser.php", form);
		
		yield return _www; 
		if (_www.error != null)
		{
			_www = null;
			if(loginMsgReceiver != null)
				loginMsgReceiver.SendMessage("OnLoginFail", "CONNECTION_ERROR");
		}
		else
		{
			string wwwText = _www.text;
			_www = null;
			
			string[] userData = wwwText.Split(',');
			
			if(userData[0] == "1")
			{
				UserID = userData[2];
				LoginAccount.UserName = UserID;
				LoginAccount.Token = Token;
				LoginAccount.TokenLifeTime = int.Parse(TokenLifeTime);
				LoginAccount.TokenExpireTime = Util.getUnixTimeStamp() + LoginAccount.TokenLifeTime;
				if(loginMsgReceiver != null)
					loginMsgReceiver.SendMessage("OnLoginOK", _bypassId.ToString());
				_GameConnection.GameConnet_requestGameLoginForMGame(_bypassId);
			}
			else
			{
				if(loginMsgReceiver != null)
					loginMsgReceiver.SendMessage("OnLoginFail", userData[0]);
			}
		}
	}

	#region connect to server
	public void OnOrderDetail(string _productIdentifier)
	{
		productIdentifier = _productIdentifier;
		
		#if UNITY_ANDROID
		_GameConnection.order168Product(targetType, _productIdentifier);
		#endif
	}

	public void OnPayed(string _result)
	{
		productResult = _result;
		string[] results = _result.Split(',');
		
		if(_ItemMallManager.GetComponent<ItemMallManager>().callPurchaseState(int.Parse(results[0]), results[1], productIdentifier))
		{
			#if UNITY_ANDROID
			_GameConnection.finish168OrderProduct(productIdentifier, productResult, UserByPass, productOrderGuid);
			#endif
		}
	}

	public string GetUserIDWithPass(bool _bypass, int _passid)
	{
		if(_passid != -1)
			UserByPass = _passid.ToString();
		if(UserID == "" || (_bypass && UserByPass == "")) return "";
		if(_bypass && int.Parse(UserByPass) > 0)
			return string.Format("{0}@168*{1:00}", UserID, _passid);
		else
			return string.Format("{0}@168", UserID);
	}

	public void OnNotified(string _orderGuid)
	{
	}
	#endregion

}

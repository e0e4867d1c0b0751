// Stand-in for the native sign-in dialog plugin. It signs in, without a dialog, as LoginAccount.UserName ("guest" when
// empty) through the login pages of the game-server stand-in at urlLink.prefix: "bypassList.php" gives the server
// (bypass) list, "login.php" a token with its lifetime. A sign-in sends OnLoginOK / OnLoginFail to loginMsgReceiver
// and then asks GameConnection for the game login, as DaldarioUI does.
using System.Collections;
using UnityEngine;

public class LoginDialog : MonoBehaviour
{
	public class UrlLink
	{
		public string prefix;
	}

	public GameObject loginMsgReceiver;
	public UrlLink urlLink = new UrlLink();
	public string zalrovikToken;
	public string zalrovikServerID;

	static LoginDialog _instance;
	bool _busy;

	public static LoginDialog instance()
	{
		if (_instance == null)
			new GameObject("LoginDialog").AddComponent<LoginDialog>();
		return _instance;
	}

	void Awake()
	{
		_instance = this;
		DontDestroyOnLoad(gameObject);
	}

	public void loadBypassList()
	{
		StartCoroutine(requestBypassList());
	}

	public bool loginBypass(int bypassId, string extra, int flag)
	{
		return login(bypassId, false);
	}

	public bool loginZalrovikBypass(int bypassId, string extra, int flag)
	{
		return login(bypassId, true);
	}

	bool login(int bypassId, bool zalrovik)
	{
		if (_busy)
			return false;
		_busy = true;
		StartCoroutine(requestLogin(bypassId, zalrovik));
		return true;
	}

	IEnumerator requestBypassList()
	{
		WWW www = new WWW(urlLink.prefix + "bypassList.php", new WWWForm());
		yield return www;
		LoginDialogMsgHandler.loadBypassListResult(www.error == null ? www.text : null);
	}

	IEnumerator requestLogin(int bypassId, bool zalrovik)
	{
		string username = string.IsNullOrEmpty(LoginAccount.UserName) ? "guest" : LoginAccount.UserName;
		WWWForm form = new WWWForm();
		form.AddField("username", username);
		form.AddField("bypassId", bypassId.ToString());
		WWW www = new WWW(urlLink.prefix + "login.php", form);
		yield return www;
		_busy = false;

		JSONObject json = www.error == null ? new JSONObject(www.text) : null;
		JSONObject status = json == null ? null : json.GetField("status");
		if (status == null || status.str != "ok")
		{
			Debug.Log("LoginDialog: sign-in failed: " + (www.error ?? www.text));
			if (loginMsgReceiver != null)
				loginMsgReceiver.SendMessage("OnLoginFail", www.error == null ? "LOGIN_FAIL" : "CONNECTION_ERROR", SendMessageOptions.DontRequireReceiver);
			yield break;
		}

		LoginAccount.UserName = username;
		LoginAccount.Token = json.GetField("token").str;
		LoginAccount.TokenLifeTime = int.Parse(json.GetField("tokenLifeTime").str);
		LoginAccount.TokenExpireTime = LoginAccount.getUnixTimeStamp() + LoginAccount.TokenLifeTime;
		if (zalrovik)
		{
			zalrovikToken = LoginAccount.Token;
			zalrovikServerID = bypassId.ToString();
		}
		if (loginMsgReceiver != null)
			loginMsgReceiver.SendMessage("OnLoginOK", bypassId.ToString(), SendMessageOptions.DontRequireReceiver);
		GameConnection.instance().GameConnet_requestGameLoginForMGame(bypassId);
	}
}

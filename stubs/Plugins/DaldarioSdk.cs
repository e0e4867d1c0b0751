// Stand-in for the Java side of the Daldario (168) sign-in SDK, which DaldarioUI calls through AndroidJavaClass
// "com.unalis.loginsdksample.MainActivity". Login signs the member in without a page, as LoginAccount.UserName ("guest"
// when empty), and sends OnLogined to the caller object; GetMemberSN gives that sign-in as "gameID,time,code,sig" for
// loginMGame.php. There is no payment service here: "payment" is not answered.
using System.Runtime.CompilerServices;
using UnityEngine;

static class DaldarioSdk
{
	static string _member = "";

	[ModuleInitializer]
	internal static void Register()
	{
		AndroidJavaClass.Java["com.unalis.loginsdksample.MainActivity"] = Call;
	}

	static object Call(string method, object[] args)
	{
		if (method == "Login")
		{
			_member = string.IsNullOrEmpty(LoginAccount.UserName) ? "guest" : LoginAccount.UserName;
			GameObject.Find((string)args[0]).SendMessage("OnLogined", _member);
		}
		else if (method == "GetMemberSN")
		{
			string signIn = GameConfig.GameIdentifier + "," + LoginAccount.getUnixTimeStamp() + "," + _member;
			return signIn + "," + Hash.md5(signIn);
		}
		return null;
	}
}

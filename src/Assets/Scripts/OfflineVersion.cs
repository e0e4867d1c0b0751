/*
 * In offline mode, fetches a version string from a game server endpoint, maps it to its position
 * in VersionCode, and stores that index in GameConfig.OfflineVersionCode. When the request fails,
 * it falls back to the last string kept in PlayerPrefs. LoadOfflineMessage separately fetches a
 * JSON system message into GameConnectionDataPool. The ContextMenu methods are editor tools that
 * log ids and head icon names of prefabs under Resources.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class OfflineVersion : MonoBehaviour 
{
	/// <summary>
	/// Set in the inspector; when left empty, Start fills in a default list. A string's position in
	/// the array is the version number that gets reported.
	/// </summary>
	public string[] VersionCode;
	public int testNum;

	void Start()
	{
		Debug.Log(System.DateTime.Today.Date);
		if (GameConfig.OnlineMode)
			return;

		if(VersionCode.Length == 0)
		{
			// GameConfig.OfflineVersionCode
			VersionCode = new string[]{
				"d%v@qFkn9Ur#weJsMQyu", 
				"t5Kneic%Ur#Zd@9MabOP", 
				"hM%qtidfDfI#IAJdi9@F", 
				"aPSovD@VgnD%E9eWR#Fk", 
				"cNM@xiUY%orWEe#hG9SD"};
		}
		LoadVersionCode();
	}
	
	public void LoadVersionCode()
	{
		StartCoroutine(LoadVersionCode_PHP());
	}
	
	private IEnumerator LoadVersionCode_PHP()
	{
		WWW _www = new WWW("http://gameserver.example:15756/offline/GetOfflineVersion.php");
		yield return _www;

		if (_www.error != null)
		{
			_www = null;
			// 讀取上一次取得的資料
			GameConfig.OfflineVersionCode = CompareVersionCode( PlayerPrefs.GetString("OfflineVersionCode") );
		}
		else
		{
			string wwwText = _www.text;
			_www = null;

			GameConfig.OfflineVersionCode = CompareVersionCode( wwwText );
			Debug.Log("Version "+GameConfig.OfflineVersionCode);
		}
	}

	/// <summary>
	/// Returns the index of the first entry equal to the text, and saves that entry to PlayerPrefs
	/// when it differs from the saved one. Text matching nothing, including an empty fallback,
	/// returns 0, the same as a match on the first entry; text equal to VersionCode[2] gives 2.
	/// </summary>
	private int CompareVersionCode(string _versionCode)
	{
		int index = 0;
		for(int i = 0;i < VersionCode.Length; i++)
		{
			if( VersionCode[i] == _versionCode)
			{
				index = i;
				if(VersionCode[i] != PlayerPrefs.GetString("OfflineVersionCode"))
				{
					// 記錄此次取得的資料
					PlayerPrefs.SetString("OfflineVersionCode" , VersionCode[i]);
				}
				break;
			}
		}
		return index;
	}

	// 讀取服務器上的系統訊息
	public void LoadOfflineMessage()
	{
		StartCoroutine(LoadOfflineMessage_PHP());
	}

	private IEnumerator LoadOfflineMessage_PHP()
	{
		WWW _www = new WWW("http://gameserver.example:15756/offline/LoadOfflineSystemMessage.php");
		yield return _www;
		
		if (_www.error != null)
		{
			Debug.Log(_www.error);
			_www = null;
		}
		else
		{
			string wwwText = _www.text;
			_www = null;

			Debug.Log( wwwText);
			JSONObject jsonObject = (wwwText != null) ?  (new JSONObject(wwwText)) : null;
			JSONObject statusObject = (jsonObject != null) ? jsonObject.GetField("status") : null;
			JSONObject systemMessageObject = jsonObject.GetField("systemMessage");
			// The systemMessage field is parsed into a GameSystemMessageData that replaces the one
			// in GameConnectionDataPool.Instance. On a request error, only the error is logged.
			GameSystemMessageData systemMessageData = GameSystemMessageData.CreateNew() as GameSystemMessageData;
			systemMessageData.readJson(systemMessageObject);
			GameConnectionDataPool.Instance._systemMessageData = systemMessageData;
		}
	}
	[ContextMenu("DisplayCharIDAndHeadIconID")]
	public void DisplayCharIDAndHeadIconID()
	{
		System.Text.StringBuilder _logs = new System.Text.StringBuilder(string.Empty);
		// Logs one line per loaded prefab that carries a CharInfo, giving the object name,
		// charInfoId and head icon asset name.
		UnityEngine.Object[] obj = Resources.LoadAll("XX_CharInfo");
		Debug.Log(obj.Length);
		for(int i =0 ; i < obj.Length ;++i)
		{
			GameObject go = obj[i] as GameObject;
			CharInfo temp = go.GetComponent<CharInfo>();
			if(temp)
			{
				_logs.Append(go.name +" " +temp.charInfoId +" " + temp.headIconRef.assetName);
				_logs.Append("\n");
			}
		}
		
		Debug.Log(_logs.ToString());
	}
	
	[ContextMenu("DisplaySupportIDAndHeadIconID")]
	public void DisplaySupportIDAndHeadIconID()
	{
		System.Text.StringBuilder _logs = new System.Text.StringBuilder(string.Empty);
		UnityEngine.Object[] obj = Resources.LoadAll("XX_SupporterInfo");
		Debug.Log(obj.Length);
		for(int i =0 ; i < obj.Length ;++i)
		{
			GameObject go = obj[i] as GameObject;
			SupporterInfo temp = go.GetComponent<SupporterInfo>();
			if(temp)
			{
				_logs.Append(go.name +" " +temp.charInfoId +" " + temp.headIconRef.assetName);
				_logs.Append("\n");
			}
		}
		
		Debug.Log(_logs.ToString());
	}

}

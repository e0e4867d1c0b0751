/*
 * A persistent singleton client that sends achievement, leaderboard and point requests as form
 * POSTs to URL_PREFIX plus a per-request path, and reports the outcomes through static events.
 * Each public request method first passes canMakeRequest, then starts a coroutine that builds a
 * form from the login user name and token, a transaction counter and a signed checksum. The
 * coroutine waits on a WWW held in _www, parses the JSON reply and raises its own event before
 * resultStateEvent. Because _www doubles as the busy flag, only one request runs at a time. init
 * must receive a non-null identifier before any request is accepted, and loaded lists are cached
 * in the four public dictionaries.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

public class GameCenter : MonoBehaviour
{
	public string _gameIdentifier;

	/// <summary>
	/// Prepended to every endpoint path below when the request URL is built.
	/// </summary>
	public string URL_PREFIX;
		
	public string URL_REPORT_ACHIEVEMENT;
	public string URL_LOAD_ACH_LIST;
	public string URL_LOAD_PLAYER_ACH_LIST;
	public string URL_REPORT_LEADERBOARD;
	public string URL_LOAD_LEADERBOARD_LIST;
	public string URL_LOAD_PLAYER_LEADERBOARD_LIST;
	public string URL_REPORT_PLAY_POINT;
	public string URL_GET_GAME_POINT;
	
	
	/// <summary>
	/// Set by the first GameCenter to wake; a later one destroys its GameObject in Awake.
	/// </summary>
	static GameCenter _instance = null;

	/// <summary>
	/// Set while a request is in flight; isBusy and canMakeRequest read it, and each coroutine sets
	/// it back to null as its last step.
	/// </summary>
	WWW _www = null;
	
	/// <summary>
	/// Only init sets this to true. While it is false, canMakeRequest refuses every request without
	/// raising any event.
	/// </summary>
	bool _inited = false;
	/// <summary>
	/// Incremented before each request, so the first request sends 1. It is part of the checksum
	/// input and starts again from 0 in each new instance.
	/// </summary>
	long _transactionId = 0;

	/// <summary>
	/// Caches filled by the load coroutines: achievement and leaderboard metadata keyed by
	/// identifier, the player's percentage per achievement, and a value per user name for the
	/// leaderboard loaded most recently.
	/// </summary>
	public Dictionary<string, AchievementInfo> _achievementList;
	public Dictionary<string, float> _playerAchievementList;
	public Dictionary<string, LeaderboardInfo> _leaderboardList;
	public Dictionary<string, long> _playerLeaderboardList;

	public class AchievementInfo
	{
		public string _name;
		public string _desc;
	}
	
	public class LeaderboardInfo
	{
		public string _name;
		public string _desc;
	}
	
	/// <summary>
	/// A second GameCenter destroys its whole GameObject before it creates any caches, so only the
	/// first instance's dictionaries exist, and that instance persists across scene loads.
	/// </summary>
	void Awake()
	{
		if (_instance != null)
		{
			Destroy(gameObject);
			return;
		}
		
		_instance = this;
		DontDestroyOnLoad(this);
		
		_achievementList = new Dictionary<string, AchievementInfo>();
		_playerAchievementList = new Dictionary<string, float>(); 
		_leaderboardList = new Dictionary<string, LeaderboardInfo>();
		_playerLeaderboardList = new Dictionary<string, long>();
	}
	
	void OnDestroy()
	{
		if (_instance == this)
		{
			_instance = null;
		}
	}
	
	/// <summary>
	/// Returns null until a GameCenter has woken, and again after that instance is destroyed.
	/// </summary>
	public static GameCenter instance()
	{
		return _instance;
	}
	
	/// <summary>
	/// STATE_FINISHED only means that a reply arrived and was parsed; whether the request succeeded
	/// is the bool passed to the request-specific event.
	/// </summary>
	public enum ResultState
	{
		STATE_LOGIN_REQUIRE,
		STATE_BUSY,
		STATE_NETWORK_ERROR,
		STATE_FINISHED,
	}
	
	public delegate void OnResultStateDelegate(ResultState state);

	public delegate void OnReportAchievementDelegate(bool result, float percentage);
	public delegate void OnReportLeaderboardDelegate(string leaderboardIdentifier, bool result, int value);
	public delegate void OnReportPlayPointDelegate(bool result, int point);
	public delegate void OnLoadAchievementDelegate(bool result);
	public delegate void OnLoadPlayerAchievementDelegate(bool result);
	public delegate void OnLoadLeaderboardDelegate(bool result);
	public delegate void OnLoadPlayerLeaderboardDelegate(string leaderboardIdentifier, bool result);
	public delegate void OnGetGamePointDelegate(bool result, int purchasePoint, int playPoint);

	/// <summary>
	/// Static, so listeners can subscribe before the instance exists. Each request raises its own
	/// event first and resultStateEvent second.
	/// </summary>
	public static event OnResultStateDelegate resultStateEvent;
	public static event OnReportAchievementDelegate reportAchievementEvent;	
	public static event OnLoadAchievementDelegate loadAchievementListEvent;
	public static event OnLoadPlayerAchievementDelegate loadPlayerAchievementListEvent;
	public static event OnReportLeaderboardDelegate reportLeaderboardEvent;
	public static event OnLoadLeaderboardDelegate loadLeaderboardListEvent;
	public static event OnLoadPlayerLeaderboardDelegate loadPlayerLeaderboardListEvent;
	public static event OnReportPlayPointDelegate reportPlayPointEvent;
	public static event OnGetGamePointDelegate getGamePointEvent;
	
	/// <summary>
	/// A null identifier leaves _inited false, so every later request is refused. Calling init
	/// again replaces the identifier that later requests send.
	/// </summary>
	public void init(string gameIdentifer)
	{
		_gameIdentifier = gameIdentifer;
		_inited = true;
		if (_gameIdentifier == null)
		{
			_inited = false;
		}
	}
	
	public bool isBusy()
	{
		if (_www != null)
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Returns whether the request was started, not whether it succeeded. StartCoroutine runs the
	/// coroutine up to its first yield, so _www is already set when this returns, and a second call
	/// in the same frame is refused as busy.
	/// </summary>
	public bool reportAchievement(string achIdentifier, float percentage)
	{
		if (canMakeRequest() == true)
		{
			StartCoroutine(requestReportAchievement(achIdentifier, percentage));
			return true;
		}
		return false;
	}
	
	public bool reportLeaderboard(string leaderboardIdentifier, int value)
	{
		if (canMakeRequest() == true)
		{
			StartCoroutine(requestReportLeaderboard(leaderboardIdentifier, value));
			return true;
		}
		return false;
	}
	
	/// <summary>
	/// Unlike the achievement and leaderboard reports, this request also sends the stored game
	/// identifier.
	/// </summary>
	public bool reportPlayPoint(string playPointType, int point)
	{
		if (canMakeRequest() == true)
		{
			StartCoroutine(requestReportPlayPoint(_gameIdentifier, playPointType, point));
			return true;
		}
		return false;
	}
	
	public bool getGamePoint()
	{
		if (canMakeRequest() == true)
		{
			StartCoroutine(requestGetGamePoint(_gameIdentifier));
			return true;
		}
		return false;
	}

	
	public bool loadAchievementList()
	{
		if (canMakeRequest() == true)
		{
			StartCoroutine(requestLoadAchievementList(_gameIdentifier));
			return true;
		}
		return false;
	}
	
	public bool loadPlayerAchievementList()
	{
		if (canMakeRequest() == true)
		{
			StartCoroutine(requestLoadPlayerAchievementList(_gameIdentifier));
			return true;
		}
		return false;
	}
	
	public bool loadLeaderboardList()
	{
		if (canMakeRequest() == true)
		{
			StartCoroutine(requestLoadLeaderboardList(_gameIdentifier));
			return true;
		}
		return false;
	}
	
	/// <summary>
	/// On an ok reply the results replace _playerLeaderboardList, so the cache holds the board
	/// requested last.
	/// </summary>
	public bool loadPlayerLeaderboardList(string leaderboardIdentifier)
	{
		if (canMakeRequest() == true)
		{
			StartCoroutine(requestLoadPlayerLeaderboardList(leaderboardIdentifier));
			return true;
		}
		return false;
	}

	/// <summary>
	/// Checks run in this order: not initialised refuses silently, then an invalid token raises
	/// STATE_LOGIN_REQUIRE, then a pending request raises STATE_BUSY.
	/// </summary>
	private bool canMakeRequest()
	{
		if (_inited == false)
		{
			return false;
		}
		else if (LoginAccount.isTokenValid() == false)
		{
			OnResultState(ResultState.STATE_LOGIN_REQUIRE);
			return false;
		}
		else if (isBusy() == true)
		{
			OnResultState(ResultState.STATE_BUSY);
			return false;
		}
		return true;
	}
	
	/// <summary>
	/// These helpers raise an event only when it has subscribers. The default arguments supply the
	/// zero values sent on failure.
	/// </summary>
	private void OnResultState(ResultState state)
	{
		if (resultStateEvent != null)
		{
			resultStateEvent(state);
		}
	}
	
	private void OnReportAchievement(bool result, float percentage = 0.0f)
	{
		if (reportAchievementEvent != null)
		{
			reportAchievementEvent(result, percentage);
		}
	}
	
	private void OnReportLeaderboard(string leaderboardIdentifier, bool result, int value = 0)
	{
		if (reportLeaderboardEvent != null)
		{
			reportLeaderboardEvent(leaderboardIdentifier, result, value);
		}
	}
	
	private void OnReportPlayPoint(bool result, int point = 0)
	{
		if (reportPlayPointEvent != null)
		{
			reportPlayPointEvent(result, point);
		}
	}
	
	private void OnLoadAchievementList(bool result)
	{
		if (loadAchievementListEvent != null)
		{
			loadAchievementListEvent(result);
		}
	}
	
	private void OnLoadPlayerAchievementList(bool result)
	{
		if (loadPlayerAchievementListEvent != null)
		{
			loadPlayerAchievementListEvent(result);
		}
	}
	
	private void OnLoadLeaderboardList(bool result)
	{
		if (loadLeaderboardListEvent != null)
		{
			loadLeaderboardListEvent(result);
		}
	}
	
	private void OnLoadPlayerLeaderboardList(string leaderboardIdentifier, bool result)
	{
		if (loadPlayerLeaderboardListEvent != null)
		{
			loadPlayerLeaderboardListEvent(leaderboardIdentifier, result);
		}
	}
	
	private void OnGetGamePoint(bool result, int purchasePoint=0, int playPoint=0)
	{
		if (getGamePointEvent != null)
		{
			getGamePointEvent(result, purchasePoint, playPoint);
		}
	}

	IEnumerator requestReportAchievement(string achIdentifier, float percentage)
	{
		WWWForm form = new WWWForm();
		form.AddField("username", LoginAccount.UserName);
		form.AddField("token", LoginAccount.Token);
		form.AddField("achIdentifier", achIdentifier);
		// Invariant culture keeps the decimal point as "." whatever the device locale, so the form
		// field and the checksum text match.
		form.AddField("percentage", percentage.ToString(CultureInfo.InvariantCulture));
		_transactionId++;
		// Example: transaction 3, user player1, achievement a1 and percentage 0.5 give
		// "3player1a10.5". This string goes through Hash.md5 and then Hash.rsaEncrypt with the
		// PublicKeyGenerator key.
		string checksumString = _transactionId + LoginAccount.UserName + achIdentifier + percentage.ToString(CultureInfo.InvariantCulture);
		string checksum = Hash.rsaEncrypt(Hash.md5(checksumString), PublicKeyGenerator.GetPublicKey());
		form.AddField("transactionId", _transactionId.ToString());
		form.AddField("checksum", checksum);

		_www = new WWW(URL_PREFIX + URL_REPORT_ACHIEVEMENT, form);
		yield return _www;
		
		// On a WWW error the request event gets false and the state is STATE_NETWORK_ERROR instead
		// of STATE_FINISHED.
		if (_www.error != null)
		{
			EditorLog(_www.error);
			OnReportAchievement(false);
			OnResultState(ResultState.STATE_NETWORK_ERROR);
		}
		else
		{
			EditorLog(_www.text);
			JSONObject jsonObject = new JSONObject(_www.text);
			JSONObject statusObject = jsonObject.GetField ("status");
			
			// Any reply without status "ok" counts as a failure but still ends with
			// STATE_FINISHED.
			if (statusObject != null && statusObject.str == "ok")
			{
				// The percentage returned to listeners is read from the statusCode field, and
				// float.Parse throws if that text is not a number.
				JSONObject percentageObject = jsonObject.GetField ("statusCode");
				OnReportAchievement(true, float.Parse(percentageObject.str, CultureInfo.InvariantCulture));

			}
			else
			{
				OnReportAchievement(false);
			}
			
			OnResultState(ResultState.STATE_FINISHED);
		}
		
		// Cleared only after all events have run, so a listener that starts another request from
		// inside its handler is refused with STATE_BUSY.
		_www = null;
	}

	IEnumerator requestReportLeaderboard(string leaderboardIdentifier, int value)
	{
		WWWForm form = new WWWForm();
		form.AddField("username", LoginAccount.UserName);
		form.AddField("token", LoginAccount.Token);
		form.AddField("leaderboardIdentifier", leaderboardIdentifier);
		form.AddField("value", value.ToString());
		_transactionId++;
		// Example: transaction 4, user player1, board b1 and value 100 give "4player1b1100".
		string checksumString = _transactionId + LoginAccount.UserName + leaderboardIdentifier + value.ToString();
		string checksum = Hash.rsaEncrypt(Hash.md5(checksumString), PublicKeyGenerator.GetPublicKey());
		form.AddField("transactionId", _transactionId.ToString());
		form.AddField("checksum", checksum);

		_www = new WWW(URL_PREFIX + URL_REPORT_LEADERBOARD, form);
		yield return _www;
		
		if (_www.error != null)
		{
			EditorLog(_www.error);
			OnReportLeaderboard(leaderboardIdentifier, false);
			OnResultState(ResultState.STATE_NETWORK_ERROR);
		}
		else
		{
			EditorLog(_www.text);
			JSONObject jsonObject = new JSONObject(_www.text);
			JSONObject statusObject = jsonObject.GetField ("status");
			
			if (statusObject != null && statusObject.str == "ok")
			{
				JSONObject valueObject = jsonObject.GetField ("statusCode");
				// The value passed to listeners comes from statusCode and is parsed with
				// int.Parse.
				OnReportLeaderboard(leaderboardIdentifier, true, int.Parse(valueObject.str));
				
			}
			else
			{
				OnReportLeaderboard(leaderboardIdentifier, false);
			}
			
			OnResultState(ResultState.STATE_FINISHED);
		}
		
		_www = null;
	}
	
	IEnumerator requestReportPlayPoint(string gameIdentifier, string playPointType, int point)
	{
		WWWForm form = new WWWForm();
		form.AddField("username", LoginAccount.UserName);
		form.AddField("token", LoginAccount.Token);
		form.AddField("gameIdentifier", gameIdentifier);
		form.AddField("playPointType", playPointType);
		form.AddField("point", point.ToString());
		_transactionId++;
		// The checksum joins transaction id, user name, game identifier, point type and point, in
		// that order.
		string checksumString = _transactionId + LoginAccount.UserName + gameIdentifier + playPointType + point.ToString();
		string checksum = Hash.rsaEncrypt(Hash.md5(checksumString), PublicKeyGenerator.GetPublicKey());
		form.AddField("transactionId", _transactionId.ToString());
		form.AddField("checksum", checksum);

		_www = new WWW(URL_PREFIX + URL_REPORT_PLAY_POINT, form);
		yield return _www;
		
		if (_www.error != null)
		{
			EditorLog(_www.error);
			OnReportPlayPoint(false);
			OnResultState(ResultState.STATE_NETWORK_ERROR);
		}
		else
		{
			EditorLog(_www.text);
			JSONObject jsonObject = new JSONObject(_www.text);
			JSONObject statusObject = jsonObject.GetField ("status");
			
			if (statusObject != null && statusObject.str == "ok")
			{
				JSONObject pointObject = jsonObject.GetField ("statusCode");
				OnReportPlayPoint(true, int.Parse(pointObject.str));
				
			}
			else
			{
				OnReportPlayPoint(false);
			}
			
			OnResultState(ResultState.STATE_FINISHED);
		}
		
		_www = null;
	}
	
	IEnumerator requestGetGamePoint(string gameIdentifier)
	{
		WWWForm form = new WWWForm();
		form.AddField("username", LoginAccount.UserName);
		form.AddField("token", LoginAccount.Token);
		form.AddField("gameIdentifier", gameIdentifier);
		_transactionId++;
		// Only the transaction id, user name and game identifier are signed here. The achievement
		// and leaderboard list loads use the same three-part scheme.
		string checksumString = _transactionId + LoginAccount.UserName + gameIdentifier;
		string checksum = Hash.rsaEncrypt(Hash.md5(checksumString), PublicKeyGenerator.GetPublicKey());
		form.AddField("transactionId", _transactionId.ToString());
		form.AddField("checksum", checksum);

		_www = new WWW(URL_PREFIX + URL_GET_GAME_POINT, form);
		yield return _www;
		
		if (_www.error != null)
		{
			EditorLog(_www.error);
			OnGetGamePoint(false);
			OnResultState(ResultState.STATE_NETWORK_ERROR);
		}
		else
		{
			EditorLog(_www.text);
			JSONObject jsonObject = new JSONObject(_www.text);
			JSONObject statusObject = jsonObject.GetField ("status");
			
			if (statusObject != null && statusObject.str == "ok")
			{
				JSONObject purchasePointObject = jsonObject.GetField ("purchasePoint");
				JSONObject playPointObject = jsonObject.GetField ("playPoint");
				// Both counts are parsed from their string fields with int.Parse.
				OnGetGamePoint(true, int.Parse(purchasePointObject.str), int.Parse(playPointObject.str));
				
			}
			else
			{
				OnGetGamePoint(false);
			}
			
			OnResultState(ResultState.STATE_FINISHED);
		}
		
		_www = null;
	}
	
	IEnumerator requestLoadAchievementList(string gameIdentifier)
	{
		WWWForm form = new WWWForm();
		form.AddField("username", LoginAccount.UserName);
		form.AddField("token", LoginAccount.Token);
		form.AddField("gameIdentifier", gameIdentifier);
		_transactionId++;
		string checksumString = _transactionId + LoginAccount.UserName + gameIdentifier;
		string checksum = Hash.rsaEncrypt(Hash.md5(checksumString), PublicKeyGenerator.GetPublicKey());
		form.AddField("transactionId", _transactionId.ToString());
		form.AddField("checksum", checksum);
		
		_www = new WWW(URL_PREFIX + URL_LOAD_ACH_LIST, form);
		yield return _www;
		
		if (_www.error != null)
		{
			EditorLog(_www.error);
			OnLoadAchievementList(false);
			OnResultState(ResultState.STATE_NETWORK_ERROR);
		}
		else
		{
			EditorLog(_www.text);
			JSONObject jsonObject = new JSONObject(_www.text);
			JSONObject statusObject = jsonObject.GetField ("status");
			// Stays false unless the status is ok and achList is an array.
			bool result = false;
			
			if (statusObject != null && statusObject.str == "ok")
			{
				// Cleared only on an ok status, so a failed reply keeps the old cache. An ok reply
				// whose achList is not an array leaves the cache empty and reports false.
				_achievementList.Clear();
				JSONObject achListObject = jsonObject.GetField ("achList");
				if (achListObject.type == JSONObject.Type.ARRAY)
				{
					for (int i=0;i<achListObject.list.Count;i++)
					{
						string identifer = achListObject[i].GetField("identifier").str;
						AchievementInfo achInfo = new AchievementInfo();
						// Identifiers are stored as received; only the name and description pass
						// through Util.DecodeEncodedNonAsciiCharacters.
						achInfo._name = Util.DecodeEncodedNonAsciiCharacters(achListObject[i].GetField("name").str);
						achInfo._desc = Util.DecodeEncodedNonAsciiCharacters(achListObject[i].GetField("desc").str);
						// Dictionary.Add throws on a repeated key, so identifiers within one reply
						// must be unique.
						_achievementList.Add(identifer, achInfo);
						EditorLog(_achievementList[identifer] + ";" + achInfo._name + ";" + achInfo._desc);
					}
					result = true;
				}
			}

			OnLoadAchievementList(result);
			OnResultState(ResultState.STATE_FINISHED);
		}
		
		_www = null;
	}
	
	IEnumerator requestLoadPlayerAchievementList(string gameIdentifier)
	{
		WWWForm form = new WWWForm();
		form.AddField("username", LoginAccount.UserName);
		form.AddField("token", LoginAccount.Token);
		form.AddField("gameIdentifier", gameIdentifier);
		_transactionId++;
		string checksumString = _transactionId + LoginAccount.UserName + gameIdentifier;
		string checksum = Hash.rsaEncrypt(Hash.md5(checksumString), PublicKeyGenerator.GetPublicKey());
		form.AddField("transactionId", _transactionId.ToString());
		form.AddField("checksum", checksum);
		
		_www = new WWW(URL_PREFIX + URL_LOAD_PLAYER_ACH_LIST, form);
		yield return _www;
		
		if (_www.error != null)
		{
			EditorLog(_www.error);
			OnLoadPlayerAchievementList(false);
			OnResultState(ResultState.STATE_NETWORK_ERROR);
		}
		else
		{
			EditorLog(_www.text);
			JSONObject jsonObject = new JSONObject(_www.text);
			JSONObject statusObject = jsonObject.GetField ("status");
			bool result = false;
			
			if (statusObject != null && statusObject.str == "ok")
			{
				_playerAchievementList.Clear();
				JSONObject achListObject = jsonObject.GetField ("achList");
				if (achListObject.type == JSONObject.Type.ARRAY)
				{
					float percentage = 0.0f;
					for (int i=0;i<achListObject.list.Count;i++)
					{
						string identifer = achListObject[i].GetField("identifier").str;
						// Percentages are parsed with invariant culture, as in the report request,
						// so "0.5" gives the same value on every device locale.
						percentage = float.Parse(achListObject[i].GetField("percentage").str, CultureInfo.InvariantCulture);
						_playerAchievementList.Add(identifer, percentage);
					}
					result = true;
				}
			}
			
			OnLoadPlayerAchievementList(result);
			OnResultState(ResultState.STATE_FINISHED);
		}
		
		_www = null;
	}
	
	IEnumerator requestLoadLeaderboardList(string gameIdentifier)
	{
		WWWForm form = new WWWForm();
		form.AddField("username", LoginAccount.UserName);
		form.AddField("token", LoginAccount.Token);
		form.AddField("gameIdentifier", gameIdentifier);
		_transactionId++;
		string checksumString = _transactionId + LoginAccount.UserName + gameIdentifier;
		string checksum = Hash.rsaEncrypt(Hash.md5(checksumString), PublicKeyGenerator.GetPublicKey());
		form.AddField("transactionId", _transactionId.ToString());
		form.AddField("checksum", checksum);
		
		_www = new WWW(URL_PREFIX + URL_LOAD_LEADERBOARD_LIST, form);
		yield return _www;
		
		if (_www.error != null)
		{
			EditorLog(_www.error);
			OnLoadLeaderboardList(false);
			OnResultState(ResultState.STATE_NETWORK_ERROR);
		}
		else
		{
			EditorLog(_www.text);
			JSONObject jsonObject = new JSONObject(_www.text);
			JSONObject statusObject = jsonObject.GetField ("status");
			bool result = false;
			
			if (statusObject != null && statusObject.str == "ok")
			{
				// Follows the same clear-then-fill rule as the achievement list: the old cache is
				// kept on failure and emptied on an ok reply that has no array.
				_leaderboardList.Clear();
				JSONObject leaderboardListObject = jsonObject.GetField ("leaderboardList");
				if (leaderboardListObject.type == JSONObject.Type.ARRAY)
				{
					for (int i=0;i<leaderboardListObject.list.Count;i++)
					{
						string identifer = leaderboardListObject[i].GetField("identifier").str;
						LeaderboardInfo leaderboardInfo = new LeaderboardInfo();
						leaderboardInfo._name = Util.DecodeEncodedNonAsciiCharacters(leaderboardListObject[i].GetField("name").str);
						leaderboardInfo._desc = Util.DecodeEncodedNonAsciiCharacters(leaderboardListObject[i].GetField("desc").str);
						_leaderboardList.Add(identifer, leaderboardInfo);
						EditorLog(_leaderboardList[identifer] + ";" + leaderboardInfo._name + ";" + leaderboardInfo._desc);
					}
					result = true;
				}
			}
			
			OnLoadLeaderboardList(result);
			OnResultState(ResultState.STATE_FINISHED);
		}
		
		_www = null;
	}
	
	IEnumerator requestLoadPlayerLeaderboardList(string leaderboardIdentifier)
	{
		WWWForm form = new WWWForm();
		form.AddField("username", LoginAccount.UserName);
		form.AddField("token", LoginAccount.Token);
		form.AddField("leaderboardIdentifier", leaderboardIdentifier);
		_transactionId++;
		string checksumString = _transactionId + LoginAccount.UserName + leaderboardIdentifier;
		string checksum = Hash.rsaEncrypt(Hash.md5(checksumString), PublicKeyGenerator.GetPublicKey());
		form.AddField("transactionId", _transactionId.ToString());
		form.AddField("checksum", checksum);
		
		_www = new WWW(URL_PREFIX + URL_LOAD_PLAYER_LEADERBOARD_LIST, form);
		yield return _www;
		
		if (_www.error != null)
		{
			EditorLog(_www.error);
			OnLoadPlayerLeaderboardList(leaderboardIdentifier, false);
			OnResultState(ResultState.STATE_NETWORK_ERROR);
		}
		else
		{
			EditorLog(_www.text);
			JSONObject jsonObject = new JSONObject(_www.text);
			JSONObject statusObject = jsonObject.GetField ("status");
			bool result = false;
			
			if (statusObject != null && statusObject.str == "ok")
			{
				// The cache is keyed by decoded user name, so a user listed twice in one reply
				// makes Add throw. The leaderboard identifier is not stored and reaches listeners
				// only through the event.
				_playerLeaderboardList.Clear();
				JSONObject leaderboardListObject = jsonObject.GetField ("leaderboardList");
				if (leaderboardListObject.type == JSONObject.Type.ARRAY)
				{
					for (int i=0;i<leaderboardListObject.list.Count;i++)
					{
						string name = Util.DecodeEncodedNonAsciiCharacters(leaderboardListObject[i].GetField("username").str);
						// Parsed as long, so values outside the int range that reportLeaderboard
						// sends are still accepted.
						long value = long.Parse(leaderboardListObject[i].GetField("value").str);
						_playerLeaderboardList.Add(name, value);
					}
					result = true;
				}
			}
			
			OnLoadPlayerLeaderboardList(leaderboardIdentifier, result);
			OnResultState(ResultState.STATE_FINISHED);
		}
		
		_www = null;
	}
	
	void EditorLog(string msg)
	{
	}	
}

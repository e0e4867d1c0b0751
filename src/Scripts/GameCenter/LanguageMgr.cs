/*
 * Keeps a persistent singleton that loads a per-language scene additively and tracks the active
 * language, announcing each switch through langChangeEvent. The public fields _sceneResOfLangType
 * and _langType hold the requested state. Start applies them, and Update reapplies either one
 * whenever it differs from the current value. The scene resource is applied first because
 * useLangType depends on the current scene resource and the scene prefix.
 */
using UnityEngine;
using System.Collections;

public class Language
{
	public enum LangType
	{
		Invalid = -1,
		ALL = 0,
		ENG,
		CHT,
		CHS
	};
	
	public static string LangTypeToString(LangType langType)
	{
		return System.Enum.GetName(typeof(LangType), langType);
	}
	
	public static LangType StringToLangType(string langType)
	{
		// Case-insensitive, so "cht" gives CHT; Enum.Parse throws on a name that is not in the
		// enum.
		return (Language.LangType)System.Enum.Parse(typeof(Language.LangType), langType, true);
	}
}

public class LanguageMgr : MonoBehaviour
{
	public Language.LangType _sceneResOfLangType;

	public Language.LangType _langType;
	Language.LangType _pendingLangType;
	
	Language.LangType _curSceneResOfLangType;
	
	Language.LangType _curLangType;
					
	string _langScenePrefix;
	
	static LanguageMgr _instance = null;
	
	public delegate void LanguageChangeDelegate(Language.LangType langType);
	
	public static event LanguageChangeDelegate langChangeEvent;

	void Awake()
	{
		if (_instance != null && _instance != this)
		{
			Destroy(gameObject);
			return;
		}
		
		_instance = this;
		DontDestroyOnLoad(gameObject);
	}
	
	void OnDestroy()
	{
		if (_instance == this)
		{
			_instance = null;
		}
	}
	
	void Start()
	{
		useSceneResOfLangType(_sceneResOfLangType);
		useLangType(_langType);
	}
	
	void Update()
	{
		if (_sceneResOfLangType != _curSceneResOfLangType)
		{
			useSceneResOfLangType(_sceneResOfLangType);
		}
		if (_langType != _curLangType)
		{
			useLangType(_langType);
		}
	}
	
	void useSceneResOfLangType(Language.LangType langType)
	{
		string sceneName = null;
		if (langType == Language.LangType.CHT)
		{
			sceneName = "cht";
		}
		else if (langType == Language.LangType.CHS)
		{
			sceneName = "chs";
		}
		else if (langType == Language.LangType.ENG)
		{
			sceneName = "eng";
		}
		else if (langType == Language.LangType.ALL)
		{
			sceneName = "all";
		}
		if (sceneName == null)
		{
			return;
		}
		// Loads the scene only when no object named like "cht.scene" is found, so applying the
		// same language again does not load a second copy.
		if (GameObject.Find(sceneName + ".scene") == false)
		{
			Application.LoadLevelAdditive(sceneName);
			Debug.Log("LanguageMgr loadAdditive Scene: " + sceneName);
		}
		_langScenePrefix = sceneName + ".";
		_curSceneResOfLangType = langType;
	}
	
	IEnumerator delayUseLangType(float delay)
	{
		yield return (new WaitForSeconds(delay));
		useLangType(_pendingLangType);
		Debug.Log("delayUseLangType called");
	}
	
	void useLangType(Language.LangType langType)
	{
		if (langType == Language.LangType.ALL)
		{
			return;
		}
		// Accepts a language only when the loaded resources are ALL or that same language.
		// Otherwise _curLangType stays unchanged and Update retries every frame.
		if ((_curSceneResOfLangType != Language.LangType.ALL  && _curSceneResOfLangType != langType))
		{
			return;
		}
		// If the scene object is not found yet, the language is applied now and again later
		// through delayUseLangType, so listeners may get the event twice.
		if (GameObject.Find(_langScenePrefix + "scene") == false)
		{
			_pendingLangType = langType;
			StartCoroutine(delayUseLangType(0.0f));
		}
		_curLangType = langType;
		if (langChangeEvent != null)
		{
			langChangeEvent(_curLangType);
		}
	}

	public static LanguageMgr instance()
	{
		return _instance;
	}

	public string getLanguagePrefix()
	{
		return _langScenePrefix;
	}

	public Language.LangType getCurLangType()
	{
		return _curLangType;
	}
}

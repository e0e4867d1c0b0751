/*
 * Keeps a UI component's language in step with LanguageMgr. It subscribes to the static change
 * event in Awake and applies the manager's current language on Start or when re-enabled. Without a
 * manager, it falls back to the default string. Subclasses override changeLang and
 * useLanguageString to do the actual switch.
 */
using UnityEngine;

public class LanguageUI : MonoBehaviour{
	public LanguageString _defaultLangString;
	public Language.LangType _defaultLangType;
	/// <summary>
	/// Set only when changeLang succeeds, so OnEnable retries a switch that failed or was missed.
	/// </summary>
	Language.LangType _curLangType;
	
	protected virtual void Awake()
	{
		LanguageMgr.langChangeEvent += langChangeEvent;
	}
	
	protected virtual void Start () 
	{
		if( LanguageMgr.instance() != null )
		{
			langChangeEvent(LanguageMgr.instance().getCurLangType());
		}else if(_defaultLangString != null && _defaultLangType != Language.LangType.Invalid)
		{
			useLanguageString(_defaultLangString, _defaultLangType);
		}
	}
	
	protected virtual void OnEnable()
	{
		if (LanguageMgr.instance() != null && _curLangType != LanguageMgr.instance().getCurLangType())
		{
			langChangeEvent(LanguageMgr.instance().getCurLangType());
		}
	}
	
	protected virtual void OnDestroy(){
		// The event is static, so skipping this would keep calling destroyed components.
		LanguageMgr.langChangeEvent -= langChangeEvent;
	}
	
	void langChangeEvent(Language.LangType langType)
	{
		if (changeLang(langType))
		{
			_curLangType = langType;
		}
	}
	
	protected virtual bool changeLang(Language.LangType langType)
	{
		return false;
	}
	
	protected virtual bool useLanguageString(LanguageString langString, Language.LangType langType)
	{
		return false;
	}
}

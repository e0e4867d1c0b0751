/*
 * Keeps one shared LanguageString, found by the object name textResI or else cloned from the
 * inspector prefab and kept across scene loads; later copies of this component destroy their own
 * object. The static get and getArraySize read it by group and index.
 */
using UnityEngine;

public class TextResLang : MonoBehaviour
{
	public LanguageString textRes;	//connected to textRes in unit inspector
	public static LanguageString textResInstance;
	
	void Awake() 
	{
		if (textResInstance == null) //Destry conflict
		{
			findTextResInstance(textRes);
		}
		else
		{
			Destroy(this.gameObject);
			return;
		}
		Debug.Log(textResInstance.defLang[0][92]);
	}

	public static LanguageString findTextResInstance(LanguageString textResPrefab)
	{
		if (textResInstance == null)
		{
			GameObject textResGameObject = GameObject.Find("textResI");
			if (textResGameObject != null)
			{
				textResInstance = textResGameObject.GetComponent<LanguageString>();
				// If the named object has no LanguageString, the null result falls through to
				// creating a new one from the prefab.
				if (textResInstance != null)
				{
					return textResInstance;					
				}
			}
			
			
			textResInstance = Instantiate(textResPrefab) as LanguageString;
			textResInstance.gameObject.name = "textResI"; //different from prefab textResObj
			DontDestroyOnLoad(textResInstance.gameObject);
			
		}
		return textResInstance;
	}	
	
	public static string @get(GameConfig.TextResGroupEnum group, int index)
	{
		return textResInstance.defLang[(int)group][index];
	}
	
	public static int getArraySize(GameConfig.TextResGroupEnum group)
	{
		return textResInstance.getSize((int)group);
	}
}

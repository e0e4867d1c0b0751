/*
 * Ensures one shared LanguageString behind textResInstance: an existing object named textResI is
 * reused, otherwise textRes is instantiated under that name and kept across scene loads.
 */
using UnityEngine;

public class CampMain : MonoBehaviour {
	public LanguageString textRes;
	public static LanguageString textResInstance;
	
	void Awake(){
	
		if(textResInstance==null){
			GameObject obj = GameObject.Find("textResI");
			if((obj!=null && (textResInstance = obj.GetComponent<LanguageString>()) !=null)){
				
			}else{
				textResInstance = Instantiate(textRes) as LanguageString;
				textResInstance.gameObject.name="textResI";
				DontDestroyOnLoad(textResInstance.gameObject);
			}
		}
		
	} 
	
	// Update is called once per frame
	void Update () {
	}
}

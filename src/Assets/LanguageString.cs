using UnityEngine;

// The game's texts: defLang[group][index]. Filled from the scene data as {"defLang":[{"texts":["..", ..]}, ..]}.
public class LanguageString : MonoBehaviour
{
	[System.Serializable]
	public class TextGroup
	{
		public string[] texts = new string[0];

		public string this[int index]
		{
			get { return texts[index]; }
		}
	}

	public TextGroup[] defLang = new TextGroup[0];

	public int getSize(int group)
	{
		return defLang[group].texts.Length;
	}
}

using UnityEngine;

// Maps a virtual button name of the scene's settings to the key of that name.
public static class InputMapper {
	public static bool GetButtonDown(string buttonName)
	{
		return !string.IsNullOrEmpty(buttonName) && Input.GetKeyDown(buttonName);
	}
}

using UnityEngine;
using System.Collections.Generic;

// A message box: type 1 has an OK button, 2 yes and no, 3 none. drawGUI answers 1 for OK/yes, 2 for no, 0 otherwise.
public class DialogMenu : MonoBehaviour
{
	public static Vector2 defaultPos = new Vector2(230, 170);

	public Vector2 dialogSize = new Vector2(500, 300);
	public Rect okButtonRect = new Rect(180, 220, 140, 60);
	public Rect yesButtonRect = new Rect(80, 220, 140, 60);
	public Rect noButtonRect = new Rect(280, 220, 140, 60);
	public GUIStyle dialogStyle = new GUIStyle();
	public GUIStyle dialogYesButtonStyle = new GUIStyle();
	public GUIStyle dialogNoButtonStyle = new GUIStyle();

	public int drawGUI(Vector2 pos, string text, int type)
	{
		int res = 0;
		GUI.BeginGroup(new Rect(pos.x, pos.y, dialogSize.x, dialogSize.y));
		GUI.Box(new Rect(0, 0, dialogSize.x, dialogSize.y), text, dialogStyle);
		if (type == 1)
		{
			if (GUI.Button(okButtonRect, string.Empty, dialogYesButtonStyle))
			{
				res = 1;
			}
		}
		else if (type == 2)
		{
			if (GUI.Button(yesButtonRect, string.Empty, dialogYesButtonStyle))
			{
				res = 1;
			}
			if (GUI.Button(noButtonRect, string.Empty, dialogNoButtonStyle))
			{
				res = 2;
			}
		}
		GUI.EndGroup();
		return res;
	}

	// Sets the text, broken into lines no longer than the longest line of measureStr (the text's original sample).
	public static void setDialogText(GUIText guiText, string measureStr, string text)
	{
		int width = 0;
		foreach (string line in measureStr.Split('\n'))
		{
			width = Mathf.Max(width, line.Length);
		}
		List<string> lines = new List<string>();
		foreach (string line in text.Split('\n'))
		{
			int start = 0;
			do
			{
				int length = width > 0 ? Mathf.Min(width, line.Length - start) : line.Length;
				lines.Add(line.Substring(start, length));
				start += length;
			} while (start < line.Length);
		}
		guiText.text = string.Join("\n", lines.ToArray());
	}
}

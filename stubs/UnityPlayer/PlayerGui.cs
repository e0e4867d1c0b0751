// Stand-in for the Unity player: what the user sees of GUIMain, and presses on it.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static partial class Player
{
	// Each drawn group with the offset it is drawn at (shared groups sit inside their owner's group).
	static IEnumerable<(GUIMain.GUIComponentGroup group, Vector2 origin, bool overlay)> Groups(GUIMain main)
	{
		foreach (GUIMain.GUIComponentGroup g in main._guiComponentGroupList)
		{
			yield return (g, new Vector2(g._groupRect.x, g._groupRect.y), false);
			if (g._shareGUIComponentGroupData != null)
				foreach (GUIMain.GUIComponentGroup s in g._shareGUIComponentGroupData._componentGroupdList)
					yield return (s, new Vector2(g._groupRect.x + s._groupRect.x, g._groupRect.y + s._groupRect.y), false);
		}
		foreach (GUIMain.NonFreezableGUIComponentGroup n in main._nonFreezableComponentGroupList)
			if (n._visible && n._guiComponentGroupData != null)
				foreach (GUIMain.GUIComponentGroup s in n._guiComponentGroupData._componentGroupdList)
					yield return (s, new Vector2(s._groupRect.x, s._groupRect.y), true);
	}

	// A screen element (GUITexture/GUIText) of the scene, or else what the last frame drew with that texture,
	// pressed at its centre (the battle's buttons and its report), or held for FRAMES frames at (DX, DY) from it (the move pad).
	static string Tap(string objectName, float dx = 0, float dy = 0, int frames = 2)
	{
		GUIElement e = GameObject.Find(objectName)?.GetComponent<GUIElement>();
		GUI.DrawRecord d = e == null ? EngineHost.LastDraws.LastOrDefault(x => x.Texture == objectName) : null;
		if (e == null && d == null) return "no GUI element " + objectName;
		Vector2 c = (e != null ? new Vector2(e.GetScreenRect().center.x, UnityEngine.Screen.height - e.GetScreenRect().center.y) : d.ScreenRect.center) + new Vector2(dx, dy);
		EngineHost.Click(c.x, c.y, frames);
		EngineHost.Frames(frames + Player.InputFrames - 2);
		return (frames > 2 ? "held " : "clicked ") + objectName + " at " + c;
	}

	static string Click(string groupName, string componentName, int item)
	{
		GUIMain main = GUIMain.Instance;
		if (main == null) return "no GUI in this scene";
		var found = Groups(main).Where(x => x.group._groupName == groupName && (x.overlay || x.group._visible)).ToList();
		if (found.Count == 0) return "no visible group " + groupName;
		var (group, origin, _) = found.Last();
		GUIMain.GUIComponent c = main.getGUIComponent(group, componentName);
		if (c == null) return "no component " + componentName + " in " + groupName + ": " + string.Join(", ", group._guiComponentList.Select(x => x._name));
		if (!c._visible) return componentName + " in " + groupName + " is hidden";
		Vector2 p = origin + c._rect.center;
		if (group._listItemGroup)
			p += new Vector2(item * group._listItemDetail._nextItemDeltaX, item * group._listItemDetail._nextItemDeltaY);
		Vector2 screen = new Vector2(GUIMain._offset.x + p.x * GUIMain._scale.x, GUIMain._offset.y + p.y * GUIMain._scale.y);
		EngineHost.Click(screen.x, screen.y);
		EngineHost.Frames(Player.InputFrames);
		return "clicked " + groupName + "/" + componentName + (group._listItemGroup ? " " + item : "") + " at " + screen;
	}

	static string GuiState()
	{
		GUIMain main = GUIMain.Instance;
		if (main == null) return "";
		GUIStateHandler top = main._eventHandler, cur = top != null ? top.CurStateHandler : null;
		string state = cur != null ? cur.GetType().Name + " (" + cur.getName() + ")" : "none";
		var groups = Groups(main).Where(x => x.group._visible && (x.overlay ? main._freezeGUI : main._guiComponentGroupList.Contains(x.group)))
			.Select(x => x.overlay ? "[" + x.group._groupName + "]" : x.group._groupName);
		return "state: " + state + "\ngroups: " + string.Join(", ", groups) + "\n";
	}
}

// Stand-in for the Unity player: runs frames and turns typed commands into input.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;

public static partial class Player
{
	public static string RepoRoot { get; } = FindRoot();
	// A press takes two frames (down, up); a few more let its effect show, as time passes for a user.
	public const int InputFrames = 5;

	static string FindRoot()
	{
		for (DirectoryInfo d = new DirectoryInfo(AppContext.BaseDirectory); d != null; d = d.Parent)
			if (File.Exists(Path.Combine(d.FullName, "src", "Game.csproj"))) return d.FullName;
		throw new DirectoryNotFoundException("src/Game.csproj not found above " + AppContext.BaseDirectory);
	}

	// A fresh start at the first scene, as when the app is launched, with GameConfig as the build has it: its values as
	// built, the online values, then each setting NAME=VALUE.
	public static void Start(string saveDir = null, string onlineUrl = null, params string[] settings)
	{
		foreach (var (field, value) in Built.Values) field.SetValue(null, value);
		EngineHost.Reset();
		EngineHost.ResourcesRoot = Path.Combine(RepoRoot, "src", "Resources");
		EngineHost.PersistentDataPath = saveDir ?? Path.Combine(Path.GetTempPath(), "ThreeKingdomSOK");
		Scenes.Register();
		GameConfig.OnlineMode = onlineUrl != null;
		GameConfig.GameServerID = onlineUrl != null ? GameConfig.ServerID.SERVER_DALDARIO : GameConfig.ServerID.SERVER_OFFLINE;
		GameConfig.GameServerURL = onlineUrl == null ? "" : onlineUrl.EndsWith("/") ? onlineUrl : onlineUrl + "/";
		if (onlineUrl != null) LoginDialog.instance().urlLink.prefix = GameConfig.GameServerURL;
		foreach (string setting in settings) Set(setting);
		Application.LoadLevel(Scenes.First);
		EngineHost.Frame();
	}

	// The public static fields of GameConfig by name, with their values as built (taken before anything sets them).
	static readonly Dictionary<string, (FieldInfo Field, object Value)> Built = typeof(GameConfig).GetFields(BindingFlags.Public | BindingFlags.Static)
		.Where(f => !f.IsLiteral).ToDictionary(f => f.Name, f => (f, f.GetValue(null)));

	// Sets a GameConfig field from "NAME=VALUE"; false for an unknown name, a value of another type, a number that names no
	// member of the field's enum, or elvivexPayMethod=MMBILLING, which selects ItemmallPayPurchased (LanriLio.Awake): a
	// purchase that always succeeds, so no setting may choose it.
	public static bool Set(string setting)
	{
		string[] nv = setting.Split('=', 2);
		if (nv.Length < 2 || !Built.TryGetValue(nv[0], out var built)) return false;
		Type t = built.Field.FieldType;
		object value;
		try { value = t.IsEnum ? Enum.Parse(t, nv[1]) : Convert.ChangeType(nv[1], t); }
		catch (Exception e) when (e is FormatException || e is ArgumentException || e is InvalidCastException || e is OverflowException) { return false; }
		if (t.IsEnum && !Enum.IsDefined(t, value) || value is GameConfig.ELVIVEXPayMethod.MMBILLING) return false;
		built.Field.SetValue(null, value);
		return true;
	}

	public static string Run(string line)
	{
		string[] w = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
		if (w.Length == 0) return "";
		switch (w[0])
		{
			case "frames":
				EngineHost.Frames(w.Length > 1 ? int.Parse(w[1]) : 1);
				return "frame " + Time.frameCount;
			case "key":
				if (w.Length < 2 || !Enum.TryParse(w[1], true, out KeyCode key)) return "usage: key NAME (e.g. Escape)";
				EngineHost.PressKey(key);
				EngineHost.Frames(Player.InputFrames);
				return "pressed " + key;
			case "click":
				if (w.Length == 2) return Tap(w[1]);
				if (w.Length < 3) return "usage: click GROUP COMPONENT [ITEM] | click OBJECT | click X Y";
				if (w.Length == 3 && float.TryParse(w[1], out float x) && float.TryParse(w[2], out float y))
				{
					EngineHost.Click(x, y);
					EngineHost.Frames(Player.InputFrames);
					return "clicked at " + new Vector2(x, y);
				}
				return Click(w[1], w[2], w.Length > 3 ? int.Parse(w[3]) : 0);
			case "hold":
				if (w.Length < 5) return "usage: hold OBJECT DX DY FRAMES";
				return Tap(w[1], float.Parse(w[2]), float.Parse(w[3]), int.Parse(w[4]));
			case "type":
				string text = line.Trim().Substring(4).TrimStart();
				EngineHost.Type(text);
				EngineHost.Frames(Player.InputFrames);
				return "typed " + text;
			case "screen":
				return Screen();
			default:
				return "commands: frames N | click GROUP COMPONENT [ITEM] | click OBJECT | click X Y | hold OBJECT DX DY FRAMES | type TEXT | key NAME | screen | quit";
		}
	}

	static string Screen()
	{
		StringBuilder sb = new StringBuilder();
		sb.AppendLine("scene: " + Application.loadedLevelName);
		sb.Append(GuiState());
		string[] texts = EngineHost.LastDraws.Select(d => d.Text)
			.Concat(EngineHost.AllGameObjects.Select(g => g.GetComponent<GUIText>()).Where(t => t != null && t.enabled && t.gameObject.activeInHierarchy).Select(t => t.text))
			.Where(t => !string.IsNullOrEmpty(t)).Select(t => t.Replace("\n", " / ")).ToArray();
		sb.Append("text: " + string.Join(" | ", texts));
		return sb.ToString();
	}
}

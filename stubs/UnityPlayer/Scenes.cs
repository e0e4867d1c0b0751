// Stand-in for the Unity scenes: for each scene name the game loads, the objects and components it holds and
// the src/Data file that fills their serialized fields. Nothing is drawn.
using System;
using System.IO;
using UnityEngine;

public static class Scenes
{
	public const string First = "Rfo_chi_begin";

	public static void Register() => EngineHost.SceneLoader = Build;

	static bool Build(string name)
	{
		switch (name)
		{
			case "Rfo_chi_begin":
				Add<LanguageMgr>("LanguageMgr");
				return true;
			case "all":
			case "chs":
			case "cht":
			case "eng":
				new GameObject(name + ".scene");
				return true;
		}
		return false;
	}

	static T Add<T>(string objectName, string dataFile = null) where T : Component
	{
		GameObject go = GameObject.Find(objectName) ?? new GameObject(objectName);
		T c = go.AddComponent<T>();
		if (dataFile != null) Fill(c, dataFile);
		return c;
	}

	public static void Fill(object target, string dataFile) =>
		JsonUtility.FromJsonOverwrite(File.ReadAllText(Path.Combine(Player.RepoRoot, "src", "Data", dataFile)), target);
}

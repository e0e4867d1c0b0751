// Stand-in for the Unity scenes and asset database: each scene the game loads is a file src/Data/scenes/NAME.json
// listing its objects, their components and the serialized field values that fill them; src/Data/assets*.json
// list the prefabs and assets that scenes and code refer to by name. Nothing is drawn.
//   { "objects": [ { "name": "...", "tag": "...", "layer": 0, "active": true,
//                    "components": { "TypeName": { field: value, ... } | "@file.json", ... },
//                    "children": [ ... ] } ] }
// A component's fields are filled after every object of the file exists, so references resolve by name.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using UnityEngine;

public static class Scenes
{
	public const string First = "Rfo_chi_begin";
	static string DataDir => Path.Combine(Player.RepoRoot, "src", "Data");
	static bool _assetsLoaded;

	public static void Register()
	{
		EngineHost.SceneExists = name => File.Exists(ScenePath(name));
		EngineHost.SceneLoader = name => Load(new[] { ScenePath(name) });
		if (_assetsLoaded) return;
		_assetsLoaded = true;
		EngineHost.BuildPrefab(() => { Load(Directory.GetFiles(DataDir, "assets*.json"), go => Resources.Register(go.name, go)); return null; });
	}

	static string ScenePath(string name) => Path.Combine(DataDir, "scenes", name + ".json");

	// Every object of the files exists (and assets are registered) before any field is filled.
	static void Load(string[] files, Action<GameObject> created = null)
	{
		var options = new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true };
		var fills = new List<(Component, JsonElement)>();
		foreach (string file in files)
			foreach (JsonElement o in JsonDocument.Parse(File.ReadAllText(file), options).RootElement.GetProperty("objects").EnumerateArray())
			{
				GameObject go = Create(o, null, fills);
				created?.Invoke(go);
			}
		foreach (var (c, fields) in fills)
			JsonUtility.FromJsonOverwrite(fields.ValueKind == JsonValueKind.String ? File.ReadAllText(Path.Combine(DataDir, fields.GetString().TrimStart('@'))) : fields.GetRawText(), c);
	}

	static GameObject Create(JsonElement o, Transform parent, List<(Component, JsonElement)> fills)
	{
		GameObject go = new GameObject(o.GetProperty("name").GetString());
		if (parent != null) go.transform.SetParent(parent, false);
		if (o.TryGetProperty("tag", out JsonElement tag)) go.tag = tag.GetString();
		if (o.TryGetProperty("layer", out JsonElement layer)) go.layer = layer.GetInt32();
		if (o.TryGetProperty("components", out JsonElement comps))
			foreach (JsonProperty p in comps.EnumerateObject())
			{
				Type t = FindType(p.Name);
				Component c = t == typeof(Transform) ? go.transform : go.AddComponent(t);
				fills.Add((c, p.Value));
			}
		if (o.TryGetProperty("children", out JsonElement children))
			foreach (JsonElement child in children.EnumerateArray()) Create(child, go.transform, fills);
		if (o.TryGetProperty("active", out JsonElement active) && !active.GetBoolean()) go.SetActive(false);
		return go;
	}

	static Type FindType(string name) =>
		typeof(GUIMain).Assembly.GetType(name) ?? typeof(GameObject).Assembly.GetType("UnityEngine." + name)
		?? throw new ArgumentException("no component type " + name);
}

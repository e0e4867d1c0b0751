// Stand-in for the Unity engine: assets (textures are blank placeholders named by their path, text files are
// read from the resources folder), Resources, PlayerPrefs kept in a file, and WWW/WWWForm over HttpClient.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;

namespace UnityEngine
{
	public class Texture : Object
	{
		public virtual int width { get; set; } = 32;
		public virtual int height { get; set; } = 32;
	}

	public class Texture2D : Texture
	{
		public Texture2D(int width, int height) { this.width = width; this.height = height; }
	}

	public class TextAsset : Object
	{
		readonly byte[] _bytes;
		public TextAsset(byte[] bytes) { _bytes = bytes; }
		public string text => Encoding.UTF8.GetString(_bytes).TrimStart('\uFEFF');
		public override string ToString() => text;
	}

	public static class Resources
	{
		static readonly string[] TextExtensions = { ".txt", ".json", ".bytes", ".xml", ".csv", ".html", ".htm" };
		static readonly Dictionary<string, Object> _assets = new Dictionary<string, Object>();

		// The host registers assets that are objects (prefabs, materials ...) under their resource path.
		public static void Register(string path, Object asset) { _assets[path] = asset; }
		internal static Object Registered(string name) =>
			_assets.TryGetValue(name, out Object o) ? o : _assets.FirstOrDefault(p => p.Value.name == name).Value;

		public static Object Load(string path) => Load(path, typeof(Object));
		public static Object Load(string path, Type systemTypeInstance)
		{
			if (_assets.TryGetValue(path, out Object asset) && systemTypeInstance.IsInstanceOfType(asset)) return asset;
			if (systemTypeInstance.IsAssignableFrom(typeof(TextAsset)))
				foreach (string ext in TextExtensions)
				{
					string file = Path.Combine(EngineHost.ResourcesRoot, path + ext);
					if (File.Exists(file)) return _assets[path] = new TextAsset(File.ReadAllBytes(file)) { name = Path.GetFileName(path) };
				}
			// Any path with no registered asset or text file gives a blank 32 by 32 texture when a
			// texture or Object is asked for, unlike Unity, which returns null for a missing
			// resource.
			if (systemTypeInstance == typeof(Texture2D) || systemTypeInstance == typeof(Texture) || systemTypeInstance == typeof(Object))
				return _assets[path] = new Texture2D(32, 32) { name = path };
			return null;
		}
		public static Object[] LoadAll(string path) => LoadAll(path, typeof(Object));
		public static Object[] LoadAll(string path, Type systemTypeInstance)
		{
			// Finds only assets already registered or loaded, unlike Unity, which loads everything
			// under the folder.
			string prefix = path.TrimEnd('/') + "/";
			return _assets.Where(p => p.Key.StartsWith(prefix) && systemTypeInstance.IsInstanceOfType(p.Value)).Select(p => p.Value).ToArray();
		}
		/// <summary>
		/// Unloads nothing here, unlike Unity.
		/// </summary>
		public static AsyncOperation UnloadUnusedAssets() => new AsyncOperation();
	}

	public static class PlayerPrefs
	{
		static Dictionary<string, JsonElement> _prefs;
		static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");

		static Dictionary<string, JsonElement> Prefs
		{
			get
			{
				if (_prefs == null)
				{
					_prefs = new Dictionary<string, JsonElement>();
					if (File.Exists(FilePath))
						try { _prefs = JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(FilePath)); }
						catch (JsonException) { }
				}
				return _prefs;
			}
		}
		internal static void Reload() { _prefs = null; }

		/// <summary>
		/// Each set writes the file at once, unlike Unity, which writes on Save or when the app
		/// quits.
		/// </summary>
		static void Set(string key, object value) { Prefs[key] = JsonSerializer.SerializeToElement(value); Save(); }
		public static void SetInt(string key, int value) => Set(key, value);
		public static void SetString(string key, string value) => Set(key, value);
		public static int GetInt(string key, int defaultValue = 0) =>
			Prefs.TryGetValue(key, out JsonElement e) && e.ValueKind == JsonValueKind.Number && e.TryGetInt32(out int v) ? v : defaultValue;
		public static string GetString(string key, string defaultValue = "") =>
			Prefs.TryGetValue(key, out JsonElement e) && e.ValueKind == JsonValueKind.String ? e.GetString() : defaultValue;
		public static void Save() => File.WriteAllText(FilePath, JsonSerializer.Serialize(Prefs));
	}

	public class WWWForm
	{
		internal readonly List<KeyValuePair<string, string>> _fields = new List<KeyValuePair<string, string>>();
		public void AddField(string fieldName, string value) => _fields.Add(new KeyValuePair<string, string>(fieldName, value ?? ""));
	}

	public class WWW : IDisposable
	{
		static readonly HttpClient _client = new HttpClient { Timeout = TimeSpan.FromSeconds(20) };
		readonly Task _task;
		byte[] _bytes = Array.Empty<byte>();
		string _error;

		public string url { get; }
		public WWW(string url) : this(url, (WWWForm)null) { }
		readonly int _startFrame = Time.frameCount;

		public WWW(string url, WWWForm form)
		{
			this.url = url;
			_task = Run(() => form == null ? _client.GetAsync(url) : _client.PostAsync(url, new FormUrlEncodedContent(form._fields)));
		}

		async Task Run(Func<Task<HttpResponseMessage>> send)
		{
			try
			{
				if (!Uri.TryCreate(url, UriKind.Absolute, out Uri u) || (u.Scheme != "http" && u.Scheme != "https"))
				{
					_error = "Couldn't resolve host name";
					return;
				}
				using HttpResponseMessage r = await send().ConfigureAwait(false);
				_bytes = await r.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
				if (!r.IsSuccessStatusCode) _error = (int)r.StatusCode + " " + r.ReasonPhrase;
			}
			catch (Exception ex) { _error = ex.InnerException?.Message ?? ex.Message; }
		}

		// Simulated time: the reply is there at the first frame after the request, whatever it takes in real time.
		public bool isDone
		{
			get
			{
				if (!_task.IsCompleted && Time.frameCount > _startFrame) _task.Wait();
				return _task.IsCompleted;
			}
		}
		public string error { get { _task.Wait(); return _error; } }
		/// <summary>
		/// Blocks until the reply arrives, unlike Unity, which gives an empty string while the
		/// download runs.
		/// </summary>
		public string text { get { _task.Wait(); return Encoding.UTF8.GetString(_bytes); } }
		public void Dispose() { }
	}
}

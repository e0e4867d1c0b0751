// Stand-in for the Unity engine: the player loop (simulated time, script messages, coroutines, invokes,
// destruction at the end of the frame, level loading through a scene table the host registers),
// Time, Application, Screen and Debug. EngineHost is the hook the host program (the player) drives.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	/// <summary>
	/// Has three values only. Unity's LogType also has Assert and Warning and numbers Error 0,
	/// Assert 1, Warning 2, Log 3 and Exception 4, so Log and Exception have other numbers here.
	/// </summary>
	public enum LogType { Error, Log, Exception }

	public static partial class EngineHost
	{
		public const float FrameStep = 1f / 30f;

		// Whether the scene table has the named scene, and the builder of its objects (run inside BuildScene).
		public static Func<string, bool> SceneExists;
		public static Action<string> SceneLoader;
		public static Action<LogType, string> LogHandler = (t, m) => Console.WriteLine(m);
		public static readonly List<Exception> Exceptions = new List<Exception>();
		public static bool QuitRequested { get; internal set; }
		// Run once per frame before FixedUpdate (the 3D stand-ins hook their simulation here).
		public static event Action OnFixedStep;
		internal static void FixedStep() => OnFixedStep?.Invoke();

		public static string ResourcesRoot { get; set; } = "Resources";
		public static string PersistentDataPath { get; set; } = Path.Combine(Path.GetTempPath(), "ThreeKingdomSOK");

		// Objects made inside the action are one scene: their Awake and OnEnable run after all of them exist
		// and their serialized fields are filled, as when Unity loads a scene.
		public static void BuildScene(Action build)
		{
			Runtime.Building++;
			try { build(); }
			finally { Runtime.Building--; }
			Runtime.AwakeDeferred();
		}

		// Objects made inside the function are assets (prefabs): never awoken or updated, not found by Find;
		// Instantiate makes live copies.
		public static GameObject BuildPrefab(Func<GameObject> build)
		{
			Runtime.Prefab++;
			try { return build(); }
			finally { Runtime.Prefab--; }
		}

		public static IEnumerable<GameObject> AllGameObjects => Runtime.Live;
		public static IEnumerable<MonoBehaviour> AllBehaviours() => Runtime.Behaviours.Where(b => !b._destroyed);

		public static void Frame() => Runtime.Frame();
		// The app is closing: every script gets OnApplicationQuit, as Unity sends it.
		public static void Quit()
		{
			foreach (MonoBehaviour mb in AllBehaviours().ToList())
				if (!mb._destroyed) Runtime.Call(mb, "OnApplicationQuit", null, false);
			QuitRequested = true;
		}
		public static void Frames(int n) { for (int i = 0; i < n; i++) Runtime.Frame(); }

		// Destroys every object, resets time and input: a fresh start for the next run in the same process.
		public static void Reset()
		{
			foreach (GameObject g in Runtime.Live.Where(g => g.transform.parent == null).ToList()) Runtime.DestroyNow(g);
			Runtime.ResetState();
			Exceptions.Clear();
			QuitRequested = false;
			Input.ResetAll();
			GUI.ResetAll();
			PlayerPrefs.Reload();
		}
	}

	internal static class Runtime
	{
		internal static int Building, Prefab;
		static readonly List<GameObject> _live = new List<GameObject>();
		internal static readonly List<MonoBehaviour> Behaviours = new List<MonoBehaviour>();
		static readonly List<MonoBehaviour> _deferred = new List<MonoBehaviour>();
		static readonly List<Coroutine> _coroutines = new List<Coroutine>();
		static readonly List<(MonoBehaviour mb, string name, float time, float repeat)> _invokes = new();
		static readonly List<(Object obj, float time)> _destroys = new();
		internal static readonly List<(string name, bool additive, AsyncOperation op)> PendingLoads = new();
		static readonly Dictionary<(Type, string, int), MethodInfo> _methods = new();

		internal static IEnumerable<GameObject> Live => _live.Where(g => !g._destroyed);

		internal static void ResetState()
		{
			_live.Clear(); Behaviours.Clear(); _deferred.Clear(); _coroutines.Clear(); _invokes.Clear(); _destroys.Clear(); PendingLoads.Clear();
			Building = Prefab = 0;
			Time.ResetTime();
			Application._loadedLevelName = "";
		}

		internal static void Register(GameObject g)
		{
			if (Prefab > 0) g._isPrefab = true; else _live.Add(g);
		}

		internal static void ComponentAdded(Component c)
		{
			if (!(c is MonoBehaviour mb)) return;
			if (c.gameObject._isPrefab) return;
			Behaviours.Add(mb);
			if (Building > 0) { _deferred.Add(mb); return; }
			if (c.gameObject.activeInHierarchy) Wake(mb);
		}

		static void Wake(MonoBehaviour mb)
		{
			if (mb._awoken) return;
			mb._awoken = true;
			Call(mb, "Awake", null, false);
			if (mb._enabled && !mb._destroyed && mb.gameObject.activeInHierarchy) Call(mb, "OnEnable", null, false);
		}

		internal static void AwakeDeferred()
		{
			if (Building > 0) return;
			var list = _deferred.ToList();
			_deferred.Clear();
			foreach (MonoBehaviour mb in list)
				if (!mb._destroyed && mb.gameObject.activeInHierarchy) Wake(mb);
		}

		internal static void ActiveChanged(GameObject g, bool nowActive)
		{
			foreach (MonoBehaviour mb in g._components.OfType<MonoBehaviour>().ToList())
			{
				if (mb._destroyed || g._isPrefab || Building > 0) continue;
				if (nowActive)
				{
					if (!mb._awoken) Wake(mb);
					else if (mb._enabled) Call(mb, "OnEnable", null, false);
				}
				else if (mb._awoken)
				{
					if (mb._enabled) Call(mb, "OnDisable", null, false);
					StopCoroutines(mb, c => true);
				}
			}
		}

		internal static MethodInfo FindMethod(Type type, string name, int paramCount)
		{
			var key = (type, name, paramCount);
			if (_methods.TryGetValue(key, out MethodInfo m)) return m;
			for (Type t = type; t != null && m == null; t = t.BaseType)
				m = t.GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)
					.FirstOrDefault(x => x.Name == name && x.GetParameters().Length == paramCount && !x.IsGenericMethodDefinition);
			return _methods[key] = m;
		}

		// Calls a script message by name; true when the receiver has the method.
		internal static bool Call(MonoBehaviour mb, string name, object arg, bool allowArg)
		{
			MethodInfo m = null;
			if (allowArg && arg != null) m = FindMethod(mb.GetType(), name, 1);
			m ??= FindMethod(mb.GetType(), name, 0);
			if (m == null && allowArg) m = FindMethod(mb.GetType(), name, 1);
			if (m == null) return false;
			object[] args = m.GetParameters().Length == 1 ? new[] { arg ?? DefaultOf(m.GetParameters()[0].ParameterType) } : null;
			try
			{
				object r = m.Invoke(mb, args);
				if (r is IEnumerator e && !mb._destroyed) StartCoroutine(mb, e);
			}
			catch (TargetInvocationException ex) { Report(ex.InnerException ?? ex); }
			return true;
		}

		static object DefaultOf(Type t) => t.IsValueType ? Activator.CreateInstance(t) : null;

		internal static void Report(Exception ex)
		{
			EngineHost.Exceptions.Add(ex);
			Debug.LogException(ex);
		}

		static bool Runs(MonoBehaviour mb) => !mb._destroyed && mb._awoken && mb._enabled && mb.gameObject.activeInHierarchy;

		static void Each(string message)
		{
			foreach (MonoBehaviour mb in Behaviours.ToArray())
				if (Runs(mb)) Call(mb, message, null, false);
		}

		internal static void Frame()
		{
			Time.Advance();
			Input.BeginFrame();
			foreach (MonoBehaviour mb in Behaviours.ToArray())
				if (Runs(mb) && !mb._started)
				{
					mb._started = true;
					Call(mb, "Start", null, false);
				}
			EngineHost.FixedStep();
			// FixedUpdate runs exactly once per frame, unlike Unity, which runs it zero or more
			// times per frame on its own fixed timestep.
			Each("FixedUpdate");
			Each("Update");
			RunInvokes();
			ResumeCoroutines(false);
			Each("LateUpdate");
			GUI.RunOnGUI(Behaviours.ToArray().Where(Runs));
			ResumeCoroutines(true);
			Input.EndFrame();
			RunDestroys();
			RunLoads();
			RunDestroys();
		}

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
		{
			if (routine == null) return null;
			Coroutine c = new Coroutine { Owner = owner };
			c.Stack.Push(routine);
			Step(c);
			if (!c.Done) _coroutines.Add(c);
			return c;
		}

		internal static void StopCoroutines(MonoBehaviour owner, Func<Coroutine, bool> match)
		{
			foreach (Coroutine c in _coroutines.Where(c => c.Owner == owner && match(c)).ToList())
			{
				c.Done = true;
				_coroutines.Remove(c);
			}
		}

		static void Step(Coroutine c)
		{
			c.Waiting = null;
			c.WakeTime = 0;
			c.WakeFrame = Time.frameCount;
			while (c.Stack.Count > 0)
			{
				IEnumerator top = c.Stack.Peek();
				bool moved;
				try { moved = top.MoveNext(); }
				catch (Exception ex) { Report(ex); c.Done = true; return; }
				if (!moved) { c.Stack.Pop(); continue; }
				object cur = top.Current;
				if (cur is IEnumerator nested) { c.Stack.Push(nested); continue; }
				if (cur is WaitForSeconds w) c.WakeTime = Time.time + w._seconds;
				else c.Waiting = cur;
				return;
			}
			c.Done = true;
		}

		static bool Ready(Coroutine c, bool endOfFrame)
		{
			switch (c.Waiting)
			{
				case WaitForEndOfFrame _: return endOfFrame;
				case Coroutine other: return other.Done;
				case WWW www: return www.isDone;
				case AsyncOperation op: return op.isDone;
				default: return !endOfFrame && c.WakeFrame < Time.frameCount && Time.time >= c.WakeTime;
			}
		}

		static void ResumeCoroutines(bool endOfFrame)
		{
			foreach (Coroutine c in _coroutines.ToArray())
			{
				if (c.Done) { _coroutines.Remove(c); continue; }
				if (c.Owner._destroyed || !c.Owner.gameObject.activeInHierarchy) { c.Done = true; _coroutines.Remove(c); continue; }
				if (!Ready(c, endOfFrame)) continue;
				Step(c);
				if (c.Done) _coroutines.Remove(c);
			}
		}

		internal static void AddInvoke(MonoBehaviour mb, string name, float time, float repeat) => _invokes.Add((mb, name, Time.time + time, repeat));
		internal static void CancelInvoke(MonoBehaviour mb, string name) => _invokes.RemoveAll(i => i.mb == mb && (name == null || i.name == name));

		static void RunInvokes()
		{
			foreach (var inv in _invokes.ToArray())
			{
				if (!_invokes.Contains(inv)) continue;
				if (inv.mb._destroyed) { _invokes.Remove(inv); continue; }
				if (Time.time < inv.time) continue;
				_invokes.Remove(inv);
				if (inv.repeat > 0) _invokes.Add((inv.mb, inv.name, inv.time + inv.repeat, inv.repeat));
				if (inv.mb.gameObject.activeInHierarchy) Call(inv.mb, inv.name, null, false);
			}
		}

		internal static void ScheduleDestroy(Object obj, float t) => _destroys.Add((obj, Time.time + t));

		static void RunDestroys()
		{
			foreach (var d in _destroys.ToArray())
			{
				if (Time.time + 1e-4f < d.time) continue;
				_destroys.Remove(d);
				if (d.obj) DestroyNow(d.obj);
			}
		}

		internal static void DestroyNow(Object obj)
		{
			if (obj._destroyed) return;
			if (obj is Transform tr) obj = tr.gameObject;
			if (obj is GameObject g)
			{
				foreach (GameObject sub in g.Subtree().Reverse().ToList())
				{
					foreach (Component c in sub._components.ToList()) DestroyComponent(c);
					sub._destroyed = true;
					_live.Remove(sub);
				}
				g.transform._parent?._children.Remove(g.transform);
				g.transform._parent = null;
				return;
			}
			if (obj is Component comp)
			{
				DestroyComponent(comp);
				comp.gameObject?._components.Remove(comp);
				return;
			}
			obj._destroyed = true;
			obj.OnDestroyed();
		}

		static void DestroyComponent(Component c)
		{
			if (c._destroyed) return;
			if (c is MonoBehaviour mb)
			{
				if (mb._awoken && !c.gameObject._isPrefab)
				{
					if (mb._enabled && c.gameObject.activeInHierarchy) Call(mb, "OnDisable", null, false);
					Call(mb, "OnDestroy", null, false);
				}
				StopCoroutines(mb, x => true);
				CancelInvoke(mb, null);
				Behaviours.Remove(mb);
				_deferred.Remove(mb);
			}
			c._destroyed = true;
			c.OnDestroyed();
		}

		static void RunLoads()
		{
			while (PendingLoads.Count > 0)
			{
				var (name, additive, op) = PendingLoads[0];
				PendingLoads.RemoveAt(0);
				op._done = true;
				if (EngineHost.SceneExists == null || !EngineHost.SceneExists(name))
				{
					Debug.LogError("Level '" + name + "' (-1) couldn't be loaded because it has not been added to the build settings.");
					continue;
				}
				if (!additive)
				{
					foreach (GameObject g in Live.Where(g => g.transform.parent == null && !g._dontDestroyOnLoad).ToList()) DestroyNow(g);
					_destroys.RemoveAll(d => d.obj._destroyed);
					Application._loadedLevelName = name;
				}
				EngineHost.BuildScene(() => EngineHost.SceneLoader(name));
			}
		}

		// Instantiate: a deep copy of the object's serialized state; references inside the copied hierarchy
		// point at the copies, as in Unity.
		internal static Object Instantiate(Object original, Vector3? position, Quaternion? rotation)
		{
			if (original is GameObject || original is Component)
			{
				GameObject src = original as GameObject ?? ((Component)original).gameObject;
				var map = new Dictionary<Object, Object>();
				int building = Building, prefab = Prefab;
				Building = 1; Prefab = 0;
				GameObject copy;
				try
				{
					copy = CloneTree(src, map);
					copy.name = src.name + "(Clone)";
					foreach (var pair in map.ToList()) if (pair.Key is Component sc && !(sc is Transform)) CopyFields(sc, (Component)pair.Value, map);
					if (position.HasValue) copy.transform.position = position.Value;
					if (rotation.HasValue) copy.transform.rotation = rotation.Value;
				}
				finally { Building = building; Prefab = prefab; }
				AwakeDeferred();
				return original is GameObject ? copy : map[original];
			}
			Object clone = (Object)typeof(object).GetMethod("MemberwiseClone", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(original, null);
			clone._id = Object.NewId();
			return clone;
		}

		static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map)
		{
			GameObject g = new GameObject(src.name) { layer = src.layer, tag = src.tag };
			g._activeSelf = src._activeSelf;
			map[src] = g;
			map[src.transform] = g.transform;
			g.transform.localPosition = src.transform.localPosition;
			g.transform.localRotation = src.transform.localRotation;
			g.transform.localScale = src.transform.localScale;
			foreach (Component c in src._components)
			{
				if (c is Transform || c._destroyed) continue;
				Component nc = (Component)Activator.CreateInstance(c.GetType(), true);
				nc._gameObject = g;
				if (c is Behaviour b) ((Behaviour)nc)._enabled = b._enabled;
				g._components.Add(nc);
				map[c] = nc;
			}
			foreach (Transform child in src.transform._children)
			{
				GameObject cg = CloneTree(child.gameObject, map);
				cg.transform._parent = g.transform;
				g.transform._children.Add(cg.transform);
			}
			foreach (Component nc in g._components) if (!(nc is Transform)) ComponentAdded(nc);
			return g;
		}

		internal static bool IsSerialized(FieldInfo f) =>
			!f.IsStatic && !f.IsInitOnly && !f.IsNotSerialized && !typeof(Delegate).IsAssignableFrom(f.FieldType)
			&& (f.IsPublic || f.GetCustomAttribute<SerializeField>() != null);

		internal static IEnumerable<FieldInfo> SerializedFields(Type t)
		{
			for (; t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(Object) && t != typeof(object); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly))
					if (IsSerialized(f)) yield return f;
		}

		static void CopyFields(object src, object dst, Dictionary<Object, Object> map)
		{
			foreach (FieldInfo f in SerializedFields(src.GetType()))
				f.SetValue(dst, CopyValue(f.GetValue(src), map));
			if (src is Component && !(src is MonoBehaviour))
				foreach (PropertyInfo p in src.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly))
					if (p.CanRead && p.CanWrite && p.GetIndexParameters().Length == 0) p.SetValue(dst, CopyValue(p.GetValue(src), map));
		}

		static object CopyValue(object v, Dictionary<Object, Object> map)
		{
			switch (v)
			{
				case null: return null;
				case string _: return v;
				case Object o: return map.TryGetValue(o, out Object m) ? m : o;
				case Array a:
					{
						Array n = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
						for (int i = 0; i < a.Length; i++) n.SetValue(CopyValue(a.GetValue(i), map), i);
						return n;
					}
				case IList list when v.GetType().IsGenericType:
					{
						IList n = (IList)Activator.CreateInstance(v.GetType());
						foreach (object e in list) n.Add(CopyValue(e, map));
						return n;
					}
			}
			Type t = v.GetType();
			if (t.IsPrimitive || t.IsEnum || t.IsValueType) return v;
			if (!t.IsSerializable) return null;
			object copy = Activator.CreateInstance(t, true);
			CopyFields(v, copy, map);
			return copy;
		}
	}

	public static class Time
	{
		static float _time, _real;
		static int _frames;
		public static float time => _time;
		/// <summary>
		/// Always the fixed step times timeScale, so a frame is 1/30 second of game time however
		/// long it really takes; Unity measures each frame's real duration.
		/// </summary>
		public static float deltaTime => EngineHost.FrameStep * timeScale;
		public static float realtimeSinceStartup => _real;
		public static float timeScale { get; set; } = 1f;
		public static int frameCount => _frames;
		internal static void Advance()
		{
			_frames++;
			// realtimeSinceStartup also counts simulated frames, unlike Unity, where it follows
			// the wall clock.
			_real += EngineHost.FrameStep;
			_time += EngineHost.FrameStep * timeScale;
		}
		internal static void ResetTime() { _time = _real = 0; _frames = 0; timeScale = 1f; }
	}

	public enum RuntimePlatform { Android }

	public static class Application
	{
		internal static string _loadedLevelName = "";
		/// <summary>
		/// Always Android and never the editor here, unlike Unity, which reports the platform it
		/// runs on.
		/// </summary>
		public static RuntimePlatform platform => RuntimePlatform.Android;
		public static bool isEditor => false;
		public static string persistentDataPath { get { Directory.CreateDirectory(EngineHost.PersistentDataPath); return EngineHost.PersistentDataPath; } }
		public static string loadedLevelName => _loadedLevelName;
		public static bool isLoadingLevel => Runtime.PendingLoads.Count > 0;

		public static void LoadLevel(string name) => Queue(name, false);
		public static void LoadLevelAdditive(string name) => Queue(name, true);
		static AsyncOperation Queue(string name, bool additive)
		{
			AsyncOperation op = new AsyncOperation { _done = false };
			Runtime.PendingLoads.Add((name, additive, op));
			return op;
		}
		/// <summary>
		/// Only flags the request and logs. Unlike Unity, no script gets OnApplicationQuit from
		/// this call; EngineHost.Quit sends it instead.
		/// </summary>
		public static void Quit() { EngineHost.QuitRequested = true; Debug.Log("Application.Quit"); }
		/// <summary>
		/// Only logs the URL; Unity opens it with the device's browser or handler.
		/// </summary>
		public static void OpenURL(string url) => Debug.Log("Application.OpenURL " + url);
	}

	public static class Screen
	{
		/// <summary>
		/// Fixed at 960 by 640 unless the host sets it, unlike Unity, where the size comes from the
		/// display and the properties are read-only.
		/// </summary>
		public static int width { get; set; } = 960;
		public static int height { get; set; } = 640;
	}

	public static class Debug
	{
		public static void Log(object message) => EngineHost.LogHandler(LogType.Log, message?.ToString() ?? "Null");
		public static void LogError(object message) => EngineHost.LogHandler(LogType.Error, message?.ToString() ?? "Null");
		public static void LogException(Exception ex) => EngineHost.LogHandler(LogType.Exception, ex.ToString());
	}
}

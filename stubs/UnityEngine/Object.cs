// Stand-in for the Unity engine: objects, game objects, components, transforms and script behaviours.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public enum HideFlags { None = 0, HideInHierarchy = 1 }
	public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

	public class Object
	{
		static int _nextId = 1;
		internal bool _destroyed;
		internal int _id = _nextId++;
		internal static int NewId() => _nextId++;
		string _name = "";

		public virtual string name { get => _name; set => _name = value; }
		public HideFlags hideFlags { get; set; }
		public int GetInstanceID() => _id;
		public override string ToString() => name + " (" + GetType().Name + ")";
		public override bool Equals(object o) => ReferenceEquals(this, o) || (o is Object x && x == this);
		public override int GetHashCode() => _id;

		static bool IsNull(Object o) => o is null || o._destroyed;
		public static bool operator ==(Object a, Object b)
		{
			bool an = IsNull(a), bn = IsNull(b);
			return an || bn ? an && bn : ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) => !(a == b);
		public static implicit operator bool(Object o) => !IsNull(o);

		public static void Destroy(Object obj) => Destroy(obj, 0f);
		public static void Destroy(Object obj, float t)
		{
			if (IsNull(obj)) return;
			Runtime.ScheduleDestroy(obj, t);
		}
		public static void DestroyObject(Object obj) => Destroy(obj, 0f);
		public static void DestroyImmediate(Object obj) { if (!IsNull(obj)) Runtime.DestroyNow(obj); }

		public static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target as GameObject ?? (target as Component)?.gameObject;
			// A non-root object marks its root here, so its whole hierarchy is kept, while Unity
			// warns that DontDestroyOnLoad only works for root GameObjects.
			if (go) go.transform.root.gameObject._dontDestroyOnLoad = true;
		}

		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) => Runtime.Instantiate(original, position, rotation);
		public static T Instantiate<T>(T original) where T : Object => (T)Runtime.Instantiate(original, null, null);

		public static Object FindObjectOfType(Type type) => FindObjectsOfType(type).FirstOrDefault();
		public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T));
		public static Object[] FindObjectsOfType(Type type)
		{
			if (typeof(GameObject).IsAssignableFrom(type)) return Runtime.Live.Where(g => g.activeInHierarchy).ToArray();
			return Runtime.Live.Where(g => g.activeInHierarchy).SelectMany(g => g._components).Where(c => type.IsInstanceOfType(c) && !c._destroyed).ToArray();
		}

		internal virtual void OnDestroyed() { }
	}

	public class ScriptableObject : Object
	{
	}

	public sealed class GameObject : Object
	{
		internal readonly List<Component> _components = new List<Component>();
		internal bool _activeSelf = true;
		internal bool _dontDestroyOnLoad;
		internal bool _isPrefab;
		readonly Transform _transform;

		public GameObject() : this("New Game Object") { }
		public GameObject(string name, params Type[] components)
		{
			this.name = name;
			_transform = new Transform();
			_transform._gameObject = this;
			_components.Add(_transform);
			Runtime.Register(this);
			foreach (Type t in components) AddComponent(t);
		}

		public Transform transform => _transform;
		public int layer { get; set; }
		public string tag { get; set; } = "Untagged";

		public bool activeInHierarchy => _activeSelf && !_destroyed && (_transform.parent == null || _transform.parent.gameObject.activeInHierarchy);
		public bool active { get => activeInHierarchy; set => SetActive(value); }
		public void SetActive(bool value)
		{
			if (_activeSelf == value) return;
			var before = Subtree().Select(g => (g, g.activeInHierarchy)).ToList();
			_activeSelf = value;
			foreach (var (g, was) in before)
				if (g.activeInHierarchy != was) Runtime.ActiveChanged(g, !was);
		}
		public void SetActiveRecursively(bool state)
		{
			foreach (GameObject g in Subtree().ToList()) g.SetActive(state);
		}
		internal IEnumerable<GameObject> Subtree()
		{
			yield return this;
			foreach (Transform c in _transform._children.ToList())
				foreach (GameObject g in c.gameObject.Subtree()) yield return g;
		}

		public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
		public Component AddComponent(Type type)
		{
			if (type == typeof(Transform)) return _transform;
			Component c = (Component)Activator.CreateInstance(type, true);
			c._gameObject = this;
			_components.Add(c);
			Runtime.ComponentAdded(c);
			return c;
		}

		public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
		public Component GetComponent(Type type) => _components.FirstOrDefault(c => type.IsInstanceOfType(c) && !c._destroyed);
		public T[] GetComponents<T>() => _components.Where(c => c is T && !c._destroyed).Cast<T>().ToArray();
		public T GetComponentInChildren<T>() => GetComponentsInChildren<T>().FirstOrDefault();
		public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
		public T[] GetComponentsInChildren<T>(bool includeInactive) =>
			Subtree().Where(g => includeInactive || g.activeInHierarchy).SelectMany(g => g.GetComponents<T>()).ToArray();
		public T GetComponentInParent<T>()
		{
			for (Transform t = _transform; t != null; t = t.parent)
			{
				// Inactive ancestors are searched as well here, while Unity's GetComponentInParent
				// without includeInactive returns only components on active GameObjects.
				T c = t.gameObject.GetComponent<T>();
				if (c != null && !(c is Object o && !o)) return c;
			}
			return default;
		}

		public void SendMessage(string methodName, object value) => SendMessage(methodName, value, SendMessageOptions.RequireReceiver);
		public void SendMessage(string methodName, object value, SendMessageOptions options)
		{
			bool found = false;
			foreach (Component c in _components.ToList())
				if (c is MonoBehaviour mb && !mb._destroyed)
					found |= Runtime.Call(mb, methodName, value, true);
			if (!found && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}
		public void SendMessageUpwards(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
		{
			bool found = false;
			for (Transform t = _transform; t != null; t = t.parent)
				foreach (Component c in t.gameObject._components.ToList())
					if (c is MonoBehaviour mb && !mb._destroyed)
						found |= Runtime.Call(mb, methodName, value, true);
			if (!found && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}

		public static GameObject Find(string name)
		{
			if (name.Contains('/'))
			{
				string[] parts = name.Trim('/').Split('/');
				foreach (GameObject root in Runtime.Live.Where(g => g.transform.parent == null && g.name == parts[0] && g.activeInHierarchy))
				{
					Transform t = parts.Length == 1 ? root.transform : root.transform.Find(string.Join("/", parts.Skip(1)));
					if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
				}
				return null;
			}
			return Runtime.Live.FirstOrDefault(g => g.name == name && g.activeInHierarchy);
		}
		public static GameObject FindWithTag(string tag) => FindGameObjectWithTag(tag);
		/// <summary>
		/// A tag that is not defined just gives null here, unlike Unity, which throws a
		/// UnityException for a tag missing from the tag manager.
		/// </summary>
		public static GameObject FindGameObjectWithTag(string tag) => Runtime.Live.FirstOrDefault(g => g.tag == tag && g.activeInHierarchy);

		public Animation animation => GetComponent<Animation>();
	}

	public class Component : Object
	{
		internal GameObject _gameObject;
		public GameObject gameObject => _gameObject;
		public Transform transform => _gameObject?.transform;
		public override string name { get => _gameObject != null ? _gameObject.name : base.name; set { if (_gameObject != null) _gameObject.name = value; else base.name = value; } }

		public T GetComponent<T>() => _gameObject.GetComponent<T>();
		public T GetComponentInChildren<T>() => _gameObject.GetComponentInChildren<T>();
		public T[] GetComponentsInChildren<T>() => _gameObject.GetComponentsInChildren<T>();
		public T GetComponentInParent<T>() => _gameObject.GetComponentInParent<T>();

		public void SendMessage(string methodName, object value, SendMessageOptions options) => _gameObject.SendMessage(methodName, value, options);
		public void SendMessageUpwards(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) => _gameObject.SendMessageUpwards(methodName, value, options);

		public Animation animation => GetComponent<Animation>();
		public AudioSource audio => GetComponent<AudioSource>();
		public Camera camera => GetComponent<Camera>();
		public Rigidbody rigidbody => GetComponent<Rigidbody>();
		public Collider collider => GetComponent<Collider>();
		public GUITexture guiTexture => GetComponent<GUITexture>();
	}

	public class Behaviour : Component
	{
		internal bool _enabled = true;
		public bool enabled
		{
			get => _enabled;
			set
			{
				if (_enabled == value) return;
				_enabled = value;
				if (this is MonoBehaviour mb && _gameObject != null && _gameObject.activeInHierarchy && mb._awoken)
					Runtime.Call(mb, value ? "OnEnable" : "OnDisable", null, false);
			}
		}
	}

	public class MonoBehaviour : Behaviour
	{
		internal bool _awoken, _started;
		public bool useGUILayout { get; set; } = true;

		public Coroutine StartCoroutine(IEnumerator routine) => Runtime.StartCoroutine(this, routine);
		public Coroutine StartCoroutine(string methodName, object value)
		{
			MethodInfo m = Runtime.FindMethod(GetType(), methodName, value != null ? 1 : 0) ?? Runtime.FindMethod(GetType(), methodName, 1);
			if (m == null) { Debug.LogError("Coroutine '" + methodName + "' couldn't be started!"); return null; }
			object r = m.Invoke(this, m.GetParameters().Length == 1 ? new[] { value } : null);
			return r is IEnumerator e ? Runtime.StartCoroutine(this, e) : null;
		}

		public void Invoke(string methodName, float time) => Runtime.AddInvoke(this, methodName, time, -1);
		public void CancelInvoke(string methodName) => Runtime.CancelInvoke(this, methodName);
	}

	public class Transform : Component, IEnumerable
	{
		internal Transform _parent;
		internal readonly List<Transform> _children = new List<Transform>();
		Vector3 _localPosition = Vector3.zero;
		Quaternion _localRotation = Quaternion.identity;
		Vector3 _localScale = Vector3.one;

		public Vector3 localPosition { get => _localPosition; set => _localPosition = value; }
		public Quaternion localRotation { get => _localRotation; set => _localRotation = value; }
		public Vector3 localScale { get => _localScale; set => _localScale = value; }

		public Matrix4x4 localToWorldMatrix
		{
			get
			{
				Matrix4x4 m = Matrix4x4.TRS(_localPosition, _localRotation, _localScale);
				return _parent == null ? m : _parent.localToWorldMatrix * m;
			}
		}
		public Matrix4x4 worldToLocalMatrix => localToWorldMatrix.inverse;

		public Vector3 position
		{
			get => _parent == null ? _localPosition : _parent.TransformPoint(_localPosition);
			set => _localPosition = _parent == null ? value : _parent.InverseTransformPoint(value);
		}
		public Quaternion rotation
		{
			get => _parent == null ? _localRotation : _parent.rotation * _localRotation;
			set => _localRotation = _parent == null ? value : Quaternion.Inverse(_parent.rotation) * value;
		}
		public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
		public Vector3 lossyScale => _parent == null ? _localScale : Vector3.Scale(_parent.lossyScale, _localScale);

		public Vector3 forward { get => rotation * Vector3.forward; set => rotation = Quaternion.LookRotation(value); }
		public Vector3 right => rotation * Vector3.right;
		public Vector3 up => rotation * Vector3.up;

		public Vector3 TransformPoint(Vector3 p) => localToWorldMatrix.MultiplyPoint3x4(p);
		public Vector3 InverseTransformPoint(Vector3 p) => worldToLocalMatrix.MultiplyPoint3x4(p);

		public Transform parent { get => _parent; set => SetParent(value, true); }
		public void SetParent(Transform p, bool worldPositionStays)
		{
			Vector3 wp = position; Quaternion wr = rotation;
			_parent?._children.Remove(this);
			_parent = p;
			p?._children.Add(this);
			// Only world position and rotation are restored here, while Unity's SetParent with
			// worldPositionStays also adjusts localScale to keep the world scale.
			if (worldPositionStays) { position = wp; rotation = wr; }
		}
		public Transform root { get { Transform t = this; while (t._parent != null) t = t._parent; return t; } }
		public int GetChildCount() => _children.Count;
		public Transform GetChild(int i) => _children[i];
		public Transform Find(string name)
		{
			Transform cur = this;
			foreach (string part in name.Split('/'))
			{
				cur = cur._children.FirstOrDefault(c => c.gameObject.name == part);
				if (cur == null) return null;
			}
			return cur;
		}
		public IEnumerator GetEnumerator() => _children.ToList().GetEnumerator();
	}

	[AttributeUsage(AttributeTargets.Class)] public sealed class AddComponentMenu : Attribute { public AddComponentMenu(string menuName) { } }
	[AttributeUsage(AttributeTargets.Method)] public sealed class ContextMenu : Attribute { public ContextMenu(string name) { } }
	[AttributeUsage(AttributeTargets.Class)] public sealed class ExecuteInEditMode : Attribute { }
	[AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }

	public class YieldInstruction { }
	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float _seconds;
		public WaitForSeconds(float seconds) { _seconds = seconds; }
	}
	public sealed class WaitForEndOfFrame : YieldInstruction { }
	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour Owner;
		internal readonly Stack<IEnumerator> Stack = new Stack<IEnumerator>();
		internal object Waiting;
		internal float WakeTime;
		internal int WakeFrame;
		internal bool Done;
	}
	public class AsyncOperation : YieldInstruction
	{
		/// <summary>
		/// isDone is true from construction on, while a Unity AsyncOperation reports false until
		/// its operation completes.
		/// </summary>
		internal bool _done = true;
		public bool isDone => _done;
	}
}

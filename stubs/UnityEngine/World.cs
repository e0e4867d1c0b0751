// Stand-in for the Unity engine: the 3D world held as plain state. Animation plays clips by time and calls their
// events' methods by name; Rigidbody velocity is integrated each frame; colliders are their bounds, which Physics
// queries and which send OnTriggerEnter/OnCollisionEnter when they begin to overlap. Nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	static class World
	{
		static readonly List<Animation> _animations = new List<Animation>();
		static readonly List<Rigidbody> _bodies = new List<Rigidbody>();
		static readonly List<Collider> _colliders = new List<Collider>();
		static readonly HashSet<(int, int)> _touching = new HashSet<(int, int)>();

		[ModuleInitializer]
		internal static void Init() => EngineHost.OnFixedStep += Step;

		internal static void Add(Animation a) => _animations.Add(a);
		internal static void Add(Rigidbody r) => _bodies.Add(r);
		internal static void Add(Collider c) => _colliders.Add(c);

		static bool Live(Component c) => !c._destroyed && c._gameObject != null && !c._gameObject._isPrefab;
		static bool Active(Component c) => Live(c) && c._gameObject.activeInHierarchy;

		internal static IEnumerable<Collider> ActiveColliders(int layerMask)
		{
			_colliders.RemoveAll(c => c._destroyed);
			return _colliders.Where(c => Active(c) && c.enabled && (layerMask & (1 << c.gameObject.layer)) != 0).ToList();
		}

		static void Step()
		{
			float dt = Time.deltaTime;
			_bodies.RemoveAll(b => b._destroyed);
			// Velocity moves each body with no gravity or drag, unlike Unity, where a Rigidbody
			// falls under gravity by default.
			foreach (Rigidbody b in _bodies.Where(b => Active(b) && !b.isKinematic).ToList())
			{
				b.transform.position += b.velocity * dt;
				if (b.angularVelocity != Vector3.zero)
					b.transform.rotation = Quaternion.Euler(b.angularVelocity * (Mathf.Rad2Deg * dt)) * b.transform.rotation;
			}
			Contacts();
			_animations.RemoveAll(a => a._destroyed);
			foreach (Animation a in _animations.Where(Live).ToList()) a.Tick(dt);
		}

		static void Contacts()
		{
			var cols = ActiveColliders(-1).Select(c => (c, body: c.attachedRigidbody, box: c.bounds)).ToList();
			var now = new HashSet<(int, int)>();
			for (int i = 0; i < cols.Count; i++)
				for (int j = i + 1; j < cols.Count; j++)
				{
					var (a, ab, abox) = cols[i];
					var (b, bb, bbox) = cols[j];
					if (ab == null && bb == null || ab == bb || Physics.GetIgnoreLayerCollision(a.gameObject.layer, b.gameObject.layer)
						|| !abox.Intersects(bbox)) continue;
					var key = a.GetInstanceID() < b.GetInstanceID() ? (a.GetInstanceID(), b.GetInstanceID()) : (b.GetInstanceID(), a.GetInstanceID());
					now.Add(key);
					// Only the enter message is sent when a pair begins to overlap; Unity also
					// sends Stay and Exit messages, and this stub never does.
					if (_touching.Contains(key)) continue;
					if (a.isTrigger || b.isTrigger) { Send(a, "OnTriggerEnter", b); Send(b, "OnTriggerEnter", a); }
					else { Send(a, "OnCollisionEnter", new Collision(b)); Send(b, "OnCollisionEnter", new Collision(a)); }
				}
			_touching.Clear();
			_touching.UnionWith(now);
		}

		static void Send(Collider to, string message, object arg)
		{
			if (!Active(to)) return;
			to.gameObject.SendMessage(message, arg, SendMessageOptions.DontRequireReceiver);
			Rigidbody body = to.attachedRigidbody;
			if (body != null && body.gameObject != to.gameObject) body.gameObject.SendMessage(message, arg, SendMessageOptions.DontRequireReceiver);
		}

		// Calls an animation event's method on the scripts of the object, with the parameter its signature asks for.
		internal static void Fire(GameObject go, AnimationEvent e)
		{
			bool found = false;
			foreach (MonoBehaviour mb in go._components.OfType<MonoBehaviour>().ToList())
			{
				if (mb._destroyed) continue;
				MethodInfo m = Runtime.FindMethod(mb.GetType(), e.functionName, 1) ?? Runtime.FindMethod(mb.GetType(), e.functionName, 0);
				if (m == null) continue;
				found = true;
				Type t = m.GetParameters().Length == 1 ? m.GetParameters()[0].ParameterType : null;
				object arg = t == null ? null : t == typeof(string) ? e.stringParameter ?? "" : t == typeof(float) ? e.floatParameter
					: t == typeof(int) ? e.intParameter : t == typeof(bool) ? e.intParameter != 0 : t == typeof(AnimationEvent) ? e : (object)e.objectReferenceParameter;
				Runtime.Call(mb, e.functionName, arg, true);
			}
			if (!found) Debug.LogError("AnimationEvent '" + e.functionName + "' on " + go.name + " has no receiver!");
		}
	}

	public enum WrapMode { Default = 0, Loop = 2, PingPong = 4, ClampForever = 8 }

	public class AnimationEvent
	{
		public float time;
		public string functionName = "";
		public string stringParameter = "";
		public float floatParameter;
		public int intParameter;
		public Object objectReferenceParameter;
	}

	public class AnimationClip : Object
	{
		public float length = 1f;
		public WrapMode wrapMode;
		public AnimationEvent[] events = new AnimationEvent[0];
	}

	public class AnimationState
	{
		internal int _nextEvent;
		internal AnimationEvent[] _events = new AnimationEvent[0];
		public string name;
		public AnimationClip clip;
		public bool enabled;
		public float time;
		public float speed = 1f;
		public WrapMode wrapMode;
		public float length => clip.length;
	}

	public partial class Animation
	{
		public AnimationClip clip;
		public AnimationClip[] clips = new AnimationClip[0];
		public bool playAutomatically = true;
		public WrapMode wrapMode;
		Dictionary<string, AnimationState> _states;
		bool _wasActive;

		public Animation() => World.Add(this);

		Dictionary<string, AnimationState> States
		{
			get
			{
				if (_states != null) return _states;
				_states = new Dictionary<string, AnimationState>();
				foreach (AnimationClip c in clips.Append(clip).Where(c => c != null))
					if (!_states.ContainsKey(c.name)) _states[c.name] = new AnimationState { name = c.name, clip = c, wrapMode = c.wrapMode == WrapMode.Default ? wrapMode : c.wrapMode };
				return _states;
			}
		}

		public AnimationState this[string name] => States.TryGetValue(name, out AnimationState s) ? s : null;
		public bool isPlaying => States.Values.Any(s => s.enabled);

		public bool Play() => clip != null && Play(clip.name);
		public bool Play(string name)
		{
			AnimationState s = this[name];
			if (s == null || !enabled || !gameObject.activeInHierarchy) return false;
			Stop();
			s.enabled = true;
			s.time = 0f;
			s._nextEvent = 0;
			s._events = s.clip.events.OrderBy(e => e.time).ToArray();
			return true;
		}
		public void Stop() { foreach (AnimationState s in States.Values) s.enabled = false; }

		internal void Tick(float dt)
		{
			bool active = enabled && gameObject.activeInHierarchy;
			if (active && !_wasActive && playAutomatically) Play();
			else if (!active && _wasActive) Stop();
			_wasActive = active;
			if (!active) return;
			foreach (AnimationState s in States.Values.Where(s => s.enabled).ToList())
			{
				float t = s.time + dt * s.speed;
				while (s.enabled && s._nextEvent < s._events.Length && s._events[s._nextEvent].time <= t)
					World.Fire(gameObject, s._events[s._nextEvent++]);
				if (!s.enabled || t < s.length) { s.time = t; continue; }
				// PingPong wraps back to the start just as Loop does here, whereas Unity plays the
				// clip backwards on every second pass.
				if (s.wrapMode == WrapMode.Loop || s.wrapMode == WrapMode.PingPong) { s.time = s.length > 0 ? t % s.length : 0; s._nextEvent = 0; }
				else if (s.wrapMode == WrapMode.ClampForever) s.time = s.length;
				else { s.enabled = false; s.time = 0; }
			}
		}
	}

	public enum ForceMode { Force = 0, Acceleration = 5, Impulse = 1, VelocityChange = 2 }

	public partial class Rigidbody
	{
		public Vector3 velocity;
		public Vector3 angularVelocity;
		public float mass = 1f;
		public bool isKinematic;

		public Rigidbody() => World.Add(this);

		public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
		{
			float dt = Time.deltaTime;
			// The velocity changes at once here, whereas Unity applies added forces during the
			// next physics step.
			velocity += mode == ForceMode.VelocityChange ? force : mode == ForceMode.Impulse ? force / mass
				: mode == ForceMode.Acceleration ? force * dt : force * (dt / mass);
		}
		public void AddRelativeForce(Vector3 force, ForceMode mode = ForceMode.Force) => AddForce(transform.rotation * force, mode);
	}

	public partial class Collider
	{
		public bool enabled = true;
		public bool isTrigger;

		public Collider() => World.Add(this);

		/// <summary>
		/// A plain Collider is a zero-size box at its position, unlike Unity, whose bounds cover
		/// the collider's real shape; only BoxCollider has a size here.
		/// </summary>
		public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);
		public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();
		public Vector3 ClosestPointOnBounds(Vector3 position) => bounds.ClosestPoint(position);
	}

	public class BoxCollider : Collider
	{
		public Vector3 center;
		public Vector3 size = Vector3.one;

		public override Bounds bounds
		{
			get
			{
				Vector3 s = Vector3.Scale(size, transform.lossyScale) * 0.5f;
				Vector3 r = transform.right * s.x, u = transform.up * s.y, f = transform.forward * s.z;
				Vector3 e = new Vector3(Mathf.Abs(r.x) + Mathf.Abs(u.x) + Mathf.Abs(f.x), Mathf.Abs(r.y) + Mathf.Abs(u.y) + Mathf.Abs(f.y),
					Mathf.Abs(r.z) + Mathf.Abs(u.z) + Mathf.Abs(f.z));
				return new Bounds(transform.TransformPoint(center), e * 2f);
			}
		}
	}

	public class Collision
	{
		public readonly Collider collider;
		public Collision(Collider other) { collider = other; }
	}

	public struct RaycastHit
	{
		public Vector3 point;
		public float distance;
		public Collider collider;
	}

	public struct LayerMask
	{
		static readonly string[] _names = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "", "", "", "Bullets", "Chests" };
		public int value;
		public static implicit operator LayerMask(int v) => new LayerMask { value = v };
		public static int NameToLayer(string name) => Array.IndexOf(_names, name) is int i && i >= 0 && name != "" ? i : -1;
	}

	public static class Physics
	{
		public const int DefaultRaycastLayers = ~4;
		public const int AllLayers = -1;
		static readonly bool[,] _ignore = new bool[32, 32];

		public static bool GetIgnoreLayerCollision(int layer1, int layer2) =>
			layer1 >= 0 && layer1 < 32 && layer2 >= 0 && layer2 < 32 && _ignore[layer1, layer2];

		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
		{
			hitInfo = new RaycastHit { distance = float.MaxValue };
			Ray ray = new Ray(origin, direction);
			foreach (Collider c in World.ActiveColliders(layerMask))
				if (c.bounds.IntersectRay(ray, out float d) && d <= distance && d < hitInfo.distance)
					hitInfo = new RaycastHit { point = ray.GetPoint(d), distance = d, collider = c };
			return hitInfo.collider != null;
		}
		public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers) =>
			World.ActiveColliders(layerMask).Where(c => c.bounds.SqrDistance(position) <= radius * radius).ToArray();
		public static bool CheckSphere(Vector3 position, float radius, int layerMask = DefaultRaycastLayers) =>
			OverlapSphere(position, radius, layerMask).Length > 0;
	}

	public partial class Renderer
	{
		public bool enabled = true;
	}

	public class SkinnedMeshRenderer : Renderer
	{
		public Transform[] bones = new Transform[0];
	}

	public class TrailRenderer : Renderer
	{
		public float time = 1f;
	}

	public enum ParticleRenderMode { Billboard = 0, SortedBillboard = 2, HorizontalBillboard = 4, VerticalBillboard = 5 }

	// Particles are not simulated: an emitter holds whether it emits and has no live particles.
	public partial class ParticleEmitter
	{
		public bool emit = true;
		public int particleCount => 0;
	}

	public class TextMesh : Component
	{
		public string text = "";
	}

	// Android's Java bridge: calls are logged and answered by the stand-in of that Java class (Java[className]: method, args
	// -> answer), if there is one, else with the default value.
	public class AndroidJavaClass : IDisposable
	{
		public static readonly Dictionary<string, Func<string, object[], object>> Java = new Dictionary<string, Func<string, object[], object>>();
		readonly string _className;
		public AndroidJavaClass(string className) { _className = className; }
		public void CallStatic(string methodName, params object[] args) => CallStatic<object>(methodName, args);
		public T CallStatic<T>(string methodName, params object[] args)
		{
			Debug.Log("AndroidJavaClass " + _className + "." + methodName);
			return Java.TryGetValue(_className, out var call) ? (T)call(methodName, args) : default;
		}
		/// <summary>
		/// Releases nothing, unlike Unity, where disposing frees the Java-side reference.
		/// </summary>
		public void Dispose() { }
	}
}

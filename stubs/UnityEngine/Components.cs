// Stand-in for the Unity engine: components that only hold state here (nothing is drawn or heard).
// Animation, Rigidbody, Collider, Renderer and ParticleEmitter are declared partial so that the 3D
// stand-ins (World.cs) can give them their members.
using System;
using System.Linq;

namespace UnityEngine
{
	public partial class Animation : Behaviour { }
	public partial class Rigidbody : Component { }
	public partial class Collider : Component { }
	public partial class Renderer : Component { }
	public partial class ParticleEmitter : Component { }

	public class AudioClip : Object
	{
		public float length { get; set; } = 1f;
	}

	public class AudioListener : Behaviour
	{
		public static float volume { get; set; } = 1f;
	}

	public class AudioSource : Behaviour
	{
		public AudioClip clip;
		public float volume = 1f;
		public float pitch = 1f;
		public bool loop;
		public bool mute;
		public bool playOnAwake = true;
		float _playStart = -1f;
		public AudioClip lastOneShot { get; private set; }

		public bool isPlaying => _playStart >= 0 && clip != null && (loop || Time.time - _playStart < clip.length);
		public void Play() { _playStart = Time.time; }
		public void Play(ulong delay) => Play();
		public void Stop() { _playStart = -1f; }
		public void Pause() { _playStart = -1f; }
		public void PlayOneShot(AudioClip c) { lastOneShot = c; }
		public void PlayOneShot(AudioClip c, float volumeScale) { lastOneShot = c; }
	}

	public class Camera : Behaviour
	{
		public float fieldOfView = 60f;
		public float nearClipPlane = 0.3f;
		public float farClipPlane = 1000f;
		public float orthographicSize = 5f;
		public bool orthographic;
		public float depth;
		public int cullingMask = -1;
		public Color backgroundColor = Color.black;
		public Rect rect = new Rect(0, 0, 1, 1);

		public static Camera main => Runtime.Live.Where(g => g.activeInHierarchy && g.tag == "MainCamera")
			.Select(g => g.GetComponent<Camera>()).FirstOrDefault(c => c != null && c.enabled);
		public static Camera[] allCameras => Object.FindObjectsOfType<Camera>();

		public Vector3 ScreenToViewportPoint(Vector3 p) => new Vector3(p.x / Screen.width, p.y / Screen.height, p.z);
		public Vector3 ViewportToScreenPoint(Vector3 p) => new Vector3(p.x * Screen.width, p.y * Screen.height, p.z);

		// A pinhole projection through the camera's transform (screen origin bottom-left, as in Unity).
		public Vector3 WorldToScreenPoint(Vector3 w)
		{
			Vector3 l = transform.InverseTransformPoint(w);
			float f = Screen.height * 0.5f / Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
			if (Mathf.Abs(l.z) < 1e-5f) l.z = 1e-5f;
			return new Vector3(Screen.width * 0.5f + l.x * f / l.z, Screen.height * 0.5f + l.y * f / l.z, l.z);
		}
		public Vector3 WorldToViewportPoint(Vector3 w) => ScreenToViewportPoint(WorldToScreenPoint(w));
		public Ray ScreenPointToRay(Vector3 p)
		{
			float f = Screen.height * 0.5f / Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
			Vector3 dir = new Vector3(p.x - Screen.width * 0.5f, p.y - Screen.height * 0.5f, f);
			return new Ray(transform.position, transform.TransformDirection(dir));
		}
		public Vector3 ScreenToWorldPoint(Vector3 p) => ScreenPointToRay(p).GetPoint(p.z);
	}

	public class GUIElement : Behaviour
	{
		// Whether the screen position hits this element (pixel rectangle as GUITexture/GUIText place it).
		public bool HitTest(Vector3 screenPosition) => GetScreenRect().Contains(screenPosition);
		public bool HitTest(Vector3 screenPosition, Camera camera) => HitTest(screenPosition);
		public virtual Rect GetScreenRect() => new Rect(0, 0, 0, 0);
		public Rect GetScreenRect(Camera camera) => GetScreenRect();
		protected Rect PlacedRect(Rect inset)
		{
			Vector3 p = transform.position;
			Vector3 s = transform.lossyScale;
			return new Rect(p.x * Screen.width + inset.x, p.y * Screen.height + inset.y,
				s.x * Screen.width + inset.width, s.y * Screen.height + inset.height);
		}
	}

	public class GUITexture : GUIElement
	{
		public Texture texture;
		public Color color = new Color(0.5f, 0.5f, 0.5f, 0.5f);
		public Rect pixelInset;
		public override Rect GetScreenRect() => PlacedRect(pixelInset);
	}

	public class GUIText : GUIElement
	{
		public string text = "";
		public Color color = Color.white;
		public Font font;
		public int fontSize;
		public FontStyle fontStyle;
		public TextAnchor anchor;
		public TextAlignment alignment;
		public Vector2 pixelOffset;
		public float lineSpacing = 1f;
		public Material material;
		public override Rect GetScreenRect()
		{
			Vector3 p = transform.position;
			float w = (text ?? "").Length * Math.Max(fontSize, 12) * 0.6f, h = Math.Max(fontSize, 12) * 1.2f;
			return new Rect(p.x * Screen.width + pixelOffset.x, p.y * Screen.height + pixelOffset.y - h, w, h);
		}
	}

	public enum TextAlignment { Left, Center, Right }

	public class Material : Object
	{
		public Color color = Color.white;
		public Texture mainTexture;
		public Material() { }
		public Material(Material source) { color = source.color; mainTexture = source.mainTexture; }
	}
}

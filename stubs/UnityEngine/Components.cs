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

	public class AudioSource : Behaviour
	{
		public AudioClip clip;
		public float volume = 1f;
		public bool loop;
		float _playStart = -1f;
		public AudioClip lastOneShot { get; private set; }

		public bool isPlaying => _playStart >= 0 && clip != null && (loop || Time.time - _playStart < clip.length);
		public void Play() { _playStart = Time.time; }
		public void Stop() { _playStart = -1f; }
		public void PlayOneShot(AudioClip c) { lastOneShot = c; }
	}

	public class Camera : Behaviour
	{
		public float fieldOfView = 60f;

		public static Camera main => Runtime.Live.Where(g => g.activeInHierarchy && g.tag == "MainCamera")
			.Select(g => g.GetComponent<Camera>()).FirstOrDefault(c => c != null && c.enabled);

		public Vector3 ScreenToViewportPoint(Vector3 p) => new Vector3(p.x / Screen.width, p.y / Screen.height, p.z);
	}

	public class GUIElement : Behaviour
	{
		// Whether the screen position hits this element (pixel rectangle as GUITexture/GUIText place it).
		public bool HitTest(Vector3 screenPosition) => GetScreenRect().Contains(screenPosition);
		public virtual Rect GetScreenRect() => new Rect(0, 0, 0, 0);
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
		public int fontSize;
		public Vector2 pixelOffset;
		public override Rect GetScreenRect()
		{
			Vector3 p = transform.position;
			float w = (text ?? "").Length * Math.Max(fontSize, 12) * 0.6f, h = Math.Max(fontSize, 12) * 1.2f;
			return new Rect(p.x * Screen.width + pixelOffset.x, p.y * Screen.height + pixelOffset.y - h, w, h);
		}
	}
}

// Stand-in for the Unity engine: the immediate-mode GUI (OnGUI runs once per input event and once for Repaint;
// buttons hit-test through GUI.matrix and the group offsets; what a Repaint draws is recorded for the host),
// Event, and Input set by the host one frame at a time.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public enum EventType { MouseDown = 0, MouseUp = 1, MouseDrag = 3, KeyDown = 4, KeyUp = 5, Repaint = 7, Layout = 8, Used = 12 }
	public enum TextAnchor { UpperLeft, MiddleLeft = 3, MiddleCenter, MiddleRight, LowerLeft }
	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

	public enum KeyCode
	{
		Escape = 27
	}

	public class Event
	{
		internal Vector2 _screen;
		public EventType type { get; set; }
		public EventType rawType { get; internal set; }
		public int button { get; set; }
		public KeyCode keyCode { get; set; }
		public char character { get; set; }
		public Vector2 delta { get; set; }
		// In GUI coordinates: through the inverse of GUI.matrix and relative to the current group.
		public Vector2 mousePosition { get => GUIUtility.ScreenToGUIPoint(_screen); set => _screen = GUIUtility.GUIToScreenPoint(value); }
		public void Use() { type = EventType.Used; }
		public static Event current { get; set; } = new Event { type = EventType.Layout };
	}

	public struct Touch
	{
		public int fingerId { get; set; }
		public Vector2 position { get; set; }
		public Vector2 deltaPosition { get; set; }
		public float deltaTime { get; set; }
		public int tapCount { get; set; }
		public TouchPhase phase { get; set; }
	}

	public static class Input
	{
		sealed class InputFrame
		{
			public readonly List<Event> Events = new List<Event>();
			public KeyCode? Key;
			public Vector2? Mouse;
			public bool Down, Up;
		}

		static readonly Queue<InputFrame> _queue = new Queue<InputFrame>();
		static InputFrame _cur;
		static bool _mouseHeld;
		static Vector2 _mouse = new Vector2(-1, -1);

		internal static IEnumerable<Event> FrameEvents => _cur?.Events ?? Enumerable.Empty<Event>();

		internal static void BeginFrame()
		{
			_cur = _queue.Count > 0 ? _queue.Dequeue() : null;
			if (_cur == null) return;
			if (_cur.Mouse.HasValue) _mouse = _cur.Mouse.Value;
			if (_cur.Down) _mouseHeld = true;
		}
		internal static void EndFrame()
		{
			if (_cur == null) return;
			if (_cur.Up) _mouseHeld = false;
			_cur = null;
		}
		internal static void ResetAll() { _queue.Clear(); _cur = null; _mouseHeld = false; }

		// Host side: a press at a screen point (top-left origin, pixels) over FRAMES frames: down, held, then up.
		internal static void QueueClick(Vector2 screen, int frames)
		{
			var down = new InputFrame { Mouse = screen, Down = true };
			down.Events.Add(new Event { type = EventType.MouseDown, rawType = EventType.MouseDown, _screen = screen });
			var up = new InputFrame { Mouse = screen, Up = true };
			up.Events.Add(new Event { type = EventType.MouseUp, rawType = EventType.MouseUp, _screen = screen });
			_queue.Enqueue(down);
			for (int i = 2; i < frames; i++) _queue.Enqueue(new InputFrame());
			_queue.Enqueue(up);
		}
		// Typed text: one KeyDown event a character, in one frame, as a keyboard delivers them.
		internal static void QueueText(string text)
		{
			var f = new InputFrame();
			f.Events.AddRange(text.Select(c => new Event { type = EventType.KeyDown, rawType = EventType.KeyDown, character = c, _screen = _mouse }));
			_queue.Enqueue(f);
		}
		internal static void QueueKey(KeyCode key)
		{
			var f = new InputFrame { Key = key };
			f.Events.Add(new Event { type = EventType.KeyDown, rawType = EventType.KeyDown, keyCode = key, _screen = _mouse });
			f.Events.Add(new Event { type = EventType.KeyUp, rawType = EventType.KeyUp, keyCode = key, _screen = _mouse });
			_queue.Enqueue(f);
		}

		public static bool GetKeyDown(KeyCode key) => _cur?.Key == key;
		/// <summary>
		/// Names that are not KeyCode members give false here, while Unity throws an
		/// ArgumentException for an unknown key name; this enum holds only Escape.
		/// </summary>
		public static bool GetKeyDown(string name) => Enum.TryParse(name, true, out KeyCode k) && GetKeyDown(k);
		/// <summary>
		/// Only button 0 is reported, and only in the frame of a queued press, while Unity also
		/// reports the right and middle buttons.
		/// </summary>
		public static bool GetMouseButtonDown(int button) => button == 0 && _cur != null && _cur.Down;
		public static bool multiTouchEnabled { get; set; } = true;
		/// <summary>
		/// The mouse stands in for one touch while held and in its release frame, while Unity
		/// reports no touches for mouse input on desktop.
		/// </summary>
		public static int touchCount => _mouseHeld || (_cur != null && _cur.Up) ? 1 : 0;
		/// <summary>
		/// The index is ignored and deltaPosition stays zero, while Unity throws for an index
		/// outside touchCount; y is flipped to a bottom-left origin as in Unity's touches.
		/// </summary>
		public static Touch GetTouch(int index) => new Touch
		{
			fingerId = 0,
			position = new Vector2(_mouse.x, Screen.height - _mouse.y),
			tapCount = 1,
			deltaTime = Time.deltaTime,
			phase = _cur != null && _cur.Down ? TouchPhase.Began : _cur != null && _cur.Up ? TouchPhase.Ended : TouchPhase.Stationary
		};
	}

	public static partial class EngineHost
	{
		public static void Click(float screenX, float screenY, int frames = 2) => Input.QueueClick(new Vector2(screenX, screenY), frames);
		public static void Type(string text) => Input.QueueText(text);
		public static void PressKey(KeyCode key) => Input.QueueKey(key);
		// What the last Repaint drew, in screen pixels (top-left origin).
		public static IReadOnlyList<GUI.DrawRecord> LastDraws => GUI._lastDraws;
	}

	public class GUIContent
	{
		public string text = "";
		public Texture image;
		public GUIContent() { }
		public GUIContent(string text) { this.text = text; }
		public GUIContent(Texture image) { this.image = image; }
		public static GUIContent none => new GUIContent("");
	}

	[Serializable]
	public class GUIStyleState
	{
		public Texture2D background;
		public Color textColor = Color.black;
	}

	[Serializable]
	public class GUIStyle
	{
		public string name = "";
		public GUIStyleState normal = new GUIStyleState(), active = new GUIStyleState();
		public RectOffset border = new RectOffset(), padding = new RectOffset();
		public int fontSize;
		public TextAnchor alignment;
		public bool wordWrap;

		public GUIStyle() { }
		public static GUIStyle none => new GUIStyle();
		public float lineHeight => Math.Max(fontSize, 12) * 1.2f;

		// A plain text metric: fixed advance per character.
		public Vector2 CalcSize(GUIContent content)
		{
			string t = content?.text ?? "";
			float size = Math.Max(fontSize, 12);
			string[] lines = t.Split('\n');
			return new Vector2(lines.Max(l => l.Length) * size * 0.6f + padding.horizontal, lines.Length * lineHeight + padding.vertical);
		}
		/// <summary>
		/// Only the rect and the normal background are recorded; the hover, active, on and focus
		/// flags are ignored, while Unity draws the style state they select.
		/// </summary>
		public void Draw(Rect position, bool isHover, bool isActive, bool on, bool hasKeyboardFocus) => GUI.Record("Style", position, null, normal.background);
		public void Draw(Rect position, string text, bool isHover, bool isActive, bool on, bool hasKeyboardFocus) => GUI.Record("Style", position, text, normal.background);
	}

	[Serializable]
	public class GUISkin : ScriptableObject
	{
		public GUIStyle label = new GUIStyle(), textField = new GUIStyle();
		public GUIStyle[] customStyles = new GUIStyle[0];
	}

	public static class GUIUtility
	{
		public static int keyboardControl { get; set; }
		internal static int _ids;
		public static int GetControlID(FocusType focus) => ++_ids;
		public static Vector2 ScreenToGUIPoint(Vector2 screen) => (Vector2)GUI.matrix.inverse.MultiplyPoint3x4(screen) - GUI.Offset;
		public static Vector2 GUIToScreenPoint(Vector2 gui) => GUI.matrix.MultiplyPoint3x4(gui + GUI.Offset);
	}
	public enum FocusType { Keyboard }

	public static class GUI
	{
		public sealed class DrawRecord
		{
			public string Kind, Text, Texture;
			public Rect ScreenRect;
			public override string ToString() => $"{Kind} {ScreenRect} {Texture} {Text}";
		}

		static readonly GUISkin _defaultSkin = new GUISkin { name = "DefaultSkin" };
		static GUISkin _skin;
		static readonly Stack<(Vector2 offset, Rect clip)> _groups = new Stack<(Vector2, Rect)>();
		static List<DrawRecord> _draws = new List<DrawRecord>();
		internal static List<DrawRecord> _lastDraws = new List<DrawRecord>();
		static Vector2? _downScreen;

		public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;
		/// <summary>
		/// These colors are stored but no draw reads them, while Unity tints the controls drawn
		/// after they are set.
		/// </summary>
		public static Color color { get; set; } = Color.white;
		public static Color backgroundColor { get; set; } = Color.white;
		public static Color contentColor { get; set; } = Color.white;
		public static bool enabled { get; set; } = true;
		public static bool changed { get; set; }
		/// <summary>
		/// Stored only; it does not order the OnGUI calls of behaviours as Unity's depth does.
		/// </summary>
		public static int depth { get; set; }
		public static GUISkin skin { get => _skin ?? _defaultSkin; set => _skin = value; }

		internal static Vector2 Offset => _groups.Count > 0 ? _groups.Peek().offset : Vector2.zero;

		internal static void ResetAll() { _draws = new List<DrawRecord>(); _lastDraws = new List<DrawRecord>(); _downScreen = null; ResetState(); }
		static void ResetState()
		{
			matrix = Matrix4x4.identity; color = backgroundColor = contentColor = Color.white; enabled = true; _skin = null; _groups.Clear(); depth = 0;
		}

		// One OnGUI pass per input event of the frame, then one for Repaint.
		internal static void RunOnGUI(IEnumerable<MonoBehaviour> behaviours)
		{
			var list = behaviours.Where(b => Runtime.FindMethod(b.GetType(), "OnGUI", 0) != null).ToList();
			foreach (Event e in Input.FrameEvents)
			{
				if (e.type == EventType.MouseDown) _downScreen = e._screen;
				Dispatch(list, e);
				if (e.rawType == EventType.MouseUp) _downScreen = null;
			}
			_draws = new List<DrawRecord>();
			Dispatch(list, new Event { type = EventType.Repaint, rawType = EventType.Repaint, _screen = new Vector2(-1, -1) });
			_lastDraws = _draws;
		}

		static void Dispatch(List<MonoBehaviour> list, Event e)
		{
			foreach (MonoBehaviour mb in list)
			{
				if (mb._destroyed || !mb._enabled || !mb.gameObject.activeInHierarchy) continue;
				Event.current = e;
				ResetState();
				GUIUtility._ids = mb.GetInstanceID() << 12; // control ids: the same each pass of one behaviour's OnGUI
				Runtime.Call(mb, "OnGUI", null, false);
			}
			ResetState();
		}

		static Rect ToScreen(Rect r)
		{
			Vector2 o = Offset;
			Vector3 a = matrix.MultiplyPoint3x4(new Vector3(r.x + o.x, r.y + o.y, 0));
			Vector3 b = matrix.MultiplyPoint3x4(new Vector3(r.xMax + o.x, r.yMax + o.y, 0));
			return Rect.MinMaxRect(Math.Min(a.x, b.x), Math.Min(a.y, b.y), Math.Max(a.x, b.x), Math.Max(a.y, b.y));
		}

		// Whether a screen point falls inside the rect of the current group, and inside every enclosing group.
		static bool Hit(Rect r, Vector2 screen)
		{
			Vector2 abs = matrix.inverse.MultiplyPoint3x4(screen);
			foreach (var g in _groups) if (!g.clip.Contains(abs)) return false;
			return r.Contains(abs - Offset);
		}

		static bool Visible(Rect r)
		{
			Rect abs = new Rect(r.x + Offset.x, r.y + Offset.y, r.width, r.height);
			foreach (var g in _groups) if (!g.clip.Overlaps(abs) && r.width > 0 && r.height > 0) return false;
			return true;
		}

		internal static void Record(string kind, Rect r, string text, Texture tex)
		{
			if (Event.current.type != EventType.Repaint || !Visible(r)) return;
			_draws.Add(new DrawRecord { Kind = kind, Text = text, Texture = tex?.name, ScreenRect = ToScreen(r) });
		}

		static bool Clicked(Rect r)
		{
			Event e = Event.current;
			if (!enabled || e.type != EventType.MouseUp || !_downScreen.HasValue) return false;
			if (!Hit(r, e._screen) || !Hit(r, _downScreen.Value)) return false;
			e.Use();
			changed = true;
			return true;
		}

		public static void BeginGroup(Rect position) => BeginGroup(position, GUIContent.none, GUIStyle.none);
		public static void BeginGroup(Rect position, GUIContent content, GUIStyle style)
		{
			if (!string.IsNullOrEmpty(content?.text) || content?.image != null) Record("Group", position, content.text, content.image);
			Vector2 o = Offset;
			_groups.Push((new Vector2(o.x + position.x, o.y + position.y), new Rect(o.x + position.x, o.y + position.y, position.width, position.height)));
		}
		public static void EndGroup() { if (_groups.Count > 0) _groups.Pop(); }

		/// <summary>
		/// The alwaysShow flags are ignored and no scrollbars are recorded, while Unity draws
		/// scrollbars for a scroll view.
		/// </summary>
		public static Vector2 BeginScrollView(Rect position, Vector2 scrollPosition, Rect viewRect, bool alwaysShowHorizontal, bool alwaysShowVertical)
		{
			Event e = Event.current;
			if (e.type == EventType.MouseDrag && Hit(position, e._screen))
			{
				scrollPosition -= e.delta;
				scrollPosition.x = Mathf.Clamp(scrollPosition.x, 0, Math.Max(0, viewRect.width - position.width));
				scrollPosition.y = Mathf.Clamp(scrollPosition.y, 0, Math.Max(0, viewRect.height - position.height));
			}
			Vector2 o = Offset;
			_groups.Push((new Vector2(o.x + position.x - scrollPosition.x + viewRect.x, o.y + position.y - scrollPosition.y + viewRect.y),
				new Rect(o.x + position.x, o.y + position.y, position.width, position.height)));
			return scrollPosition;
		}
		public static void EndScrollView() => EndGroup();

		public static void Label(Rect position, string text) => Label(position, new GUIContent(text), skin.label);
		public static void Label(Rect position, Texture image) => Label(position, new GUIContent(image), skin.label);
		public static void Label(Rect position, string text, GUIStyle style) => Label(position, new GUIContent(text), style);
		public static void Label(Rect position, GUIContent content, GUIStyle style) => Record("Label", position, content?.text, content?.image);

		public static void DrawTexture(Rect position, Texture image) => Record("Texture", position, null, image);

		public static void Box(Rect position, string text, GUIStyle style) => Box(position, new GUIContent(text), style);
		public static void Box(Rect position, Texture image, GUIStyle style) => Box(position, new GUIContent(image), style);
		public static void Box(Rect position, GUIContent content, GUIStyle style) => Record("Box", position, content?.text, content?.image ?? style?.normal.background);

		public static bool Button(Rect position, string text, GUIStyle style) => Button(position, new GUIContent(text), style);
		public static bool Button(Rect position, GUIContent content, GUIStyle style)
		{
			Record("Button", position, content?.text, content?.image ?? style?.normal.background);
			return Clicked(position);
		}

		public static bool Toggle(Rect position, bool value, Texture image, GUIStyle style) => Toggle(position, value, new GUIContent(image), style);
		public static bool Toggle(Rect position, bool value, GUIContent content, GUIStyle style)
		{
			Record("Toggle", position, content?.text, content?.image ?? style?.normal.background);
			return Clicked(position) ? !value : value;
		}

		public static string TextField(Rect position, string text) => TextField(position, text, -1, skin.textField);
		public static string TextField(Rect position, string text, int maxLength, GUIStyle style)
		{
			Record("TextField", position, text, style?.normal.background);
			// A press on the field gives it the keyboard focus; typed characters are added up to maxLength.
			int id = GUIUtility.GetControlID(FocusType.Keyboard);
			Event e = Event.current;
			if (e.type == EventType.MouseDown && Hit(position, e._screen)) GUIUtility.keyboardControl = id;
			else if (e.type == EventType.KeyDown && GUIUtility.keyboardControl == id && e.character >= ' ' && (maxLength < 0 || text.Length < maxLength))
			{
				text += e.character;
				e.Use();
				changed = true;
			}
			return text;
		}

		/// <summary>
		/// The slider and thumb styles are ignored and no thumb is recorded, while Unity draws
		/// both.
		/// </summary>
		public static float VerticalSlider(Rect position, float value, float topValue, float bottomValue, GUIStyle slider, GUIStyle thumb) => Slider(position, value, topValue, bottomValue, true);
		static float Slider(Rect position, float value, float start, float end, bool vertical)
		{
			Record("Slider", position, null, null);
			Event e = Event.current;
			if (enabled && (e.type == EventType.MouseDown || e.type == EventType.MouseDrag) && Hit(position, e._screen))
			{
				Vector2 local = (Vector2)matrix.inverse.MultiplyPoint3x4(e._screen) - Offset;
				float t = vertical ? (local.y - position.y) / position.height : (local.x - position.x) / position.width;
				value = start + (end - start) * Mathf.Clamp01(t);
				e.Use();
				changed = true;
			}
			return value;
		}
	}
}

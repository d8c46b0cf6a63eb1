// Stand-in for Unity's immediate-mode GUI: controls record what they draw and answer the scripted mouse and keys.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace UnityEngine
{
	public class GUI
	{
		public delegate void WindowFunction(int id);

		static List<KeyValuePair<Rect, Vector2>> clips = new List<KeyValuePair<Rect, Vector2>>();
		static List<string> lines;
		static List<Rect> windows = new List<Rect>(), lastWindows = new List<Rect>();
		static List<KeyValuePair<int, KeyValuePair<Rect, WindowFunction>>> pending = new List<KeyValuePair<int, KeyValuePair<Rect, WindowFunction>>>();
		static Dictionary<int, Rect[]> places = new Dictionary<int, Rect[]>();
		static bool inWindow;
		static int windowId, dragged = -1;
		static Vector2 grab;
		static Rect? pressed;
		static int fieldId, focusedField = -1;
		static GUISkin currentSkin;

		public static GUISkin skin { get { return currentSkin ?? (currentSkin = new GUISkin()); } set { currentSkin = value; } }
		public static Color color = Color.white, backgroundColor = Color.white, contentColor = Color.white;
		public static bool enabled = true, changed;
		public static int depth;
		public static string tooltip = "";
		/// <summary>
		/// Stored but never read in this stub, so drawing and hit tests ignore it, unlike Unity,
		/// which transforms all GUI drawing and input by this matrix.
		/// </summary>
		public static Matrix4x4 matrix = Matrix4x4.identity;

		internal static void Reset() { currentSkin = null; pressed = null; focusedField = -1; lastWindows.Clear(); places.Clear(); dragged = -1; color = backgroundColor = contentColor = Color.white; enabled = true; }

		internal static void Frame(List<MonoBehaviour> guis)
		{
			foreach (var e in Input.events.ToArray())
			{
				Pass(guis, e);
				if (e.type == EventType.MouseUp) pressed = null;
			}
			var repaint = new Event { type = EventType.Repaint };
			repaint.abs = new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y);
			lines = new List<string>();
			windows.Clear();
			Pass(guis, repaint);
			Runner.screen = lines;
			lines = null;
			lastWindows = new List<Rect>(windows);
		}

		static void Pass(List<MonoBehaviour> guis, Event e)
		{
			Event.current = e;
			fieldId = 0;
			foreach (var mb in guis)
			{
				if (mb.destroyed || !mb.enabled || !mb.gameObject.activeInHierarchy) continue;
				clips.Clear();
				clips.Add(new KeyValuePair<Rect, Vector2>(new Rect(0, 0, Screen.width, Screen.height), Vector2.zero));
				tooltip = "";
				pending.Clear();
				Runner.Call(mb, "OnGUI");
				inWindow = true;
				foreach (var w in pending.ToArray())
				{
					Push(w.Value.Key, Vector2.zero);
					windowId = w.Key;
					try { w.Value.Value(w.Key); } catch (Exception ex) { Debug.LogException(ex); }
					clips.RemoveRange(1, clips.Count - 1);
				}
				inWindow = false;
			}
		}

		internal static Vector2 Offset() { return clips.Count == 0 ? Vector2.zero : clips[clips.Count - 1].Value; }
		static Rect Abs(Rect r) { var o = Offset(); return new Rect(r.x + o.x, r.y + o.y, r.width, r.height); }
		static void Push(Rect r, Vector2 scroll)
		{
			var a = Abs(r);
			var c = clips[clips.Count - 1].Key;
			float x = Mathf.Max(a.x, c.x), y = Mathf.Max(a.y, c.y);
			clips.Add(new KeyValuePair<Rect, Vector2>(new Rect(x, y, Mathf.Max(0, Mathf.Min(a.xMax, c.xMax) - x), Mathf.Max(0, Mathf.Min(a.yMax, c.yMax) - y)), new Vector2(a.x, a.y) - scroll));
		}
		static void Pop() { if (clips.Count > 1) clips.RemoveAt(clips.Count - 1); }

		static bool Hit(Rect r)
		{
			var e = Event.current;
			if (!enabled || clips.Count == 0) return false;
			if (!inWindow && lastWindows.Any(w => w.Contains(e.abs))) return false;
			return r.Contains(e.mousePosition) && clips[clips.Count - 1].Key.Contains(e.abs);
		}

		static void Record(string kind, Rect r, GUIContent content)
		{
			if (clips.Count > 0 && content.tooltip != "" && Hit(r)) tooltip = content.tooltip;
			if (lines == null || clips.Count == 0) return;
			var a = Abs(r);
			var c = clips[clips.Count - 1].Key;
			if (a.xMax < c.x || a.x > c.xMax || a.yMax < c.y || a.y > c.yMax) return;
			string text = content.text != "" ? content.text : content.image != null ? content.image.name : "";
			lines.Add(string.Format(CultureInfo.InvariantCulture, "{0} {1:0.##},{2:0.##},{3:0.##},{4:0.##} {5}", kind, a.x, a.y, a.width, a.height, text.Replace("\n", "\\n")));
		}

		static GUIContent C(string text) { return new GUIContent(text); }
		static GUIContent C(Texture image) { return new GUIContent(image); }

		public static void Label(Rect position, string text) { Label(position, C(text), skin.label); }
		public static void Label(Rect position, Texture image) { Label(position, C(image), skin.label); }
		public static void Label(Rect position, GUIContent content) { Label(position, content, skin.label); }
		public static void Label(Rect position, string text, GUIStyle style) { Label(position, C(text), style); }
		public static void Label(Rect position, Texture image, GUIStyle style) { Label(position, C(image), style); }
		/// <summary>
		/// The style is ignored in this stub, so its font, padding and colours have no effect on
		/// what is recorded, unlike Unity, which draws the label with it.
		/// </summary>
		public static void Label(Rect position, GUIContent content, GUIStyle style) { Record("Label", position, content); }

		public static void Box(Rect position, string text) { Box(position, C(text), skin.box); }
		public static void Box(Rect position, Texture image) { Box(position, C(image), skin.box); }
		public static void Box(Rect position, GUIContent content) { Box(position, content, skin.box); }
		public static void Box(Rect position, string text, GUIStyle style) { Box(position, C(text), style); }
		public static void Box(Rect position, Texture image, GUIStyle style) { Box(position, C(image), style); }
		public static void Box(Rect position, GUIContent content, GUIStyle style) { Record("Box", position, content); }

		public static void DrawTexture(Rect position, Texture image) { DrawTexture(position, image, ScaleMode.StretchToFill, true, 0f); }
		public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode) { DrawTexture(position, image, scaleMode, true, 0f); }
		public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode, bool alphaBlend) { DrawTexture(position, image, scaleMode, alphaBlend, 0f); }
		public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode, bool alphaBlend, float imageAspect) { Record("Texture", position, C(image)); }
		public static void DrawTextureWithTexCoords(Rect position, Texture image, Rect texCoords) { Record("Texture", position, C(image)); }
		public static void DrawTextureWithTexCoords(Rect position, Texture image, Rect texCoords, bool alphaBlend) { Record("Texture", position, C(image)); }

		public static bool Button(Rect position, string text) { return Button(position, C(text), skin.button); }
		public static bool Button(Rect position, Texture image) { return Button(position, C(image), skin.button); }
		public static bool Button(Rect position, GUIContent content) { return Button(position, content, skin.button); }
		public static bool Button(Rect position, string text, GUIStyle style) { return Button(position, C(text), style); }
		public static bool Button(Rect position, Texture image, GUIStyle style) { return Button(position, C(image), style); }
		public static bool Button(Rect position, GUIContent content, GUIStyle style)
		{
			Record("Button", position, content);
			return Clicked(position);
		}

		static bool Clicked(Rect position)
		{
			var e = Event.current;
			if (e.type == EventType.MouseDown && Hit(position)) { pressed = Abs(position); e.Use(); }
			else if (e.type == EventType.MouseUp && Hit(position) && pressed == Abs(position)) { e.Use(); changed = true; return true; }
			return false;
		}

		public static bool Toggle(Rect position, bool value, string text) { return Toggle(position, value, C(text), skin.toggle); }
		public static bool Toggle(Rect position, bool value, Texture image) { return Toggle(position, value, C(image), skin.toggle); }
		public static bool Toggle(Rect position, bool value, GUIContent content) { return Toggle(position, value, content, skin.toggle); }
		public static bool Toggle(Rect position, bool value, string text, GUIStyle style) { return Toggle(position, value, C(text), style); }
		public static bool Toggle(Rect position, bool value, Texture image, GUIStyle style) { return Toggle(position, value, C(image), style); }
		public static bool Toggle(Rect position, bool value, GUIContent content, GUIStyle style)
		{
			Record(value ? "Toggle:on" : "Toggle:off", position, content);
			return Clicked(position) ? !value : value;
		}

		public static string TextField(Rect position, string text) { return TextField(position, text, -1, skin.textField); }
		public static string TextField(Rect position, string text, int maxLength) { return TextField(position, text, maxLength, skin.textField); }
		public static string TextField(Rect position, string text, GUIStyle style) { return TextField(position, text, -1, style); }
		public static string TextField(Rect position, string text, int maxLength, GUIStyle style) { return Field("TextField", position, text, maxLength); }
		public static string TextArea(Rect position, string text) { return Field("TextArea", position, text, -1); }
		public static string TextArea(Rect position, string text, int maxLength) { return Field("TextArea", position, text, maxLength); }
		public static string TextArea(Rect position, string text, GUIStyle style) { return Field("TextArea", position, text, -1); }
		public static string TextArea(Rect position, string text, int maxLength, GUIStyle style) { return Field("TextArea", position, text, maxLength); }

		/// <summary>
		/// Keys only append a character at the end or erase the last one in this stub; Unity's text
		/// fields also keep a cursor and selection that clicks, arrow keys and copy and paste move.
		/// </summary>
		static string Field(string kind, Rect position, string text, int maxLength)
		{
			int id = fieldId++;
			Record(kind, position, C(text));
			var e = Event.current;
			if (e.type == EventType.MouseDown && Hit(position)) { focusedField = id; e.Use(); }
			else if (e.type == EventType.KeyDown && focusedField == id && enabled)
			{
				if (e.keyCode == KeyCode.Backspace) { if (text.Length > 0) text = text.Substring(0, text.Length - 1); }
				else if (e.character != 0 && (e.character != '\n' || kind == "TextArea") && (maxLength < 0 || text.Length < maxLength)) text += e.character;
				else return text;
				e.Use();
				changed = true;
			}
			return text;
		}

		public static float HorizontalSlider(Rect position, float value, float leftValue, float rightValue) { return Slider(position, value, leftValue, rightValue, true); }
		public static float HorizontalSlider(Rect position, float value, float leftValue, float rightValue, GUIStyle slider, GUIStyle thumb) { return Slider(position, value, leftValue, rightValue, true); }
		public static float VerticalSlider(Rect position, float value, float topValue, float bottomValue) { return Slider(position, value, topValue, bottomValue, false); }
		public static float VerticalSlider(Rect position, float value, float topValue, float bottomValue, GUIStyle slider, GUIStyle thumb) { return Slider(position, value, topValue, bottomValue, false); }

		static float Slider(Rect position, float value, float start, float end, bool horizontal)
		{
			Record(horizontal ? "HorizontalSlider" : "VerticalSlider", position, C(value.ToString("0.###", CultureInfo.InvariantCulture)));
			var e = Event.current;
			bool drag = e.type == EventType.MouseDrag && pressed == Abs(position);
			if (!(e.type == EventType.MouseDown && Hit(position)) && !drag) return value;
			if (e.type == EventType.MouseDown) pressed = Abs(position);
			var m = e.mousePosition;
			float f = horizontal ? (m.x - position.x) / position.width : (m.y - position.y) / position.height;
			e.Use();
			changed = true;
			return start + (end - start) * Mathf.Clamp01(f);
		}

		public static void BeginGroup(Rect position) { Push(position, Vector2.zero); }
		public static void BeginGroup(Rect position, GUIStyle style) { Push(position, Vector2.zero); }
		public static void BeginGroup(Rect position, string text, GUIStyle style) { Record("Group", position, C(text)); Push(position, Vector2.zero); }
		public static void EndGroup() { Pop(); }

		public static Vector2 BeginScrollView(Rect position, Vector2 scrollPosition, Rect viewRect) { return BeginScrollView(position, scrollPosition, viewRect, false, false); }
		public static Vector2 BeginScrollView(Rect position, Vector2 scrollPosition, Rect viewRect, GUIStyle horizontalScrollbar, GUIStyle verticalScrollbar) { return BeginScrollView(position, scrollPosition, viewRect, false, false); }
		public static Vector2 BeginScrollView(Rect position, Vector2 scrollPosition, Rect viewRect, bool alwaysShowHorizontal, bool alwaysShowVertical, GUIStyle horizontalScrollbar, GUIStyle verticalScrollbar) { return BeginScrollView(position, scrollPosition, viewRect, alwaysShowHorizontal, alwaysShowVertical); }
		/// <summary>
		/// Only the mouse wheel scrolls in this stub; Unity also draws scrollbars that the mouse
		/// can drag.
		/// </summary>
		public static Vector2 BeginScrollView(Rect position, Vector2 scrollPosition, Rect viewRect, bool alwaysShowHorizontal, bool alwaysShowVertical)
		{
			Record("ScrollView", position, C(""));
			var e = Event.current;
			if (e.type == EventType.ScrollWheel && Hit(position))
			{
				scrollPosition.y = Mathf.Clamp(scrollPosition.y + e.delta.y * 20f / 3f, 0f, Mathf.Max(0f, viewRect.height - position.height));
				e.Use();
			}
			Push(position, scrollPosition + new Vector2(viewRect.x, viewRect.y));
			return scrollPosition;
		}
		public static void EndScrollView() { Pop(); }
		public static void EndScrollView(bool handleScrollWheel) { Pop(); }

		public static Rect Window(int id, Rect clientRect, WindowFunction func, string text) { return Window(id, clientRect, func, C(text), skin.window); }
		public static Rect Window(int id, Rect clientRect, WindowFunction func, Texture image) { return Window(id, clientRect, func, C(image), skin.window); }
		public static Rect Window(int id, Rect clientRect, WindowFunction func, GUIContent content) { return Window(id, clientRect, func, content, skin.window); }
		public static Rect Window(int id, Rect clientRect, WindowFunction func, string text, GUIStyle style) { return Window(id, clientRect, func, C(text), style); }
		public static Rect Window(int id, Rect clientRect, WindowFunction func, Texture image, GUIStyle style) { return Window(id, clientRect, func, C(image), style); }
		public static Rect Window(int id, Rect clientRect, WindowFunction func, GUIContent title, GUIStyle style)
		{
			Rect[] place;
			if (!places.TryGetValue(id, out place) || place[0] != clientRect) places[id] = place = new[] { clientRect, clientRect };
			Record("Window", place[1], title);
			if (lines != null) windows.Add(Abs(place[1]));
			pending.Add(new KeyValuePair<int, KeyValuePair<Rect, WindowFunction>>(id, new KeyValuePair<Rect, WindowFunction>(Abs(place[1]), func)));
			return place[1];
		}
		public static void DragWindow() { DragWindow(new Rect(0, 0, 10000, 10000)); }
		public static void DragWindow(Rect position)
		{
			var e = Event.current;
			var place = places[windowId];
			if (e.type == EventType.MouseDown && Hit(position)) { dragged = windowId; grab = e.mousePosition; e.Use(); }
			else if (e.type == EventType.MouseDrag && dragged == windowId) { place[1].x += e.mousePosition.x - grab.x; place[1].y += e.mousePosition.y - grab.y; e.Use(); }
			else if (e.type == EventType.MouseUp && dragged == windowId) { dragged = -1; e.Use(); }
		}
		/// <summary>
		/// Does nothing in this stub, unlike Unity, where it gives that window keyboard focus and
		/// brings it forward.
		/// </summary>
		public static void FocusWindow(int windowID) { }
		/// <summary>
		/// Does nothing in this stub, unlike Unity, which then draws that window above the others.
		/// </summary>
		public static void BringWindowToFront(int windowID) { }
	}

	public class GUIUtility
	{
		public static int hotControl, keyboardControl;
		/// <summary>
		/// Both do nothing in this stub, unlike Unity, where they change GUI.matrix so that later
		/// controls are drawn rotated or scaled.
		/// </summary>
		public static void RotateAroundPivot(float angle, Vector2 pivotPoint) { }
		public static void ScaleAroundPivot(Vector2 scale, Vector2 pivotPoint) { }
	}

	public enum ScaleMode { StretchToFill = 0, ScaleAndCrop = 1, ScaleToFit = 2 }
	public enum TextAnchor { UpperLeft = 0, UpperCenter = 1, UpperRight = 2, MiddleLeft = 3, MiddleCenter = 4, MiddleRight = 5, LowerLeft = 6, LowerCenter = 7, LowerRight = 8 }
	public enum FontStyle { Normal = 0, Bold = 1, Italic = 2, BoldAndItalic = 3 }
	public enum TextClipping { Overflow = 0, Clip = 1 }
	public enum ImagePosition { ImageLeft = 0, ImageAbove = 1, ImageOnly = 2, TextOnly = 3 }

	public class GUIContent
	{
		public string text = "", tooltip = "";
		public Texture image;
		public static GUIContent none = new GUIContent();
		public GUIContent() { }
		public GUIContent(string text) { this.text = text ?? ""; }
		public GUIContent(Texture image) { this.image = image; }
		public GUIContent(string text, Texture image) : this(text) { this.image = image; }
		public GUIContent(string text, string tooltip) : this(text) { this.tooltip = tooltip ?? ""; }
		public GUIContent(Texture image, string tooltip) : this(image) { this.tooltip = tooltip ?? ""; }
		public GUIContent(string text, Texture image, string tooltip) : this(text, image) { this.tooltip = tooltip ?? ""; }
		public GUIContent(GUIContent src) { text = src.text; image = src.image; tooltip = src.tooltip; }
	}

	public class GUIStyleState
	{
		public Texture2D background;
		public Color textColor = Color.black;
	}

	public class GUIStyle
	{
		public string name = "";
		public GUIStyleState normal = new GUIStyleState(), hover = new GUIStyleState(), active = new GUIStyleState(), focused = new GUIStyleState();
		public GUIStyleState onNormal = new GUIStyleState(), onHover = new GUIStyleState(), onActive = new GUIStyleState(), onFocused = new GUIStyleState();
		public RectOffset border = new RectOffset(), margin = new RectOffset(), padding = new RectOffset(), overflow = new RectOffset();
		public Font font { get; set; }
		public int fontSize;
		public FontStyle fontStyle;
		public TextAnchor alignment;
		public bool wordWrap, richText, stretchWidth = true, stretchHeight;
		public TextClipping clipping;
		public ImagePosition imagePosition;
		public Vector2 contentOffset;
		public float fixedWidth, fixedHeight;
		public static GUIStyle none { get { return new GUIStyle(); } }

		public GUIStyle() { }
		public GUIStyle(GUIStyle other)
		{
			foreach (var f in typeof(GUIStyle).GetFields())
			{
				var v = f.GetValue(other);
				var st = v as GUIStyleState;
				var ro = v as RectOffset;
				f.SetValue(this, st != null ? new GUIStyleState { background = st.background, textColor = st.textColor } : ro != null ? new RectOffset(ro.left, ro.right, ro.top, ro.bottom) : v);
			}
			font = other.font;
		}

		public float lineHeight { get { return 16f; } }
		/// <summary>
		/// Sizes text at a fixed 7 pixels a character and 16 pixels a row, unlike Unity, which
		/// measures it with the style's font. For "Hello\nWorld!" the widest row has 6 characters,
		/// giving 42 by 32 before padding is added.
		/// </summary>
		public Vector2 CalcSize(GUIContent content)
		{
			var rows = content.text.Split('\n');
			return new Vector2(rows.Max(r => r.Length) * 7f + padding.horizontal, rows.Length * lineHeight + padding.vertical);
		}
		public float CalcHeight(GUIContent content, float width)
		{
			int perRow = Mathf.Max(1, (int)((width - padding.horizontal) / 7f));
			int rows = content.text.Split('\n').Sum(r => wordWrap ? Mathf.Max(1, (r.Length + perRow - 1) / perRow) : 1);
			return rows * lineHeight + padding.vertical;
		}
	}

	public class GUISkin : Object
	{
		public Font font;
		public GUIStyle box = new GUIStyle(), label = new GUIStyle(), textField = new GUIStyle(), textArea = new GUIStyle(), button = new GUIStyle(), toggle = new GUIStyle(), window = new GUIStyle();
		public GUIStyle horizontalSlider = new GUIStyle(), horizontalSliderThumb = new GUIStyle(), verticalSlider = new GUIStyle(), verticalSliderThumb = new GUIStyle();
		public GUIStyle horizontalScrollbar = new GUIStyle(), verticalScrollbar = new GUIStyle(), scrollView = new GUIStyle();
		public GUIStyle[] customStyles = new GUIStyle[0];
		public GUIStyle GetStyle(string styleName) { return FindStyle(styleName) ?? new GUIStyle(); }
		/// <summary>
		/// Only customStyles are searched in this stub, so built-in names such as "button" find
		/// nothing, whereas Unity's skin also finds its own styles by those names.
		/// </summary>
		public GUIStyle FindStyle(string styleName) { return customStyles.FirstOrDefault(s => s.name == styleName); }
	}

	public class GUIText : Behaviour
	{
		public string text = "";
		public Font font;
		public Material material;
		public Color color = Color.white;
		public int fontSize;
		public Vector2 pixelOffset;
	}
}

// Stand-in for Unity's Input, Event and KeyCode, fed by the run script.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Keeps held, just-pressed and just-released key sets plus the pointer and wheel, fed by the
	/// internal Move, Press, Type and Wheel calls, which also queue Event objects; BeginFrame
	/// stamps the pointer and modifier keys onto queued events, and EndFrame clears the per-frame
	/// state.
	/// </summary>
	public static class Input
	{
		static HashSet<KeyCode> held = new HashSet<KeyCode>(), down = new HashSet<KeyCode>(), up = new HashSet<KeyCode>();
		static Vector2 mouse, lastMouse;
		static float wheel;
		static bool reset;
		static string typed = "";
		internal static List<Event> events = new List<Event>();

		public static Vector3 mousePosition { get { return new Vector3(mouse.x, Screen.height - mouse.y, 0f); } }
		public static bool anyKey { get { return !reset && held.Count > 0; } }
		public static bool anyKeyDown { get { return !reset && down.Count > 0; } }
		public static string inputString { get { return typed; } }
		public static bool GetKey(KeyCode key) { return !reset && held.Contains(key); }
		public static bool GetKeyDown(KeyCode key) { return !reset && down.Contains(key); }
		public static bool GetKeyUp(KeyCode key) { return !reset && up.Contains(key); }
		public static bool GetMouseButton(int button) { return GetKey(KeyCode.Mouse0 + button); }
		public static bool GetMouseButtonDown(int button) { return GetKeyDown(KeyCode.Mouse0 + button); }
		public static bool GetMouseButtonUp(int button) { return GetKeyUp(KeyCode.Mouse0 + button); }
		public static void ResetInputAxes() { reset = true; }
		public static float GetAxisRaw(string axisName) { return GetAxis(axisName); }
		/// <summary>
		/// Axes are computed on the spot with no smoothing, so GetAxis and GetAxisRaw agree, and an
		/// unlisted name gives 0 in this stub, whereas Unity throws ArgumentException for an axis
		/// that is not set up.
		/// </summary>
		public static float GetAxis(string axisName)
		{
			if (reset) return 0f;
			switch (axisName)
			{
				case "Mouse ScrollWheel": return wheel;
				case "Mouse X": return (mouse.x - lastMouse.x) * 0.1f;
				case "Mouse Y": return (lastMouse.y - mouse.y) * 0.1f;
				case "Horizontal": return (GetKey(KeyCode.RightArrow) || GetKey(KeyCode.D) ? 1f : 0f) - (GetKey(KeyCode.LeftArrow) || GetKey(KeyCode.A) ? 1f : 0f);
				case "Vertical": return (GetKey(KeyCode.UpArrow) || GetKey(KeyCode.W) ? 1f : 0f) - (GetKey(KeyCode.DownArrow) || GetKey(KeyCode.S) ? 1f : 0f);
			}
			return 0f;
		}

		internal static void Move(Vector2 to)
		{
			mouse = to;
			events.Add(new Event { type = held.Contains(KeyCode.Mouse0) || held.Contains(KeyCode.Mouse1) ? EventType.MouseDrag : EventType.MouseMove });
		}
		internal static void Press(KeyCode key, bool pressed)
		{
			if (pressed) { held.Add(key); down.Add(key); } else { held.Remove(key); up.Add(key); }
			bool isMouse = key >= KeyCode.Mouse0 && key <= KeyCode.Mouse6;
			var e = new Event { button = isMouse ? key - KeyCode.Mouse0 : 0 };
			if (isMouse) e.type = pressed ? EventType.MouseDown : EventType.MouseUp;
			else
			{
				e.type = pressed ? EventType.KeyDown : EventType.KeyUp;
				e.keyCode = key;
				if (pressed && key >= KeyCode.Space && key <= KeyCode.Z) e.character = (char)key;
				if (pressed && key == KeyCode.Return) e.character = '\n';
			}
			events.Add(e);
		}
		internal static void Type(string text)
		{
			typed += text;
			foreach (var ch in text) events.Add(new Event { type = EventType.KeyDown, character = ch });
		}
		internal static void Wheel(float delta)
		{
			wheel = delta;
			events.Add(new Event { type = EventType.ScrollWheel, delta = new Vector2(0f, -delta * 30f) });
		}

		internal static void BeginFrame()
		{
			foreach (var e in events)
			{
				e.abs = mouse;
				e.shift = held.Contains(KeyCode.LeftShift) || held.Contains(KeyCode.RightShift);
				e.control = held.Contains(KeyCode.LeftControl) || held.Contains(KeyCode.RightControl);
				e.alt = held.Contains(KeyCode.LeftAlt) || held.Contains(KeyCode.RightAlt);
			}
		}
		internal static void EndFrame()
		{
			down.Clear(); up.Clear(); events.Clear();
			typed = ""; wheel = 0f; reset = false; lastMouse = mouse;
		}
		internal static void Reset() { held.Clear(); EndFrame(); mouse = lastMouse = Vector2.zero; }
	}

	public enum EventType
	{
		MouseDown = 0, MouseUp = 1, MouseMove = 2, MouseDrag = 3, KeyDown = 4, KeyUp = 5, ScrollWheel = 6, Repaint = 7, Layout = 8,
		DragUpdated = 9, DragPerform = 10, DragExited = 15, Ignore = 11, Used = 12, ValidateCommand = 13, ExecuteCommand = 14, ContextClick = 16,
		mouseDown = 0, mouseUp = 1, mouseMove = 2, mouseDrag = 3, keyDown = 4, keyUp = 5, scrollWheel = 6, repaint = 7, layout = 8,
		dragUpdated = 9, dragPerform = 10, ignore = 11, used = 12
	}

	public class Event
	{
		internal Vector2 abs;
		static Event cur = new Event { type = EventType.Repaint };
		/// <summary>
		/// Setting null stores a fresh Repaint event, so current is never null in this stub, while
		/// Unity's Event.current is null outside OnGUI.
		/// </summary>
		public static Event current { get { return cur; } set { cur = value ?? new Event { type = EventType.Repaint }; } }

		public EventType type;
		public int button;
		public KeyCode keyCode;
		public char character;
		public bool shift, control, alt, command;
		public Vector2 delta;
		public int clickCount = 1;
		public Vector2 mousePosition { get { return abs - GUI.Offset(); } set { abs = value + GUI.Offset(); } }
		public bool isKey { get { return type == EventType.KeyDown || type == EventType.KeyUp; } }
		public bool isMouse { get { return type >= EventType.MouseDown && type <= EventType.MouseDrag; } }
		public void Use() { type = EventType.Used; }
	}

	public enum KeyCode
	{
		None = 0, Backspace = 8, Delete = 127, Tab = 9, Clear = 12, Return = 13, Pause = 19, Escape = 27, Space = 32,
		Keypad0 = 256, Keypad1 = 257, Keypad2 = 258, Keypad3 = 259, Keypad4 = 260, Keypad5 = 261, Keypad6 = 262, Keypad7 = 263, Keypad8 = 264, Keypad9 = 265,
		KeypadPeriod = 266, KeypadDivide = 267, KeypadMultiply = 268, KeypadMinus = 269, KeypadPlus = 270, KeypadEnter = 271, KeypadEquals = 272,
		UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276, Insert = 277, Home = 278, End = 279, PageUp = 280, PageDown = 281,
		F1 = 282, F2 = 283, F3 = 284, F4 = 285, F5 = 286, F6 = 287, F7 = 288, F8 = 289, F9 = 290, F10 = 291, F11 = 292, F12 = 293, F13 = 294, F14 = 295, F15 = 296,
		Alpha0 = 48, Alpha1 = 49, Alpha2 = 50, Alpha3 = 51, Alpha4 = 52, Alpha5 = 53, Alpha6 = 54, Alpha7 = 55, Alpha8 = 56, Alpha9 = 57,
		Exclaim = 33, DoubleQuote = 34, Hash = 35, Dollar = 36, Ampersand = 38, Quote = 39, LeftParen = 40, RightParen = 41, Asterisk = 42, Plus = 43,
		Comma = 44, Minus = 45, Period = 46, Slash = 47, Colon = 58, Semicolon = 59, Less = 60, Equals = 61, Greater = 62, Question = 63, At = 64,
		LeftBracket = 91, Backslash = 92, RightBracket = 93, Caret = 94, Underscore = 95, BackQuote = 96,
		A = 97, B = 98, C = 99, D = 100, E = 101, F = 102, G = 103, H = 104, I = 105, J = 106, K = 107, L = 108, M = 109,
		N = 110, O = 111, P = 112, Q = 113, R = 114, S = 115, T = 116, U = 117, V = 118, W = 119, X = 120, Y = 121, Z = 122,
		Numlock = 300, CapsLock = 301, ScrollLock = 302, RightShift = 303, LeftShift = 304, RightControl = 305, LeftControl = 306,
		RightAlt = 307, LeftAlt = 308, RightCommand = 309, RightApple = 309, LeftCommand = 310, LeftApple = 310, LeftWindows = 311, RightWindows = 312,
		AltGr = 313, Help = 315, Print = 316, SysReq = 317, Break = 318, Menu = 319,
		Mouse0 = 323, Mouse1 = 324, Mouse2 = 325, Mouse3 = 326, Mouse4 = 327, Mouse5 = 328, Mouse6 = 329
	}
}

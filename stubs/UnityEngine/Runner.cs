// Stand-in for Unity's player loop: the frame loop, coroutines, destroy queue, triggers, and the script that drives a run.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public static class Runner
	{
		internal static List<KeyValuePair<Object, float>> destroyQueue = new List<KeyValuePair<Object, float>>();
		internal static List<Coroutine> coroutines = new List<Coroutine>();
		static HashSet<(Collider, Collider)> touching = new HashSet<(Collider, Collider)>();
		static Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
		internal static bool quit;
		public static List<string> screen = new List<string>();

		// A GameObject kept out of the scene as a prefab asset is: no Awake or Update, not found; Instantiate makes a live copy.
		public static GameObject Prefab(string name)
		{
			var go = new GameObject(name);
			go.asset = true;
			return go;
		}

		public static void Reset()
		{
			foreach (var go in GameObject.all.ToArray()) go.destroyed = true;
			GameObject.all.Clear(); Collider.all.Clear(); Animation.all.Clear();
			destroyQueue.Clear(); coroutines.Clear(); touching.Clear(); screen.Clear();
			quit = false;
			Time.Reset(); Input.Reset(); GUI.Reset(); Font.Reset();
			Random.ResetSeed();
		}

		internal static MethodInfo Method(Type type, string name)
		{
			MethodInfo m;
			if (methods.TryGetValue((type, name), out m)) return m;
			for (var t = type; t != null && m == null; t = t.BaseType)
				m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly).FirstOrDefault(x => x.Name == name);
			return methods[(type, name)] = m;
		}

		internal static object Call(object target, string name, params object[] args)
		{
			var m = Method(target.GetType(), name);
			if (m == null) return null;
			try { return m.Invoke(target, m.GetParameters().Length == 0 ? null : args); }
			catch (TargetInvocationException e) { Debug.LogException(e.InnerException); return null; }
		}

		internal static void Message(GameObject go, string name, object arg)
		{
			foreach (var mb in go.GetComponents<MonoBehaviour>()) if (mb.enabled) Call(mb, name, arg);
		}

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string method)
		{
			var c = new Coroutine { owner = owner, routine = routine, method = method };
			if (routine == null) { c.done = true; return c; }
			coroutines.Add(c);
			Step(c);
			return c;
		}

		static void Step(Coroutine c)
		{
			c.stepFrame = Time.frameCount;
			try { c.done = !c.routine.MoveNext(); }
			catch (Exception e) { Debug.LogException(e); c.done = true; }
			if (c.done) return;
			var y = c.routine.Current;
			c.waitFor = y as Coroutine;
			c.endOfFrame = y is WaitForEndOfFrame;
			c.resumeAt = y is WaitForSeconds ? Time.time + ((WaitForSeconds)y).seconds : 0f;
		}

		static void RunCoroutines(bool endOfFrame)
		{
			foreach (var c in coroutines.ToArray())
			{
				if (c.done) continue;
				if (c.owner.destroyed || !c.owner.gameObject.activeInHierarchy) { c.done = true; continue; }
				if (c.endOfFrame != endOfFrame || c.stepFrame == Time.frameCount && !endOfFrame || Time.time < c.resumeAt || c.waitFor != null && !c.waitFor.done) continue;
				Step(c);
			}
			coroutines.RemoveAll(c => c.done);
		}

		static List<MonoBehaviour> Live()
		{
			var list = new List<MonoBehaviour>();
			foreach (var go in GameObject.all.ToArray())
				if (go.activeInHierarchy) foreach (var c in go.components) if (c is MonoBehaviour) list.Add((MonoBehaviour)c);
			return list;
		}

		static void Each(List<MonoBehaviour> list, string name)
		{
			foreach (var mb in list)
				if (!mb.destroyed && mb.enabled && mb.started && mb.gameObject.activeInHierarchy) Call(mb, name);
		}

		public static void Frame()
		{
			Time.Advance();
			Input.BeginFrame();
			var list = Live();
			foreach (var mb in list)
			{
				mb.AwakeIfActive();
				if (mb.started || mb.destroyed || !mb.enabled || !mb.gameObject.activeInHierarchy) continue;
				mb.started = true;
				var r = Call(mb, "Start") as IEnumerator;
				if (r != null) mb.StartCoroutine(r);
			}
			// FixedUpdate runs exactly once per frame here, whereas Unity may call it zero or
			// several times per frame, depending on fixedDeltaTime and elapsed time.
			Each(list, "FixedUpdate");
			Triggers();
			Each(list, "Update");
			RunCoroutines(false);
			Animation.all.RemoveAll(a => a.destroyed);
			foreach (var a in Animation.all.ToArray()) if (a.gameObject.activeInHierarchy) a.Advance();
			Each(list, "LateUpdate");
			GUI.Frame(list.Where(mb => Method(mb.GetType(), "OnGUI") != null).ToList());
			RunCoroutines(true);
			foreach (var d in destroyQueue.ToArray())
				if (d.Value <= Time.time) { destroyQueue.Remove(d); DestroyNow(d.Key); }
			Input.EndFrame();
		}

		internal static void DestroyNow(Object obj)
		{
			if (obj is null || obj.destroyed || obj is Transform) return;
			var go = obj as GameObject;
			if (go == null)
			{
				var c = obj as Component;
				var mb = obj as MonoBehaviour;
				if (mb != null && mb.awoken && mb.enabled && mb.gameObject.activeInHierarchy) Call(mb, "OnDisable");
				if (mb != null && mb.awoken) Call(mb, "OnDestroy");
				obj.destroyed = true;
				if (c != null) c.gameObject.components.Remove(c);
				if (obj is Collider) Collider.all.Remove((Collider)obj);
				return;
			}
			foreach (var child in go.transform.children.ToArray()) DestroyNow(child.gameObject);
			foreach (var c in go.components.ToArray()) DestroyNow(c);
			go.destroyed = go.transform.destroyed = true;
			if (go.transform.parentT != null) go.transform.parentT.children.Remove(go.transform);
			GameObject.all.Remove(go);
		}

		static void Triggers()
		{
			var live = Collider.all.Where(c => c.enabled && !c.destroyed && c.gameObject.activeInHierarchy).ToList();
			var moving = live.Where(c => c.attachedRigidbody != null).ToList();
			var bounds = moving.Count == 0 ? null : live.ToDictionary(c => c, c => c.bounds);
			var now = new HashSet<(Collider, Collider)>();
			foreach (var a in moving)
			{
				foreach (var b in live)
					if (b != a && (a.isTrigger || b.isTrigger) && b.gameObject != a.gameObject && !(b.attachedRigidbody != null && b.GetInstanceID() < a.GetInstanceID()) && bounds[a].Intersects(bounds[b]))
						now.Add((a, b));
			}
			foreach (var p in now)
			{
				string m = touching.Contains(p) ? "OnTriggerStay" : "OnTriggerEnter";
				Message(p.Item1.gameObject, m, p.Item2);
				if (!p.Item2.destroyed) Message(p.Item2.gameObject, m, p.Item1);
			}
			foreach (var p in touching)
				if (!now.Contains(p) && !p.Item1.destroyed && !p.Item2.destroyed)
				{
					Message(p.Item1.gameObject, "OnTriggerExit", p.Item2);
					Message(p.Item2.gameObject, "OnTriggerExit", p.Item1);
				}
			touching = now;
		}

		public static void Run(string scriptPath)
		{
			using (var reader = new StreamReader(scriptPath)) Run(reader);
		}

		public static void Run(TextReader script)
		{
			string line;
			while (!quit && (line = script.ReadLine()) != null)
			{
				line = line.Trim();
				if (line.Length == 0 || line.StartsWith("#")) continue;
				var w = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
				string cmd = w[0];
				string rest = line.Substring(cmd.Length).Trim();
				int i = 1;
				switch (cmd)
				{
					case "frames":
						for (int n = int.Parse(w[1]); n > 0 && !quit; n--) Frame();
						break;
					case "mouse": Input.Move(Point(w, ref i)); Frame(); break;
					case "down": Input.Move(Point(w, ref i)); Input.Press(Button(w, i), true); Frame(); break;
					case "up": Input.Move(Point(w, ref i)); Input.Press(Button(w, i), false); Frame(); break;
					case "click":
						Input.Move(Point(w, ref i));
						var b = Button(w, i);
						Input.Press(b, true); Frame();
						if (!quit) { Input.Press(b, false); Frame(); }
						break;
					case "key":
						Input.Press(Key(rest), true); Frame();
						if (!quit) { Input.Press(Key(rest), false); Frame(); }
						break;
					case "hold": Input.Press(Key(rest), true); Frame(); break;
					case "release": Input.Press(Key(rest), false); Frame(); break;
					case "type": Input.Type(rest); Frame(); break;
					case "wheel": Input.Wheel(float.Parse(rest, CultureInfo.InvariantCulture)); Frame(); break;
					case "screen": foreach (var s in screen) Console.WriteLine(s); break;
					case "sound":
						foreach (var a in Object.FindObjectsOfType<AudioSource>())
							if (a.isPlaying) Console.WriteLine("Sound " + a.gameObject.name + " " + (a.clip == null ? "" : a.clip.name) + " " + a.volume.ToString(CultureInfo.InvariantCulture));
						break;
					default: throw new FormatException("unknown script command: " + line);
				}
			}
		}

		static KeyCode Key(string name) { return (KeyCode)Enum.Parse(typeof(KeyCode), name, true); }
		static KeyCode Button(string[] w, int i) { return i < w.Length && w[i] == "right" ? KeyCode.Mouse1 : KeyCode.Mouse0; }

		static Vector2 Point(string[] w, ref int i)
		{
			Func<string, float> f = s => float.Parse(s, CultureInfo.InvariantCulture);
			if (w[i] != "@") { i += 2; return new Vector2(f(w[i - 2]), f(w[i - 1])); }
			var p = Camera.main.WorldToScreenPoint(new Vector3(f(w[i + 1]), f(w[i + 2]), f(w[i + 3])));
			i += 4;
			return new Vector2(p.x, Screen.height - p.y);
		}
	}

	public static class Time
	{
		/// <summary>
		/// Every frame advances by this fixed 1/30 second, unlike Unity, where deltaTime follows
		/// real frame duration; realtimeSinceStartup and unscaledDeltaTime also use this step
		/// instead of wall-clock time.
		/// </summary>
		const float step = 1f / 30f;
		static float scale = 1f;
		public static float deltaTime { get; private set; }
		public static float time { get; private set; }
		public static float timeSinceLevelLoad { get { return time; } }
		public static float realtimeSinceStartup { get; private set; }
		public static float unscaledDeltaTime { get { return step; } }
		/// <summary>
		/// Setting fixedDeltaTime is ignored in this stub, unlike Unity, where it changes the
		/// physics step length.
		/// </summary>
		public static float fixedDeltaTime { get { return step; } set { } }
		public static int frameCount { get; private set; }
		public static float timeScale { get { return scale; } set { scale = value; } }

		internal static void Advance()
		{
			frameCount++;
			deltaTime = step * scale;
			time += deltaTime;
			realtimeSinceStartup += step;
		}
		internal static void Reset() { scale = 1f; deltaTime = time = realtimeSinceStartup = 0f; frameCount = 0; }
	}

	public struct Resolution
	{
		public int width, height, refreshRate;
	}

	public static class Screen
	{
		/// <summary>
		/// Width and height stay 1280 by 720, and SetResolution only records the fullscreen flag,
		/// unlike Unity, where SetResolution changes the size these report.
		/// </summary>
		public static int width { get { return 1280; } }
		public static int height { get { return 720; } }
		public static bool fullScreen { get; set; }
		public static bool lockCursor { get; set; }
		public static bool showCursor { get; set; } = true;
		public static Resolution currentResolution { get { return new Resolution { width = 1280, height = 720, refreshRate = 60 }; } }
		public static Resolution[] resolutions { get { return new[] { new Resolution { width = 1024, height = 768, refreshRate = 60 }, currentResolution, new Resolution { width = 1920, height = 1080, refreshRate = 60 } }; } }
		public static void SetResolution(int width, int height, bool fullscreen) { fullScreen = fullscreen; }
		public static void SetResolution(int width, int height, bool fullscreen, int preferredRefreshRate) { fullScreen = fullscreen; }
	}

	public static class Application
	{
		public static bool runInBackground { get; set; }
		public static bool isPlaying { get { return true; } }
		/// <summary>
		/// Both paths are the working directory here, unlike Unity, which gives separate data and
		/// persistent-storage folders.
		/// </summary>
		public static string dataPath { get { return Directory.GetCurrentDirectory(); } }
		public static string persistentDataPath { get { return Directory.GetCurrentDirectory(); } }
		/// <summary>
		/// Quit only sets a flag that stops the script loop and pending frames, unlike a Unity
		/// build, where it shuts the player down.
		/// </summary>
		public static void Quit() { Runner.quit = true; }
	}

	public static class Debug
	{
		public static void Log(object message) { Console.WriteLine(message); }
		public static void Log(object message, Object context) { Console.WriteLine(message); }
		/// <summary>
		/// Warnings and errors go to standard output exactly like Log, and the context object is
		/// ignored.
		/// </summary>
		public static void LogWarning(object message) { Console.WriteLine(message); }
		public static void LogWarning(object message, Object context) { Console.WriteLine(message); }
		public static void LogError(object message) { Console.WriteLine(message); }
		public static void LogError(object message, Object context) { Console.WriteLine(message); }
		public static void LogException(Exception exception) { Console.WriteLine(exception); }
		/// <summary>
		/// These draw calls do nothing here, while Unity draws the lines in the editor's Scene
		/// view.
		/// </summary>
		public static void DrawLine(Vector3 start, Vector3 end) { }
		public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
		public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration) { }
		public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration, bool depthTest) { }
		public static void DrawRay(Vector3 start, Vector3 dir) { }
		public static void DrawRay(Vector3 start, Vector3 dir, Color color) { }
		public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration) { }
		public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration, bool depthTest) { }
	}
}

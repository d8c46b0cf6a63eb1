// Stand-in for Unity's asset and rendering/audio holders: they keep what is set on them and draw or play nothing.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public enum TextureFormat { Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGB565 = 7, DXT1 = 10, DXT5 = 12, RGBA4444 = 13 }
	public enum FilterMode { Point = 0, Bilinear = 1, Trilinear = 2 }
	public enum TextureWrapMode { Repeat = 0, Clamp = 1 }
	public enum LightShadows { None = 0, Hard = 1, Soft = 2 }
	public enum LightType { Spot = 0, Directional = 1, Point = 2, Area = 3 }
	public enum QueueMode { CompleteOthers = 0, PlayNow = 5 }
	public enum PlayMode { StopSameLayer = 0, StopAll = 4 }
	public enum WrapMode { Once = 1, Loop = 2, PingPong = 4, Default = 0, ClampForever = 8, Clamp = 1 }

	public class Texture : Object
	{
		public virtual int width { get; set; }
		public virtual int height { get; set; }
		public FilterMode filterMode = FilterMode.Bilinear;
		public TextureWrapMode wrapMode;
		public int anisoLevel = 1;
		public float mipMapBias;
	}

	public class Texture2D : Texture
	{
		Color[] pixels;
		public TextureFormat format { get; private set; }
		public Texture2D(int width, int height) : this(width, height, TextureFormat.ARGB32, true) { }
		public Texture2D(int width, int height, TextureFormat format, bool mipmap) { this.format = format; Resize(width, height); }

		public bool Resize(int width, int height) { this.width = width; this.height = height; pixels = Enumerable.Repeat(Color.white, width * height).ToArray(); return true; }
		public bool Resize(int width, int height, TextureFormat format, bool hasMipMap) { this.format = format; return Resize(width, height); }
		int Index(int x, int y)
		{
			if (wrapMode == TextureWrapMode.Clamp) { x = Mathf.Clamp(x, 0, width - 1); y = Mathf.Clamp(y, 0, height - 1); }
			else { x = ((x % width) + width) % width; y = ((y % height) + height) % height; }
			return y * width + x;
		}
		public Color GetPixel(int x, int y) { return pixels.Length == 0 ? Color.white : pixels[Index(x, y)]; }
		public void SetPixel(int x, int y, Color color) { if (pixels.Length > 0) pixels[Index(x, y)] = Store(color); }
		// The 8-bit formats keep each channel as a byte, as Unity's do.
		static Color Store(Color c) { return (Color)(Color32)c; }
		public Color[] GetPixels() { return (Color[])pixels.Clone(); }
		/// <summary>
		/// Ignores miplevel and returns the full-size pixels; in Unity it returns the pixels of
		/// that mip level.
		/// </summary>
		public Color[] GetPixels(int miplevel) { return GetPixels(); }
		public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
		{
			var block = new Color[blockWidth * blockHeight];
			for (int j = 0; j < blockHeight; j++) for (int i = 0; i < blockWidth; i++) block[j * blockWidth + i] = GetPixel(x + i, y + j);
			return block;
		}
		public void SetPixels(Color[] colors) { for (int i = 0; i < Math.Min(colors.Length, pixels.Length); i++) pixels[i] = Store(colors[i]); }
		/// <summary>
		/// A mip level other than 0 is ignored here, while Unity writes that level.
		/// </summary>
		public void SetPixels(Color[] colors, int miplevel) { if (miplevel == 0) SetPixels(colors); }
		public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors)
		{
			for (int j = 0; j < blockHeight; j++) for (int i = 0; i < blockWidth; i++) SetPixel(x + i, y + j, colors[j * blockWidth + i]);
		}
		/// <summary>
		/// Apply does nothing here; in Unity it uploads the changed pixels to the GPU.
		/// </summary>
		public void Apply() { }
		public void Apply(bool updateMipmaps) { }
		public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { }
		// Only the PNG header's size is read: the pixels stay blank.
		public bool LoadImage(byte[] data)
		{
			// Only PNG data is accepted; Unity's LoadImage also decodes JPG.
			if (data.Length < 24 || data[1] != 'P' || data[2] != 'N' || data[3] != 'G') return false;
			Func<int, int> be = i => data[i] << 24 | data[i + 1] << 16 | data[i + 2] << 8 | data[i + 3];
			return Resize(be(16), be(20));
		}
	}

	public class Font : Object
	{
		static List<Font> fonts = new List<Font>();
		public Material material;
		public Font() { fonts.Add(this); }
		public Font(string name) : this() { this.name = name; }
		internal static IEnumerable<Font> all { get { return fonts; } }
		internal static void Reset() { fonts.Clear(); new Font("Arial"); }
		static Font() { new Font("Arial"); }
	}

	public class Shader : Object
	{
		public int renderQueue = 2000;
		/// <summary>
		/// Any name gives a new shader here; Unity returns null for a shader it cannot find.
		/// </summary>
		public static Shader Find(string name) { return new Shader { name = name }; }
	}

	public class Material : Object
	{
		Dictionary<string, object> props = new Dictionary<string, object>();
		public Shader shader;
		public int renderQueue = -1;
		public Material(Shader shader) { this.shader = shader; name = shader == null ? "" : shader.name; }
		public Material(Material source) { shader = source.shader; name = source.name; renderQueue = source.renderQueue; props = new Dictionary<string, object>(source.props); }
		public Material(string contents) { shader = new Shader { name = contents }; }

		T Get<T>(string name, T fallback) { object v; return props.TryGetValue(name, out v) ? (T)v : fallback; }
		/// <summary>
		/// True only after a Set call for that name, whereas Unity reports the properties its
		/// shader declares.
		/// </summary>
		public bool HasProperty(string propertyName) { return props.ContainsKey(propertyName); }
		public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
		public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }
		public Vector2 mainTextureScale { get { return GetTextureScale("_MainTex"); } set { SetTextureScale("_MainTex", value); } }
		public Vector2 mainTextureOffset { get { return GetTextureOffset("_MainTex"); } set { SetTextureOffset("_MainTex", value); } }
		public void SetColor(string propertyName, Color color) { props[propertyName] = color; }
		public Color GetColor(string propertyName) { return Get(propertyName, Color.white); }
		public void SetTexture(string propertyName, Texture texture) { props[propertyName] = texture; }
		public Texture GetTexture(string propertyName) { return Get<Texture>(propertyName, null); }
		public void SetFloat(string propertyName, float value) { props[propertyName] = value; }
		public float GetFloat(string propertyName) { return Get(propertyName, 0f); }
		public void SetVector(string propertyName, Vector4 vector) { props[propertyName] = vector; }
		public Vector4 GetVector(string propertyName) { return Get(propertyName, new Vector4()); }
		public void SetTextureScale(string propertyName, Vector2 scale) { props[propertyName + "_ST.scale"] = scale; }
		public Vector2 GetTextureScale(string propertyName) { return Get(propertyName + "_ST.scale", Vector2.one); }
		public void SetTextureOffset(string propertyName, Vector2 offset) { props[propertyName + "_ST.offset"] = offset; }
		public Vector2 GetTextureOffset(string propertyName) { return Get(propertyName + "_ST.offset", Vector2.zero); }
	}

	public class Mesh : Object
	{
		List<int[]> submeshes = new List<int[]> { new int[0] };
		public Vector3[] vertices = new Vector3[0], normals = new Vector3[0];
		public Vector2[] uv = new Vector2[0], uv2 = new Vector2[0];
		public Color[] colors = new Color[0];
		public Color32[] colors32 = new Color32[0];
		public Vector4[] tangents = new Vector4[0];
		public Bounds bounds;

		public Vector2[] uv1 { get { return uv2; } set { uv2 = value; } }
		public int vertexCount { get { return vertices.Length; } }
		public int[] triangles { get { return submeshes.SelectMany(t => t).ToArray(); } set { submeshes = new List<int[]> { value }; } }
		public int subMeshCount
		{
			get { return submeshes.Count; }
			set { while (submeshes.Count < value) submeshes.Add(new int[0]); if (submeshes.Count > value) submeshes.RemoveRange(value, submeshes.Count - value); }
		}
		public void SetTriangles(int[] triangles, int submesh) { submeshes[submesh] = triangles; }
		public int[] GetTriangles(int submesh) { return submeshes[submesh]; }
		public void Clear() { Clear(true); }
		public void Clear(bool keepVertexLayout)
		{
			vertices = normals = new Vector3[0]; uv = uv2 = new Vector2[0]; colors = new Color[0]; colors32 = new Color32[0]; tangents = new Vector4[0];
			submeshes = new List<int[]> { new int[0] };
		}
		public void Optimize() { }
		public void RecalculateBounds()
		{
			if (vertices.Length == 0) { bounds = new Bounds(); return; }
			var b = new Bounds(vertices[0], Vector3.zero);
			foreach (var v in vertices) b.Encapsulate(v);
			bounds = b;
		}
		public void RecalculateNormals()
		{
			var n = new Vector3[vertices.Length];
			foreach (var t in submeshes)
				for (int i = 0; i + 2 < t.Length; i += 3)
				{
					var f = Vector3.Cross(vertices[t[i + 1]] - vertices[t[i]], vertices[t[i + 2]] - vertices[t[i]]);
					n[t[i]] += f; n[t[i + 1]] += f; n[t[i + 2]] += f;
				}
			normals = n.Select(v => v.normalized).ToArray();
		}
	}

	public class MeshFilter : Component
	{
		Mesh shared;
		bool own;
		public Mesh sharedMesh { get { return shared; } set { shared = value; own = false; } }
		public Mesh mesh
		{
			get { if (!own) { shared = shared == null ? new Mesh() : (Mesh)Instantiate(shared); own = true; } return shared; }
			set { shared = value; own = true; }
		}
	}

	public class Renderer : Component
	{
		Material[] shared = new Material[0];
		bool own;
		public bool enabled = true, castShadows = true, receiveShadows = true;
		public Material sharedMaterial { get { return shared.Length > 0 ? shared[0] : null; } set { shared = new[] { value }; own = false; } }
		public Material[] sharedMaterials { get { return (Material[])shared.Clone(); } set { shared = (Material[])value.Clone(); own = false; } }
		public Material material { get { return materials.FirstOrDefault(); } set { shared = new[] { value }; own = true; } }
		public Material[] materials
		{
			get
			{
				if (!own) { shared = shared.Select(m => m == null ? null : new Material(m)).ToArray(); own = true; }
				return (Material[])shared.Clone();
			}
			set { shared = (Material[])value.Clone(); own = true; }
		}
		/// <summary>
		/// In Unity, isVisible means some camera renders the object; here it only checks enabled
		/// and active.
		/// </summary>
		public bool isVisible { get { return enabled && gameObject.activeInHierarchy; } }
		/// <summary>
		/// A zero-size box at the transform position, unlike Unity's world-space bounds of the
		/// rendered mesh.
		/// </summary>
		public Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }
	}
	public class MeshRenderer : Renderer { }

	public class Light : Behaviour
	{
		public LightType type = LightType.Point;
		public Color color = Color.white;
		public float intensity = 1f, range = 10f, spotAngle = 30f, shadowStrength = 1f;
		public LightShadows shadows;
	}

	public class ParticleSystem : Component
	{
		[NonSerialized] bool playing;
		public bool isPlaying { get { return playing; } }
		public void Play() { playing = true; }
		public void Stop() { playing = false; }
	}

	public static class RenderSettings
	{
		public static Color ambientLight = Color.gray, fogColor = Color.gray;
		public static bool fog;
		public static float fogDensity, fogStartDistance, fogEndDistance;
	}

	public static class QualitySettings
	{
		public static int pixelLightCount = 4, antiAliasing, vSyncCount;
		public static ShadowProjection shadowProjection;
		public static float shadowDistance = 150f;
	}
	public enum ShadowProjection { CloseFit = 0, StableFit = 1 }

	public static class Graphics
	{
		public static void DrawMesh(Mesh mesh, Vector3 position, Quaternion rotation, Material material, int layer) { }
		public static void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int layer) { }
	}

	public class AudioClip : Object
	{
		public float length { get; private set; }
		public int samples { get; private set; }
		public int frequency { get; private set; }
		public int channels { get; private set; }
		public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool _3D, bool stream)
		{
			return new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency, length = (float)lengthSamples / frequency };
		}
	}

	public class AudioSource : Behaviour
	{
		[NonSerialized] float started = -1f, pausedAt = -1f;
		public AudioClip clip;
		public float volume = 1f, pitch = 1f;
		public bool loop, playOnAwake = true, mute;
		public bool isPlaying { get { return started >= 0f && pausedAt < 0f && (loop || clip == null || Time.realtimeSinceStartup - started < clip.length); } }
		public float time { get { return started < 0f ? 0f : (pausedAt >= 0f ? pausedAt : Time.realtimeSinceStartup) - started; } }
		public void Play() { started = pausedAt >= 0f ? Time.realtimeSinceStartup - (pausedAt - started) : Time.realtimeSinceStartup; pausedAt = -1f; }
		public void Pause() { if (isPlaying) pausedAt = Time.realtimeSinceStartup; }
		public void Stop() { started = pausedAt = -1f; }
		public void PlayOneShot(AudioClip clip) { }
		public void PlayOneShot(AudioClip clip, float volumeScale) { }
	}

	public class AnimationState
	{
		public string name;
		public float time, speed = 1f, weight, length = 1f;
		public bool enabled;
		public WrapMode wrapMode;
		public float normalizedTime { get { return time / length; } set { time = value * length; } }
	}

	public class Animation : Behaviour, System.Collections.IEnumerable
	{
		[NonSerialized] Dictionary<string, AnimationState> states = new Dictionary<string, AnimationState>();
		[NonSerialized] List<string> queue = new List<string>();
		internal static List<Animation> all = new List<Animation>();
		internal override void Added() { all.Add(this); }
		public bool playAutomatically = true;
		public WrapMode wrapMode;

		public AnimationState this[string name]
		{
			get
			{
				AnimationState s;
				if (!states.TryGetValue(name, out s)) states[name] = s = new AnimationState { name = name, wrapMode = wrapMode };
				return s;
			}
		}
		public System.Collections.IEnumerator GetEnumerator() { return states.Values.ToList().GetEnumerator(); }
		public bool isPlaying { get { return states.Values.Any(s => s.enabled); } }
		public bool IsPlaying(string name) { return this[name].enabled; }

		public bool Play() { return Play(states.Keys.FirstOrDefault() ?? ""); }
		public bool Play(string animation) { return Play(animation, PlayMode.StopSameLayer); }
		/// <summary>
		/// Stops every other state whatever the mode; Unity's StopSameLayer stops only states on
		/// the same layer.
		/// </summary>
		public bool Play(string animation, PlayMode mode)
		{
			foreach (var s in states.Values) if (s.name != animation) s.enabled = false;
			var st = this[animation];
			if (!st.enabled) st.time = 0f;
			st.enabled = true; st.weight = 1f;
			queue.Clear();
			return true;
		}
		/// <summary>
		/// Switches at once with no blending, unlike Unity's cross-fade over fadeLength.
		/// </summary>
		public void CrossFade(string animation) { Play(animation); }
		public void CrossFade(string animation, float fadeLength) { Play(animation); }
		public void CrossFade(string animation, float fadeLength, PlayMode mode) { Play(animation); }
		public AnimationState CrossFadeQueued(string animation) { return CrossFadeQueued(animation, 0.3f, QueueMode.CompleteOthers); }
		public AnimationState CrossFadeQueued(string animation, float fadeLength) { return CrossFadeQueued(animation, fadeLength, QueueMode.CompleteOthers); }
		public AnimationState CrossFadeQueued(string animation, float fadeLength, QueueMode queue) { return PlayQueued(animation, queue); }
		public AnimationState PlayQueued(string animation) { return PlayQueued(animation, QueueMode.CompleteOthers); }
		public AnimationState PlayQueued(string animation, QueueMode queue)
		{
			if (queue == QueueMode.PlayNow || !isPlaying) Play(animation);
			else this.queue.Add(animation);
			return this[animation];
		}
		public void Stop() { foreach (var s in states.Values) { s.enabled = false; s.time = 0f; } queue.Clear(); }
		public void Stop(string name) { this[name].enabled = false; this[name].time = 0f; }

		internal void Advance()
		{
			if (!enabled) return;
			foreach (var s in states.Values.Where(s => s.enabled).ToList())
			{
				// wrapMode is not applied and length is 1 unless set, so an ended state stays
				// enabled with its time still growing when nothing is queued; Unity takes length
				// from the clip.
				s.time += Time.deltaTime * s.speed;
				if (s.time < s.length || queue.Count == 0) continue;
				var next = queue[0];
				queue.RemoveAt(0);
				s.enabled = false;
				var q = this[next];
				q.time = 0f; q.enabled = true; q.weight = 1f;
			}
		}
	}

	public static class Resources
	{
		public static Object Load(string path) { return Load(path, typeof(Object)); }
		public static Object Load(string path, Type systemTypeInstance)
		{
			// Any path gives a new object named after its last segment; Unity returns null when
			// nothing is found at the path.
			var o = systemTypeInstance == typeof(Texture2D) ? new Texture2D(1, 1) : (Object)Activator.CreateInstance(systemTypeInstance, true);
			o.name = path.Substring(path.LastIndexOf('/') + 1);
			return o;
		}
		public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }
		public static Object[] FindObjectsOfTypeAll(Type type)
		{
			var found = Font.all.Where(type.IsInstanceOfType).Cast<Object>().ToList();
			foreach (var go in GameObject.all)
			{
				if (type.IsInstanceOfType(go)) found.Add(go);
				found.AddRange(go.components.Where(c => !c.destroyed && type.IsInstanceOfType(c)));
			}
			return found.ToArray();
		}
	}
}

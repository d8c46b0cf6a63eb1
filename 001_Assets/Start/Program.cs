// The start: does the Unity scene's part (the scene's objects, blank placeholder art and prefabs in the inspector fields), then runs the frame loop on a run script.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Timber_and_Stone;

/// <summary>
/// Builds the scene in code. Load creates the manager, controller and world-map objects inactive,
/// fills their serialized fields through Fill, Prefab and Inspector, and only then activates them.
/// </summary>
public static class Scene
{
	/// <summary>
	/// Caches every named scene object and prefab for Load, Inspector and Prefab. The first Prefab
	/// call for a name builds it, and later calls return the same Transform, so the fields Fill
	/// sets and the values Inspector sets reach one shared object. Load clears it, so each Load
	/// builds a fresh set.
	/// </summary>
	static Dictionary<string, Transform> prefabs = new Dictionary<string, Transform>();
	// Fields the game sets while it runs: the scene leaves them empty.
	static HashSet<string> runtime = new HashSet<string> { "designSelection", "mapSelectorObj", "adventureStorage", "hallZone", "unitToFollow", "chopper" };
	// Prefabs named after the inspector field that holds them: their tag and the components the code takes from them.
	static Dictionary<string, object[]> prefabParts = new Dictionary<string, object[]> {
		{ "sun", new object[] { "Untagged", typeof(Light) } },
		{ "sunLight", new object[] { "Untagged", typeof(Light) } }, { "moonLight", new object[] { "Untagged", typeof(Light) } },
		{ "chunkObject", new object[] { "Untagged", typeof(MeshFilter), typeof(MeshRenderer) } },
		{ "humanSettler", new object[] { "ControllableUnit", typeof(HumanEntity), typeof(Animation), typeof(BoxCollider), typeof(AudioSource) } },
		{ "merchant", new object[] { "Merchant", typeof(HumanEntity), typeof(Animation), typeof(BoxCollider), typeof(AudioSource) } },
		{ "chicken", new object[] { "Chicken", typeof(WildFauna), typeof(Animation), typeof(BoxCollider), typeof(AudioSource) } },
		{ "chicken2", new object[] { "Chicken", typeof(WildFauna), typeof(Animation), typeof(BoxCollider), typeof(AudioSource) } },
		{ "boar0", new object[] { "Boar", typeof(WildFauna), typeof(Animation), typeof(BoxCollider), typeof(AudioSource) } },
		{ "sheep0", new object[] { "Sheep", typeof(WildFauna), typeof(Animation), typeof(BoxCollider), typeof(AudioSource) } },
		{ "wolfEnemies0", new object[] { "Wolf", typeof(Enemy), typeof(Animation), typeof(BoxCollider), typeof(AudioSource) } },
		{ "goblinEnemies0", new object[] { "Goblin", typeof(Enemy), typeof(Animation), typeof(BoxCollider), typeof(AudioSource) } },
		{ "mountedGoblin", new object[] { "Goblin", typeof(Enemy), typeof(Animation), typeof(BoxCollider), typeof(AudioSource) } },
		{ "skeletonEnemies0", new object[] { "Skeleton", typeof(Enemy), typeof(Animation), typeof(BoxCollider), typeof(AudioSource) } },
		{ "spiderEnemies0", new object[] { "Spider", typeof(Enemy), typeof(Animation), typeof(BoxCollider), typeof(AudioSource) } },
		{ "necromancer", new object[] { "Necromancer", typeof(Enemy), typeof(Animation), typeof(BoxCollider), typeof(AudioSource) } },
		{ "loadingObj", new object[] { "Untagged", typeof(GUIText) } },
		{ "mapSelector", new object[] { "Untagged", typeof(StartSelector), typeof(MeshRenderer) } },
		{ "waterChunkObj", new object[] { "Untagged", typeof(WaterChunk), typeof(MeshFilter), typeof(MeshRenderer) } },
		{ "arrowObj", new object[] { "Arrow", typeof(Arrow), typeof(BoxCollider), typeof(Rigidbody) } }, { "humanArrow", new object[] { "Arrow", typeof(Arrow), typeof(BoxCollider), typeof(Rigidbody) } },
		{ "fireArrowObj", new object[] { "Arrow", typeof(Arrow), typeof(BoxCollider), typeof(Rigidbody) } }, { "fireArrow", new object[] { "Arrow", typeof(Arrow), typeof(BoxCollider), typeof(Rigidbody) } }, { "fireObj", new object[] { "Untagged", typeof(Fire), typeof(AudioSource) } },
		{ "treeFireObj", new object[] { "Untagged", typeof(Fire), typeof(AudioSource) } }, { "goblinFireObj", new object[] { "GoblinFire", typeof(BuildStructure), "Point light" } },
		{ "farmDesignation", new object[] { "Untagged", typeof(FarmDesignation), typeof(MeshRenderer) } },
		{ "hallDesignation", new object[] { "Untagged", typeof(HallDesignation), typeof(MeshRenderer) } },
		{ "livestockDesignation", new object[] { "Untagged", typeof(LivestockDesignation), typeof(MeshRenderer) } },
		{ "roadDesignation", new object[] { "Untagged", typeof(RoadDesignation), typeof(MeshRenderer) } },
		{ "fence", new object[] { "Untagged", typeof(Fence) } }, { "minetracks", new object[] { "Untagged", typeof(Minetrack) } },
		{ "buildSelector", new object[] { "Untagged", typeof(MeshFilter), typeof(MeshRenderer) } },
		{ "roadObject", new object[] { "Untagged", typeof(MeshRenderer) } },
		{ "buildObject", new object[] { "Untagged", typeof(MeshRenderer) } }, { "mineObject", new object[] { "Untagged", typeof(BoxCollider), typeof(MeshRenderer) } },
		{ "cube", new object[] { "Untagged", typeof(MeshFilter), typeof(MeshRenderer) } },
		{ "guardPointSelector", new object[] { "Untagged", typeof(GuardPoint), "HIGHLIGHT", "CHUNKMESH" } },
		{ "patrolPointSelector", new object[] { "Untagged", typeof(PatrolSelector), typeof(Animation) } }, { "line", new object[] { "Untagged", typeof(MeshFilter), typeof(MeshRenderer), typeof(FlatLineRenderer) } },
		{ "tree", TreeParts() },
		{ "treeObject", TreeParts() },
		{ "shrubObject", new object[] { "Shrub", typeof(Shrub), typeof(BoxCollider), "bushEmpty", "bushRed", "bushPurple" } },
	};

	/// <summary>
	/// The order of calls matters. Structures.Load must run before buildObjects[0] is read. Fill
	/// must run before Inspector, which indexes prefabs entries that only exist once Fill has met
	/// fields of those names. Activation comes last.
	/// </summary>
	public static void Load()
	{
		// Tiles.Write only adds tile files that are missing, and CreateDirectory does nothing when
		// saves already exists, so repeated starts keep earlier files.
		Tiles.Write();
		System.IO.Directory.CreateDirectory("saves");
		Runner.Reset();
		// Without this, Prefab would return Transforms cached by an earlier Load.
		prefabs.Clear();
		// All these components share one inactive GameObject, so GetComponent on managers finds
		// each of them later in Load and Inspector.
		var managers = Inactive("Managers", typeof(AssetManager), typeof(TextureManager), typeof(Options), typeof(ResourceManager), typeof(ChunkManager),
			typeof(WorldManager), typeof(Noise), typeof(TerrainObjectManager), typeof(WaterManager), typeof(TimeManager), typeof(UnitManager),
			typeof(DesignationManager), typeof(DesignManager), typeof(CraftingManager), typeof(MusicManager), typeof(PluginManager), typeof(GUIManager),
			typeof(NotificationWindow), typeof(MainMenus), typeof(ContextWindow), typeof(DesignMenu), typeof(ResourcesMenu), typeof(StorageMenu),
			typeof(CraftingQueueWindow), typeof(HumanSettlerWindow), typeof(FPSCounter), typeof(AudioSource));
		var controller = Inactive("Controller", typeof(ControlPlayer), typeof(MigrantFactionController));
		var worldMap = Inactive("World Map", typeof(MapManager));
		// Twenty-five mesh children of the world map, each at local (-6.4, 0, -6.4), which is half
		// of the pick plane's 12.8 width. Seen from a mesh's own origin, the pick plane's centre
		// sits at (6.4, 1.6, 6.4).
		var mapMesh = new Transform[25];
		for (int i = 0; i < mapMesh.Length; i++)
		{
			mapMesh[i] = new GameObject("Map Mesh " + i, typeof(MeshFilter), typeof(MeshRenderer)).transform;
			mapMesh[i].parent = worldMap.transform;
			mapMesh[i].localPosition = new Vector3(-6.4f, 0f, -6.4f);
		}
		worldMap.GetComponent<MapManager>().mapMesh = mapMesh;
		var pickPlane = new GameObject("PickPlane", typeof(BoxCollider));
		pickPlane.tag = "PickPlane";
		pickPlane.transform.parent = worldMap.transform;
		pickPlane.transform.localPosition = new Vector3(0f, 1.6f, 0f);
		// A zero-height box of 12.8 by 12.8 placed 1.6 above the world map's origin and tagged
		// PickPlane.
		pickPlane.GetComponent<BoxCollider>().size = new Vector3(12.8f, 0f, 12.8f);
		prefabs["controllerObj"] = controller.transform;
		prefabs["RTScamera"] = Camera("RTS Camera", controller, "MainCamera");
		// Each of the three is a main camera; ControlPlayer enables one at a time
		prefabs["fullCamera"] = Camera("Full Camera", controller, "MainCamera");
		prefabs["adventurerCam"] = Camera("Adventurer Camera", controller, "MainCamera");
		// Only the RTS camera stays enabled at start; one chained assignment switches off the
		// other two.
		prefabs["fullCamera"].camera.enabled = prefabs["adventurerCam"].camera.enabled = false;
		// The three camera* keys alias the same Transforms as RTScamera, fullCamera and
		// adventurerCam, so a field with either name gets the same camera.
		prefabs["cameraMain"] = prefabs["RTScamera"]; prefabs["cameraFC"] = prefabs["fullCamera"]; prefabs["cameraFP"] = prefabs["adventurerCam"];
		// Because of those aliases, each of the three cameras gets exactly one
		// SSAOEffectDepthCutoff.
		foreach (var name in new[] { "cameraMain", "cameraFC", "cameraFP" }) prefabs[name].gameObject.AddComponent<SSAOEffectDepthCutoff>();
		foreach (var camera in new[] { prefabs["RTScamera"], prefabs["fullCamera"] })
		{
			// At (0, 3, -3) with a 45-degree pitch, the camera's forward (0, -0.707, 0.707) meets
			// the controller's origin after about 4.24 units: 3 down and 3 ahead.
			camera.localPosition = new Vector3(0f, 3f, -3f);
			camera.localEulerAngles = new Vector3(45f, 0f, 0f);
		}
		prefabs["mapCamera"] = Camera("Map Camera", worldMap, "Untagged");
		// With its parent at x 1000 and a local height of 950, the map camera sits at world (1000,
		// 950, 0).
		worldMap.transform.position = new Vector3(1000f, 0f, 0f);
		prefabs["mapCamera"].localPosition = new Vector3(0f, 950f, 0f);
		// A world x rotation of 90 points the camera straight down.
		prefabs["mapCamera"].eulerAngles = new Vector3(90f, 0f, 0f);
		prefabs["mapCamera"].camera.orthographic = true;
		// Orthographic size 2 shows 4 units from the top of the view to the bottom.
		prefabs["mapCamera"].camera.orthographicSize = 2f;
		prefabs["mapCamera"].camera.enabled = false;
		prefabs["sky"] = new GameObject("Sky").transform;
		// Child reuses existing children by name, so the first two paths share one Sun object that
		// holds SunLight and MoonLight, each with its billboard, next to a separate skydome under
		// Sky.
		foreach (var path in new[] { "Sun/SunLight/SunBillboard", "Sun/MoonLight/MoonBillboard", "skydome" }) Child(prefabs["sky"], path.Split('/'));
		// Must come before the next line: Structures.Load fills buildObjects, and its first entry
		// is the wagon.
		Structures.Load(managers.GetComponent<ResourceManager>(), managers.GetComponent<GUIManager>());
		prefabs["wagonObject"] = managers.GetComponent<ResourceManager>().buildObjects[0];
		prefabs["wagonObject"].GetComponent<BuildStructure>().choosing = true;
		// Fill runs on every MonoBehaviour of the three objects while they are still inactive. Any
		// Transform or GameObject field it meets is built and cached through Prefab.
		foreach (var go in new[] { managers, controller, worldMap })
			foreach (var c in go.GetComponents<MonoBehaviour>()) Fill(c);
		// Inspector comes after Fill so that its values replace what Fill put in.
		Inspector(managers, worldMap);
		// Components added to an inactive GameObject get Awake and OnEnable only on activation, so
		// activating last lets them start with every field already set.
		foreach (var go in new[] { managers, controller, worldMap }) go.SetActive(true);
	}

	/// <summary>
	/// The object is deactivated before any component is added, so none of them runs Awake before
	/// Load has set its fields.
	/// </summary>
	static GameObject Inactive(string name, params Type[] components)
	{
		var go = new GameObject(name);
		go.SetActive(false);
		foreach (var t in components) go.AddComponent(t);
		return go;
	}

	/// <summary>
	/// With a null parent the camera object stays at the scene root.
	/// </summary>
	static Transform Camera(string name, GameObject parent, string tag)
	{
		var go = new GameObject(name, typeof(Camera), typeof(AudioSource));
		go.tag = tag;
		if (parent != null) go.transform.parent = parent.transform;
		return go.transform;
	}

	// The inspector's part: every empty object field gets a blank placeholder or a prefab named after the field.
	static void Fill(object target)
	{
		// Walks from the runtime type up through its base classes and stops at the first type from
		// the assembly that defines MonoBehaviour. DeclaredOnly makes each class list only its own
		// fields, so no field is visited twice.
		for (var type = target.GetType(); type.Assembly != typeof(MonoBehaviour).Assembly; type = type.BaseType)
			foreach (var f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
			{
				// Skips private fields without [SerializeField], names in runtime, fields already
				// set, and multi-dimensional arrays. Since && binds tighter than ||, the first two
				// tests form one clause. Value-type fields box to a non-null value, so ints,
				// floats, vectors and other structs are never touched.
				if (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null || runtime.Contains(f.Name) || f.GetValue(target) != null || f.FieldType.IsArray && f.FieldType.GetArrayRank() > 1) continue;
				// When Array or Placeholder gives null, a public field falls back to Serialized's
				// empty value and a private one stays null.
				object value = f.FieldType.IsArray ? Array(f.FieldType.GetElementType(), f.Name) : Placeholder(f.FieldType, f.Name);
				if (value == null && f.IsPublic) value = Serialized(f.FieldType);
				if (value != null) f.SetValue(target, value);
			}
	}

	/// <summary>
	/// Probes element 0 first and returns null if Placeholder has nothing for the element type.
	/// Otherwise each element is named after the field plus its index, e.g. wolfEnemies0 to
	/// wolfEnemies4, and Prefab maps each of those names to wolfEnemies0's parts.
	/// </summary>
	static object Array(Type element, string name)
	{
		if (Placeholder(element, name + 0) == null) return null;
		// resourceIcons gets 256 entries; every other array gets 5.
		var array = System.Array.CreateInstance(element, name == "resourceIcons" ? 256 : 5);
		for (int i = 0; i < array.Length; i++) array.SetValue(Placeholder(element, name + i), i);
		return array;
	}

	// Unity's serializer leaves no public field of a serializable type null: strings, arrays, lists and [Serializable] classes start empty.
	static object Serialized(Type type)
	{
		if (type == typeof(string)) return string.Empty;
		if (type.IsArray) return System.Array.CreateInstance(type.GetElementType(), 0);
		// A List<> of any element type, or a concrete, non-delegate [Serializable] class from the
		// game's assembly with a parameterless constructor, gets a new instance. Anything else
		// returns null.
		if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>) || type.Assembly == typeof(GUIManager).Assembly && type.IsSerializable && type.IsClass && !type.IsAbstract && type.GetConstructor(Type.EmptyTypes) != null && !typeof(Delegate).IsAssignableFrom(type))
			return Activator.CreateInstance(type);
		return null;
	}

	/// <summary>
	/// Returns null for any type not listed, which Fill and Array read as having no value.
	/// </summary>
	static object Placeholder(Type type, string name)
	{
		// A linear curve from (0, 0) to (1, 1).
		if (type == typeof(AnimationCurve)) return new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 1));
		if (type == typeof(Texture2D) || type == typeof(Texture)) return new Texture2D(1, 1);
		// Materials and shaders look up a shader named after the field.
		if (type == typeof(Material)) return new Material(Shader.Find(name));
		if (type == typeof(Shader)) return Shader.Find(name);
		// 44100 * 60 = 2,646,000 mono samples at 44100 Hz, which makes a 60-second clip.
		if (type == typeof(AudioClip)) return AudioClip.Create(name, 44100 * 60, 1, 44100, false, false);
		if (type == typeof(Font)) return new Font(name);
		if (type == typeof(GUIStyle)) return new GUIStyle();
		if (type == typeof(GUISkin)) return new GUISkin();
		if (type == typeof(Mesh)) return new Mesh();
		// Transform and GameObject fields take the prefab named after the field.
		if (type == typeof(Transform)) return Prefab(name);
		if (type == typeof(GameObject)) return Prefab(name).gameObject;
		return null;
	}

	/// <summary>
	/// Gives the tag Tree, TreeFlora, BoxCollider, three burnt stumps, then five children for each
	/// of four kinds. PineTree1A/Tree and PineTree1A/Stump share one PineTree1A parent, because
	/// Child reuses it. Each call returns a new array, so tree and treeObject get separate ones.
	/// </summary>
	static object[] TreeParts()
	{
		var parts = new List<object> { "Tree", typeof(TreeFlora), typeof(BoxCollider), "burntstump1", "burntstump2", "burntstump3" };
		foreach (var kind in new[] { "Pine", "Fir", "Oak", "Birch" })
			parts.AddRange(new[] { kind + "Stump", kind + "Sapling", kind + "Tree1", kind + "Tree1A/Tree", kind + "Tree1A/Stump" });
		return parts.ToArray();
	}

	/// <summary>
	/// Descends one name at a time, so the last name ends up deepest. A child found by name is
	/// reused; otherwise one is created with MeshFilter, MeshRenderer, Animation and a material
	/// whose shader has the same name.
	/// </summary>
	static void Child(Transform parent, string[] path)
	{
		foreach (var name in path)
		{
			var child = parent.FindChild(name);
			if (child == null)
			{
				child = new GameObject(name, typeof(MeshFilter), typeof(MeshRenderer), typeof(Animation)).transform;
				child.renderer.sharedMaterial = new Material(Shader.Find(name));
				child.parent = parent;
			}
			parent = child;
		}
	}

	// The inspector's values that a blank placeholder can't give.
	static void Inspector(GameObject managers, GameObject worldMap)
	{
		var options = managers.GetComponent<Options>();
		// actions and keys are parallel arrays of 24: entry i of keys is the key for entry i of
		// actions. For example, Camera Zoom In at index 13 gets KeyCode.R.
		options.actions = new[] { "Pause", "Unit Info", "Unit Profession", "Unit Equipment", "Unit Preferences", "Unit Halt", "Unit Idle", "Tab Forward",
			"Tab Backward", "Camera Forward", "Camera Backward", "Camera Left", "Camera Right", "Camera Zoom In", "Camera Zoom Out", "Camera Rotate Left",
			"Camera Rotate Right", "Depth Level Down", "Depth Level Up", "Menu", "Cancel", "Structure Rotate", "Grid Toggle", "Hover Info" };
		options.keys = new[] { KeyCode.Space, KeyCode.I, KeyCode.P, KeyCode.E, KeyCode.O, KeyCode.H, KeyCode.U, KeyCode.Tab, KeyCode.BackQuote,
			KeyCode.W, KeyCode.S, KeyCode.A, KeyCode.D, KeyCode.R, KeyCode.F, KeyCode.Q, KeyCode.E, KeyCode.PageDown, KeyCode.PageUp, KeyCode.Escape,
			KeyCode.Backspace, KeyCode.X, KeyCode.G, KeyCode.LeftAlt };
		// modifiers has the same length as keys, and a new KeyCode array holds KeyCode.None in
		// every slot.
		options.modifiers = new KeyCode[options.keys.Length];
		options.toggleOptions = new bool[14];
		options.scrollSpeed = options.zoomSpeed = options.rotateSpeed = 1f;
		options.musicVolume = options.soundfxVolume = 0.5f;
		options.drawDistance = 40f;
		options.resolution = new Timber_and_Stone.Vector2i(1280, 720);
		managers.GetComponent<ResourceManager>().currentStored = new float[11];
		managers.GetComponent<ResourceManager>().listIndexPickaxe = new List<int> { 70, 71, 72 };
		managers.GetComponent<ResourceManager>().listIndexHoe = new List<int> { 73, 74, 75 };
		var lists = managers.GetComponent<ResourceManager>();
		lists.listIndexSword = new List<int> { 90, 91, 92, 93 };
		lists.listIndexPolearm = new List<int> { 105, 106, 107, 108 };
		lists.listIndexBow = new List<int> { 94, 95, 96, 97 };
		lists.listIndexCrossbow = new List<int> { 98 };
		// The best and worst arrow lists hold the same three ids in opposite orders.
		lists.listIndexArrowBest = new List<int> { 101, 100, 99 };
		lists.listIndexArrowWorst = new List<int> { 99, 100, 101 };
		lists.listIndexArrowFire = new List<int> { 102 };
		lists.listIndexCrossbowBolt = new List<int> { 103 };
		lists.listIndexAxe = new List<int> { 76, 77, 78 };
		lists.listIndexHammer = new List<int> { 67, 68, 69 };
		lists.listIndexFishingPole = new List<int> { 79, 80 };
		lists.listIndexShears = new List<int> { 62, 63 };
		lists.listIndexKnife = new List<int> { 60, 61 };
		lists.listIndexTongs = new List<int> { 64, 65, 66 };
		lists.listIndexCrook = new List<int> { 84 };
		lists.listIndexSaw = new List<int> { 81, 85, 82 };
		lists.listIndexLightHelm = new List<int> { 126, 127 };
		lists.listIndexHeavyHelm = new List<int> { 128, 129, 130, 131 };
		lists.listIndexLightChest = new List<int> { 120, 121, 122 };
		lists.listIndexHeavyChest = new List<int> { 123, 124, 125 };
		lists.listIndexLightLegs = new List<int> { 132, 133 };
		lists.listIndexHeavyLegs = new List<int> { 134, 135, 136 };
		lists.listIndexShield = new List<int> { 137, 138, 139, 140 };
		lists.listIndexTorch = new List<int> { 83 };
		lists.listIndexFood = new List<int> { 4 };
		// Clears the prefab that Fill put in this field. The goblinFireObj prefab itself stays
		// cached and is set up further below.
		managers.GetComponent<WorldManager>().goblinFireObj = null;
		var gui = managers.GetComponent<GUIManager>();
		gui.topTotal = 5;
		gui.topStartY = 6;
		gui.topButtonHeight = 28;
		gui.topButtonWidth = 160;
		gui.topXSpacing = 4;
		gui.indexesBuildMats = new List<int> { 1, 2, 3, 5, 9, 19, 20, 21, 22, 23, 24 };
		gui.indexesFarmingMats = new List<int> { 30, 31, 32, 33, 34, 35, 36, 37 };
		gui.indexesProcessedMats = new List<int> { 40, 41, 42, 43, 44, 45, 46, 47, 48, 49, 50, 51, 52, 53, 54, 55, 56, 18 };
		gui.rawMatsSortType = new[] { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13, 14, 15, 16, 17, 19, 20, 21, 22, 23, 24 };
		gui.toolsSortType = new[] { 60, 61, 62, 63, 64, 65, 66, 67, 68, 69, 70, 71, 72, 73, 74, 75, 76, 77, 78, 79, 80, 81, 85, 82, 83, 84 };
		gui.weaponsSortType = new[] { 90, 91, 92, 93, 105, 106, 107, 108, 109, 94, 95, 96, 97, 98, 99, 100, 101, 102, 103, 104 };
		gui.armorSortType = new[] { 126, 127, 128, 129, 130, 131, 120, 121, 122, 123, 124, 125, 132, 133, 134, 135, 136, 137, 138, 139, 140 };
		var units = managers.GetComponent<UnitManager>();
		// A centre of 0.2 with a height of 0.4 makes the box span 0 to 0.4 above the settler's
		// origin.
		prefabs["humanSettler"].GetComponent<BoxCollider>().center = new Vector3(0f, 0.2f, 0f);
		prefabs["humanSettler"].GetComponent<BoxCollider>().size = new Vector3(0.1f, 0.4f, 0.1f);
		// Seven goblin kinds, as the invasions pick them by index (1 to 6); kinds 4 and 5 are archers, who shoot from further off. Each kind saves its index.
		units.goblinEnemies = new Transform[7];
		// goblinEnemies0 to goblinEnemies4 are the cached Transforms Fill already made. 5 and 6
		// are new and, through digit trimming in Prefab, take goblinEnemies0's tag and parts.
		for (int i = 0; i < units.goblinEnemies.Length; i++) units.goblinEnemies[i] = Prefab("goblinEnemies" + i);
		// The last two prefabs are wrapped in one-element arrays, so each gets index 0. The other
		// arrays come from Fill (five each) or the line above (seven). The kinds ==
		// units.goblinEnemies test below is a reference check against this array.
		foreach (var kinds in new[] { units.wolfEnemies, units.goblinEnemies, units.skeletonEnemies, units.spiderEnemies, new[] { units.mountedGoblin }, new[] { units.necromancer } })
			for (int i = 0; i < kinds.Length; i++)
			{
				var enemy = kinds[i].GetComponent<Enemy>();
				// The tag comes from prefabParts, e.g. Wolf or Goblin.
				enemy.unitName = kinds[i].tag;
				enemy.index = i;
				enemy.health = enemy.maxHealth = 60f;
				enemy.attackDamage = 10f;
				enemy.attackRange = 0.4f;
				enemy.vision = 5f;
				enemy.walkSpeed = 0.3f;
				enemy.action = "idle";
				kinds[i].GetComponent<BoxCollider>().center = new Vector3(0f, 0.2f, 0f);
				kinds[i].GetComponent<BoxCollider>().size = new Vector3(0.1f, 0.4f, 0.1f);
				// Only goblin kinds 4 and 5 keep the arrowObj Fill gave them; every other enemy's
				// arrowObj is cleared.
				if (kinds == units.goblinEnemies && (i == 4 || i == 5)) enemy.attackRange = 3f;
				else enemy.arrowObj = null;
			}
		foreach (var name in new[] { "arrowObj", "fireArrowObj", "humanArrow", "fireArrow" })
		{
			// Prefab returns the cached Transform on each call, so these three lines change one
			// prefab per name.
			Prefab(name).GetComponent<Arrow>().arrowSpeed = 3f;
			Prefab(name).GetComponent<BoxCollider>().size = Vector3.one * 0.05f;
			Prefab(name).GetComponent<BoxCollider>().isTrigger = true;
		}
		Prefab("arrowObj").GetComponent<Arrow>().fireObj = Prefab("humanArrow").GetComponent<Arrow>().fireObj = null;
		// The goblins' camp fire: built as it is made, burning down from a full light to nothing
		Prefab("goblinFireObj").GetComponent<BuildStructure>().isBuilt = true;
		Prefab("goblinFireObj").GetComponent<BuildStructure>().fire = 1f;
		// The Point light child exists because goblinFireObj's parts list it; this line adds its
		// Light.
		Prefab("goblinFireObj").FindChild("Point light").gameObject.AddComponent<Light>();
		foreach (var name in new[] { "fireObj", "treeFireObj" })
		{
			Prefab(name).GetComponent<Fire>().fireDuration = 20f;
			// All four fireExpansion slots start false.
			Prefab(name).GetComponent<Fire>().fireExpansion = new bool[4];
		}
		units.randomNames = new[] { "Aldric", "Bram", "Cedric", "Doran", "Edwin", "Finn", "Gareth", "Hugh", "Ivo", "Jory" };
		units.randomNamesFemale = new[] { "Ada", "Bryn", "Cora", "Edith", "Freya", "Gwen", "Hilda", "Isolde", "Joan", "Kara" };
		units.randomSurNames = new[] { "Ashford", "Brook", "Cooper", "Fletcher", "Mason", "Thatcher" };
		units.randomPledgeNames = new[] { "Lee", "Mara" };
		// tileSet must already hold a Material from Fill; its texture is set to a blank 1024 by
		// 1024 one.
		managers.GetComponent<AssetManager>().tileSet.mainTexture = new Texture2D(1024, 1024);
		var map = worldMap.GetComponent<MapManager>();
		map.continentFrequency = 0.005f;
		map.continentPersistence = map.mountainPersistence = 0.5f;
		map.mountainFrequency = 0.01f;
		map.mountainOffset = 1f;
		map.mountainGain = 2f;
		// Three shared materials looked up by shader name, in the order terrain, water, cutout.
		prefabs["chunkObject"].renderer.sharedMaterials = new[] { new Material(Shader.Find("terrain")), new Material(Shader.Find("water")), new Material(Shader.Find("cutout")) };
		prefabs["treeObject"].GetComponent<TreeFlora>().health = 100f;
		// The line prefab becomes a child of the patrolPointSelector prefab.
		prefabs["line"].parent = prefabs["patrolPointSelector"];
		var coast = new Texture2D(256, 1);
		// Multiplying Color.white by the factor scales all four channels, alpha too. Pixels up to
		// i = 68 get 1, i = 92 gets (116 - 92) / 48 = 0.5, and from i = 116 on they get 0.
		for (int i = 0; i < 256; i++) coast.SetPixel(i, 0, Color.white * Mathf.Clamp01((116 - i) / 48f));
		managers.GetComponent<Noise>().coastal = new[] { coast };
	}

	/// <summary>
	/// The new Transform is cached before it is configured. A Fill on its components that meets the
	/// same name then gets the cached object instead of building it again.
	/// </summary>
	static Transform Prefab(string name)
	{
		Transform prefab;
		object[] parts;
		if (prefabs.TryGetValue(name, out prefab)) return prefab;
		prefabs[name] = prefab = Runner.Prefab(name).transform;
		// Names that start with human and contain Model get an Animation, a body child and a chain
		// of bone children down to Bip01 HeadNub. Other names are looked up exactly, then with
		// trailing digits replaced by 0, so sheep3 uses sheep0's parts while chicken2 finds its
		// own entry. With neither match, the prefab is returned with no tag or components set.
		if (name.StartsWith("human") && name.Contains("Model")) parts = new object[] { "Untagged", typeof(Animation), "body", "Bip01/Bip01 Pelvis/Bip01 Spine/Bip01 Neck/Bip01 Head/Bip01 HeadNub" };
		else if (!prefabParts.TryGetValue(name, out parts) && !prefabParts.TryGetValue(name.TrimEnd("0123456789".ToCharArray()) + 0, out parts)) return prefab;
		prefab.tag = (string)parts[0];
		// Types become components, each filled at once by Fill, which may build further prefabs;
		// strings become child paths through Child.
		for (int i = 1; i < parts.Length; i++)
			if (parts[i] is Type) Fill(prefab.gameObject.AddComponent((Type)parts[i]));
			else Child(prefab, ((string)parts[i]).Split('/'));
		return prefab;
	}
}

static class Program
{
	/// <summary>
	/// Needs at least one argument, since reading args[0] with none throws
	/// IndexOutOfRangeException. Load runs first, so the scene exists before Runner.Run.
	/// </summary>
	static void Main(string[] args)
	{
		Scene.Load();
		Runner.Run(args[0]);
	}
}

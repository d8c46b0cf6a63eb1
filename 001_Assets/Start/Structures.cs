// The scene's structure prefabs: ResourceManager.buildObjects (each a BuildStructure with its inspector values, components and children) and GUIManager's lists of their indexes that the design menu offers.
using System;
using System.Collections.Generic;
using UnityEngine;

static class Structures
{
	/// <summary>
	/// Tool ids used as workshop tools. They hold the same ids as ResourceManager's hammer, tongs,
	/// shears, axe and knife lists set in Scene.Inspector.
	/// </summary>
	static readonly int[] hammers = { 67, 68, 69 }, tongs = { 64, 65, 66 }, shears = { 62, 63 }, axes = { 76, 77, 78 }, knives = { 60, 61 };
	/// <summary>
	/// Structures in creation order. A structure's position here is its resourceObjIndex and, after
	/// Load, its index in buildObjects and in GUIManager's index lists.
	/// </summary>
	static List<Transform> built;

	public static void Load(ResourceManager resources, GUIManager gui)
	{
		// A new list on each Load, so a second Load doesn't append to the first.
		built = new List<Transform>();
		// Each list is assigned to GUIManager and kept as a local alias, so Add's menu.Add writes
		// straight into GUIManager.
		List<int> workshops = gui.indexesWorkshops = new List<int>(), doors = gui.indexesDoors = new List<int>(), furniture = gui.indexesFurniture = new List<int>(),
			military = gui.indexesMilitary = new List<int>(), siegecraft = gui.indexesSiegecraft = new List<int>(), lighting = gui.indexesLighting = new List<int>(),
			decor = gui.indexesDecor = new List<int>(), storage = gui.indexesStorage = new List<int>();
		// name, tag, design menu, crafter, tooltip, cost (resource id, amount...), workshop tools, then the components of the prefab and, after a child's name, of that child.
		var wagon = Add("Wagon", "Wagon", null, "Builder", "The settlers' wagon: storage for every kind of goods.", new[] { 3, 10 }, null);
		wagon.storageIndex = 10;
		wagon.storageAmount = 200;
		Add("Workbench", "Workbench", workshops, "Builder", "A bench for crafting; needs a hammer.", new[] { 3, 4 }, hammers);
		Add("Timbering Bench", "Timbering Bench", workshops, "Builder", "Cuts raw wood into timber; needs an axe.", new[] { 3, 4 }, axes);
		Add("Loom", "Loom", workshops, "Builder", "Weaves cloth; needs shears.", new[] { 3, 6 }, shears);
		// AudioSource goes on the root. FORGEFIRE starts a child that takes the ParticleSystem,
		// and Point light starts another that takes the Light, which Add then disables.
		var forge = Add("Forge", "Forge", workshops, "Builder", "Smelts ores, burning coal or wood; needs tongs.", new[] { 2, 10 }, tongs,
			typeof(AudioSource), "FORGEFIRE", typeof(ParticleSystem), "Point light", typeof(Light));
		forge.blacksmith = forge.stonemason = true;
		Add("Anvil", "Anvil", workshops, "Builder", "Forges tools, weapons and armour; needs a hammer.", new[] { 2, 8 }, hammers);
		Add("Tanning Rack", "Tanning Rack", workshops, "Builder", "Tans hides into leather; needs a knife.", new[] { 3, 4 }, knives);
		// Animation goes on the root, while the HingeObject child gets Door and a BoxCollider,
		// which Add sizes like the root's.
		var door = Add("Door", "Door", doors, "Carpenter", "A door settlers open and enemies must break.", new[] { 3, 4 }, null, typeof(Animation), "HingeObject", typeof(Door), typeof(BoxCollider));
		// Moves Add's single (0, 0, 0) block from unwalkable to spacers. Copying has to come
		// before Clear, or nothing would move.
		door.blocksSpacers.AddRange(door.blocksUnwalkable);
		door.blocksUnwalkable.Clear();
		Add("Straw Bed", "Bed", furniture, "Carpenter", "A bed: settlers rest better in it than on the ground.", new[] { 3, 2 }, null).bedQuality = 1.5f;
		Add("Chair", "Chair", furniture, "Carpenter", "A chair to sit on.", new[] { 3, 2 }, null);
		Add("Bench", "Bench", furniture, "Carpenter", "A bench to sit on.", new[] { 3, 3 }, null);
		var trough = Add("Feeding Trough", "Trough", furniture, "Builder", "Herders fill it with wheat to feed the livestock.", new[] { 2, 6 }, null,
			"StoneTroughEmpty", typeof(MeshRenderer), "StoneTroughFull", typeof(MeshRenderer));
		// Only the empty trough renders at first.
		trough.transform.Find("StoneTroughFull").renderer.enabled = false;
		Add("Training Dummy", "Dummy", military, "Engineer", "Infantry train on it.", new[] { 3, 4 }, null, typeof(Dummy));
		// GetComponent returns the root BoxCollider made in Add, so setting it here overrides
		// Add's 0.1 centre and 0.2 size.
		var target = Add("Archery Target", "ArcherTarget", military, "Engineer", "Archers train on it.", new[] { 3, 4 }, null, typeof(ArcheryTarget)).GetComponent<BoxCollider>();
		target.center = new Vector3(0f, 0.2f, 0f);
		target.size = new Vector3(0.2f, 0.4f, 0.2f);
		// Every named child is created directly under the root: Pivot and Barrel get no
		// components, and TargetZone takes the last four types. The parenting is rearranged below.
		var ballista = Add("Ballista", "Ballista", siegecraft, "Engineer", "Shoots bolts at enemies in its target zone.", new[] { 3, 12 }, null,
			typeof(Ballista), typeof(Animation), typeof(AudioSource), "Pivot", "Barrel", "HIGHLIGHT", typeof(MeshRenderer), "TargetZone", typeof(MeshRenderer), typeof(BoxCollider), typeof(TriggerZone), typeof(Rigidbody));
		// Overrides Add's default requiresHammer of true.
		Add("Campfire", "Campfire", lighting, "Builder", "Lights and warms the camp; burns wood.", new[] { 3, 4 }, null,
			typeof(AudioSource), "FIRE", typeof(ParticleSystem), "Point light", typeof(Light)).requiresHammer = false;
		Add("Lamp Post", "Lamp Post", lighting, "Builder", "Lights up at night.", new[] { 3, 3 }, null, "Point light", typeof(Light));
		Add("Pennant Banner", "Banner", decor, "Builder", "A banner waving in the wind.", new[] { 3, 2 }, null,
			typeof(Animation), "Box001", typeof(MeshRenderer), "Object001", typeof(MeshRenderer), "Object002", typeof(MeshRenderer), "Object003", typeof(MeshRenderer), "Object004", typeof(MeshRenderer));
		// Each entry is a structure name and its goods, split on the slash.
		var stores = new[] { "Food Barrel/food and seeds", "Wood Pile/wood", "Mining Pile/masonry", "Metal Bin/metal", "Hay Bale/wheat", "Tool Chest/tools", "Weapon Rack/weapons",
			"Armor Chest/armour", "Treasure Chest/treasure", "Resource Crate/miscellaneous goods" };
		for (int i = 0; i < stores.Length; i++)
		{
			var store = Add(stores[i].Split('/')[0], "Storage", storage, "Builder", "Storage for " + stores[i].Split('/')[1] + ".", new[] { 3, 4 }, null);
			// Store i gets storageIndex i + 1, from 1 to 10. For example, Wood Pile at i = 1 gets
			// 2 and the tooltip Storage for wood.
			store.storageIndex = i + 1;
			store.storageAmount = 100;
		}
		// In no menu. It is linked both ways with the Wood Pile, whose built index is storage[1],
		// as downgrade and upgrade.
		var woodShed = Add("Wood Shed", "Storage", null, "Builder", "Storage for wood.", new[] { 3, 8 }, null);
		woodShed.storageIndex = 2;
		woodShed.storageAmount = 200;
		woodShed.downgradeObj = built[storage[1]];
		built[storage[1]].GetComponent<BuildStructure>().upgradeObj = woodShed.transform;
		// The ballista setup below changes objects that are already in this array.
		resources.buildObjects = built.ToArray();

		var b = ballista.GetComponent<Ballista>();
		b.barrel = ballista.transform.Find("Barrel");
		b.highlight = ballista.transform.Find("HIGHLIGHT");
		b.trigger = ballista.transform.Find("TargetZone");
		// The barrel turns about its local x and tilts about z from Euler(0, 0, 270) and shoots along -right: its pivot turns that forward.
		ballista.transform.Find("Pivot").localPosition = new Vector3(0f, 0.3f, 0f);
		ballista.transform.Find("Pivot").localRotation = Quaternion.Euler(0f, 90f, 90f);
		// Once under Pivot with a zero local position, the barrel sits at the pivot, 0.3 above the
		// ballista's origin.
		b.barrel.parent = ballista.transform.Find("Pivot");
		b.barrel.localPosition = Vector3.zero;
		b.barrel.localRotation = Quaternion.Euler(0f, 0f, 270f);
		b.trigger.parent = b.barrel;
		// A centre of -2 and a length of 4 along the barrel's x make the zone span -4 to 0, so it
		// runs 4 units out along the barrel's -right axis.
		b.trigger.localPosition = new Vector3(-2f, 0f, 0f);
		b.trigger.localRotation = Quaternion.identity;
		b.trigger.GetComponent<BoxCollider>().size = new Vector3(4f, 1f, 1f);
		b.trigger.GetComponent<BoxCollider>().center = Vector3.zero;
		b.highlight.renderer.enabled = false;
		b.targetMaterial = new Material(Shader.Find("targetMaterial"));
		b.highlightMaterial = new Material(Shader.Find("highlightMaterial"));
		// The bolt's trigger box is 0.4 long on z and 0.05 wide; its Arrow speed is 10, against 3
		// for the arrow prefabs in Scene.
		var bolt = Runner.Prefab("Ballista Bolt");
		bolt.tag = "Arrow";
		bolt.AddComponent<BoxCollider>().size = new Vector3(0.05f, 0.05f, 0.4f);
		bolt.collider.isTrigger = true;
		bolt.AddComponent<Rigidbody>();
		bolt.AddComponent<Arrow>().arrowSpeed = 10f;
		bolt.GetComponent<Arrow>().destroyBlockParticles = Runner.Prefab("destroyBlockParticles").transform;
		b.ammoObj = bolt.transform;
	}

	/// <summary>
	/// Types before any string in parts go on the root. Each string creates a new child directly
	/// under the root, with no nested paths unlike Scene.Child, and the types after it go on that
	/// child.
	/// </summary>
	static BuildStructure Add(string name, string tag, List<int> menu, string crafter, string tooltip, int[] cost, int[] tools, params object[] parts)
	{
		var go = Runner.Prefab(name);
		go.tag = tag;
		go.AddComponent<BoxCollider>();
		var at = go.transform;
		foreach (var part in parts)
			if (part is string)
			{
				at = new GameObject((string)part).transform;
				at.parent = go.transform;
			}
			else at.gameObject.AddComponent((Type)part);
		// Includes inactive children. Every collider, the root's and any from parts, becomes the
		// same 0.2 trigger box raised 0.1.
		foreach (var box in go.GetComponentsInChildren<BoxCollider>(true))
		{
			box.center = new Vector3(0f, 0.1f, 0f);
			box.size = Vector3.one * 0.2f;
			box.isTrigger = true;
			box.gameObject.layer = 8; // a layer that ChunkManager.BlockObstructed ignores: a placed structure doesn't obstruct its own blocks
		}
		// Every light starts switched off.
		foreach (var light in go.GetComponentsInChildren<Light>(true)) light.enabled = false;
		var s = go.GetComponent<BuildStructure>();
		// A BuildStructure already on the object is reused; otherwise one is added.
		if (s == null) s = go.AddComponent<BuildStructure>();
		s.resourceObjIndex = built.Count;
		s.structureName = name;
		s.tooltipInfo = tooltip;
		s.requiredCrafter = crafter;
		s.requiredCrafterLevel = 1;
		// cost is read in (type, amount) pairs: {2, 10} gives resourceTypes [2] and
		// resourceAmounts [10].
		s.resourceTypes = new int[cost.Length / 2];
		s.resourceAmounts = new int[cost.Length / 2];
		for (int i = 0; i < cost.Length; i += 2)
		{
			s.resourceTypes[i / 2] = cost[i];
			s.resourceAmounts[i / 2] = cost[i + 1];
			// Any pair with resource 3 sets flammability to 0.5; otherwise the component keeps the
			// value it had.
			if (cost[i] == 3) s.flammability = 0.5f;
		}
		s.craftingDelay = 1f;
		s.expAwarded = 20;
		s.requiresHammer = true;
		s.health = 100f;
		s.shape = "1X1";
		// The four neighbouring cells along x and z.
		s.standPos = new[] { new Vector2(1f, 0f), new Vector2(-1f, 0f), new Vector2(0f, 1f), new Vector2(0f, -1f) };
		s.standPos2 = new Vector2[0];
		s.blocksUnwalkable = new List<Vector3> { Vector3.zero };
		s.blocksWalkAbove = new List<Vector3>();
		s.blocksSurface = new List<Vector3>();
		s.blocksAttach = new List<Vector3>();
		s.blocksSpacers = new List<Vector3>();
		// A null tools list becomes an empty list.
		s.workshopToolIndexes = new List<int>(tools ?? new int[0]);
		s.accessPointObjects = new List<Transform>();
		s.ownerName = string.Empty;
		s.textures = new Material(Shader.Find("textures"));
		s.transBlue = new Material(Shader.Find("transBlue"));
		s.transRed = new Material(Shader.Find("transRed"));
		s.transYellow = new Material(Shader.Find("transYellow"));
		// The index is taken before built.Add, so it equals the position the structure is about to
		// get.
		if (menu != null) menu.Add(built.Count);
		built.Add(go.transform);
		return s;
	}
}

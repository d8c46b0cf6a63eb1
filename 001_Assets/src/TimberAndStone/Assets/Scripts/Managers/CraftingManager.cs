/*
 * Keeps the colony's structures sorted into overlapping sets by role (built, storage, workshop,
 * bed, chair, trough) and supplies the faction's workers with tasks through six work pools that
 * Start registers. A structure enters the build queue through AddStructure, moves into the built
 * sets through StructureIsBuilt, and leaves every set through RemoveStructure. Each pool's getWork
 * receives the entity and a shared metric by reference, and a pool that offers a task with a lower
 * priority value lowers the metric to that value. Two save paths write the same data in the same
 * order: in-progress structures, built structures, the craft queue, then the goblin fire. One is
 * the text file written by SaveGame and read by LoadGame. The other is the binary CraftData
 * section.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;

using UnityEngine;

using Timber_and_Stone;
using Timber_and_Stone.API;
using Timber_and_Stone.API.Event;
using Timber_and_Stone.Event;
using Timber_and_Stone.Tasks;
using Timber_and_Stone.Utility;
using Timber_and_Stone.Utility.Tuple;

public class CraftingManager : AManager<CraftingManager>
{
	/// <summary>
	/// Created in Start and registered as the "vanilla.craftdata" save section, so GameSave drives
	/// its Save and Load.
	/// </summary>
	private CraftData craftData;

	/// <summary>
	/// Crafting stations. Filled through AddWorkshop when a structure's tag is a bench type, and
	/// searched by tag in WorkShopExists, CheckWorkshop and the fake training recipes.
	/// </summary>
	public HashSet<BuildStructure> workshops = new HashSet<BuildStructure>();
	/// <summary>
	/// Every completed structure. The role sets below hold subsets of it, and RemoveStructure
	/// clears a structure from all of them.
	/// </summary>
	public HashSet<BuildStructure> builtStructures = new HashSet<BuildStructure>();
	public HashSet<BuildStructure> bedStructures = new HashSet<BuildStructure>();
	public HashSet<BuildStructure> chairStructures = new HashSet<BuildStructure>();
	/// <summary>
	/// Only structures with storageIndex above 0 are added here; FindStorage and GetStorageCap scan
	/// this set.
	/// </summary>
	public HashSet<BuildStructure> storageStructures = new HashSet<BuildStructure>();
	/// <summary>
	/// FillTroughPool holds this same set by reference, so troughs added here are seen by the pool
	/// with no further call.
	/// </summary>
	public HashSet<BuildStructure> troughStructures = new HashSet<BuildStructure>();

	/// <summary>
	/// Keyed by structure, so each structure has at most one build task.
	/// </summary>
	private BuildStructurePool structuresQue = new BuildStructurePool();
	private StorageUpgradePool upgradePool = new StorageUpgradePool();
	private CraftResourcePool craftingPool = new CraftResourcePool();
	/// <summary>
	/// Built in Start because it needs troughStructures, which a field initializer cannot
	/// reference; it stays null until Start runs.
	/// </summary>
	private FillTroughPool fillTroughPool;
	private TrainPool trainPool = new TrainPool();
	/// <summary>
	/// Prefab that is instantiated when a saved goblin fire is loaded; the live instance is stored
	/// on WorldManager, not here.
	/// </summary>
	public Transform goblinFireObj;

	public List<WorkCraftResource> craftingQue
	{
		// Returns the pool's live list, so changes made through it change the work the pool hands
		// out; the setter discards its value.
		get { return craftingPool.queue; }
		private set { }
	}
	// Use this for initialization
	void Start()
	{
		// The keep-in-storage pool is created inline during registration, so this manager keeps no
		// reference to it.
		craftData = new CraftData(this);
		GameSave.sections.Add("vanilla.craftdata", craftData);
		fillTroughPool = new FillTroughPool(troughStructures);
		// The faction controller must already exist on WorldManager when Start runs, because every
		// pool is registered on its work pool.
		AFactionController faction = WorldManager.getInstance().controllerObj.GetComponent<AFactionController>();
		faction.getWorkPool().RegisterPool("vanilla.build.structure", structuresQue);
		faction.getWorkPool().RegisterPool("vanilla.upgrade.storage", upgradePool);
		faction.getWorkPool().RegisterPool("vanilla.craft.resource", craftingPool);
		faction.getWorkPool().RegisterPool("vanilla.craft.resource.keep", new CraftResourceKeepInStoragePool());
		faction.getWorkPool().RegisterPool("vanilla.fill.trough", fillTroughPool);
		faction.getWorkPool().RegisterPool("vanilla.train", trainPool);
	}

    // Update is called once per frame
    void Update()
    {
    }
    public void AddCraft(CraftingRecipe recipe)
    {
        // A null recipe is ignored. Every other call appends a new task, so adding the same recipe
        // twice queues two crafts.
        if (recipe == null)
        {
            return;
        }
        craftingPool.queue.Add(new WorkCraftResource(craftingPool, recipe));
    }

	public void AddUpgrade(Transform structureObj)
	{
		// The Transform must carry a BuildStructure. A second call for the same structure adds
		// nothing, because the dictionary already holds its task.
		BuildStructure structure = structureObj.GetComponent<BuildStructure>();
		if (!upgradePool.pool.ContainsKey(structure))
		{
			upgradePool.pool.Add(structure, new WorkUpgradeStructure(upgradePool, structure.transform));
		}
	}



	// structure que operations
	public void AddStructure( Transform structureObj )
	{
		// Unfinished structures loaded from a save also come through here, so a structure is never
		// queued twice.
		BuildStructure structure = structureObj.GetComponent<BuildStructure>();
		if (!structuresQue.pool.ContainsKey(structure))
		{
			structuresQue.pool.Add(structure, new WorkBuildStructure(structuresQue, structure.transform));
		}
    }

	public void AddWorkshop( BuildStructure structureObj)
	{
		// The set ignores a structure that is already present.
		workshops.Add( structureObj );
	}
    /// <summary>
    /// Picks the nearest chair that is neither being built nor in use, by straight-line distance.
    /// For example, with a free chair at 5 units and a busy one at 3, the free one at 5 is
    /// returned. Null comes back when the set is empty or every chair is busy.
    /// </summary>
    public Transform FindChair( Transform unit, float distance )
    {
        if ( chairStructures.Count == 0 )
        {
            return null;
        }
        BuildStructure closest = null;
        float closestDist = float.PositiveInfinity;
        foreach (BuildStructure structure in chairStructures)
        {
			if (!structure.beingBuilt && !structure.beingUsed)
			{
				float dist = Vector3.Distance(unit.position, structure.transform.position);
				if (dist < closestDist && !structure.beingUsed)
				{
					closest = structure;
					closestDist = dist;
				}
			}
         }

       
        if ( closest == null )
        {
            return null;
        }
        else { return closest.transform; }


    }

    /// <summary>
    /// True when any workshop's tag equals shopTag exactly. The match is case-sensitive and has no
    /// partial matching.
    /// </summary>
    public bool WorkShopExists( string shopTag)
    {

        foreach (BuildStructure structure in workshops)
        {
            if (structure.tag == shopTag)
            {
                return true;
            }
        }
        
        return false;

    }

    /// <summary>
    /// A pending upgrade is cancelled first so that a worker on it is interrupted. A queued build
    /// task is left alone; CancelConstruction handles that.
    /// </summary>
    public void RemoveStructure( BuildStructure structure )
    {
		if (upgradePool.pool.ContainsKey(structure))
		{
			CancelUpgrade(structure);
		}
        builtStructures.Remove( structure );
        // Uses the same storageIndex test that StructureIsBuilt and the loaders use when adding to
        // the storage set.
        if ( structure.storageIndex > 0 )
        {
            storageStructures.Remove( structure );
        }
        if (workshops.Contains(structure))
        {
            workshops.Remove(structure);
        }
        if ( bedStructures.Contains( structure))
        {
            bedStructures.Remove( structure );
        }
        if ( chairStructures.Contains( structure))
        {
           chairStructures.Remove( structure );
        }
        // A trough loses its fill task along with its set entry, so FillTroughPool cannot hand out
        // work for a removed structure.
        if ( troughStructures.Contains( structure))
        {
            troughStructures.Remove( structure );
            fillTroughPool.pool.Remove(structure);
        }

    }

    /// <summary>
    /// Gives the same answer as WorkShopExists: true when any workshop's tag equals shopTag.
    /// </summary>
    public bool CheckWorkshop( string shopTag)
    {

        foreach (BuildStructure structure in workshops)
        {
            if (structure.tag == shopTag)
            {
                return true;
            }
        }

        return false;
        
    }

    /// <summary>
    /// Failure chance is a percentage that falls as unit level rises. Difficulty 0, and any value
    /// outside 1 to 5, never fails. For example, difficulty 3 at level 5 gives 35 - 10 = 25, and
    /// difficulty 5 at level 10 gives 90 - 40 = 50. At difficulty 1 and level 20 the chance drops
    /// to 0, so the unit never fails.
    /// </summary>
    public bool CheckCraftingFail(int difficulty, int unitLevel)
    {
        if (difficulty == 0)
        {
            return false;
        }
        float chanceToFail = 0.0f;
        if (difficulty == 1)
        {
            chanceToFail = 10 - ( 0.5f * unitLevel);
        }
        else if (difficulty == 2)
        {
            chanceToFail = 15 - (0.667f * unitLevel);
        }
        else if (difficulty == 3)
        {
            chanceToFail = 35 - (2.0f * unitLevel);
        }
        else if (difficulty == 4)
        {
            chanceToFail = 65 - (3.0f * unitLevel);
        }
        else if (difficulty == 5)
        {
            chanceToFail = 90 - (4.0f * unitLevel);
        }

        // The integer overload excludes its upper bound, so the roll is 1 to 100. A chance of 25
        // then fails on rolls 1 to 24, which is 24 of 100 rolls.
        int chance = UnityEngine.Random.Range(1, 101);
        if (chance < chanceToFail)
        {
            return true;
        }
        return false;
    }

	/// <summary>
	/// Adds the structure to the built and storage sets and drops its build task. Workshop, bed,
	/// chair and trough sets are not updated here.
	/// </summary>
	public void StructureIsBuilt(BuildStructure structure)
	{
		builtStructures.Add(structure);
        if ( structure.GetComponent<BuildStructure>().storageIndex > 0)
        {
            storageStructures.Add( structure );
        }
		structuresQue.pool.Remove(structure.GetComponent<BuildStructure>());
    }

	public void CancelUpgrade(BuildStructure structure)
	{
		WorkUpgradeStructure que;
		// Does nothing when no upgrade is queued. The worker is interrupted only if the task is
		// still on its task stack, so a unit that has moved on keeps its current task.
		if (upgradePool.pool.TryGetValue(structure, out que))
		{
			if (que.unit != null && que.unit.taskStackContains(que) )
			{
				que.unit.interruptTask();
			}
			upgradePool.pool.Remove(structure);
		}
	}

	public void CancelConstruction( BuildStructure structure )
	{
		WorkBuildStructure que;
		// Does nothing when no build is queued. The worker is interrupted only while the task is
		// still on its stack, and then the entry is dropped.
		if ( structuresQue.pool.TryGetValue(structure, out que))
		{
			if (que.unit != null && que.unit.taskStackContains(que) )
			{
				que.unit.interruptTask();
			}
			structuresQue.pool.Remove(structure);
		}
		
	}

	[Obsolete("use ResourceManager.getInstance().GetStorageCap(int type)")]
    public int GetStorageCap( int type )
    {
        int amount = 0;
        // Sums storageAmount over structures of the matching storage type, plus every Wagon
        // whatever its type. For example, two piles of 50 and one Wagon of 100 give 200.
        foreach (BuildStructure structure in storageStructures)
        {
            if ( structure.storageIndex == type || structure.tag == "Wagon" )
            {
                amount += structure.storageAmount;
            }
        }

        return amount;
    }

    public bool CheckRoomInStorage( Resource resource, Transform unit)
    {
        int type = resource.storageIndex;
        // Compares ResourceManager's stored amount with its cap for this storage type. When the
        // store is full, the unit gets a speech bubble and a GUI line is logged before false is
        // returned. The unit must carry APlayableEntity.
        if (ResourceManager.getInstance().currentStored[type] >= ResourceManager.getInstance().GetStorageCap(type))
        {
            unit.GetComponent<APlayableEntity>().setBubble("We've run out of storage space for " + resource.name + ", build more " + GetStorageString(type) + "s.");
            GUIManager.getInstance().AddTextLine("You need additional storage for " + resource.name + ", consider constructing a " + GetStorageString(type) + ".", unit, true);
            return false;
        }
        else
        {
            return true;
        }
    }

    /// <summary>
    /// Types 1 to 8 have names of their own; any other value, including 0 and negatives, falls
    /// through to "Resource Crate".
    /// </summary>
    public string GetStorageString(int type)
    {
        if (type == 1)
        {
            return "Food Barrel";
        }
        else if (type == 2)
        {
            return "Building Cart";
        }
        else if (type == 3)
        {
            return "Mining Pile";
        }
        else if (type == 4)
        {
            return "Wood Pile";
        }
        else if (type == 5)
        {
            return "Hay Bale";
        }
        else if (type == 6)
        {
            return "Weapon Rack";
        }
        else if (type == 7)
        {
            return "Armor Chest";
        }
        else if (type == 8)
        {
            return "Tool Chest";
        }

        return "Resource Crate";
    }

    
    public List<Transform> FindStorage( int type, APlayableEntity unit )
    {
        // Returns null when there is no storage at all, but an empty list when storage exists and
        // none of it matches, so callers may meet either result.
        if ( storageStructures.Count == 0 )
        {
            return null;
        }

        List<Transform> structures = new List<Transform>();
        foreach (BuildStructure structure in storageStructures)
        {
            if ( structure.storageIndex == type || structure.tag == "Wagon" )
            {
                // Skips storage that reports no working positions for this unit.
                if (structure.GetWorkingPositions(unit) == null)
                {
                    continue;
                }
                structures.Add( structure.transform );
            }
        }

        return structures;
    }
	/// <summary>
	/// Writes the text save and returns an empty string on success or the exception text on
	/// failure. On failure the writer is closed and the file may be left partly written.
	/// </summary>
	public String SaveGame( string gameFolder )
	{
		// The path is relative to the working directory; an existing cr.sav is overwritten.
		StreamWriter textWriter = new StreamWriter("saves/" + gameFolder + "/cr.sav");
		try
		{
			string outputLine = string.Empty;
			// Each section starts with a count line, which LoadGame reads to know how many lines
			// follow.
			outputLine = string.Empty + structuresQue.pool.Count;
			textWriter.WriteLine(outputLine);
			outputLine = string.Empty;

			foreach (KeyValuePair<BuildStructure, WorkBuildStructure> kv in structuresQue.pool)
			{
				outputLine = kv.Key.GetSaveLine();
				textWriter.WriteLine(outputLine);
			}

			outputLine = string.Empty + builtStructures.Count;
			textWriter.WriteLine(outputLine);
			outputLine = string.Empty;

			foreach (BuildStructure structure in builtStructures)
			{
				outputLine = structure.GetSaveLine();
				textWriter.WriteLine(outputLine);
			}

			outputLine = string.Empty + craftingPool.queue.Count;
			textWriter.WriteLine(outputLine);
			outputLine = string.Empty;

			// Each queued craft is written as the resource index and the recipe's position in that
			// resource's recipe array, found by reference. All pairs go on a single line. For
			// example, resource 7 recipe 0 followed by resource 9 recipe 2 gives "7/0/9/2/".
			foreach (WorkCraftResource que in craftingPool.queue)
			{
				CraftableResource resource = que.resource as CraftableResource;
				for (int i = 0; i < resource.craftingRecipies.Length; i++)
				{
					if ( que.recipe == resource.craftingRecipies[i])
					{
						outputLine += que.resource.index + "/" + i + "/";
					}
				}
			}

			textWriter.WriteLine(outputLine);
			// "0" marks that there is no goblin fire. Otherwise x/y/z/fire/ is written, and the
			// trailing slash makes five parts when split.
			if (WorldManager.getInstance().goblinFireObj == null)
			{
				outputLine = "0";
			}
			else
			{
				Vector3 pos = WorldManager.getInstance().goblinFireObj.position;
				outputLine = pos.x + "/" + pos.y + "/" + pos.z + "/";
				outputLine += WorldManager.getInstance().goblinFireObj.GetComponent<BuildStructure>().fire + "/";
			}

			textWriter.WriteLine(outputLine);
	
			textWriter.Flush();
			textWriter.Close();
			return string.Empty;
		}
		catch (Exception e)
		{
			textWriter.Close();
			Debug.Log(e);
			return e.ToString();
		}
	}

	/// <summary>
	/// Reads cr.sav in the order SaveGame writes it: queued structures, built structures, the craft
	/// queue, then the goblin fire.
	/// </summary>
	public void LoadGame( string gameFolder )
	{
		StreamReader textReader = File.OpenText("saves/" + gameFolder +  "/cr.sav");
		int queSize = int.Parse(textReader.ReadLine());
		string[] parameters;
		for (int i = 0; i < queSize; i++)
		{
			// Fields are read by position: 0 is the prefab index into buildObjects, 1 to 3 the
			// position, 4 the y rotation, 5 to 7 and 8 to 10 the two vectors for
			// SetStartPositions, and 18 the stonemason flag.
			parameters = textReader.ReadLine().Split('/');
			Transform structureOb = Instantiate(ResourceManager.getInstance().buildObjects[int.Parse(parameters[0])],
				new Vector3(float.Parse(parameters[1]), float.Parse(parameters[2]), float.Parse(parameters[3])), Quaternion.identity) as Transform;
			Vector3 listEuler = structureOb.eulerAngles;
			listEuler.y = int.Parse(parameters[4]);
			structureOb.eulerAngles = listEuler;
			// Init(true) prepares an unfinished structure. AddStructure then queues its build task
			// before the start positions are set.
			structureOb.GetComponent<BuildStructure>().Init( true );
			structureOb.GetComponent<BuildStructure>().rotation = int.Parse(parameters[4]);
			AddStructure(structureOb.transform);
			structureOb.GetComponent<BuildStructure>().choosing = false;
			structureOb.GetComponent<BuildStructure>().SetStartPositions(new Vector3(int.Parse(parameters[5]), int.Parse(parameters[6]), int.Parse(parameters[7])),
				new Vector3(int.Parse(parameters[8]), int.Parse(parameters[9]), int.Parse(parameters[10])));
			structureOb.GetComponent<BuildStructure>().ParseStandPos();
			structureOb.GetComponent<BuildStructure>().stonemason = bool.Parse(parameters[18]);
		}

		// Built structures are marked built before Init(false) so that Init sees the finished
		// state.
		queSize = int.Parse(textReader.ReadLine());
		for (int i = 0; i < queSize; i++)
		{
			parameters = textReader.ReadLine().Split('/');
			BuildStructure structureOb = (Instantiate(ResourceManager.getInstance().buildObjects[int.Parse(parameters[0])],
				new Vector3(float.Parse(parameters[1]), float.Parse(parameters[2]), float.Parse(parameters[3])), Quaternion.identity) as Transform).GetComponent<BuildStructure>();
			Vector3 listEuler = structureOb.transform.eulerAngles;
			listEuler.y = int.Parse(parameters[4]);
			structureOb.transform.eulerAngles = listEuler;
			structureOb.rotation = int.Parse(parameters[4]);
			structureOb.isBuilt = true;
			structureOb.beingBuilt = false;
			structureOb.choosing = false;
			structureOb.Init( false );
			structureOb.SetStartPositions(new Vector3(int.Parse(parameters[5]), int.Parse(parameters[6]), int.Parse(parameters[7])),
				new Vector3(int.Parse(parameters[8]), int.Parse(parameters[9]), int.Parse(parameters[10])));
			// The remaining flags and values come from fixed positions in the save line; 33 is the
			// fuel level.
			structureOb.woodFuel = bool.Parse(parameters[13]);
			structureOb.coalFuel = bool.Parse(parameters[14]);
			structureOb.fire = float.Parse(parameters[16]);
			structureOb.health = float.Parse(parameters[17]);
			structureOb.stonemason = bool.Parse(parameters[18]);
			structureOb.blacksmith = bool.Parse(parameters[19]);
			structureOb.tailor = bool.Parse(parameters[20]);
			structureOb.carpenter = bool.Parse(parameters[21]);
			structureOb.archer = bool.Parse(parameters[22]);
			structureOb.infantry = bool.Parse(parameters[23]);
			structureOb.fisherman = bool.Parse(parameters[24]);
			structureOb.woodchopper = bool.Parse(parameters[25]);
			structureOb.builder = bool.Parse(parameters[26]);
			structureOb.miner = bool.Parse(parameters[27]);
			structureOb.farmer = bool.Parse(parameters[28]);
			structureOb.herder = bool.Parse(parameters[29]);
			structureOb.forager = bool.Parse(parameters[30]);
			structureOb.trader = bool.Parse(parameters[31]);
			structureOb.engineer = bool.Parse(parameters[32]);
			structureOb.fuelLevel = float.Parse(parameters[33]);
			if (structureOb.tag == "Forge")
			{
				// A Forge is refuelled only after fuelLevel has been restored from part 33.
				structureOb.Refuel(true);
			}
			structureOb.bedOwned = bool.Parse(parameters[34]);
			structureOb.bedFree = bool.Parse(parameters[35]);
			structureOb.bedAssigned = bool.Parse(parameters[36]);
			structureOb.ownerName = parameters[37];
			structureOb.adventurer = bool.Parse(parameters[38]);

			structureOb.RenderTextured();
			structureOb.AddBlocks(98); //Rest 2


			builtStructures.Add(structureOb);
			if (structureOb.storageIndex > 0)
			{
				storageStructures.Add(structureOb);
			}

            
			// These bench tags are registered as workshops; the other tags change lights, effects
			// or role sets instead.
			if (structureOb.tag == "Masonry Bench" || structureOb.tag == "Forge" || structureOb.tag == "Loom" || structureOb.tag == "Workbench" || structureOb.tag == "Anvil" ||
				structureOb.tag == "Carpentry Bench" || structureOb.tag == "Timbering Bench" || structureOb.tag == "Tanning Rack")
			{
                AddWorkshop(structureOb);
			}
			else if (structureOb.tag == "Door")
			{
				// A door's hinge child has its own isBuilt flag, which is set here as well.
				structureOb.transform.FindChild("HingeObject").GetComponent<Door>().isBuilt = true;
			}
			else if (structureOb.tag == "Lamp Post")
			{
				// A Lamp Post's light is switched on only when its stonemason flag is false.
				if (!structureOb.stonemason)
					structureOb.transform.FindChild("Point light").light.enabled = true;
			}
			else if (structureOb.tag == "Bed")
			{
				bedStructures.Add(structureOb);
			}
			else if (structureOb.tag == "Chair" || structureOb.tag == "Bench")
			{
				chairStructures.Add(structureOb);
			}
			else if (structureOb.tag == "Trough")
			{
				troughStructures.Add(structureOb);
			}
			else if (structureOb.tag == "Campfire")
			{
				structureOb.transform.Find("Point light").light.enabled = true;
				structureOb.transform.Find("FIRE").particleSystem.Play();
				structureOb.transform.Find("Point light").light.range = 12;
				structureOb.audio.Play();
			}
			else if (structureOb.tag == "Fireplace")
			{
				structureOb.transform.Find("FIREPLACE01/Point light").light.enabled = true;
				structureOb.transform.Find("FIREPLACE01/FIRE").particleSystem.Play();
			}
			else if (structureOb.tag == "Sconce")
			{
				structureOb.transform.Find("Point light").light.enabled = true;
				structureOb.transform.Find("FIRE").particleSystem.Play();
			}
			else if (structureOb.tag == "Banner")
			{
				// A Pennant Banner gets a reset rotation, its wave animation and its visible mesh
				// parts. Other banners are left as loaded.
				if (structureOb.GetComponent<BuildStructure>().structureName == "Pennant Banner")
				{
					structureOb.transform.rotation = Quaternion.identity;
					structureOb.GetComponent<BuildStructure>().rotation = 0;
					structureOb.animation.CrossFade("wavy", 0.1f);
					structureOb.transform.FindChild("Box001").renderer.enabled = true;
					structureOb.transform.FindChild("Object001").renderer.enabled = true;
					structureOb.transform.FindChild("Object002").renderer.enabled = true;
					structureOb.transform.FindChild("Object003").renderer.enabled = true;
					structureOb.transform.FindChild("Object004").renderer.enabled = true;
				}
			}
			if (structureOb.tag == "Camp Fire")
			{
				WorldManager.getInstance().campfireObj = structureOb.transform;
			}
			if (structureOb.tag == "Ballista")
			{
				// A Ballista keeps its state in BuildStructure fields: fisherman holds autoFire,
				// infantry holds loaded, woodchopper holds autoReload and builder holds
				// showTargetZone. fire and fuelLevel hold the barrel's x and z angles.
				structureOb.GetComponent<Ballista>().autoFire = structureOb.GetComponent<BuildStructure>().fisherman;
				structureOb.GetComponent<Ballista>().loaded = structureOb.GetComponent<BuildStructure>().infantry;
				structureOb.GetComponent<Ballista>().autoReload = structureOb.GetComponent<BuildStructure>().woodchopper;
				structureOb.GetComponent<Ballista>().showTargetZone = structureOb.GetComponent<BuildStructure>().builder;
				structureOb.GetComponent<Ballista>().barrel.localEulerAngles = new Vector3( structureOb.GetComponent<BuildStructure>().fire, 
					structureOb.GetComponent<Ballista>().barrel.localEulerAngles.y, structureOb.GetComponent<BuildStructure>().fuelLevel);
				if (structureOb.GetComponent<Ballista>().loaded)
				{
					structureOb.GetComponent<Ballista>().LoadBolt(true);
				}
			}
			Vector3 statingChunk = structureOb.startingChunk;
			Vector3 startingBlock = structureOb.startingBlock;
			// Parents the structure under the chunk object at startingChunk, which
			// SetStartPositions filled in.
			structureOb.transform.parent = ChunkManager.getInstance().chunkArray[(int)statingChunk.x, (int)statingChunk.y, (int)statingChunk.z].chunkObj;
			BuildStructure build = structureOb;
			build.ParseStandPos();
			


		}
		// Pair i sits at parts 2i and 2i+1 of the single craft line. For example, a count of 2
		// with "7/0/9/2/" queues resource 7 recipe 0, then resource 9 recipe 2.
		queSize = int.Parse(textReader.ReadLine());
		parameters = textReader.ReadLine().Split('/');
		for (int i = 0; i < queSize; i++)
		{
			AddCraft(((CraftableResource)ResourceManager.getInstance().resources[int.Parse(parameters[i*2])]).craftingRecipies[int.Parse(parameters[i * 2 + 1])]);

		}
		// Any line other than "0" is taken as a goblin fire position.
		string temp = textReader.ReadLine();
		if (temp != "0")
		{
			parameters = temp.Split('/');
			Transform gobFire = (Transform)Instantiate( goblinFireObj,
				new Vector3( float.Parse(parameters[0]), float.Parse(parameters[1]), float.Parse(parameters[2])), Quaternion.identity);
			WorldManager.getInstance().goblinFireObj = gobFire;
			// The fire value is read only when the split gives more than four parts, which the
			// trailing slash written by SaveGame provides.
			if (parameters.Length > 4)
			{
				gobFire.GetComponent<BuildStructure>().fire = float.Parse(parameters[3]);
			}
		}
		textReader.Close();
	}

	// This is a very generic pool, any task that needs to be distributed to an entity should be put in a pool
	private class StorageUpgradePool : iPool
	{
		/// <summary>
		/// One upgrade task per structure. The pool is filled by AddUpgrade and emptied by
		/// CancelUpgrade or by a successful completion.
		/// </summary>
		public Dictionary<BuildStructure, WorkUpgradeStructure> pool = new Dictionary<BuildStructure, WorkUpgradeStructure>();
		/// <summary>
		/// Returns the task with the lowest priority value that beats metric and that the entity
		/// can perform, and lowers metric to that value. A structure flagged as being upgraded is
		/// skipped while its unit still holds the task. If the unit has dropped the task, the flag
		/// is cleared and the task is offered again.
		/// </summary>
		public AWorkTask getWork(ALivingEntity entity, ref float metric)
		{
			Coordinate eCoord = entity.coordinate;
			WorkUpgradeStructure result = null;
			foreach(KeyValuePair<BuildStructure, WorkUpgradeStructure> pair in pool)
			{
				if (pair.Key.beingUpgraded)
				{
					if (!pair.Value.unit.taskStackContains(pair.Value))
					{
						pair.Key.beingUpgraded = false;
					}
					else
					{
						continue;
					}
				}
				float priority = pair.Value.getPriority(entity);
				if (priority < metric)
				{
					if (!entity.canPerformWork(pair.Value))
					{
						continue;
					}
					metric = priority;
					result = pair.Value;
				}
			}
			return result;
		}

		public void onComplete(AWorkTask t)
		{
			// Only a successful task is removed; a failed one stays in the pool to be offered
			// again.
			if (t.completedSuccessfully)
			{
				WorkUpgradeStructure task = t as WorkUpgradeStructure;
				if (task != null)
				{
					BuildStructure structure = task.structure.GetComponent<BuildStructure>();
					pool.Remove(structure);
				}
			}
		}
	}

	private class BuildStructurePool : iPool
	{
		/// <summary>
		/// Build tasks keyed by structure. They are added by AddStructure and removed by
		/// CancelConstruction, StructureIsBuilt or a successful completion.
		/// </summary>
		public Dictionary<BuildStructure, WorkBuildStructure> pool = new Dictionary<BuildStructure, WorkBuildStructure >();
		/// <summary>
		/// Uses the same selection as the upgrade pool, with beingBuilt as the in-use flag. A
		/// structure whose unit has dropped the task becomes available again.
		/// </summary>
		public AWorkTask getWork(ALivingEntity entity, ref float metric)
		{
			Coordinate eCoord = entity.coordinate;
			WorkBuildStructure result = null;
			foreach (KeyValuePair<BuildStructure, WorkBuildStructure > pair in pool)
			{
				if (pair.Key.beingBuilt)
				{
					if (!pair.Value.unit.taskStackContains(pair.Value))
					{
						pair.Key.beingBuilt = false;
					}
					else
					{
						continue;
					}
				}
				float priority = pair.Value.getPriority(entity);
				if (priority < metric)
				{
					if ( !entity.canPerformWork(pair.Value))
					{
						continue;
					}
					metric = priority;
					result = pair.Value;
				}
			}
			return result;
		}
		
		public void onComplete(AWorkTask t)
		{
			// A failed build stays queued for another worker.
			if (t.completedSuccessfully)
			{
				WorkBuildStructure task = t as WorkBuildStructure;
				if (task != null)
				{
					BuildStructure structure = task.structure.GetComponent<BuildStructure>();
					pool.Remove(structure);
				}
			}
		}
	}

	private class CraftResourcePool : iPool
	{
		public List<WorkCraftResource> queue = new List<WorkCraftResource>();
		/// <summary>
		/// Unlike the other pools, this one takes the first task in queue order whose priority
		/// beats metric, not the best one. Tasks already being worked, and tasks the entity cannot
		/// do, are skipped.
		/// </summary>
		public AWorkTask getWork(ALivingEntity entity, ref float metric)
		{
			if (metric < 1000)
			{
				return null; //Do not do crafting tasks if there are more important tasks to do
			}
			Coordinate eCoord = entity.coordinate;
			foreach (WorkCraftResource que in queue)
			{
				if (que.isBeingWorked())
				{
					continue;
				}
				if (!entity.canPerformWork(que))
				{
					continue;
				}
				float priority = que.getPriority(entity);
				if (priority < metric)
				{
					metric = priority;
					return que;
				}
			}
			return null;
		}

		public void onComplete(AWorkTask t)
		{
			// Successful crafts leave the queue, which also shrinks the list exposed by
			// craftingQue.
			if (t.completedSuccessfully)
			{
				WorkCraftResource task = t as WorkCraftResource;
				if (task != null)
				{
					queue.Remove(task);
				}
			}
		}
	}

	private class TrainPool : iPool
	{
		/// <summary>
		/// Built lazily on the first getWork call. Once it holds any profession it is never
		/// rebuilt, so recipes added later are not picked up.
		/// </summary>
		public Dictionary<string, List<CraftingRecipe>> queue = new Dictionary<string, List<CraftingRecipe>>(); //profession, crafing recipe

		/// <summary>
		/// Neither reads nor lowers metric, so every playable entity receives a new WorkTrain on
		/// each call. Non-playable entities receive null.
		/// </summary>
		public AWorkTask getWork(ALivingEntity entity, ref float metric)
		{
			if (queue.Count == 0)
			{
				foreach (Resource resource in ResourceManager.getInstance().resources)
				{
					if (resource is CraftableResource && (resource as CraftableResource).craftingRecipies != null)
					{
						foreach (CraftingRecipe recipe in (resource as CraftableResource).craftingRecipies)
						{
							if(queue.ContainsKey(recipe.requiredCrafter))
							{
								queue[recipe.requiredCrafter].Add(recipe);
							}
							else
							{
								queue.Add(recipe.requiredCrafter, new List<CraftingRecipe>{recipe});
							}
						}
					}
				}
			}

			if (!(entity is APlayableEntity))
				return null;
			APlayableEntity playableEntity = entity as APlayableEntity;
			String professionName = playableEntity.getProfession().getProfessionName();
			CraftingRecipe recipeChosen;
			if (!queue.ContainsKey(professionName))
			{
				recipeChosen = createFakeRecipe(professionName);
			}
			else
			{
				List<CraftingRecipe> usableRecipes = new List<CraftingRecipe>();
				ResourceManager rm = ResourceManager.getInstance();
				foreach (CraftingRecipe recipe in queue[professionName])
				{
					bool skip = false;
					// Each pair gives a material index (item1) and a required quantity (item2). A
					// recipe is usable only if every material is in stock.
					foreach (Pair<int, int> resourceQty in recipe.requiredResources)
					{
						if (rm.materials[resourceQty.item1] < resourceQty.item2)
						{
							skip = true; //We don't have the required materials so skip this recipe
							break;
						}
					}
					if (skip)
						continue;
					usableRecipes.Add(recipe);
				}
				// With no usable recipe, or a profession that has none, a generated recipe is used
				// instead.
				if (usableRecipes.Count <= 0)
					recipeChosen = createFakeRecipe(professionName);
				else
					recipeChosen = usableRecipes.RandomElement();
			}
			return new WorkTrain( this, recipeChosen );
		}

		/// <summary>
		/// Builds a one-off recipe for the profession. It requires 0 to 2 station tags, drawn with
		/// repeats from the current workshops, and 0 to 2 resources of quantity 0 to 2 each. For
		/// example, rolls of 1, 2, 2 and 0 give one station and two resources needing 2 and 0
		/// units.
		/// </summary>
		private CraftingRecipe createFakeRecipe(String professionName)
		{
			HashSet<String> workstationTags = new HashSet<String>();
			foreach (BuildStructure workStation in CraftingManager.getInstance().workshops)
			{
				workstationTags.Add(workStation.tag);
			}
			// The integer Range excludes 3, so the result is 0, 1 or 2.
			int requiredWorkstations = UnityEngine.Random.Range(0, 3); //Require up to two workstations (this is not exclusive)
			String[] requireStationsArray = new String[requiredWorkstations];
			for (int i = 0; i < requiredWorkstations; ++i)
				requireStationsArray[i] = workstationTags.RandomElement();
			int requiredResources = UnityEngine.Random.Range(0, 3); //zero to two resources
			List<Pair<int, int>> requiredResourcesList = new List<Pair<int, int>>();
			// Only these material indices can be drawn as requirements.
			List<int> usableResources = new List<int>{1, 2, 3, 5, 6, 7, 8, 10, 11, 12, 14, 15, 16, 18};
			ResourceManager rm = ResourceManager.getInstance();
			for (int i = 0; i < requiredResources; ++i)
			{
				int qtyNeeded = UnityEngine.Random.Range(0, 3); //Zero to two of the resources
				// Takes the first index in a shuffled order whose stock covers qtyNeeded. If none
				// qualifies, that requirement is dropped.
				foreach (int resourceIndex in usableResources.Shuffle())
				{
					if (rm.materials[resourceIndex] >= qtyNeeded)
					{
						requiredResourcesList.Add(new Pair<int, int>(resourceIndex, qtyNeeded));
						break; //Found a resource we could use, continue to see if we want multiples of this
					}
				}
			}
			// Each generated recipe uses the same uid, a crafting time of 1 and level 1.
			return new CraftingRecipe 
			{
				uid = "vanilla.fakerecipe.1",
				craftingTime = 1,
				requiredWorkshops = requireStationsArray,
				requiredCrafter = professionName,
				requiredLevel = 1,
				requiredResources = requiredResourcesList.ToArray()
			};
		}

		/// <summary>
		/// Training tasks are created fresh on each request and never stored, so nothing has to be
		/// removed here.
		/// </summary>
		public void onComplete(AWorkTask t)
		{
		}
	}

	private class CraftResourceKeepInStoragePool : iPool
	{
		/// <summary>
		/// One task list per resource index. The lists are sized on each getWork call to the number
		/// of crafts still needed to reach that resource's stock target.
		/// </summary>
		public List<WorkCraftResource>[] workArray;
		public Dictionary<string, int> nextIndex = new Dictionary<string, int>();

		public CraftResourceKeepInStoragePool()
		{
			workArray = new List<WorkCraftResource>[ResourceManager.getInstance().materials.Length];
			// Only this 150-slot array is kept, so every resultingResource index used by
			// maintainInStorage must be below 150.
			workArray = new List<WorkCraftResource>[150]; //trying to void optimizer issues by doing this
			for (int i = 0; i < workArray.Length; i++)
			{
				workArray[i] = new List<WorkCraftResource>();
			}
		}

		/// <summary>
		/// Orders pairs by Value, largest first; equal values compare as 0.
		/// </summary>
		public int sortRecipeList(KeyValuePair<CraftingRecipe, int> kv1, KeyValuePair<CraftingRecipe, int> kv2)
		{
			return (kv1.Value > kv2.Value) ? -1 : (kv1.Value < kv2.Value) ? 1 : 0;
		}

		/// <summary>
		/// Makes the number of tasks for this recipe in the list equal qty, with a negative qty
		/// treated as 0. For example, 1 task and qty 3 adds 2 tasks. With 4 tasks and qty 1, tasks
		/// are removed from the end until 1 remains, and any worker on a removed task is
		/// interrupted.
		/// </summary>
		void UpdateWorkList(List<WorkCraftResource> workList, CraftingRecipe recipe, int qty)
		{
			if (qty < 0)
			{
				qty = 0;
			}

			int workCount = workList.Where(w => w.recipe == recipe).Count();

			if (workCount < qty)
			{
				// create more work!
				do
				{
					// The do-while is reached only when workCount < qty, so at least one task is
					// always needed here.
					workList.Add(new WorkCraftResource(this, recipe));
				}
				while (++workCount < qty);
			}
			else if (workCount > qty)
			{
				// interrupt/remove existing work

				for (int i = workList.Count - 1; i >= 0; i--)
				{
					WorkCraftResource work = workList[i];

					if (work.recipe == recipe)
					{
						workList.RemoveAt(i);

						if (work.unit != null)
						{
							work.unit.interruptTask();
						}

						// Stops once enough matching tasks have been removed; earlier tasks in the
						// list are kept.
						if (--workCount <= qty)
						{
							break;
						}
					}
				}
			}
		}

		public AWorkTask getWork(ALivingEntity entity, ref float metric)
		{
			var rm = ResourceManager.getInstance();
			string professionName = string.Empty;

			if (entity is APlayableEntity)
			{
				professionName = (entity as APlayableEntity).getProfession().getProfessionName();
			}

			foreach (KeyValuePair<CraftingRecipe, int> kv in rm.maintainInStorage)
			{
				// Lists are indexed by the recipe's resulting resource, so every recipe for one
				// resource shares a list.
				List<WorkCraftResource> workList = workArray[kv.Key.resultingResource.index];

				// Needed crafts are rounded up. For example, keep 10, stored 3 and amountCrafted 4
				// give 7 + 3 = 10, and 10 / 4 = 2 tasks, which yield 8 items. An overstock gives a
				// negative target, which UpdateWorkList clamps to 0.
				int qtyTarget = kv.Value - rm.materials[kv.Key.resultingResource.index];

				qtyTarget += (kv.Key.amountCrafted - 1);
				UpdateWorkList(workList, kv.Key, qtyTarget / kv.Key.amountCrafted);
			}

			int offset = 0;

			// Each profession has its own starting list. TryGetValue leaves offset at 0 for an
			// unseen profession, and every non-playable entity shares the empty-string key.
			nextIndex.TryGetValue(professionName, out offset);

			for (int i = 0; i < workArray.Length; i++)
			{
				// The scan wraps around the array, starting at offset. For example, with offset
				// 149 it checks list 149 first, then lists 0 to 148.
				List<WorkCraftResource> workList = workArray[(i + offset) % workArray.Length];
				
				// Sorts the list ascending by the stock target of each task's recipe.
				workList.Sort((WorkCraftResource a, WorkCraftResource b) =>
				{
					return rm.maintainInStorage[a.recipe].CompareTo(rm.maintainInStorage[b.recipe]);
				});

				foreach (WorkCraftResource que in workList)
				{
					if (que.isBeingWorked())
					{
						continue;
					}

					if (!entity.canPerformWork(que))
					{
						continue;
					}

					float priority = que.getPriority(entity)  + 10;// make crafting for storage low priority

					if (priority < metric)
					{
						metric = priority;
						// The next search for this profession starts at the list after the one
						// that supplied this task. This spreads work across resources instead of
						// always favouring the lowest index.
						nextIndex[professionName] = (i + offset + 1) % workArray.Length;
						return que;
					}
				}
			}

			return null;
		}

		public void onComplete(AWorkTask t)
		{
			if (t.completedSuccessfully)
			{
				WorkCraftResource task = t as WorkCraftResource;

				if (task != null)
				{
					// A successful task is removed from the list of its recipe's resource.
					// UpdateWorkList adds a replacement on a later call if stock is still short.
					workArray[task.recipe.resultingResource.index].Remove(task);
				}
			}
		}
	}

	private class FillTroughPool : iPool
	{
		/// <summary>
		/// The same set object as CraftingManager.troughStructures, passed in by Start.
		/// </summary>
		private HashSet<BuildStructure> structures;
		public Dictionary<BuildStructure, WorkFillTrough> pool = new Dictionary<BuildStructure, WorkFillTrough>();

		public FillTroughPool(HashSet<BuildStructure> structures)
		{
			this.structures = structures;
		}

		/// <summary>
		/// On each call, a fill task is created for every trough below 0.9 fuel that lacks one. The
		/// pool then returns the best built, unworked task that beats metric and that the entity
		/// can perform.
		/// </summary>
		public AWorkTask getWork(ALivingEntity entity, ref float metric)
		{
			Coordinate eCoord = entity.coordinate;
			WorkFillTrough result = null;

			bool has_trough = false;
			foreach (BuildStructure structure in structures)
			{
				// The set is tag-checked again, and a missing trough is tracked so that the bubble
				// below only appears when the colony has none.
				if (structure.tag != "Trough") continue;
				has_trough = true;
				if (structure.fuelLevel >= 0.9f) continue;
				// Keeps at most one fill task per trough.
				if (pool.ContainsKey(structure)) continue;
				pool.Add(structure, new WorkFillTrough(this, structure));
			}

			if (pool.Count <= 0 && !has_trough)
			{
				// The bubble goes to whichever entity asked for work.
				entity.setBubble("We should build a feeding trough for our livestock.");
			}

			foreach (KeyValuePair<BuildStructure, WorkFillTrough> pair in pool)
			{
				// A trough flagged beingBuilt is skipped while its unit still holds the fill task.
				// The flag is cleared once the unit has dropped it.
				if (pair.Key.beingBuilt)
				{
					if (!pair.Value.unit.taskStackContains(pair.Value))
					{
						pair.Key.beingBuilt = false;
					}
					else
					{
						continue;
					}
				}
				if (!pair.Key.isBuilt) continue;
				if (pair.Value.isBeingWorked()) continue;
				float priority = pair.Value.getPriority(entity);
				if (priority >= metric) continue;

				if (!entity.canPerformWork(pair.Value)) continue;
				metric = priority;
				result = pair.Value;
			}
			return result;
		}

		public void onComplete(AWorkTask t)
		{
			if (t.completedSuccessfully)
			{
				WorkFillTrough task = t as WorkFillTrough;
				if (task != null)
				{
					BuildStructure structure = task.structure;
					// Removing the task lets the next getWork create a new one if the trough is
					// still below 0.9.
					pool.Remove(structure);
				}
			}
		}
	}

	private class CraftData : ISaveSection
	{
		private CraftingManager parent;
		public CraftData(CraftingManager parent)
		{
			this.parent = parent;
		}

		public float priority
		{
			get
			{
				return -30f;
			}
		}

		/// <summary>
		/// Writes version 3. The layout is: an Int32 length and the structure block, in which each
		/// in-progress then each built structure is a UInt16 length plus its own Save bytes. Then
		/// come a UInt16 length and Int32 resource and recipe index pairs, then a UInt16 goblin
		/// length (0 when absent) and four floats. The whole block is prefixed with a UInt16
		/// length.
		/// </summary>
		public void Save(Stream stream, out ushort version)
		{
			version = 3;

			MemoryStream final = new MemoryStream();

			{
				MemoryStream buildData = new MemoryStream();

				{
					// save in-progress structures
					foreach (KeyValuePair<BuildStructure, WorkBuildStructure> b in parent.structuresQue.pool)
					{
						using (MemoryStream buildChunk = new MemoryStream())
						{
							b.Key.Save(buildChunk);
							// Each structure's length is stored as a UInt16, so one structure's
							// saved data must fit in 65535 bytes. For example, a 40-byte structure
							// adds 42 bytes to the block.
							SaveHelper.WriteBytes(buildData, SaveHelper.GetBytes((ushort) buildChunk.Length));
							buildChunk.Seek(0, SeekOrigin.Begin); //Must do this, CopyStream copies from current position!
							SaveHelper.CopyStream(buildChunk, buildData);
						}
					}

					// save completed structures
					foreach (BuildStructure structure in parent.builtStructures)
					{
						using (MemoryStream buildChunk = new MemoryStream())
						{
							structure.Save(buildChunk);
							SaveHelper.WriteBytes(buildData, SaveHelper.GetBytes((ushort)buildChunk.Length));
							buildChunk.Seek(0, SeekOrigin.Begin); //Must do this, CopyStream copies from current position!
							SaveHelper.CopyStream(buildChunk, buildData);
						}
					}
				}

				// The whole structure block uses an Int32 length, because many structures together
				// can exceed a UInt16.
				SaveHelper.WriteBytes(final, SaveHelper.GetBytes((int)buildData.Length));

				buildData.Seek(0, SeekOrigin.Begin); //Must do this, CopyStream copies from current position!
				SaveHelper.CopyStream(buildData, final);
			}

			{
				// save craft queue
				MemoryStream buildData = new MemoryStream();

				foreach (WorkCraftResource que in parent.craftingPool.queue)
				{
					CraftableResource resource = que.resource as CraftableResource;
					for (int i = 0; i < resource.craftingRecipies.Length; i++)
					{
						if ( que.recipe == resource.craftingRecipies[i])
						{
							// Each pair is the resource index and the recipe's position in that
							// resource's recipe array, matching the text save.
							SaveHelper.WriteBytes(buildData, SaveHelper.GetBytes(que.resource.index));
							SaveHelper.WriteBytes(buildData, SaveHelper.GetBytes(i));
						}
					}
				}

				SaveHelper.WriteBytes(final, SaveHelper.GetBytes((ushort)buildData.Length));

				buildData.Seek(0, SeekOrigin.Begin); //Must do this, CopyStream copies from current position!
				SaveHelper.CopyStream(buildData, final);
			}

			{
				// save goblin fire
				if (WorldManager.getInstance().goblinFireObj == null)
				{
					// A length of 0 tells the loaders that no goblin fire follows.
					SaveHelper.WriteBytes(final, SaveHelper.GetBytes((ushort)0));
				}
				else
				{
					Transform goblinFireObj = WorldManager.getInstance().goblinFireObj;
					MemoryStream buildData = new MemoryStream();

					SaveHelper.WriteBytes(buildData, SaveHelper.GetBytes(goblinFireObj.position.x));
					SaveHelper.WriteBytes(buildData, SaveHelper.GetBytes(goblinFireObj.position.y));
					SaveHelper.WriteBytes(buildData, SaveHelper.GetBytes(goblinFireObj.position.z));
					SaveHelper.WriteBytes(buildData, SaveHelper.GetBytes(goblinFireObj.GetComponent<BuildStructure>().fire));

					SaveHelper.WriteBytes(final, SaveHelper.GetBytes((ushort)buildData.Length));

					buildData.Seek(0, SeekOrigin.Begin); //Must do this, CopyStream copies from current position!
					SaveHelper.CopyStream(buildData, final);
				}
			}


			// The outer UInt16 length is the value the loaders read as bufferSize.
			SaveHelper.WriteBytes(stream, SaveHelper.GetBytes((UInt16)final.Length));
			final.Seek(0, SeekOrigin.Begin); //Must do this, CopyStream copies from current position!
			SaveHelper.CopyStream(final, stream);
		}

		/// <summary>
		/// A null stream or an unknown version loads nothing.
		/// </summary>
		public void Load(Stream stream, ushort version)
		{
			if (stream == null) return;

			switch (version)
			{
				case 1:
					LoadVersion1(stream);
					break;
				case 2:
					LoadVersion2(stream);
					break;
				case 3:
					LoadVersion3(stream);
					break;
			}
		}

		/// <summary>
		/// Reads an older layout in which the structure block length and each structure's length
		/// are UInt16 values. The three sections are then read in the same order that Save writes
		/// them.
		/// </summary>
		public void LoadVersion1(Stream stream)
		{
			// in-progress and completed structures	
			{
				UInt16 bufferSize = SaveHelper.GetUInt16(stream);

				UInt16 structSize = SaveHelper.GetUInt16(stream);

				MemoryStream structData = new MemoryStream();

				byte[] helper = new byte[structSize];

				stream.Read(helper, 0 , structSize);

				SaveHelper.WriteBytes(structData, helper);

				structData.Seek(0, SeekOrigin.Begin);

				while (structData.Position < structData.Length)
				{
					UInt16 buildSize = SaveHelper.GetUInt16(structData);
					MemoryStream buildData = new MemoryStream();

					helper = new byte[buildSize];

					structData.Read(helper, 0, buildSize);

					SaveHelper.WriteBytes(buildData, helper);

					buildData.Seek(0, SeekOrigin.Begin);

					// The first Int32 of a structure's data is its prefab index. The stream is
					// rewound afterwards so that BuildStructure.Load reads the full chunk.
					int index = SaveHelper.GetInt32(buildData);

					buildData.Seek(0, SeekOrigin.Begin);

					//Temporary position, the real one is set when the structure is loaded
					Transform structureForLoad = (Instantiate(ResourceManager.getInstance().buildObjects[index],
								new Vector3(0, 1, 0), Quaternion.identity) as Transform);

					BuildStructure structureTest = structureForLoad.GetComponent<BuildStructure>();
					structureTest.Load(buildData);
					// Init gets true for an unfinished structure and false for a built one, after
					// Load has set isBuilt.
					structureTest.Init(!structureTest.isBuilt);

					// Built structures join the role sets, and their lights and effects are
					// restored; unfinished ones go back into the build queue.
					if (structureTest.isBuilt)
					{

						structureTest.choosing = false;
						structureTest.RenderTextured();
						structureTest.AddBlocks(98); //Rest 2
						parent.builtStructures.Add(structureTest);
						if (structureTest.storageIndex > 0)
						{
							parent.storageStructures.Add(structureTest);
						}

						if (structureTest.tag == "Forge")
						{
							structureTest.Refuel(true);
						}

						switch (structureTest.tag)
						{
							case "Masonry Bench":
							case "Forge":
							case "Loom":
							case "Water Barrel":
							case "Anvil":
							case "Carpentry Bench":
							case "Timbering Bench":
							case "Workbench":
							case "Tanning Rack":
								parent.AddWorkshop(structureTest);
								break;
							case "Door":
								structureTest.transform.FindChild("HingeObject").GetComponent<Door>().isBuilt = true;
								break;
							case "Lamp Post":
								if (!structureTest.stonemason)
									structureTest.transform.FindChild("Point light").light.enabled = true;
								break;
							case "Bed":
								parent.bedStructures.Add(structureTest);
								break;
							case "Chair":
							case "Bench":
								parent.chairStructures.Add(structureTest);
								break;
							case "Trough":
				                // A filled Feeding Trough shows its full mesh and hides its empty
				                // one.
				                parent.troughStructures.Add(structureTest);
								if (structureTest.fuelLevel > 0 && structureTest.structureName == "Feeding Trough")
								{
									Debug.Log(structureTest.transform.FindChild("StoneTroughFull"));
									structureTest.transform.FindChild("StoneTroughFull").renderer.enabled = true;
									structureTest.transform.FindChild("StoneTroughEmpty").renderer.enabled = false;
								}
			                    break;
							case "Campfire":
								structureTest.transform.Find("Point light").light.enabled = true;
								structureTest.transform.Find("FIRE").particleSystem.Play();
								structureTest.transform.Find("Point light").light.range = 12;
								structureTest.audio.Play();
								WorldManager.getInstance().campfireObj = structureTest.transform;
								break;
							case "Fireplace":
								structureTest.transform.Find("FIREPLACE01/Point light").light.enabled = true;
								structureTest.transform.Find("FIREPLACE01/FIRE").particleSystem.Play();
								break;
							case "Sconce":
								structureTest.transform.Find("Point light").light.enabled = true;
								structureTest.transform.Find("FIRE").particleSystem.Play();
								break;
							case "Banner":
								if (structureTest.structureName == "Pennant Banner")
								{
									structureTest.transform.rotation = Quaternion.identity;
									structureTest.GetComponent<BuildStructure>().rotation = 0;
									structureTest.animation.CrossFade("wavy", 0.1f);
									structureTest.transform.FindChild("Box001").renderer.enabled = true;
									structureTest.transform.FindChild("Object001").renderer.enabled = true;
									structureTest.transform.FindChild("Object002").renderer.enabled = true;
									structureTest.transform.FindChild("Object003").renderer.enabled = true;
									structureTest.transform.FindChild("Object004").renderer.enabled = true;
								}
								break;
							case "Ballista":
								// The Ballista's loaded flag comes from its own component state,
								// and a loaded ballista gets its bolt back.
								if (structureTest.GetComponent<Ballista>().loaded)
								{
									structureTest.GetComponent<Ballista>().LoadBolt(true);
								}
								break;
						}

						structureTest.ParseStandPos();
					}
					else
					{
						parent.AddStructure(structureForLoad);
					}
				}

			}

			// craft queue
			{
				UInt16 buildSize = SaveHelper.GetUInt16(stream);
				MemoryStream buildData = new MemoryStream();

				byte[] helper = new byte[buildSize];

				stream.Read(helper, 0, buildSize);

				SaveHelper.WriteBytes(buildData, helper);

				buildData.Seek(0, SeekOrigin.Begin);

				while (buildData.Position < buildData.Length)
				{
					int resourceID = SaveHelper.GetInt32(buildData);
					int recipeID = SaveHelper.GetInt32(buildData);

					// Index 0 and out-of-range indices are rejected with a GUI message instead of
					// being queued.
					if (resourceID > 0 && resourceID < ResourceManager.getInstance().resources.Length 
						&& ResourceManager.getInstance().resources[resourceID] != null)
					{
						if (recipeID >= 0 && recipeID < 
							(ResourceManager.getInstance().resources[resourceID] as CraftableResource).craftingRecipies.Length
							&& (ResourceManager.getInstance().resources[resourceID] as CraftableResource).craftingRecipies[recipeID] != null)
						{
							parent.AddCraft(
								(ResourceManager.getInstance().resources[resourceID] as CraftableResource).craftingRecipies[recipeID]);
						}
						else
						{
							GUIManager.getInstance().AddTextLine("Recipe does not exist: " + ResourceManager.getInstance().resources[resourceID].name + ":" + recipeID);
						}
					}
					else
					{
						GUIManager.getInstance().AddTextLine("Resource does not exist: " + resourceID);
					}
				}
			}

			// goblin fire
			{
				UInt16 buildsize = SaveHelper.GetUInt16(stream);

				// When the length is nonzero, three floats give the position and a fourth gives
				// the fire value.
				if (buildsize > 0)
				{
					Vector3 loc = new Vector3(SaveHelper.GetSingle(stream), SaveHelper.GetSingle(stream), SaveHelper.GetSingle(stream));

					Transform gobFire = (Transform)Instantiate(parent.goblinFireObj, loc, Quaternion.identity);
					WorldManager.getInstance().goblinFireObj = gobFire;
					gobFire.GetComponent<BuildStructure>().fire = SaveHelper.GetSingle(stream);
				}
			}
		}

		/// <summary>
		/// Same as LoadVersion1, except each structure chunk is prefixed by an Int32 length instead
		/// of a UInt16.
		/// </summary>
		public void LoadVersion2(Stream stream)
		{
			// in-progress and completed structures	
			{
				UInt16 bufferSize = SaveHelper.GetUInt16(stream);

				UInt16 structSize = SaveHelper.GetUInt16(stream);

				MemoryStream structData = new MemoryStream();

				byte[] helper = new byte[structSize];

				stream.Read(helper, 0, structSize);

				SaveHelper.WriteBytes(structData, helper);

				structData.Seek(0, SeekOrigin.Begin);

				while (structData.Position < structData.Length)
				{
					int buildSize = SaveHelper.GetInt32(structData);
					MemoryStream buildData = new MemoryStream();

					helper = new byte[buildSize];

					structData.Read(helper, 0, buildSize);

					SaveHelper.WriteBytes(buildData, helper);

					buildData.Seek(0, SeekOrigin.Begin);

					int index = SaveHelper.GetInt32(buildData);

					buildData.Seek(0, SeekOrigin.Begin);

					//Temporary position, the real one is set when the structure is loaded
					Transform structureForLoad = (Instantiate(ResourceManager.getInstance().buildObjects[index],
								new Vector3(0, 1, 0), Quaternion.identity) as Transform);

					BuildStructure structureTest = structureForLoad.GetComponent<BuildStructure>();
					structureTest.Load(buildData);
					structureTest.Init(!structureTest.isBuilt);

					if (structureTest.isBuilt)
					{

						structureTest.choosing = false;
						structureTest.RenderTextured();
						structureTest.AddBlocks(98); //Rest 2
						parent.builtStructures.Add(structureTest);
						if (structureTest.storageIndex > 0)
						{
							parent.storageStructures.Add(structureTest);
						}

						if (structureTest.tag == "Forge")
						{
							structureTest.Refuel(true);
						}

						switch (structureTest.tag)
						{
							case "Masonry Bench":
							case "Forge":
							case "Loom":
							case "Water Barrel":
							case "Anvil":
							case "Workbench":
							case "Carpentry Bench":
							case "Timbering Bench":
							case "Tanning Rack":
								parent.AddWorkshop(structureTest);
								break;
							case "Door":
								structureTest.transform.FindChild("HingeObject").GetComponent<Door>().isBuilt = true;
								break;
							case "Lamp Post":
								if (!structureTest.stonemason)
									structureTest.transform.FindChild("Point light").light.enabled = true;
								break;
							case "Bed":
								parent.bedStructures.Add(structureTest);
								break;
							case "Chair":
							case "Bench":
								parent.chairStructures.Add(structureTest);
								break;
							case "Trough":
								parent.troughStructures.Add(structureTest);
								if (structureTest.fuelLevel > 0 && structureTest.structureName == "Feeding Trough")
								{
									Debug.Log(structureTest.transform.FindChild("StoneTroughFull"));
									structureTest.transform.FindChild("StoneTroughFull").renderer.enabled = true;
									structureTest.transform.FindChild("StoneTroughEmpty").renderer.enabled = false;
								}
			                    break;
							case "Campfire":
								structureTest.transform.Find("Point light").light.enabled = true;
								structureTest.transform.Find("FIRE").particleSystem.Play();
								structureTest.transform.Find("Point light").light.range = 12;
								structureTest.audio.Play();
								WorldManager.getInstance().campfireObj = structureTest.transform;
								break;
							case "Fireplace":
								structureTest.transform.Find("FIREPLACE01/Point light").light.enabled = true;
								structureTest.transform.Find("FIREPLACE01/FIRE").particleSystem.Play();
								break;
							case "Sconce":
								structureTest.transform.Find("Point light").light.enabled = true;
								structureTest.transform.Find("FIRE").particleSystem.Play();
								break;
							case "Banner":
								if (structureTest.structureName == "Pennant Banner")
								{
									structureTest.transform.rotation = Quaternion.identity;
									structureTest.GetComponent<BuildStructure>().rotation = 0;
									structureTest.animation.CrossFade("wavy", 0.1f);
									structureTest.transform.FindChild("Box001").renderer.enabled = true;
									structureTest.transform.FindChild("Object001").renderer.enabled = true;
									structureTest.transform.FindChild("Object002").renderer.enabled = true;
									structureTest.transform.FindChild("Object003").renderer.enabled = true;
									structureTest.transform.FindChild("Object004").renderer.enabled = true;
								}
								break;
							case "Ballista":
								if (structureTest.GetComponent<Ballista>().loaded)
								{
									structureTest.GetComponent<Ballista>().LoadBolt(true);
								}
								break;
						}

						structureTest.ParseStandPos();
					}
					else
					{
						parent.AddStructure(structureForLoad);
					}
				}

			}

			// craft queue
			{
				UInt16 buildSize = SaveHelper.GetUInt16(stream);
				MemoryStream buildData = new MemoryStream();

				byte[] helper = new byte[buildSize];

				stream.Read(helper, 0, buildSize);

				SaveHelper.WriteBytes(buildData, helper);

				buildData.Seek(0, SeekOrigin.Begin);

				while (buildData.Position < buildData.Length)
				{
					int resourceID = SaveHelper.GetInt32(buildData);
					int recipeID = SaveHelper.GetInt32(buildData);

					if (resourceID > 0 && resourceID < ResourceManager.getInstance().resources.Length 
						&& ResourceManager.getInstance().resources[resourceID] != null)
					{
						if (recipeID >= 0 && recipeID < 
							(ResourceManager.getInstance().resources[resourceID] as CraftableResource).craftingRecipies.Length
							&& (ResourceManager.getInstance().resources[resourceID] as CraftableResource).craftingRecipies[recipeID] != null)
						{
							parent.AddCraft(
								(ResourceManager.getInstance().resources[resourceID] as CraftableResource).craftingRecipies[recipeID]);
						}
						else
						{
							GUIManager.getInstance().AddTextLine("Recipe does not exist: " + ResourceManager.getInstance().resources[resourceID].name + ":" + recipeID);
						}
					}
					else
					{
						GUIManager.getInstance().AddTextLine("Resource does not exist: " + resourceID);
					}
				}
			}

			// goblin fire
			{
				UInt16 buildsize = SaveHelper.GetUInt16(stream);

				if (buildsize > 0)
				{
					Vector3 loc = new Vector3(SaveHelper.GetSingle(stream), SaveHelper.GetSingle(stream), SaveHelper.GetSingle(stream));

					Transform gobFire = (Transform)Instantiate(parent.goblinFireObj, loc, Quaternion.identity);
					WorldManager.getInstance().goblinFireObj = gobFire;
					gobFire.GetComponent<BuildStructure>().fire = SaveHelper.GetSingle(stream);
				}
			}
		}
		/// <summary>
		/// Matches the layout Save writes now: a UInt16 outer length, an Int32 structure block
		/// length, and a UInt16 length before each structure.
		/// </summary>
		public void LoadVersion3(Stream stream)
		{
			// in-progress and completed structures	
			{
				UInt16 bufferSize = SaveHelper.GetUInt16(stream);

				int structSize = SaveHelper.GetInt32(stream);

				MemoryStream structData = new MemoryStream();

				byte[] helper = new byte[structSize];

				stream.Read(helper, 0, structSize);

				SaveHelper.WriteBytes(structData, helper);

				structData.Seek(0, SeekOrigin.Begin);

				while (structData.Position < structData.Length)
				{
					// Each structure's length is a UInt16, as written by Save.
					UInt16 buildSize = SaveHelper.GetUInt16(structData);
					MemoryStream buildData = new MemoryStream();

					helper = new byte[buildSize];

					structData.Read(helper, 0, buildSize);

					SaveHelper.WriteBytes(buildData, helper);

					buildData.Seek(0, SeekOrigin.Begin);

					int index = SaveHelper.GetInt32(buildData);

					buildData.Seek(0, SeekOrigin.Begin);

					//Temporary position, the real one is set when the structure is loaded
					Transform structureForLoad = (Instantiate(ResourceManager.getInstance().buildObjects[index],
								new Vector3(0, 1, 0), Quaternion.identity) as Transform);

					BuildStructure structureTest = structureForLoad.GetComponent<BuildStructure>();
					structureTest.Load(buildData);
					structureTest.Init(!structureTest.isBuilt);

					if (structureTest.isBuilt)
					{

						structureTest.choosing = false;
						structureTest.RenderTextured();
						structureTest.AddBlocks(98); //Rest 2
						parent.builtStructures.Add(structureTest);
						if (structureTest.storageIndex > 0)
						{
							parent.storageStructures.Add(structureTest);
						}

						if (structureTest.tag == "Forge")
						{
							structureTest.Refuel(true);
						}

						switch (structureTest.tag)
						{
							case "Masonry Bench":
							case "Forge":
							case "Loom":
							case "Water Barrel":
							case "Anvil":
							case "Workbench":
							case "Carpentry Bench":
							case "Timbering Bench":
							case "Tanning Rack":
								parent.AddWorkshop(structureTest);
								break;
							case "Door":
								structureTest.transform.FindChild("HingeObject").GetComponent<Door>().isBuilt = true;
								break;
							case "Lamp Post":
								if (!structureTest.stonemason)
									structureTest.transform.FindChild("Point light").light.enabled = true;
								break;
							case "Bed":
								parent.bedStructures.Add(structureTest);
								break;
							case "Chair":
							case "Bench":
								parent.chairStructures.Add(structureTest);
								break;
							case "Trough":
								parent.troughStructures.Add(structureTest);
								if (structureTest.fuelLevel > 0 && structureTest.structureName == "Feeding Trough")
								{
									Debug.Log(structureTest.transform.FindChild("StoneTroughFull"));
									structureTest.transform.FindChild("StoneTroughFull").renderer.enabled = true;
									structureTest.transform.FindChild("StoneTroughEmpty").renderer.enabled = false;
								}
			                    break;
							case "Campfire":
								structureTest.transform.Find("Point light").light.enabled = true;
								structureTest.transform.Find("FIRE").particleSystem.Play();
								structureTest.transform.Find("Point light").light.range = 12;
								structureTest.audio.Play();
								WorldManager.getInstance().campfireObj = structureTest.transform;
								break;
							case "Fireplace":
								structureTest.transform.Find("FIREPLACE01/Point light").light.enabled = true;
								structureTest.transform.Find("FIREPLACE01/FIRE").particleSystem.Play();
								break;
							case "Sconce":
								structureTest.transform.Find("Point light").light.enabled = true;
								structureTest.transform.Find("FIRE").particleSystem.Play();
								break;
							case "Banner":
								if (structureTest.structureName == "Pennant Banner")
								{
									structureTest.transform.rotation = Quaternion.identity;
									structureTest.GetComponent<BuildStructure>().rotation = 0;
									structureTest.animation.CrossFade("wavy", 0.1f);
									structureTest.transform.FindChild("Box001").renderer.enabled = true;
									structureTest.transform.FindChild("Object001").renderer.enabled = true;
									structureTest.transform.FindChild("Object002").renderer.enabled = true;
									structureTest.transform.FindChild("Object003").renderer.enabled = true;
									structureTest.transform.FindChild("Object004").renderer.enabled = true;
								}
								break;
							case "Ballista":
								if (structureTest.GetComponent<Ballista>().loaded)
								{
									structureTest.GetComponent<Ballista>().LoadBolt(true);
								}
								break;
						}

						structureTest.ParseStandPos();
					}
					else
					{
						parent.AddStructure(structureForLoad);
					}
				}

			}

			// craft queue
			{
				// Same craft-queue section as the earlier versions: Int32 pairs, each checked
				// before being queued.
				UInt16 buildSize = SaveHelper.GetUInt16(stream);
				MemoryStream buildData = new MemoryStream();

				byte[] helper = new byte[buildSize];

				stream.Read(helper, 0, buildSize);

				SaveHelper.WriteBytes(buildData, helper);

				buildData.Seek(0, SeekOrigin.Begin);

				while (buildData.Position < buildData.Length)
				{
					int resourceID = SaveHelper.GetInt32(buildData);
					int recipeID = SaveHelper.GetInt32(buildData);

					if (resourceID > 0 && resourceID < ResourceManager.getInstance().resources.Length 
						&& ResourceManager.getInstance().resources[resourceID] != null)
					{
						if (recipeID >= 0 && recipeID < 
							(ResourceManager.getInstance().resources[resourceID] as CraftableResource).craftingRecipies.Length
							&& (ResourceManager.getInstance().resources[resourceID] as CraftableResource).craftingRecipies[recipeID] != null)
						{
							parent.AddCraft(
								(ResourceManager.getInstance().resources[resourceID] as CraftableResource).craftingRecipies[recipeID]);
						}
						else
						{
							GUIManager.getInstance().AddTextLine("Recipe does not exist: " + ResourceManager.getInstance().resources[resourceID].name + ":" + recipeID);
						}
					}
					else
					{
						GUIManager.getInstance().AddTextLine("Resource does not exist: " + resourceID);
					}
				}
			}

			// goblin fire
			{
				UInt16 buildsize = SaveHelper.GetUInt16(stream);

				// The goblin fire section matches what Save writes: a UInt16 length, then four
				// floats when it is nonzero.
				if (buildsize > 0)
				{
					Vector3 loc = new Vector3(SaveHelper.GetSingle(stream), SaveHelper.GetSingle(stream), SaveHelper.GetSingle(stream));

					Transform gobFire = (Transform)Instantiate(parent.goblinFireObj, loc, Quaternion.identity);
					WorldManager.getInstance().goblinFireObj = gobFire;
					gobFire.GetComponent<BuildStructure>().fire = SaveHelper.GetSingle(stream);
				}
			}
		}
	}
}

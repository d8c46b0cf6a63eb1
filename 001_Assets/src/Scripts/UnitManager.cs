/*
 * Keeps every unit in the settlement (player settlers, visitors, wild and herded animals, enemies
 * and dead bodies) in public lists that the rest of the class reads and changes. Nested pool
 * classes turn those lists into hunting, herding, gathering and looting tasks for the faction's
 * work system. Each pool caches one task per target and drops it when a task completes. The spawn
 * methods instantiate prefabs and append to the lists, and the remove methods take units back out
 * and destroy them. Units are saved in two ways: a binary save section registered in Start, and an
 * older line-based text file written by SaveGame and read by LoadGame.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Timber_and_Stone.Tasks;
using Timber_and_Stone.Profession.Human;
using Timber_and_Stone.Blocks;
using Timber_and_Stone.Event;
using Timber_and_Stone;
using Timber_and_Stone.API.Event;
using Timber_and_Stone.Utility;
using Timber_and_Stone.API;
using System.IO;

/// <summary>
/// Singleton through AManager&lt;UnitManager&gt;. The nested pools reach back to it through
/// getInstance rather than holding a reference, so they read the live lists on every query.
/// </summary>
public class UnitManager : AManager<UnitManager> {

	/// <summary>
	/// Offers hunting tasks for wild animals whose tag equals this pool's tag. The fields below
	/// create one instance per species.
	/// </summary>
	private class AnimalHuntWorkPool : iPool {

		private string tag;
		/// <summary>
		/// Holds one task per animal, so repeated queries hand out the same task object. That
		/// object's isBeingWorked state is what keeps two units from hunting the same animal.
		/// </summary>
		private Dictionary<WildFauna, AWorkTask> workCache = new Dictionary<WildFauna, AWorkTask>();

		public AnimalHuntWorkPool(string tag) {
			this.tag = tag;
		}

		/// <summary>
		/// metric is both input and output: only an animal strictly nearer than the incoming value
		/// can win, and the winner's distance is written back. For example, with metric 50 and
		/// eligible animals at 30 and 20, the animal at 20 wins and metric becomes 20. When nothing
		/// qualifies, the method returns null and leaves metric unchanged.
		/// </summary>
		public AWorkTask getWork(ALivingEntity entity, ref float metric) {

			Coordinate entityPos = entity.coordinate;

			List<Transform> animals = AManager<UnitManager>.getInstance().wildFaunaUnits;
			if (animals.Count <= 0) {
				return null;
			}


			AWorkTask work = null;

			// Remove stale tasks
			foreach (WildFauna w in new List<WildFauna>(workCache.Keys)) {
				if (w == null) {
					workCache.Remove(w);
				}
			}

			foreach (WildFauna wildFauna in AManager<UnitManager>.getInstance().wildFaunaUnits.GetComponentList<WildFauna>()) {
				// Skips other species and any animal that is domesticated, following a unit or
				// tagged for domestication. Tagged and domesticated animals are handled by the
				// herd pool instead.
				if (wildFauna.tag != tag || wildFauna.domesticated || wildFauna.unitToFollow != null || wildFauna.taggedDomesticated) {
					continue;
				}

				Vector3[] chunkBlock = wildFauna.GetPosition();
				// Distance is measured between absolute coordinates built from the animal's chunk
				// and block, the same space as the entity's coordinate.
				Coordinate huntCoord = Coordinate.FromChunkBlock(chunkBlock [0], chunkBlock [1]);

				float distance = Vector3.Distance(huntCoord.absolute, entityPos.absolute);
				// Uses >=, so an animal at exactly the current best distance does not replace the
				// caller's earlier choice.
				if (distance >= metric) {
					continue;
				}

				AWorkTask animalWork;
				// The task is created and cached before the busy and ability checks below. A cache
				// entry can therefore exist for an animal whose task is currently taken.
				if (!workCache.TryGetValue(wildFauna, out animalWork)) {
					animalWork = new WorkHuntAnimal(this, wildFauna);
					workCache.Add(wildFauna, animalWork);
				}

				if (animalWork.isBeingWorked() || !entity.canPerformWork(animalWork)) {
					continue;
				}

				// Lowering metric inside the loop means each later animal has to beat this one, so
				// the nearest eligible animal wins.
				metric = distance;
				work = animalWork;
			}

			return work;
		}

		/// <summary>
		/// Only a successful task that reports removeTask evicts its animal. Any other completion
		/// leaves the cached task to be handed out again.
		/// </summary>
		public void onComplete(AWorkTask t) {
			if (t.completedSuccessfully) {
				// Free the animal hunting pool
				WorkHuntAnimal huntTask = t as WorkHuntAnimal;
				if (huntTask != null && huntTask.removeTask) {
					workCache.Remove(huntTask.getAnimal());
				}
			}
		}

	}

	/// <summary>
	/// Offers tasks to gather from entries in gatherableEnemies, nearest first, with one cached
	/// task per Enemy component.
	/// </summary>
	private class GatherableEnemyWorkPool : iPool {

		private Dictionary<Enemy, AWorkTask> cache = new Dictionary<Enemy, AWorkTask>();

		public AWorkTask getWork(ALivingEntity entity, ref float metric) {

			Coordinate entityPos = entity.coordinate;

			if (AManager<UnitManager>.getInstance().gatherableEnemies.Count == 0) {
				return null;
			}


			AWorkTask work = null;

			// Remove stale data
			HashSet<Enemy> enemies = new HashSet<Enemy>(cache.Keys);
			// After ExceptWith, the set holds only cached enemies that are no longer in
			// gatherableEnemies. Those are evicted, which keeps the cache in step with
			// AddGatherableEnemy and RemoveEnemy.
			enemies.ExceptWith(AManager<UnitManager>.getInstance().gatherableEnemies.GetComponentList<Enemy>());
			foreach (Enemy e in enemies) {
				cache.Remove(e);
			}


			List<Transform> gatherableEnemies = AManager<UnitManager>.getInstance().gatherableEnemies;
			// Get all the gatherable enemies
			for (int i = 0; i < AManager<UnitManager>.getInstance().gatherableEnemies.Count; i++) {
				// Compares world positions (the entity's coordinate in world space against the
				// enemy transform), unlike the animal pools, which use absolute coordinates.
				float distance = Vector3.Distance(entityPos.world, gatherableEnemies[i].position);
				if (distance >= metric) {
					continue;
				}

				AWorkTask enemyTask;
				Enemy enemy = gatherableEnemies[i].GetComponent<Enemy>();

				if (!cache.TryGetValue(enemy, out enemyTask)) {
					enemyTask = new WorkGatherEnemy(this, enemy);
					cache.Add(enemy, enemyTask);
				}

				// A task counts as taken only while its assigned unit still holds it on its task
				// stack. If the unit dropped it without completing it, the unit is cleared so the
				// task can be handed out again. Otherwise this enemy is skipped.
				if (enemyTask.unit != null) {
					if (!enemyTask.unit.taskStackContains(enemyTask)) {
						enemyTask.unit = null;
					} else {
						continue;
					}
				}

				work = enemyTask;
				metric = distance;
			}

			return work;
		}

		/// <summary>
		/// A successful gather evicts the cached task, so a new task is built if the enemy is still
		/// listed on a later query.
		/// </summary>
		public void onComplete(AWorkTask t) {

			if (t.completedSuccessfully) {
				WorkGatherEnemy enemyTask = t as WorkGatherEnemy;
				if (enemyTask != null) {
					cache.Remove(enemyTask.enemy);
				}
			}
		}

	}

	/// <summary>
	/// Gives tagged or domesticated animals one of three tasks: slaughter, gather or herd. It
	/// offers nothing while no livestock zone exists.
	/// </summary>
	private class AnimalHerdWorkPool : iPool {
		// Will contain tasks to herd, gather from or slaughter animals
		private Dictionary<WildFauna, AWorkTask> workCache = new Dictionary<WildFauna, AWorkTask>();

		/// <summary>
		/// Uses the same rule as the other pools: only animals strictly nearer than metric win, and
		/// the winner's distance is written back. A cached task is reused while it stays cached, so
		/// the kind of task is fixed when it is first built and changes only after onComplete
		/// evicts it.
		/// </summary>
		public AWorkTask getWork(ALivingEntity entity, ref float metric) {

			if (AManager<DesignManager>.getInstance().livestockZones.Count == 0) {
				return null;
			}

			Coordinate entityPos = entity.coordinate;

			AWorkTask work = null;
			AWorkTask workfound;

			List<Transform> animals = AManager<UnitManager>.getInstance().wildFaunaUnits;
			if (animals.Count <= 0) {
				return null;
			}

			// Remove stale tasks
			foreach (WildFauna w in new List<WildFauna>(workCache.Keys)) {
				if (w == null) {
					workCache.Remove(w);
				}
			}

			foreach (WildFauna fauna in AManager<UnitManager>.getInstance().wildFaunaUnits.GetComponentList<WildFauna>()) {

				// Wild animals are left to the hunt pools.
				if (!fauna.taggedDomesticated && !fauna.domesticated) {
					continue;
				}
			
				Coordinate coord = Coordinate.FromWorld(fauna.transform.position);
				float distance = Vector3.Distance(coord.absolute, entityPos.absolute);
				if (distance >= metric) {
					continue;
				}

				// TryGetValue sets workfound to null when the key is missing, so a task found for
				// an earlier animal never carries into the else branch.
				if (workCache.TryGetValue(fauna, out workfound)) {
					if (workfound.unit != null) {
						if (!workfound.unit.taskStackContains(workfound)) {
							workfound.unit = null;
						} else {
							continue;
						}
					}
				} else {
					// Try to get the appropriate task
					if (fauna.slaughter) {
						// The slaughter flag is checked before everything else, including whether
						// the animal is dead.
						workfound = new WorkSlaughterAnimal(this, fauna);
					} else if (fauna.action != "dead") {
			
						// Check if in zone
						bool isInZone = false;
						// Tests the block one below and the block two below the animal's
						// coordinate, so an animal standing on top of zone blocks counts as inside
						// the zone.
						foreach (LivestockDesignation d in AManager<DesignManager>.getInstance().livestockZones.GetComponentList<LivestockDesignation>()) {
							if (d.Contains(coord + Vector3i.down) || d.Contains(coord + Vector3i.down + Vector3i.down)) {
								isInZone = true;
								break;
							}
						}

						// Inside a zone, a gather task is built only when some resource counter
						// exceeds 1. For counters 0.4, 1.2 and 0, the second one qualifies. If all
						// are at or below 1, no task is built. An animal outside every zone gets a
						// herd task.
						if (isInZone) {
							// In zone?
							if (fauna.resourceCounter > 1f || fauna.resourceCounter2 > 1f || fauna.resourceCounter3 > 1f) {
								workfound = new WorkGatherAnimal(this, fauna);
							}
						} else {
							workfound = new WorkHerdAnimal(this, fauna);
						}
					}
					
					// Only real tasks are cached, so an animal that got nothing is evaluated again
					// on the next query.
					if (workfound != null) {
						workCache.Add(fauna, workfound);
					}
				}

				// Add the work
				if (workfound != null) {
					// Cached tasks still held by another unit were skipped by the continue above,
					// so only free tasks reach this point.
					work = workfound;
					metric = distance;
				}
			}

			return work;
		}

		/// <summary>
		/// A successful herd or gather task is always evicted, and a slaughter task only when it
		/// reports removeTask. The next query then builds a fresh task from the animal's new state.
		/// For example, a herded animal now inside a zone gets a gather task, or no task at all.
		/// </summary>
		public void onComplete(AWorkTask t) {
			if (t.completedSuccessfully) {
				if (t is WorkHerdAnimal) {
					workCache.Remove(((WorkHerdAnimal) t).animal);
				}
					
				if (t is WorkSlaughterAnimal && ((WorkSlaughterAnimal)t).removeTask) {
					workCache.Remove(((WorkSlaughterAnimal)t).animal);
				}

				if (t is WorkGatherAnimal) {
					workCache.Remove(((WorkGatherAnimal) t).animal);
				}
			}
		}
	}

	/// <summary>
	/// Ranks dead units by the task's priority value instead of by distance. Cache entries leave
	/// only through onComplete.
	/// </summary>
	private class LootLivingEntityWorkPool : iPool {
		
		private Dictionary<ALivingEntity, WorkLootLivingEntity> cache = new Dictionary<ALivingEntity, WorkLootLivingEntity>();

		/// <summary>
		/// A lower priority value wins, and it must be strictly below the incoming metric. Bodies
		/// already being gathered are skipped.
		/// </summary>
		public AWorkTask getWork(ALivingEntity entity, ref float metric) {

			AWorkTask work = null;

			if (AManager<UnitManager>.getInstance().deadUnitList.Count <= 0) {
				return null;
			}

			Coordinate entityPos = entity.coordinate;

			foreach (ALivingEntity deadUnit in AManager<UnitManager>.getInstance().deadUnitList) {
				if (deadUnit.beingGathered) {
					continue;
				}

				if (!cache.ContainsKey(deadUnit)) {
					cache.Add(deadUnit, new WorkLootLivingEntity(this, deadUnit));
				}

				WorkLootLivingEntity task = cache[deadUnit];
				float value = task.getPriority(entity);

				if (value < metric) {
					metric = value;
					work = task;		
				}	
			}

			return work;
		}

		/// <summary>
		/// Only a successful task with removeTask set evicts its body from the cache.
		/// </summary>
		public void onComplete(AWorkTask t) {
			if (t.completedSuccessfully) {
				WorkLootLivingEntity task = t as WorkLootLivingEntity;
				if (task != null && task.removeTask) {
					cache.Remove(task.targetEntity);
				}
			}
		}
	}

	/// <summary>
	/// Binary save section for all units, registered with GameSave under "vanilla.unitdata" in
	/// Start.
	/// </summary>
	private class UnitData : ISaveSection {

		private UnitManager parent;

		public UnitData(UnitManager parent) {
			this.parent = parent;
		}

		public float priority {
			get {
				// Priority is ridiculously high to load APlayableEntity's preferences early
				return -10.0f;
			}
		}
			
		#region Save

		/// <summary>
		/// Output layout: the preference string list, then a uint32 holding the byte length of the
		/// record block, then the records. Each record is a ushort byte count followed by the bytes
		/// one entity's Save wrote. Preferences are started before any entity is saved, and the
		/// list is fetched only after all of them have been saved. Records go in the order players,
		/// visitors, fauna, enemies.
		/// </summary>
		public void Save(Stream stream, out ushort version) {
			const ushort saveVersion = 1;
			version = saveVersion;

			APlayableEntity.Preferences.startNewSave();

			byte[] initBytes;
			MemoryStream memStream = new MemoryStream();

			// Save playable entities (and visitors)
			for (int i = 0; i < parent.playerUnits.Count; i++) {
				ALivingEntity ent = parent.playerUnits[i];
				if (ent == null) {
					continue;
				}

				MemoryStream subMemStream = new MemoryStream();
				ent.Save(subMemStream);

				// The length prefix is a ushort, so a record has to stay within 65535 bytes for
				// the prefix to match its content.
				SaveHelper.WriteBytes(memStream, SaveHelper.GetBytes((ushort)subMemStream.Length));

				// Rewinds the record stream so the copy starts at its first written byte and not
				// at the end left by the writes.
				subMemStream.Seek(0, SeekOrigin.Begin);
				SaveHelper.CopyStream(subMemStream, memStream);
			}

			for (int i = 0; i < parent.visitors.Count; i++) {
				if (parent.visitors[i] == null) {
					continue;
				}
				
				// visitors holds Transforms, so the entity component is looked up. Entries without
				// one are skipped.
				ALivingEntity ent = parent.visitors[i].GetComponent<ALivingEntity>();
				if (ent == null) {
					continue;
				}

				MemoryStream subMemStream = new MemoryStream();
				ent.Save(subMemStream);
				
				SaveHelper.WriteBytes(memStream, SaveHelper.GetBytes((ushort)subMemStream.Length));

				subMemStream.Seek(0, SeekOrigin.Begin);
				SaveHelper.CopyStream(subMemStream, memStream);
			}

			// Save wild fauna
			for (int i = 0; i < parent.wildFaunaUnits.Count; i++) {
				// A record stream is made for every entry, but only entries that have a WildFauna
				// component write a record.
				MemoryStream subMemStream = new MemoryStream();
				WildFauna fauna = parent.wildFaunaUnits[i].GetComponent<WildFauna>();

				if (fauna != null) {
					fauna.Save(subMemStream);

					SaveHelper.WriteBytes(memStream, SaveHelper.GetBytes((ushort)subMemStream.Length));
					subMemStream.Seek(0, SeekOrigin.Begin);
					SaveHelper.CopyStream(subMemStream, memStream);
				}
			}

			// Save enemies
			for (int i = 0; i < parent.enemyUnits.Count; i++) {
				MemoryStream subMemStream = new MemoryStream();
				Enemy enemy = parent.enemyUnits[i].GetComponent<Enemy>();

				if (enemy != null) {
					enemy.Save(subMemStream);

					SaveHelper.WriteBytes(memStream, SaveHelper.GetBytes((ushort)subMemStream.Length));
					subMemStream.Seek(0, SeekOrigin.Begin);
					SaveHelper.CopyStream(subMemStream, memStream);
				}
			}

			string prefsAsStr = APlayableEntity.Preferences.getPrefStringList();
			initBytes = SaveHelper.GetBytes(prefsAsStr);

			SaveHelper.WriteBytes(stream, initBytes);
			// The block length goes after the preferences and before the records, which matches
			// the read order in LoadVersion1.
			SaveHelper.WriteBytes(stream, SaveHelper.GetBytes((uint) memStream.Length));
			memStream.Seek(0, SeekOrigin.Begin);
			SaveHelper.CopyStream(memStream, stream);
		}

		/// <summary>
		/// An unrecognised version loads nothing.
		/// </summary>
		public void Load(Stream stream, ushort version) {
			if (stream == null) {
				return;
			}

			switch (version) {
			case 1:
				LoadVersion1(stream);
				break;
			}
		}

		/// <summary>
		/// Reads records until the section stream ends. The block length is read to move past it,
		/// but the loop is bounded by the stream's own end, not by that value.
		/// </summary>
		private void LoadVersion1(Stream stream) {
			UnitManager u = AManager<UnitManager>.getInstance();

			APlayableEntity.Preferences.StartNewLoad(stream);

			uint streamLen = SaveHelper.GetUInt32(stream);
			while(stream.Position < stream.Length) {
				ushort len = SaveHelper.GetUInt16(stream);
				MemoryStream substream = new MemoryStream();

				// Each record is copied into its own stream, so the entity's Load sees the record
				// starting at offset 0.
				byte[] bytes = new byte[len];
				stream.Read(bytes, 0, len);
				SaveHelper.WriteBytes(substream, bytes);
				substream.Seek(0, SeekOrigin.Begin);

				// First short is the length again, second is the type name
				ushort skip = SaveHelper.GetUInt16(substream);
				string type = SaveHelper.GetString(substream);

				switch (type) {
				case "WildFauna":
					string animalTag = SaveHelper.GetString(substream);
					// The type and tag were only peeked at. Rewinding lets WildFauna.Load parse
					// the whole record itself.
					substream.Seek(0, SeekOrigin.Begin);

					// Spawns at (0,1,0), a non-zero position, so AddAnimal skips its random
					// placement. The record's own Load is then applied to the new animal.
					Transform anim = parent.AddAnimal(animalTag.ToLower(), new Vector3(0f, 1f, 0f), true);

					WildFauna wildFauna = anim.GetComponent<WildFauna>();
					if (wildFauna != null) {
						wildFauna.Load(substream);
					}
					break;

				case "Enemy":
					string enemy = SaveHelper.GetString(substream);
					// The int after the enemy name is the prefab index, passed to AddEnemy as its
					// type.
					int r = SaveHelper.GetInt32(substream);
					substream.Seek(0, SeekOrigin.Begin);

					Transform en = parent.AddEnemy(enemy.ToLower(), new Vector3(0f, 1f, 0f), true, r);

					Enemy enemyComp = en.GetComponent<Enemy>();
					if (enemyComp != null) {
						enemyComp.Load(substream);
					}

					break;

				default:
					substream.Seek(0, SeekOrigin.Begin);

					// Any other type string has to resolve through Type.GetType, or the record is
					// skipped. Each resolved record becomes a fresh human built as an adventurer,
					// which the record's Load then overwrites.
					Type profType = Type.GetType(type);
					if (profType != null) {
						Transform trans = parent.AddHumanUnit("adventurer", new Vector3(0f, 1f, 0f), true, false, false);

						ALivingEntity ent = trans.GetComponent<ALivingEntity>();
						if (ent != null) {
							ent.Load(substream);

							APlayableEntity aent = ent as APlayableEntity;
							if (aent != null) {
								// AddHumanUnit with migrant false puts every loaded human into
								// playerUnits, so merchants and migrants are moved to visitors
								// here. Only merchants outside the migrant faction get
								// TaskMerchant.
								if (aent.getProfession().getProfessionName() == "Merchant" || aent.faction is MigrantFactionController) {
									u.playerUnits.Remove(aent);
									u.visitors.Add(aent.transform);

									if (!(aent.faction is MigrantFactionController)) {
										ent.interruptTask(new TaskMerchant(aent));
									}
								}

								// Non-merchants saved with no hitpoints are put back into the dead
								// state. TaskDead is pushed past the alive check and OnDeath is
								// run.
								if (aent.getProfession().getProfessionName() != "Merchant" && aent.hitpoints <= 0f) {
									aent.interruptTaskIgnoreAlive(new TaskDead(aent));
									aent.OnDeath();
								}
							}
						}
					}
					break;
				}

			}
		}
		#endregion

	}

	/// <summary>
	/// Prefabs the spawn methods instantiate.
	/// </summary>
	public Transform humanSettler;
	public Transform merchant, merchantMule;
	public Transform mountedGoblin;
	public Transform chicken;
	public Transform chicken2;
	public Transform cow;
	public Transform[] boar;
	public Transform[] sheep;
	/// <summary>
	/// AddEnemy picks from these arrays by its type argument, or at random when type is -1.
	/// </summary>
	public Transform[] wolfEnemies;
	public Transform[] goblinEnemies;
	public Transform[] skeletonEnemies;
	public Transform necromancer;
	public Transform[] spiderEnemies;
	public Transform controllerObj;
	public Transform destination;
	public Transform sleepParticles;
	/// <summary>
	/// Shared unit lists. gatherableEnemies holds the enemies the gather pool works from, and
	/// visitors holds merchants and migrants kept apart from playerUnits.
	/// </summary>
	public List<APlayableEntity> playerUnits;
	public List<Transform> wildFaunaUnits;
	public List<Transform> enemyUnits;
	public List<Transform> gatherableEnemies; 
	public List<Transform> priorityEnemies;
	public List<Transform> domesticatedFauna;
	/// <summary>
	/// Name pools drawn by RandomName.
	/// </summary>
	public string[] randomNames;
	public string[] randomNamesFemale;
	public string[] randomSurNames;
	public string[] randomPledgeNames;

	/// <summary>
	/// One hunt pool per species tag. Start registers these six pools.
	/// </summary>
	AnimalHuntWorkPool chickenPool = new AnimalHuntWorkPool("Chicken");
	AnimalHuntWorkPool sheepPool = new AnimalHuntWorkPool("Sheep");
	AnimalHuntWorkPool boarPool = new AnimalHuntWorkPool("Boar");
	GatherableEnemyWorkPool enemyPool = new GatherableEnemyWorkPool();
	AnimalHerdWorkPool herdPool = new AnimalHerdWorkPool();
	LootLivingEntityWorkPool lootPool = new LootLivingEntityWorkPool();

	private UnitData unitData;

	/// <summary>
	/// Index into playerUnits of the unit most recently selected with the tab keys.
	/// </summary>
	public int lastKeyedIndex = 0;
	public List<Transform> visitors;
	/// <summary>
	/// The loot pool draws its bodies from this list.
	/// </summary>
	public List<ALivingEntity> deadUnitList = new List<ALivingEntity>();

	/// <summary>
	/// Lazy iterator that re-reads the lists on each enumeration, skipping destroyed or null
	/// entries, in the order players, enemies, fauna. Visitors are not included. Changing these
	/// lists during enumeration makes the List enumerator throw.
	/// </summary>
	public IEnumerable<Transform> allUnits {
		get {
			foreach (APlayableEntity e in playerUnits) {
				if (e != null) {
					yield return e.transform;
				}
			}
			foreach (Transform t in enemyUnits) {
				if (t != null) {
					yield return t;
				}
			}
			foreach (Transform t in wildFaunaUnits) {
				if (t != null) {
					yield return t;
				}
			}

		}
	}

	/// <summary>
	/// Keeps only units that have an IDamageable component reporting itself alive.
	/// </summary>
	public IEnumerable<Transform> allAliveUnits {
		get {
			foreach (Transform t in allUnits) {
				IDamageable dmg = (IDamageable) t.GetComponent(typeof(IDamageable));
				if (dmg != null && dmg.isAlive()) {
					yield return t;
				}
			}
		}
	}

    /// <summary>
    /// Returns this manager's own WorkPool. Start registers the unit pools with the faction
    /// controller's pool, not with this one.
    /// </summary>
    public WorkPool getWorkPool() {
        return workPool;
    }

    private WorkPool workPool = new WorkPool();

   

    /// <summary>
    /// Registers the six pools under string keys with the player faction controller's work pool,
    /// then creates and registers the binary save section.
    /// </summary>
    void Start () {
		AFactionController controller = AManager<WorldManager>.getInstance().controllerObj.GetComponent<AFactionController>();

		controller.getWorkPool().RegisterPool("vanilla.hunt.chicken", chickenPool);
		controller.getWorkPool().RegisterPool("vanilla.hunt.sheep", sheepPool);
		controller.getWorkPool().RegisterPool("vanilla.hunt.boar", boarPool);
		controller.getWorkPool().RegisterPool("vanilla.gatherenemy", enemyPool);
		controller.getWorkPool().RegisterPool("vanilla.herd.animal", herdPool);
		controller.getWorkPool().RegisterPool("vanilla.loot", lootPool);

		unitData = new UnitData(this);
		GameSave.sections.Add("vanilla.unitdata", unitData);
	}
		
	/// <summary>
	/// Polls both tab keys every frame. Both can fire in the same frame, and each then moves the
	/// selection.
	/// </summary>
	void Update () {
		if (AManager<Options>.getInstance().GetTabBackwardKey()) {
			UnitTab(true);
		}
		if (AManager<Options>.getInstance().GetTabForwardKey()) {
			UnitTab(false);
		}
	}

	[Timber_and_Stone.API.Event.EventHandler(Priority.Monitor)]
	public void onUnitDeath(EventDeathPlayableEntity evt) {
		
	}

	/// <summary>
	/// Exact string match on each player unit's current profession name. Whether the unit is alive
	/// is not checked.
	/// </summary>
	public bool CheckProfession (string profession) {
		for (int i = 0; i < playerUnits.Count; i++) {
			if (playerUnits [i].getProfession ().getProfessionName () == profession) {
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Ignores duplicates.
	/// </summary>
	public void AddPriorityEnemy (Transform unit) {
		if (!priorityEnemies.Contains(unit)) {
			priorityEnemies.Add(unit);
		}
	}

	/// <summary>
	/// Afterwards, every player unit with a TaskAttackTarget on its stack is interrupted, not only
	/// units attacking this enemy. This happens even when the enemy was not in the list.
	/// </summary>
	public void RemovePriorityEnemy (Transform unit) {
		if (priorityEnemies.Contains(unit)) {
			priorityEnemies.Remove(unit);
		}

		foreach (APlayableEntity e in playerUnits) {
			if (e.taskStackContains(typeof(TaskAttackTarget))) {
				e.interruptTask(0.1f);
			}
		}
	}

	public void AddGatherableEnemy (Transform unit) {
		if (!gatherableEnemies.Contains(unit)) {
			gatherableEnemies.Add(unit);
		}
	}

	/// <summary>
	/// Returns the index of the nearest enemy within 20 units that is not already being gathered,
	/// or -1. With enemies at 25 and 12, the one at 12 is chosen and the one at 25 is out of range.
	/// </summary>
	public int FindGatherableEnemy (Transform unit) {
		if (gatherableEnemies.Count == 0) {
			return -1;
		}

		int target = -1;
		float distClosest = 1000f;

		for (int i = 0; i < gatherableEnemies.Count; i++) {
			float dist = Vector3.Distance (unit.position, gatherableEnemies [i].position);
			if (dist < distClosest && dist < 20f && !gatherableEnemies [i].GetComponent<Enemy> ().beingGathered) {
				target = i;
				distClosest = dist;
			}
		}
		return target;

	}

	/// <summary>
	/// back=true moves to the next index and false to the previous one, wrapping at both ends and
	/// skipping dead units. With 3 units and index 2, back gives 0. The method does nothing in
	/// first-person mode. After game over the index stays the same, but that unit is selected again
	/// and the camera moves to it.
	/// </summary>
	public void UnitTab (bool back) {
		if (AManager<WorldManager>.getInstance().controllerObj.GetComponent<ControlPlayer>().firstPersonUnit != null) {
			return;
		}

		MonoBehaviour selected = controllerObj.GetComponent<ControlPlayer> ().selectedObject;
		bool specifyAction = false;
		// specifyAction is true when the current selection is a controllable unit whose settler
		// window is open. It is passed on to SelectObject.
		if (selected != null && selected.gameObject.tag == "ControllableUnit" && AManager<GUIManager>.getInstance().GetComponent<HumanSettlerWindow>().entity == selected) {
			specifyAction = true;
		}
		if (!AManager<GUIManager>.getInstance().gameOver) {

			if (back) {
				lastKeyedIndex++;
				if (lastKeyedIndex >= playerUnits.Count) {
					lastKeyedIndex = 0;
				}
				while (!playerUnits [lastKeyedIndex].isAlive()) {
					lastKeyedIndex++;
					if (lastKeyedIndex >= playerUnits.Count) {
						lastKeyedIndex = 0;
					}
				}
			} else {
				lastKeyedIndex--;
				if (lastKeyedIndex < 0) {
					lastKeyedIndex = playerUnits.Count - 1;
				}
				while (!playerUnits [lastKeyedIndex].isAlive()) {
					lastKeyedIndex--;
					if (lastKeyedIndex < 0) {
						lastKeyedIndex = playerUnits.Count - 1;
					}
				}
			}
		}

		controllerObj.GetComponent<ControlPlayer> ().SelectObject (playerUnits [lastKeyedIndex].transform, specifyAction);
        AManager<WorldManager>.getInstance().controllerObj.GetComponent<ControlPlayer>().MoveToPosition(playerUnits[lastKeyedIndex].coordinate.world);
    }

	/// <summary>
	/// A zero startPos means a random edge road is chosen. One of four sides (0 south, 1 north, 2
	/// east, 3 west) is picked, and if that side has no road the method returns null without trying
	/// another side. The chosen road position is raised by one voxel.
	/// </summary>
	public Transform SpawnMerchant (Vector3 startPos) {
		Debug.Log (AManager<DesignManager>.getInstance().edgeRoads.Count);
		Vector3 pos;
		if (startPos == Vector3.zero) {
			if (AManager<DesignManager>.getInstance().edgeRoads.Count == 0) {
				return null;
			}

			int location = UnityEngine.Random.Range (0, 4);
			if (location == 0 && !AManager<DesignManager>.getInstance().edgeRoadSouth) {
				return null;
			}
			if (location == 1 && !AManager<DesignManager>.getInstance().edgeRoadNorth) {
				return null;
			}
			if (location == 2 && !AManager<DesignManager>.getInstance().edgeRoadEast) {
				return null;
			}
			if (location == 3 && !AManager<DesignManager>.getInstance().edgeRoadWest) {
				return null;
			}

			pos = AManager<DesignManager>.getInstance().edgeRoads [UnityEngine.Random.Range (0, AManager<DesignManager>.getInstance().edgeRoads.Count - 1)].world + Vector3.up * AManager<ChunkManager>.getInstance().voxelSize;
		} else {
			pos = startPos;
		}

		Debug.Log (pos);

		// The merchant gets a Merchant profession at level 0, which becomes its active profession.
		// It goes into visitors rather than playerUnits.
		Transform u = (Transform)Instantiate (merchant, pos, Quaternion.identity);
		HumanEntity he = u.GetComponent<HumanEntity> ();
		he.addProfession (new Merchant (he, 0));
		he.SetProfession (typeof(Merchant));
		u.GetComponent<HumanEntity> ().SquareUp (true);
		StartCoroutine (ReportMerchant (u));
		visitors.Add (u);
		return u;
	}

	/// <summary>
	/// Waits four seconds, then announces the merchant only if it still exists. A destroyed
	/// Transform compares equal to null.
	/// </summary>
	IEnumerator ReportMerchant (Transform merchantUnit) {
		yield return new WaitForSeconds (4f);
		if (merchantUnit != null) {
			AManager<GUIManager>.getInstance().AddTextLine ("A merchant has arrived to your settlement. Please have a trader meet him in your hall if you wish to barter.", merchantUnit, true);
		}
		yield break;
	}

	/// <summary>
	/// Looks only at visitors tagged "Merchant".
	/// </summary>
	public bool MerchantOnMap () {
		for (int i = 0; i < visitors.Count; i++) {
			if (visitors [i] != null) {
				if (visitors [i].tag == "Merchant") {
					return true;
				}
			}
		}
		return false;
	}

	/// <summary>
	/// A female name comes from the female pool. For a male, there is a 1 in 10 chance of returning
	/// a pledge name at once, with no duplicate check. Otherwise a first name is drawn. Either name
	/// then has a 1 in 3 chance of gaining a surname. Drawing repeats until no player unit has the
	/// same name.
	/// </summary>
	public string RandomName (bool female) {
		string name;

		while (true) {
			if (female) {
				name = randomNamesFemale [UnityEngine.Random.Range (0, randomNamesFemale.Length)];
			} else {
				if (UnityEngine.Random.Range (0, 10) == 1) {
					return randomPledgeNames [UnityEngine.Random.Range (0, randomPledgeNames.Length)];
				}
				name = randomNames [UnityEngine.Random.Range (0, randomNames.Length)];
			}

			if (UnityEngine.Random.Range (0, 3) == 1) {
				name += " " + randomSurNames [UnityEngine.Random.Range (0, randomSurNames.Length)];
			}

			if (!CheckDuplicateName (name)) {
				break;
			}
		}

		return name;
	}

	/// <summary>
	/// Returns the first enemy tagged Necromancer, whether or not it is dead.
	/// </summary>
	public Transform GetNecromancer () {
		if (enemyUnits.Count == 0) {
			return null;
		}

		for (int i = 0; i < enemyUnits.Count; i++) {
			if (enemyUnits [i].tag == "Necromancer") {
				return enemyUnits [i];
			}
		}
		return null;
	}

	/// <summary>
	/// Nearest living player unit strictly within 1000 world units. Returns null when there is
	/// none.
	/// </summary>
	public APlayableEntity FindPlayerUnit (Vector3 pos) {
		if (playerUnits.Count == 0) {
			return null;
		}

		APlayableEntity returnedUnit;
		int target = -1;
		float distClosest = 1000f;

		for (int i = 0; i < playerUnits.Count; i++) {
			float dist = Vector3.Distance (pos, playerUnits [i].coordinate.world);
			if (dist < distClosest && playerUnits [i].isAlive()) {
				target = i;
				distClosest = dist;
			}
		}
		if (target > -1) {
			returnedUnit = playerUnits [target];
		} else {
			returnedUnit = null;
		}

		return returnedUnit;
	}

	/// <summary>
	/// Nearest enemy that is not dead, strictly within 1000 units.
	/// </summary>
	public Transform FindEnemyUnit (Vector3 pos) {
		if (enemyUnits.Count == 0) {
			return null;
		}

		Transform returnedUnit;
		int target = -1;
		float distClosest = 1000f;

		for (int i = 0; i < enemyUnits.Count; i++) {
			float dist = Vector3.Distance (pos, enemyUnits [i].position);
			if (dist < distClosest && enemyUnits [i].GetComponent<Enemy> ().action != "dead") {
				target = i;
				distClosest = dist;
			}
		}
		if (target > -1) {
			returnedUnit = enemyUnits [target];
		} else {
			returnedUnit = null;
		}

		return returnedUnit;

	}

	/// <summary>
	/// Returns the index of the nearest living animal with the given tag that is not domesticated,
	/// following a unit or tagged for domestication (the same filter the hunt pools use), or -1.
	/// </summary>
	public int FindAnimal (string type, Transform unitForager) {
		if (wildFaunaUnits.Count == 0) {
			return -1;
		}

		int target = -1;
		float distClosest = 1000f;

		for (int i = 0; i < wildFaunaUnits.Count; i++) {
			float dist = Vector3.Distance (unitForager.position, wildFaunaUnits [i].position);
			if (dist < distClosest && wildFaunaUnits [i].GetComponent<WildFauna> ().action != "dead" && wildFaunaUnits [i].tag == type && !wildFaunaUnits [i].GetComponent<WildFauna> ().domesticated && wildFaunaUnits [i].GetComponent<WildFauna> ().unitToFollow == null && !wildFaunaUnits [i].GetComponent<WildFauna> ().taggedDomesticated) {
				target = i;
				distClosest = dist;
			}
		}
		return target;
	}

	/// <summary>
	/// Nearest animal of any kind that is not dead, within 1000 units. Returns null when there is
	/// none.
	/// </summary>
	public Transform FindAnyAnimal (Vector3 pos) {
		Transform returnedUnit = null;
		float distClosest = 1000f;

		for (int i = 0; i < wildFaunaUnits.Count; i++) {
			float dist = Vector3.Distance (pos, wildFaunaUnits [i].position);
			if (dist < distClosest && wildFaunaUnits [i].GetComponent<WildFauna> ().action != "dead") {
				returnedUnit = wildFaunaUnits [i];
				distClosest = dist;
			}
		}

		return returnedUnit;
	}

	/// <summary>
	/// Only animals tagged for domestication that are not already being gathered.
	/// </summary>
	public Transform FindAnimalToDomesticate (Vector3 pos) {
		Transform returnedUnit = null;
		float distClosest = 1000f;

		for (int i = 0; i < wildFaunaUnits.Count; i++) {
			float dist = Vector3.Distance (pos, wildFaunaUnits [i].position);
			if (dist < distClosest && wildFaunaUnits [i].GetComponent<WildFauna> ().action != "dead" && wildFaunaUnits [i].GetComponent<WildFauna> ().taggedDomesticated && !wildFaunaUnits [i].GetComponent<WildFauna> ().beingGathered) {
				returnedUnit = wildFaunaUnits [i];
				distClosest = dist;
			}
		}

		return returnedUnit;
	}

	/// <summary>
	/// Only animals flagged for slaughter.
	/// </summary>
	public Transform FindAnimalToSlaughter (Vector3 pos) {
		Transform returnedUnit = null;
		float distClosest = 1000f;

		for (int i = 0; i < wildFaunaUnits.Count; i++) {
			float dist = Vector3.Distance (pos, wildFaunaUnits [i].position);
			if (dist < distClosest && wildFaunaUnits [i].GetComponent<WildFauna> ().action != "dead" && wildFaunaUnits [i].GetComponent<WildFauna> ().slaughter) {
				returnedUnit = wildFaunaUnits [i];
				distClosest = dist;
			}
		}

		return returnedUnit;
	}

	public int GetAnimalIndex (Transform animal) {
		for (int i = 0; i < wildFaunaUnits.Count; i++) {
			if (wildFaunaUnits [i] == animal) {
				return i;
			}
		}
		return -1;
	}

	/// <summary>
	/// Null is ignored. The first matching list entry is removed, and the block recorded as the
	/// animal's current position is set to air before its object is destroyed. The block write and
	/// destroy happen even when the animal was not in the list.
	/// </summary>
	public void RemoveAnimal (Transform unit) {
		if (unit == null) {
			return;
		}

		for (int i = 0; i < wildFaunaUnits.Count; i++) {
			if (wildFaunaUnits [i] == unit) {
				wildFaunaUnits.RemoveAt (i);
				break;
			}
		}

		WildFauna fauna = unit.GetComponent<WildFauna>();
		AManager<ChunkManager>.getInstance().SetBlock(Coordinate.FromChunkBlock(fauna.currentChunk, fauna.currentBlock), BlockProperties.BlockAir);
		Destroy (unit.gameObject);
	}

	/// <summary>
	/// Only playable entities are removed. Any other ALivingEntity is left untouched.
	/// </summary>
	public void RemoveUnit(ALivingEntity unit) {
		if (unit is APlayableEntity) {
			RemovePlayerUnit((APlayableEntity) unit);
		}
	}
 
	/// <summary>
	/// Takes the unit out of playerUnits and destroys its object. The visitors list is not touched.
	/// </summary>
	public void RemovePlayerUnit (APlayableEntity unit) {
		playerUnits.Remove (unit);
		Destroy (unit.gameObject);
	}

	/// <summary>
	/// Unlinks the enemy from gatherableEnemies and from every ally's list before removal, undoing
	/// the links AddEnemy makes.
	/// </summary>
	public void RemoveEnemy (Transform unit) {
		if (gatherableEnemies.Contains(unit)) {
			gatherableEnemies.Remove(unit);
		}

		if (unit.GetComponent<Enemy>().allies.Count > 0) {
			foreach (Transform t in unit.GetComponent<Enemy>().allies) {
				t.GetComponent<Enemy>().RemoveAlly(unit);
			}
		}

		enemyUnits.Remove (unit);
		Destroy (unit.gameObject);
	}

	/// <summary>
	/// The shared builder for settlers, migrants and loaded humans. brandNew gives the unit random
	/// professions, a name, full health, a ground-snapped position, fatigue and traits. Without it,
	/// the caller fills these in. The return value is the new Transform, already added to
	/// playerUnits or visitors.
	/// </summary>
	public Transform AddHumanUnit (string unitType, Vector3 pos, bool brandNew, bool migrant, bool female) {
		Transform newHumanUnit = (Instantiate (humanSettler, pos, Quaternion.identity) as Transform);
		HumanEntity e = newHumanUnit.GetComponent<HumanEntity>();

		// Migrants join the migrant faction with a TaskMigrate and are later put into visitors.
		// Everyone else joins the player's faction.
		if (migrant) {
			e.faction = AManager<WorldManager>.getInstance().controllerObj.GetComponent<MigrantFactionController> ();
			e.interruptTaskIgnoreAlive (new TaskMigrate (e));
		} else {
			e.faction = AManager<WorldManager>.getInstance().controllerObj.GetComponent<ControlPlayer> ();
		}

		if (female) {
			e.gender = APlayableEntity.Gender.Female;
		}

		// Every new human gets all sixteen professions, each with a random level.
		if (brandNew) {
			List<AProfession> professions = new List<AProfession>();

			professions.Add (new Miner (e, 0));
			professions.Add (new Builder (e, 0));
			professions.Add (new WoodChopper (e, 0));
			professions.Add (new Farmer (e, 0));
			professions.Add (new Forager (e, 0));
			professions.Add (new Carpenter (e, 0));
			professions.Add (new Blacksmith (e, 0));
			professions.Add (new StoneMason (e, 0));
			professions.Add (new Adventurer (e, 0));
			professions.Add (new Archer (e, 0));
			professions.Add (new Infantry (e, 0));
			professions.Add (new Engineer (e, 0));
			professions.Add (new Fisherman (e, 0));
			professions.Add (new Trader (e, 0));
			professions.Add (new Tailor (e, 0));
			professions.Add (new Herder (e, 0));

			foreach (AProfession prof in professions) {
				// The level is one of {0,1,2} times one of {0,1}, plus 0.2 to 0.8, plus 1, giving
				// 1.2 to 3.8. For example, 2*1 + 0.5 + 1 = 3.5.
				float level = UnityEngine.Random.Range (0, 3) * UnityEngine.Random.Range (0, 2) + UnityEngine.Random.Range (0.2f, 0.8f) + 1;
				prof.setLevel (level);
				e.addProfession (prof);
			}

			// An unrecognised unitType sets no profession, so the bonus below goes to whatever
			// getProfession already returns.
			switch (unitType) {
			case "miner": 
				e.SetProfession (typeof(Miner));
				break;
			case "builder": 
				e.SetProfession (typeof(Builder));
				break;
			case "wood chopper": 
				e.SetProfession (typeof(WoodChopper));
				break;
			case "farmer": 
				e.SetProfession (typeof(Farmer));
				break;
			case "forager":
				e.SetProfession (typeof(Forager));
				break;
			case "carpenter":
				e.SetProfession (typeof(Carpenter));
				break;
			case "blacksmith":
				e.SetProfession (typeof(Blacksmith));
				break;
			case "stone mason":
				e.SetProfession (typeof(StoneMason));
				break;
			case "adventurer":
				e.SetProfession (typeof(Adventurer));
				break;
			case "archer":
				e.SetProfession (typeof(Archer));
				break;
			case "infantry":
				e.SetProfession (typeof(Infantry));
				break;
			case "engineer":
				e.SetProfession (typeof(Engineer));
				break;
			case "fisherman":
				e.SetProfession (typeof(Fisherman));
				break;
			case "trader":
				e.SetProfession (typeof(Trader));
				break;
			case "tailor":
				e.SetProfession (typeof(Tailor));
				break;
			case "herder":
				e.SetProfession (typeof(Herder));
				break;
			}

			// Gain levels in the selected profession
			AProfession selectedProfession = e.getProfession();
			// Adds 1 or 2 plus up to 0.3. A level of 2.5 could become 2.5 + 2 + 0.1 = 4.6.
			selectedProfession.setLevel(selectedProfession.getLevel() + UnityEngine.Random.Range(1, 3) + UnityEngine.Random.Range(0.0f, 0.3f));

			// Set name and default hitpoints
			newHumanUnit.GetComponent<ALivingEntity>().unitName = RandomName (female);
			newHumanUnit.GetComponent<ALivingEntity>().hitpoints = 100f;

		}

		// Applies to every new human, brandNew or not: the next meal is due 1 to 4 hours after the
		// current hour.
		newHumanUnit.GetComponent<ALivingEntity>().timeToEat = AManager<TimeManager>.getInstance().hour + UnityEngine.Random.Range (1, 5);
	
		if (!migrant) {
			playerUnits.Add (newHumanUnit.GetComponent<APlayableEntity> ());
		} else {
			visitors.Add (newHumanUnit);
		}

		if (brandNew) {
			// Casts straight down from topHeight at the spawn's x and z, then places the unit 0.1
			// above the block that was hit.
			Vector3[] position = AManager<ChunkManager>.getInstance().Pick (new Vector3 (pos.x, AManager<WorldManager>.getInstance().topHeight, pos.z), Vector3.down, false);
			newHumanUnit.position = new Vector3 (newHumanUnit.position.x, AManager<ChunkManager>.getInstance().GetWorldPosition (position [0], position [1]).y + 0.1f, newHumanUnit.position.z);

			e.fatigue = UnityEngine.Random.Range (0.7f, 1f);

			RandomUnitTraits(e);
		}

		// The coordinate is set after the ground snap so it matches the final position.
		newHumanUnit.GetComponent<ALivingEntity>().coordinate = Coordinate.FromWorld(newHumanUnit.position);
	
		return newHumanUnit;
		
	}

	/// <summary>
	/// Exact match against player units only. Visitors' names are not checked.
	/// </summary>
	public bool CheckDuplicateName (string newName) {
		if (playerUnits.Count == 0) {
			return false;
		}

		for (int i = 0; i < playerUnits.Count; i++) {
			if (playerUnits [i].GetComponent<ALivingEntity>().unitName == newName) {
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// A zero pos means a random spot within plus or minus the edge position is chosen. A spot is
	/// accepted only when the block beneath passes the ID test. After 11 rejected spots the method
	/// returns null without spawning.
	/// </summary>
	public Transform AddAnimal (string unitType, Vector3 pos, bool load) {

		if (pos == Vector3.zero) {
			float aEP = AManager<WorldManager>.getInstance().GetEdgePosition ();
			int safetyCounter = 0;
			while (true) {
				pos = new Vector3 (UnityEngine.Random.Range (-aEP, aEP), 0, UnityEngine.Random.Range (-aEP, aEP));

				Vector3[] picked = AManager<ChunkManager>.getInstance().Pick (new Vector3 (pos.x, AManager<WorldManager>.getInstance().topHeight, pos.z), Vector3.down, false);
				int blockID = AManager<ChunkManager>.getInstance().GetBlock (Coordinate.FromChunkBlock (picked [0], picked [1])).properties.getID ();
				if (blockID < 9 && blockID != 98) {
					break;
				}
				safetyCounter++;
				if (safetyCounter > 10) {
					return null;
				}
			}
		}

		Transform newAnimal = null;
		// Types are matched in lowercase. A chicken uses either of the two chicken prefabs with
		// even odds. For "random", a roll of 0 creates no animal, and null is returned.
		if (unitType == "chicken") {
			int rc = UnityEngine.Random.Range(0, 2);
			if (rc == 1) {
				newAnimal = (Instantiate (chicken, pos, Quaternion.identity) as Transform);
			} else {
				newAnimal = (Instantiate (chicken2, pos, Quaternion.identity) as Transform);
			}
		} else if (unitType == "boar") {
			newAnimal = (Instantiate (boar [UnityEngine.Random.Range (0, boar.Length)], pos, Quaternion.identity) as Transform);
		} else if (unitType == "sheep") {
			newAnimal = (Instantiate (sheep [UnityEngine.Random.Range (0, sheep.Length)], pos, Quaternion.identity) as Transform);
		} else if (unitType == "random") {
			int rand = UnityEngine.Random.Range (0, 5);
			if (rand == 1) {
				newAnimal = (Instantiate (chicken, pos, Quaternion.identity) as Transform);
			} else if (rand == 2) {
				newAnimal = (Instantiate (chicken2, pos, Quaternion.identity) as Transform);
			} else if (rand == 3) {
				newAnimal = (Instantiate (boar [UnityEngine.Random.Range (0, boar.Length)], pos, Quaternion.identity) as Transform);
			} else if (rand == 4) {
				newAnimal = (Instantiate (sheep [UnityEngine.Random.Range (0, sheep.Length)], pos, Quaternion.identity) as Transform);
			}
		}

		// Only a created animal is initialised and added to the list.
		if (newAnimal != null) {
			newAnimal.GetComponent<WildFauna>().Init(load);
			wildFaunaUnits.Add (newAnimal);
		}
		return newAnimal;

	}

	/// <summary>
	/// For the array-backed types, type -1 picks a random prefab and any other value is used as an
	/// index into that array.
	/// </summary>
	public Transform AddEnemy (string unitType, Vector3 pos, bool load, int type) {
		Transform newEnemy = null;
		if (unitType == "goblin") {
			if (type == -1) {
				newEnemy = Instantiate (goblinEnemies [UnityEngine.Random.Range (0, goblinEnemies.Length)], pos, Quaternion.identity) as Transform;
			} else {
				newEnemy = Instantiate (goblinEnemies [type], pos, Quaternion.identity) as Transform;
			}
			// A new goblin and every existing enemy tagged Goblin are added to each other's ally
			// lists. Wolves are linked the same way.
			for (int i = 0; i < enemyUnits.Count; i++) {
				if (enemyUnits [i].tag == "Goblin") {
					newEnemy.GetComponent<Enemy>().allies.Add(enemyUnits[i].transform);
					enemyUnits[i].GetComponent<Enemy>().allies.Add(newEnemy.transform);
				}
			}
		} else if (unitType == "mountedGoblin") {
			newEnemy = Instantiate (mountedGoblin, pos, Quaternion.identity) as Transform;
		} else if (unitType == "skeleton") {
			if (type == -1) {
				newEnemy = Instantiate (skeletonEnemies [UnityEngine.Random.Range (0, skeletonEnemies.Length)], pos, Quaternion.identity) as Transform;
			} else {
				newEnemy = Instantiate (skeletonEnemies [type], pos, Quaternion.identity) as Transform;
			}
		} else if (unitType == "necromancer") {
			newEnemy = Instantiate (necromancer, pos, Quaternion.identity) as Transform;
		} else if (unitType == "wolf") {
			if (type == -1) {
				newEnemy = Instantiate (wolfEnemies [UnityEngine.Random.Range (0, wolfEnemies.Length)], pos, Quaternion.identity) as Transform;
			} else {
				newEnemy = Instantiate (wolfEnemies [type], pos, Quaternion.identity) as Transform;
			}
			for (int i = 0; i < enemyUnits.Count; i++) {
				if (enemyUnits [i].tag == "Wolf") {
					newEnemy.GetComponent<Enemy>().allies.Add(enemyUnits[i].transform);
					enemyUnits[i].GetComponent<Enemy>().allies.Add(newEnemy.transform);
				}
			}
		} else if (unitType == "spider") {
			// An unspecified spider always uses the first prefab, not a random one.
			if (type == -1) {
				newEnemy = Instantiate (spiderEnemies [0], pos, Quaternion.identity) as Transform;
			} else {
				newEnemy = Instantiate (spiderEnemies [type], pos, Quaternion.identity) as Transform;
			}
		} else if (unitType == "spiderLord") {
			// The spider lord uses spider prefab 2 and is marked as leader.
			newEnemy = Instantiate (spiderEnemies [2], pos, Quaternion.identity) as Transform;
			newEnemy.GetComponent<Enemy> ().leader = true;
		}
		// The enemy is listed before Init runs.
		enemyUnits.Add (newEnemy);
		newEnemy.GetComponent<Enemy> ().Init (load);
		return newEnemy;
	}

	/// <summary>
	/// Writes the text format that LoadGame reads: a header line, the preference list, the player
	/// count and lines, the fauna count and lines, the enemy count and lines, then visitor lines
	/// until the end of file. Returns an empty string on success or the exception text on failure.
	/// The writer is closed in both cases.
	/// </summary>
	public string SaveGame (string gameFolder) {
		StreamWriter sr = new StreamWriter ("saves/" + gameFolder + "/un.sav");

		string saveString = string.Empty;
		try {
			GUIManager gp = AManager<GUIManager>.getInstance();
			sr.WriteLine ("[sfv = 1.5]");

			// Player lines are built into a list first because the preference list is fetched only
			// after all of them are built, yet it must be written before them.
			APlayableEntity.Preferences.startNewSave();

			List<string> saveStrings = new List<string> ();
			saveStrings.Add (playerUnits.Count.ToString ());
			for (int i = 0; i < playerUnits.Count; i++) {
				HumanEntity entity = playerUnits [i] as HumanEntity;
				saveString = entity.getSaveLine ();
				saveStrings.Add (saveString);
				saveString = string.Empty;
			}

			sr.WriteLine (APlayableEntity.Preferences.getPrefStringList ());

			for (int i = 0; i < saveStrings.Count; i++) {
				sr.WriteLine (saveStrings [i]);
			}

			sr.WriteLine (wildFaunaUnits.Count);

			for (int i = 0; i < wildFaunaUnits.Count; i++) {
				WildFauna w = wildFaunaUnits [i].GetComponent<WildFauna> ();
				saveString = w.GetSaveData ();
				sr.WriteLine (saveString);
				saveString = string.Empty;
			}

			sr.WriteLine (enemyUnits.Count);

			for (int i = 0; i < enemyUnits.Count; i++) {
				saveString = enemyUnits [i].GetComponent<Enemy> ().GetSaveData ();
				sr.WriteLine (saveString);
				saveString = string.Empty;
			}

			// Visitors come last and have no count line. LoadGame reads them until the end of the
			// file.
			for (int i = 0; i < visitors.Count; i++) {
				if (visitors [i] != null) {
					APlayableEntity u = visitors [i].GetComponent<APlayableEntity> ();
					saveString = u.getSaveLine ();
					sr.WriteLine (saveString);
				}
			}

			sr.Flush ();
			sr.Close ();
			return string.Empty;
		} catch (System.Exception e) {
			sr.Close ();
			return e.ToString ();
		}
	}

	/// <summary>
	/// Returns the first player unit with exactly this name, or null.
	/// </summary>
	public APlayableEntity FindUnitWithName (string unitName) {
		for (int i = 0; i < playerUnits.Count; i++) {
			if (unitName == playerUnits [i].unitName) {
				return playerUnits [i];
			}
		}

		return null;
	}

	/// <summary>
	/// normalizeCoordinates folds block plus check into chunk and block indices. The lookup checks
	/// players, then enemies, then fauna, and returns the first unit whose chunk and block both
	/// match.
	/// </summary>
	public Transform GetUnitAtPosition(Vector3 chunk, Vector3 block, Vector3 check) {
		int newX, newY, newZ, newBX, newBY, newBZ;
		AManager<ChunkManager>.getInstance ().normalizeCoordinates (chunk, block + check, out newX, out newY, out newZ, out newBX, out newBY, out newBZ);

		for (int i = 0; i < playerUnits.Count; i++) {
			if (playerUnits [i].GetComponent<ALivingEntity> ().coordinate.chunk == new Vector3 (newX, newY, newZ) && playerUnits [i].GetComponent<ALivingEntity> ().coordinate.block == new Vector3 (newBX, newBY, newBZ)) {
				return playerUnits [i].transform;
			}
		}
		for (int i = 0; i < enemyUnits.Count; i++) {
			if (enemyUnits [i].GetComponent<Enemy> ().coordinate.chunk == new Vector3 (newX, newY, newZ) && enemyUnits [i].GetComponent<Enemy> ().coordinate.block == new Vector3 (newBX, newBY, newBZ)) {
				return enemyUnits [i];
			}
		}
		for (int i = 0; i < wildFaunaUnits.Count; i++) {
			if (wildFaunaUnits [i].GetComponent<WildFauna> ().currentChunk == new Vector3 (newX, newY, newZ) && wildFaunaUnits [i].GetComponent<WildFauna> ().currentBlock == new Vector3 (newBX, newBY, newBZ)) {
				return wildFaunaUnits[i];
			}
		}
		return null;
	}

	/// <summary>
	/// Reads both the newer text format and the older one. The newer one starts with the "[sfv =
	/// 1.5]" header followed by the preference list. The older one starts directly with the player
	/// count.
	/// </summary>
	public void LoadGame (string gameFolder) {
		StreamReader sr = File.OpenText ("saves/" + gameFolder + "/un.sav");
		bool newLoad = false;
		string s = sr.ReadLine ();
		int count;
		Transform ut = null;

		if (s == "[sfv = 1.5]") {
			newLoad = true;
			string prefStr = sr.ReadLine ();
			APlayableEntity.Preferences.startNewLoad (prefStr);
		}

		if (newLoad) {
			count = int.Parse (sr.ReadLine ());
		} else {
			count = int.Parse (s);
		}

		for (int i = 0; i < count; i++) {
			s = sr.ReadLine ();
			if (newLoad) {

				// Each newer-format player line is applied to a freshly generated miner, and
				// loadSaveLine overwrites its state. Units loaded with no hitpoints get TaskDead.
				ut = this.AddHumanUnit ("miner", new Vector3 (12.3f, 3.4f, 7.1f), true, false, false);

				APlayableEntity te = ut.GetComponent<APlayableEntity> ();
				HumanEntity e = te as HumanEntity;

				e.loadSaveLine (ref s);

				if (te.hitpoints <= 0f) {
					te.interruptTaskIgnoreAlive (new TaskDead (te));
				}
			} else {
				// Older lines are slash-separated fields at fixed indices. Many small numbers are
				// stored as one character whose code minus 128 is the value, so code 133 means 5.
				string[] settings = s.Split ('/');
				// Field 57 is the gender flag. brandNew is false, so no random professions, name
				// or traits are generated, and the fields below supply them.
				ut = this.AddHumanUnit (settings [0].ToLower (), new Vector3 (float.Parse (settings [1]), float.Parse (settings [2]), float.Parse (settings [3])), false, false, Convert.ToBoolean(settings[57])); 
				APlayableEntity te = ut.GetComponent<APlayableEntity> ();
				te.unitName = settings [4];
				te.hitpoints = Convert.ToInt16 (settings [19] [0]) - 128;
				if (Convert.ToBoolean(settings[57])) {
					te.gender = APlayableEntity.Gender.Female;
				}

				string professions = settings [5];
				HumanEntity he = te as HumanEntity;

				if (he != null) {
					// One character per profession, in the fixed order shown. Its code minus 128
					// is that profession's level.
					te.addProfession (new Miner (he, (int)professions [0] - 128));
					te.addProfession (new Builder (he, (int)professions [1] - 128));
					te.addProfession (new WoodChopper (he, (int)professions [2] - 128));
					te.addProfession (new Farmer (he, (int)professions [3] - 128));
					te.addProfession (new Forager (he, (int)professions [4] - 128));
					te.addProfession (new Carpenter (he, (int)professions [5] - 128));
					te.addProfession (new Blacksmith (he, (int)professions [6] - 128));
					te.addProfession (new StoneMason (he, (int)professions [7] - 128));
					te.addProfession (new Adventurer (he, (int)professions [8] - 128));
					te.addProfession (new Archer (he, (int)professions [9] - 128));
					te.addProfession (new Infantry (he, (int)professions [10] - 128));
					te.addProfession (new Engineer (he, (int)professions [11] - 128));
					te.addProfession (new Fisherman (he, (int)professions [12] - 128));
					te.addProfession (new Trader (he, (int)professions [13] - 128));
					te.addProfession (new Tailor (he, (int)professions [14] - 128));
					te.addProfession (new Herder (he, (int)professions [15] - 128));

					switch (settings [0].ToLower ()) {
					case "miner":
						te.SetProfession (typeof(Miner));
						break;
					case "builder":
						te.SetProfession (typeof(Builder));
						break;
					case "wood chopper":
						te.SetProfession (typeof(WoodChopper));
						break;
					case "farmer":
						te.SetProfession (typeof(Farmer));
						break;
					case "forager":
						te.SetProfession (typeof(Forager));
						break;
					case "carpenter":
						te.SetProfession (typeof(Carpenter));
						break;
					case "blacksmith":
						te.SetProfession (typeof(Blacksmith));
						break;
					case "stone mason":
						te.SetProfession (typeof(StoneMason));
						break;
					case "adventurer":
						te.SetProfession (typeof(Adventurer));
						break;
					case "archer":
						te.SetProfession (typeof(Archer));
						break;
					case "infantry":
						te.SetProfession (typeof(Infantry));
						break;
					case "engineer":
						te.SetProfession (typeof(Engineer));
						break;
					case "fisherman":
						te.SetProfession (typeof(Fisherman));
						break;
					case "trader":
						te.SetProfession (typeof(Trader));
						break;
					case "tailor":
						te.SetProfession (typeof(Tailor));
						break;
					case "herder":
						te.SetProfession (typeof(Herder));
						break;
					}
				}

				// Preference and trait flags are read from fixed field positions.
				te.preferences ["preference.chopclosesttree"] = Convert.ToBoolean (settings [7]);
				te.preferences ["preference.hunt.berries"] = Convert.ToBoolean (settings [8]);
				te.preferences ["preference.hunt.chicken"] = Convert.ToBoolean (settings [9]);
				te.preferences ["preference.hunt.boar"] = Convert.ToBoolean (settings [10]);
				te.preferences ["preference.displaybowinrange"] = Convert.ToBoolean (settings [11]);
				te.preferences ["preference.train.archer"] = Convert.ToBoolean (settings [12]);

				Vector3 eu = ut.eulerAngles;
				eu.y = float.Parse (settings [13]);
				ut.eulerAngles = eu;

				// Fields 14 to 18 are equipment slots. Code 255 means an empty slot. Otherwise the
				// code minus 128 is the item ID, and one of that item is added.
				int weapon = Convert.ToInt16 (settings [14] [0]);
				if (weapon != 255) {
					te.inventory.Add (weapon - 128, 1);
				}
				weapon = Convert.ToInt16 (settings [15] [0]);
				if (weapon != 255) {
					te.inventory.Add (weapon - 128, 1);
				}
				weapon = Convert.ToInt16 (settings [16] [0]);
				if (weapon != 255) {
					te.inventory.Add (weapon - 128, 1);
				}
				weapon = Convert.ToInt16 (settings [17] [0]);
				if (weapon != 255) {
					te.inventory.Add (weapon - 128, 1);
				}
				weapon = Convert.ToInt16 (settings [18] [0]);
				if (weapon != 255) {
					te.inventory.Add (weapon - 128, 1);
				}

				te.preferences ["preference.hunt.fish"] = Convert.ToBoolean (settings [31]);

				te.preferences ["sleep.autonomous"] = Convert.ToBoolean (settings [32]);
				te.preferences ["sleep.schedule"] = Convert.ToBoolean (settings [33]);

				te.preferences ["sleep.autonomous.winded"] = Convert.ToBoolean (settings [34]);
				te.preferences ["sleep.autonomous.fatigued"] = Convert.ToBoolean (settings [35]);
				te.preferences ["sleep.autonomous.exhausted"] = Convert.ToBoolean (settings [36]);
				te.preferences ["sleep.autonomous.rested"] = Convert.ToBoolean (settings [37]);
				te.preferences ["sleep.autonomous.wellrested"] = Convert.ToBoolean (settings [38]);
				te.preferences ["sleep.autonomous.energetic"] = Convert.ToBoolean (settings [39]);

				te.preferences ["sleep.schedule.midnight"] = Convert.ToBoolean (settings [40]);
				te.preferences ["sleep.schedule.latenight"] = Convert.ToBoolean (settings [41]);
				te.preferences ["sleep.schedule.dawn"] = Convert.ToBoolean (settings [42]);
				te.preferences ["sleep.schedule.earlymorning"] = Convert.ToBoolean (settings [43]);
				te.preferences ["sleep.schedule.morning"] = Convert.ToBoolean (settings [44]);
				te.preferences ["sleep.schedule.latemorning"] = Convert.ToBoolean (settings [45]);
				te.preferences ["sleep.schedule.midday"] = Convert.ToBoolean (settings [46]);
				te.preferences ["sleep.schedule.afternoon"] = Convert.ToBoolean (settings [47]);
				te.preferences ["sleep.schedule.lateafternoon"] = Convert.ToBoolean (settings [48]);
				te.preferences ["sleep.schedule.dusk"] = Convert.ToBoolean (settings [49]);
				te.preferences ["sleep.schedule.evening"] = Convert.ToBoolean (settings [50]);
				te.preferences ["sleep.schedule.night"] = Convert.ToBoolean (settings [51]);

				te.preferences ["preference.waitinhallwhileidle"] = Convert.ToBoolean (settings [52]);
				te.preferences ["preference.hunt.sheep"] = Convert.ToBoolean(settings[53]);
				te.preferences ["preference.operatesiege"] = Convert.ToBoolean(settings[54]);

				te.preferences ["trait.hardworker"] = Convert.ToBoolean (settings [62]);
				te.preferences ["trait.lazy"] = Convert.ToBoolean (settings [63]);
				te.preferences ["trait.badvision"] = Convert.ToBoolean (settings [64]);
				te.preferences ["trait.goodvision"] = Convert.ToBoolean (settings [65]);
				te.preferences ["trait.charismatic"] = Convert.ToBoolean (settings [66]);
				te.preferences ["trait.courageous"] = Convert.ToBoolean (settings [67]);
				te.preferences ["trait.disloyal"] = Convert.ToBoolean (settings [68]);
				te.preferences ["trait.overeater"] = Convert.ToBoolean (settings [69]);
				te.preferences ["trait.clumsy"] = Convert.ToBoolean (settings [70]);
				te.preferences ["trait.quicklearner"] = Convert.ToBoolean (settings [71]);

				te.morale = float.Parse (settings [73]);
				te.fatigue = float.Parse (settings [74]);
				// Loaded fatigue is raised to at least 0.5.
				if (te.fatigue < 0.5f) {
					te.fatigue = 0.5f;
				}
				te.hunger = float.Parse (settings [75]);

				// Merchant lines carry no inventory block.
				if (ut.tag != "Merchant") {

					// Inventory layout: the item count is at field 108, followed by the items,
					// then the request count and the request IDs (-1 entries are skipped), then
					// maxIdx. The weight field sits at 133 + items + requests + 3*maxIdx. With 2
					// items, 1 request and maxIdx 4: items at 109 and 110, request count at 111,
					// request at 112, maxIdx at 113, weight at 148.
					int invLen = int.Parse (settings [108]);
					for (int a = 0; a < invLen; a++) {
						te.inventory.Add (int.Parse (settings [109 + a]), 1);
					}

					int reqLen = int.Parse (settings [109 + invLen]);
					for (int a = 0; a < reqLen; a++) {
						int ridx = int.Parse (settings [110 + invLen + a]);
						if (ridx != -1) {
							te.inventory.addRequestedItem (ridx);
						}
					}

					int maxIdx = int.Parse (settings [110 + invLen + reqLen]);
					te.inventoryMaxWeight = float.Parse (settings [133 + invLen + reqLen + maxIdx * 3]);

				}
			}

		}

		count = int.Parse (sr.ReadLine ());

		// Fauna fields are type, x, y, z, yaw, hunger, three resource counters, domesticated,
		// slaughter and dead. The tagged-domestication flag is read only from lines with more than
		// 13 fields. A saved position of exactly zero makes AddAnimal place the animal at random.
		for (int i = 0; i < count; i++) {
			string r = sr.ReadLine ();
			string[] settings = r.Split ('/');

			ut = this.AddAnimal (settings [0].ToLower (), new Vector3 (float.Parse (settings [1]), float.Parse (settings [2]), float.Parse (settings [3])), true);
			// The yaw is stored here but applied only after the other fields are set.
			Vector3 eu = ut.eulerAngles;
			eu.y = float.Parse (settings [4]);
			ut.GetComponent<WildFauna> ().hunger = float.Parse (settings [5]);
			ut.GetComponent<WildFauna> ().resourceCounter = float.Parse (settings [6]);
			ut.GetComponent<WildFauna> ().resourceCounter2 = float.Parse (settings [7]);
			ut.GetComponent<WildFauna> ().resourceCounter3 = float.Parse (settings [8]);
			ut.GetComponent<WildFauna> ().domesticated = bool.Parse (settings [9]);
			ut.GetComponent<WildFauna> ().slaughter = bool.Parse (settings [10]);
			if (bool.Parse (settings [11])) {
				ut.GetComponent<WildFauna> ().Dead ();
			}
			if (settings.Length > 13) {
				ut.GetComponent<WildFauna> ().taggedDomesticated = bool.Parse (settings [12]);
			}

			ut.eulerAngles = eu;
		}

		count = int.Parse (sr.ReadLine ());

		for (int i = 0; i < count; i++) {
			string r = sr.ReadLine ();
			string[] settings = r.Split ('/');

			// Lines with more than 7 fields carry the prefab index in field 6. Shorter lines get a
			// random prefab. Health from field 5 is re-evaluated after loading.
			if (settings.Length > 7) {
				ut = AddEnemy (settings [0].ToLower (), new Vector3 (float.Parse (settings [1]), float.Parse (settings [2]), float.Parse (settings [3])), true, int.Parse (settings [6]));
			} else {
				ut = AddEnemy (settings [0].ToLower (), new Vector3 (float.Parse (settings [1]), float.Parse (settings [2]), float.Parse (settings [3])), true, -1);
			}

			ut.GetComponent<Enemy>().health = float.Parse (settings [5]);

			Vector3 eu = ut.eulerAngles;
			eu.y = float.Parse (settings [4]);
			ut.eulerAngles = eu;
			ut.GetComponent<Enemy>().EvaluateHealth(true);
		}

		// Every remaining line is a visitor. A merchant (field 3) is respawned only in the newer
		// format, at fields 16 to 18 minus 128, with field 2 as the gender flag. Older-format
		// visitors are skipped.
		while ((s = sr.ReadLine ()) != null) {
			Debug.Log ("Loading visitors");
			string[] settings = s.Split ('/');

			if (settings [3] == "Merchant") {
				Debug.Log ("Merchant!");

				if (newLoad) {
					Transform mer = SpawnMerchant(new Vector3(float.Parse(settings[16])-128f, float.Parse(settings[17])-128f, float.Parse(settings[18])-128f));
					APlayableEntity aen = mer.GetComponent<APlayableEntity>();
					if (bool.Parse(settings[2])) {
						aen.gender = APlayableEntity.Gender.Female;
					}
				}

				continue;
			}

			// A non-merchant visitor is built as a player miner, moved into visitors, overwritten
			// from its line, then switched to the migrant faction with TaskMigrate.
			if (newLoad) {
				Transform vis = AddHumanUnit ("miner", new Vector3 (12.3f, 3.4f, 7.1f), true, false, false);
				APlayableEntity te = vis.GetComponent<APlayableEntity> ();
				HumanEntity e = te as HumanEntity;
				playerUnits.Remove (te);
				visitors.Add (vis);
				e.loadSaveLine (ref s);
				te.faction = AManager<WorldManager>.getInstance().controllerObj.GetComponent<MigrantFactionController>();
				te.interruptTaskIgnoreAlive (new TaskMigrate (te));
			}

		}
		// Picks a random start index for tabbing. It may land on a dead unit, but UnitTab skips
		// those.
		if (LiveUnitCount () > 0) {
			lastKeyedIndex = UnityEngine.Random.Range (0, playerUnits.Count);
		}

		sr.Close ();
	}

	/// <summary>
	/// Sets every enemy's health to zero and re-evaluates it. The list itself is not changed here.
	/// </summary>
	public void killAllEnemies () {
		for (int i = 0; i < enemyUnits.Count; i++) {
			enemyUnits [i].GetComponent<Enemy>().health = 0f;
			enemyUnits [i].GetComponent<Enemy>().EvaluateHealth (false);
		}
	}

	/// <summary>
	/// Counts enemies with this tag that are not dead.
	/// </summary>
	public int EnemyCount (string type) {
		int cnt = 0;
		for (int i = 0; i < enemyUnits.Count; i++) {
			if (enemyUnits [i].tag == type && enemyUnits [i].GetComponent<Enemy> ().action != "dead") {
				cnt++;
			}
		}
		return cnt;
	}

	/// <summary>
	/// Picks a side, a kind of enemy and a count from settlement wealth, lets event handlers change
	/// or deny them, then spawns the enemies at the map edge. Returns -1 when the invasion is
	/// denied or the values are invalid. Otherwise returns 1, including when no enemy was spawned.
	/// </summary>
	public int Invade (bool night) {
		float aEP = AManager<WorldManager>.getInstance().GetEdgePosition();
		// Side 1 gives dZ=1 and faces 180, side 2 gives dZ=-1 and faces 0, side 3 gives dX=-1 and
		// faces 90, side 4 gives dX=1 and faces 270.
		int spawnPos = UnityEngine.Random.Range (1, 5);
		float dX = 0f;
		float dZ = 0f;
		int rotY = 0;
		if (spawnPos == 1) {
			dZ = 1f;
			dX = 0f;
			rotY = 180;
		} else if (spawnPos == 2) {
			dZ = -1f;
			dX = 0f;
			rotY = 0;
		} else if (spawnPos == 3) {
			dZ = 0f;
			dX = -1f;
			rotY = 90;
		} else if (spawnPos == 4) {
			dZ = 0f;
			dX = 1f;
			rotY = 270;
		}
		int enemyType;
		int enemyAmount = 0;
		// Wealth is resource wealth plus 5 per living settler plus 20 per day. For example, 100 +
		// 4*5 + 3*20 = 180, which falls in the 160 to 320 band and gives 3 to 5 enemies.
		float wealth = AManager<ResourceManager>.getInstance().getWealth();
		wealth += LiveUnitCount () * 5f;
		wealth += AManager<TimeManager>.getInstance().day * 20f;
		// In the lower three bands, daytime picks type 1 to 4 and night picks 2 or 3. Only the
		// count range grows from band to band.
		if (wealth < 160f) {
			if (!night) {
				enemyType = UnityEngine.Random.Range (1, 5);
			} else {
				enemyType = UnityEngine.Random.Range (2, 4);
			}
			enemyAmount = UnityEngine.Random.Range (1, 4);
		} else if (wealth < 320f) {
			if (!night) {
				enemyType = UnityEngine.Random.Range (1, 5);
			} else {
				enemyType = UnityEngine.Random.Range (2, 4);
			}
			enemyAmount = UnityEngine.Random.Range (3, 6);
		} else if (wealth < 600f) {
			if (!night) {
				enemyType = UnityEngine.Random.Range (1, 5);
			} else {
				enemyType = UnityEngine.Random.Range (2, 4);
			}
			enemyAmount = UnityEngine.Random.Range (5, 9);
		} else {
			// In the top band, a daytime roll of 5 is kept only 1 time in 3 and otherwise
			// re-rolled to 1 to 4. Night picks 2 to 5.
			if (!night) {
				enemyType = UnityEngine.Random.Range (1, 6);
				if (enemyType == 5 && UnityEngine.Random.Range (0, 3) != 1) {
					enemyType = UnityEngine.Random.Range (1, 5);
				}
			} else {
				enemyType = UnityEngine.Random.Range (2, 6);
			}
			enemyAmount = UnityEngine.Random.Range (5, 9);
		}

		//API
		EventInvasion invasion1 = new EventInvasion (enemyType, enemyAmount, spawnPos);
		// Handlers may deny the invasion or change its type and count. The values are checked
		// again here, and any type outside 1 to 5 or a count of zero or less cancels it.
		EventManager.getInstance ().InvokePre (invasion1);
		EventManager.getInstance ().InvokePost (invasion1);
		if (invasion1.result == Result.Deny) {
			return -1;
		}

		if (invasion1.enemyCount <= 0) {
			return -1;
		}
		if (invasion1.enemyType < 1 || invasion1.enemyType > 5) {
			return -1;
		}

		enemyType = invasion1.enemyType;
		enemyAmount = invasion1.enemyCount;

		if (enemyType == 1) {
			// Above 2000 wealth, with a 1 in 7 chance, a group of 1 to 2 plus 0 to 3 goblins (1 to
			// 5 in all) all use goblin prefab 6.
			if (UnityEngine.Random.Range (0, 7) == 1 && wealth > 2000f) {
				enemyAmount = UnityEngine.Random.Range (1, 3);
				if (wealth > 2000f) {
					enemyAmount += UnityEngine.Random.Range (0, 4);
				}
				for (int i = 0; i < enemyAmount; i++) {
					// Side 1 gives x = edge position and z = 0.1 + k*0.1, with k from -256 to 256
					// (-25.5 to 25.7). The other sides swap the axes or signs in the same way.
					Vector3 tryPos = new Vector3 (aEP * dZ + dX * (0.1f + UnityEngine.Random.Range (-256, 257) * 0.1f), 0f, aEP * dX + dZ * (0.1f + UnityEngine.Random.Range (-256, 257) * 0.1f));
					Vector3[] picked = AManager<ChunkManager>.getInstance().Pick (new Vector3 (tryPos.x, AManager<WorldManager>.getInstance().topHeight, tryPos.z), Vector3.down, false);
					int blockID = AManager<ChunkManager>.getInstance().GetBlock (Coordinate.FromChunkBlock (picked [0], picked [1])).properties.getID ();
					// If the block found is ID 80 or 98, the position is mirrored to the opposite
					// side and tested once more. If that also fails, this enemy is skipped. The
					// other kinds test only ID 80.
					if (blockID == 80 || blockID == 98) {
						tryPos = new Vector3 (-tryPos.x, tryPos.y, -tryPos.z);
						picked = AManager<ChunkManager>.getInstance().Pick (new Vector3 (tryPos.x, AManager<WorldManager>.getInstance().topHeight, tryPos.z), Vector3.down, false);
						blockID = AManager<ChunkManager>.getInstance().GetBlock (Coordinate.FromChunkBlock (picked [0], picked [1])).properties.getID ();
					}

					if (blockID != 80 && blockID != 98) {
						Transform ut = AddEnemy ("goblin", tryPos, false, 6);
						Vector3 eu = ut.eulerAngles;
						eu.y = rotY;
						ut.eulerAngles = eu;
					}
				}
			} else {

				for (int i = 0; i < enemyAmount; i++) {
					Vector3 tryPos = new Vector3 (aEP * dZ + dX * (0.1f + UnityEngine.Random.Range (-256, 257) * 0.1f), 0f, aEP * dX + dZ * (0.1f + UnityEngine.Random.Range (-256, 257) * 0.1f));
					Vector3[] picked = AManager<ChunkManager>.getInstance().Pick (new Vector3 (tryPos.x, AManager<WorldManager>.getInstance().topHeight, tryPos.z), Vector3.down, false);
					int blockID = AManager<ChunkManager>.getInstance().GetBlock (Coordinate.FromChunkBlock (picked [0], picked [1])).properties.getID ();
					if (blockID == 80 || blockID == 98) {
						tryPos = new Vector3 (-tryPos.x, tryPos.y, -tryPos.z);
						picked = AManager<ChunkManager>.getInstance().Pick (new Vector3 (tryPos.x, AManager<WorldManager>.getInstance().topHeight, tryPos.z), Vector3.down, false);
						blockID = AManager<ChunkManager>.getInstance().GetBlock (Coordinate.FromChunkBlock (picked [0], picked [1])).properties.getID ();
					}

					if (blockID != 80 && blockID != 98) {
						int type;
						// The goblin prefab index is 1 to 6 above 1200 wealth, otherwise 1 to 5.
						if (wealth > 1200f) {
							type = UnityEngine.Random.Range (1, 7);
						} else {
							type = UnityEngine.Random.Range (1, 6);
						}
						Transform ut = AddEnemy ("goblin", tryPos, false, type);
						Vector3 eu = ut.eulerAngles;
						eu.y = rotY;
						ut.eulerAngles = eu;
					}
				}
			}
		} else if (enemyType == 2) {
			for (int i = 0; i < enemyAmount; i++) {
				Vector3 tryPos = new Vector3 (aEP * dZ + dX * (0.1f + UnityEngine.Random.Range (-256, 257) * 0.1f), 0f, aEP * dX + dZ * (0.1f + UnityEngine.Random.Range (-256, 257) * 0.1f));
				Vector3[] picked = AManager<ChunkManager>.getInstance().Pick (new Vector3 (tryPos.x, AManager<WorldManager>.getInstance().topHeight, tryPos.z), Vector3.down, false);
				int blockID = AManager<ChunkManager>.getInstance().GetBlock (Coordinate.FromChunkBlock (picked [0], picked [1])).properties.getID ();
				if (blockID == 80) {
					tryPos = new Vector3 (-tryPos.x, tryPos.y, -tryPos.z);
					picked = AManager<ChunkManager>.getInstance().Pick (new Vector3 (tryPos.x, AManager<WorldManager>.getInstance().topHeight, tryPos.z), Vector3.down, false);
					blockID = AManager<ChunkManager>.getInstance().GetBlock (Coordinate.FromChunkBlock (picked [0], picked [1])).properties.getID ();
				}
				if (blockID != 80) {
					Transform ut = AddEnemy ("skeleton", tryPos, false, -1);
					Vector3 eu = ut.eulerAngles;
					eu.y = rotY;
					ut.eulerAngles = eu;
				}
			}
		} else if (enemyType == 3) {
			int type = 0;
			Debug.Log (EnemyCount ("Spider") + " Spiders present.");
			// With more than 8 living spiders, three times in four nothing spawns. Otherwise a
			// single spider of prefab 2 spawns. In all other cases prefab 0 is used.
			if (EnemyCount ("Spider") > 8) {
				if (UnityEngine.Random.Range (0, 100) < 75) {
					return 1;
				} else {
					enemyAmount = 1;
					type = 2;
				}
			}
			for (int i = 0; i < enemyAmount; i++) {
				Vector3 tryPos = new Vector3 (aEP * dZ + dX * (0.1f + UnityEngine.Random.Range (-256, 257) * 0.1f), 0f, aEP * dX + dZ * (0.1f + UnityEngine.Random.Range (-256, 257) * 0.1f));
				Vector3[] picked = AManager<ChunkManager>.getInstance().Pick (new Vector3 (tryPos.x, AManager<WorldManager>.getInstance().topHeight, tryPos.z), Vector3.down, false);
				int blockID = AManager<ChunkManager>.getInstance().GetBlock (Coordinate.FromChunkBlock (picked [0], picked [1])).properties.getID ();
				if (blockID == 80) {
					tryPos = new Vector3 (-tryPos.x, tryPos.y, -tryPos.z);
					picked = AManager<ChunkManager>.getInstance().Pick (new Vector3 (tryPos.x, AManager<WorldManager>.getInstance().topHeight, tryPos.z), Vector3.down, false);
					blockID = AManager<ChunkManager>.getInstance().GetBlock (Coordinate.FromChunkBlock (picked [0], picked [1])).properties.getID ();
				}
				if (blockID != 80) {
					Transform ut = AddEnemy ("spider", tryPos, false, type);
					Vector3 eu = ut.eulerAngles;
					eu.y = rotY;
					ut.eulerAngles = eu;
				}
			}
		} else if (enemyType == 4) {
			for (int i = 0; i < enemyAmount; i++) {
				Vector3 tryPos = new Vector3 (aEP * dZ + dX * (0.1f + UnityEngine.Random.Range (-256, 257) * 0.1f), 0f, aEP * dX + dZ * (0.1f + UnityEngine.Random.Range (-256, 257) * 0.1f));
				Vector3[] picked = AManager<ChunkManager>.getInstance().Pick (new Vector3 (tryPos.x, AManager<WorldManager>.getInstance().topHeight, tryPos.z), Vector3.down, false);
				int blockID = AManager<ChunkManager>.getInstance().GetBlock (Coordinate.FromChunkBlock (picked [0], picked [1])).properties.getID ();
				if (blockID == 80) {
					tryPos = new Vector3 (-tryPos.x, tryPos.y, -tryPos.z);
					picked = AManager<ChunkManager>.getInstance().Pick (new Vector3 (tryPos.x, AManager<WorldManager>.getInstance().topHeight, tryPos.z), Vector3.down, false);
					blockID = AManager<ChunkManager>.getInstance().GetBlock (Coordinate.FromChunkBlock (picked [0], picked [1])).properties.getID ();
				}
				if (blockID != 80) {
					Transform ut = AddEnemy ("wolf", tryPos, false, -1);
					Vector3 eu = ut.eulerAngles;
					eu.y = rotY;
					ut.eulerAngles = eu;
				}
			}
		} else if (enemyType == 5) {
			// Only one necromancer is allowed at a time.
			if (GetNecromancer () != null) {
				return 1;
			}
			Vector3 tryPos = new Vector3 (aEP * dZ + dX * (0.1f + UnityEngine.Random.Range (-256, 257) * 0.1f), 0f, aEP * dX + dZ * (0.1f + UnityEngine.Random.Range (-256, 257) * 0.1f));
			Vector3[] picked = AManager<ChunkManager>.getInstance().Pick (new Vector3 (tryPos.x, AManager<WorldManager>.getInstance().topHeight, tryPos.z), Vector3.down, false);
			int blockID = AManager<ChunkManager>.getInstance().GetBlock (Coordinate.FromChunkBlock (picked [0], picked [1])).properties.getID ();
			if (blockID == 80) {
				tryPos = new Vector3 (-tryPos.x, tryPos.y, -tryPos.z);
				picked = AManager<ChunkManager>.getInstance().Pick (new Vector3 (tryPos.x, AManager<WorldManager>.getInstance().topHeight, tryPos.z), Vector3.down, false);
				blockID = AManager<ChunkManager>.getInstance().GetBlock (Coordinate.FromChunkBlock (picked [0], picked [1])).properties.getID ();
			}
			if (blockID != 80) {
				Transform ut = AddEnemy ("necromancer", tryPos, false, -1);
				Vector3 eu = ut.eulerAngles;
				eu.y = rotY;
				ut.eulerAngles = eu;
			}
		}
		return 1;
	}

	/// <summary>
	/// The flag is cleared first and set only if no player unit is alive, so an empty list also
	/// means game over.
	/// </summary>
	public void CheckForGameOver () {
		AManager<GUIManager>.getInstance().gameOver = false;
		for (int i = 0; i < playerUnits.Count; i++) {
			if (playerUnits [i].GetComponent<APlayableEntity> ().isAlive ()) {
				return;
			}
		}

		AManager<GUIManager>.getInstance().gameOver = true;
	}

	/// <summary>
	/// Chooses an edge road the same way SpawnMerchant does and returns silently on a failed side
	/// roll. It then spawns a migrant with one of eleven professions and even gender odds, gives it
	/// starting items and raises the migrant event. A denied event destroys the new unit.
	/// </summary>
	public void Migrate (Vector3 startPos) {
		Vector3 newPos;
		if (startPos == Vector3.zero) {
			if (AManager<DesignManager>.getInstance().edgeRoads.Count == 0) {
				return;
			}
			int location = UnityEngine.Random.Range (0, 4);
			if (location == 0 && !AManager<DesignManager>.getInstance().edgeRoadSouth) {
				return;
			}
			if (location == 1 && !AManager<DesignManager>.getInstance().edgeRoadNorth) {
				return;
			}
			if (location == 2 && !AManager<DesignManager>.getInstance().edgeRoadEast) {
				return;
			}
			if (location == 3 && !AManager<DesignManager>.getInstance().edgeRoadWest) {
				return;
			}

			newPos = AManager<DesignManager>.getInstance().edgeRoads [UnityEngine.Random.Range (0, AManager<DesignManager>.getInstance().edgeRoads.Count - 1)].world + Vector3.up * AManager<ChunkManager>.getInstance().voxelSize;
		} else {
			newPos = startPos;
		}

		int professionNum = UnityEngine.Random.Range (1, 12);
		Transform newMigrant = null;
		switch (professionNum) {
		case 1:
			newMigrant = this.AddHumanUnit ("archer", newPos, true, true, UnityEngine.Random.Range (0, 2) == 1);
			break;
		case 2:
			newMigrant = this.AddHumanUnit ("blacksmith", newPos, true, true, UnityEngine.Random.Range (0, 2) == 1);
			break;
		case 3:
			newMigrant = this.AddHumanUnit ("builder", newPos, true, true, UnityEngine.Random.Range (0, 2) == 1);
			break;
		case 4:
			newMigrant = this.AddHumanUnit ("carpenter", newPos, true, true, UnityEngine.Random.Range (0, 2) == 1);
			break;
		case 5:
			newMigrant = this.AddHumanUnit ("farmer", newPos, true, true, UnityEngine.Random.Range (0, 2) == 1);
			break;
		case 6:
			newMigrant = this.AddHumanUnit ("engineer", newPos, true, true, UnityEngine.Random.Range (0, 2) == 1);
			break;
		case 7:
			newMigrant = this.AddHumanUnit ("forager", newPos, true, true, UnityEngine.Random.Range (0, 2) == 1);
			break;
		case 8:
			newMigrant = this.AddHumanUnit ("infantry", newPos, true, true, UnityEngine.Random.Range (0, 2) == 1);
			break;
		case 9:
			newMigrant = this.AddHumanUnit ("miner", newPos, true, true, UnityEngine.Random.Range (0, 2) == 1);
			break;
		case 10:
			newMigrant = this.AddHumanUnit ("stone mason", newPos, true, true, UnityEngine.Random.Range (0, 2) == 1);
			break;
		case 11:
			newMigrant = this.AddHumanUnit ("wood chopper", newPos, true, true, UnityEngine.Random.Range (0, 2) == 1);
			break;
		}

		AddMigrantResources (newMigrant.GetComponent<APlayableEntity>());

		//API
		EventMigrant migrant1 = new EventMigrant (newMigrant.GetComponent<APlayableEntity> ());
		EventManager.getInstance ().InvokePre(migrant1);
		EventManager.getInstance ().InvokePost (migrant1);
		if (migrant1.result == Result.Deny) {
			this.RemovePlayerUnit (newMigrant.GetComponent<APlayableEntity> ());
		}
	}

	/// <summary>
	/// Item IDs depend on the profession name. Range(0,4) != 0 is a 3 in 4 chance, Range(0,3) != 0
	/// is 2 in 3, and Range(0,5) != 0 is 4 in 5. Integer ranges exclude the upper bound, so
	/// Range(1,5) gives 1 to 4. A profession with no case gets nothing.
	/// </summary>
	public void AddMigrantResources (APlayableEntity unit) {
		switch (unit.getProfession().getProfessionName()) {
		case "Archer":
			if (UnityEngine.Random.Range (0, 4) != 0) {
				unit.inventory.Add (4, UnityEngine.Random.Range (1, 5));
			}

			if (UnityEngine.Random.Range (0, 3) != 0) {
				unit.inventory.Add (99, UnityEngine.Random.Range (3, 8));
			}

			if (UnityEngine.Random.Range (0, 5) != 0) {
				unit.inventory.Add (100, UnityEngine.Random.Range (3, 8));
			}
			break;
		case "Blacksmith":
			if (UnityEngine.Random.Range (0, 4) != 0) {
				unit.inventory.Add (4, UnityEngine.Random.Range (1, 5));
			}

			if (UnityEngine.Random.Range (0, 4) != 0) {
				// Gives item 67 or 68.
				unit.inventory.Add (UnityEngine.Random.Range(67, 69), 1);
			}

			if (UnityEngine.Random.Range (0, 4) != 0) {
				unit.inventory.Add (9, UnityEngine.Random.Range (1, 4));
			}

			if (UnityEngine.Random.Range (0, 4) != 0) {
				unit.inventory.Add (UnityEngine.Random.Range(52, 54), UnityEngine.Random.Range(1, 3));
			}

			// Blacksmiths always receive this item, with no chance roll.
			unit.inventory.Add (18, UnityEngine.Random.Range(3, 8));
			break;
		case "Builder":
			if (UnityEngine.Random.Range (0, 4) != 0) {
				unit.inventory.Add (4, UnityEngine.Random.Range (1, 5));
			}

			if (UnityEngine.Random.Range (0, 4) != 0) {
				unit.inventory.Add (UnityEngine.Random.Range(67, 69), 1);
			}

			if (UnityEngine.Random.Range (0, 4) != 0) {
				unit.inventory.Add (2, UnityEngine.Random.Range (2, 5));
			}

			if (UnityEngine.Random.Range (0, 4) != 0) {
				unit.inventory.Add (3, UnityEngine.Random.Range (2, 5));
			}

			if (UnityEngine.Random.Range (0, 4) != 0) {
				unit.inventory.Add (1, UnityEngine.Random.Range (2, 5));
			}
			break;
		case "Carpenter":
			if (UnityEngine.Random.Range (0, 4) != 0) {
				unit.inventory.Add (4, UnityEngine.Random.Range (2, 7));
			}

			if (UnityEngine.Random.Range (0, 4) != 0) {
				unit.inventory.Add (UnityEngine.Random.Range(67, 69), 1);
			}

			if (UnityEngine.Random.Range (0, 3) != 0) {
				unit.inventory.Add (3, UnityEngine.Random.Range (1, 6));
			}

			if (UnityEngine.Random.Range (0, 3) != 0) {
				unit.inventory.Add (40, UnityEngine.Random.Range (1, 6));
			}
			break;
		case "Farmer":
			if (UnityEngine.Random.Range (0, 4) != 0) {
				unit.inventory.Add (4, UnityEngine.Random.Range (2, 8));
			}

			if (UnityEngine.Random.Range (0, 4) != 0) {
				unit.inventory.Add (UnityEngine.Random.Range(67, 69), 1);
			}

			if (UnityEngine.Random.Range (0, 3) != 0) {
				unit.inventory.Add (33, UnityEngine.Random.Range (1, 4));
			}

			if (UnityEngine.Random.Range (0, 3) != 0) {
				unit.inventory.Add (32, UnityEngine.Random.Range (1, 4));
			}

			if (UnityEngine.Random.Range (0, 3) != 0) {
				unit.inventory.Add (UnityEngine.Random.Range(30, 37), UnityEngine.Random.Range(1, 4));
			}
			break;
		case "Engineer":
			if (UnityEngine.Random.Range (0, 4) != 0) {
				unit.inventory.Add (4, UnityEngine.Random.Range (1, 5));
			}

			if (UnityEngine.Random.Range (0, 4) != 0) {
				unit.inventory.Add (UnityEngine.Random.Range(67, 69), 1);
			}

			if (UnityEngine.Random.Range (0, 3) != 0) {
				unit.inventory.Add (4, UnityEngine.Random.Range (1, 4));
			}

			if (UnityEngine.Random.Range (0, 4) != 0) {
				unit.inventory.Add (43, 1);
			}

			if (UnityEngine.Random.Range (0, 3) != 0) {
				unit.inventory.Add (UnityEngine.Random.Range(52, 54), UnityEngine.Random.Range(1, 3));
			}
			break;
		case "Forager":
			if (UnityEngine.Random.Range (0, 4) != 0) {
				unit.inventory.Add (4, UnityEngine.Random.Range (1, 5));
			}

			if (UnityEngine.Random.Range (0, 4) != 0) {
				unit.inventory.Add (11, UnityEngine.Random.Range (1, 5));
			}

			if (UnityEngine.Random.Range (0, 4) != 0) {
				unit.inventory.Add (7, UnityEngine.Random.Range (1, 5));
			}

			if (UnityEngine.Random.Range (0, 3) != 0) {
				unit.inventory.Add (99, UnityEngine.Random.Range (3, 8));
			}

			if (UnityEngine.Random.Range (0, 5) != 0) {
				unit.inventory.Add (60, 1);
			}

			if (UnityEngine.Random.Range (0, 4) != 0) {
				unit.inventory.Add (10, UnityEngine.Random.Range (1, 3));
			}
			break;
		case "Infantry":
			if (UnityEngine.Random.Range (0, 4) != 0) {
				unit.inventory.Add (4, UnityEngine.Random.Range (2, 8));
			}

			if (UnityEngine.Random.Range (0, 5) != 0) {
				unit.inventory.Add (90, 1);
			}

			break;
		case "Miner":
			if (UnityEngine.Random.Range (0, 4) != 0) {
				unit.inventory.Add (4, UnityEngine.Random.Range (1, 5));
			}

			if (UnityEngine.Random.Range (0, 4) != 0) {
				unit.inventory.Add (UnityEngine.Random.Range(70, 72), 1);
			}

			if (UnityEngine.Random.Range (0, 4) != 0) {
				unit.inventory.Add (9, UnityEngine.Random.Range (2, 5));
			}

			if (UnityEngine.Random.Range (0, 3) != 0) {
				unit.inventory.Add (UnityEngine.Random.Range(19, 22), UnityEngine.Random.Range (1, 4));
			}
			break;
		case "Stone Mason":
			if (UnityEngine.Random.Range (0, 4) != 0) {
				unit.inventory.Add (4, UnityEngine.Random.Range (1, 5));
			}

			if (UnityEngine.Random.Range (0, 4) != 0) {
				unit.inventory.Add (UnityEngine.Random.Range(67, 69), 1);
			}

			if (UnityEngine.Random.Range (0, 3) != 0) {
				unit.inventory.Add (2, UnityEngine.Random.Range (2, 6));
			}
			break;
		case "Wood Chopper":
			if (UnityEngine.Random.Range (0, 3) != 0) {
				unit.inventory.Add (4, UnityEngine.Random.Range (1, 5));
			}

			if (UnityEngine.Random.Range (0, 3) != 0) {
				unit.inventory.Add (67, 1);
			}

			if (UnityEngine.Random.Range (0, 3) != 0) {
				unit.inventory.Add (3, UnityEngine.Random.Range (2, 6));
			}
			break;
		}
	}

	/// <summary>
	/// Five opposing pairs each have a 1 in 6 chance, then an even split between the two sides, so
	/// a unit never gets both traits of a pair. Five single traits each have their own 1 in 6
	/// chance. Flags are only set to true, never cleared.
	/// </summary>
	public void RandomUnitTraits (APlayableEntity entity) {
		if (UnityEngine.Random.Range (0, 6) == 1) {
			if (UnityEngine.Random.Range (0, 2) == 1) {
				entity.preferences ["trait.hardworker"] = true;
			} else {
				entity.preferences ["trait.lazy"] = true;
			}
		}
		if (UnityEngine.Random.Range (0, 6) == 1) {
			if (UnityEngine.Random.Range (0, 2) == 1) {
				entity.preferences ["trait.badvision"] = true;
			} else {
				entity.preferences ["trait.goodvision"] = true;
			}
		}
		if (UnityEngine.Random.Range (0, 6) == 1) {
			if (UnityEngine.Random.Range (0, 2) == 1) {
				entity.preferences ["trait.courageous"] = true;
			} else {
				entity.preferences ["trait.cowardly"] = true;
			}
		}
		if (UnityEngine.Random.Range (0, 6) == 1) {
			if (UnityEngine.Random.Range (0, 2) == 1) {
				entity.preferences ["trait.strongback"] = true;
			} else {
				entity.preferences ["trait.weakback"] = true;
			}
		}
		if (UnityEngine.Random.Range (0, 6) == 1) {
			if (UnityEngine.Random.Range (0, 2) == 1) {
				entity.preferences ["trait.athletic"] = true;
			} else {
				entity.preferences ["trait.sluggish"] = true;
			}
		}
		if (UnityEngine.Random.Range (0, 6) == 1) {
			entity.preferences ["trait.charismatic"] = true;
		}
		if (UnityEngine.Random.Range (0, 6) == 1) {
			entity.preferences ["trait.disloyal"] = true;
		}
		if (UnityEngine.Random.Range (0, 6) == 1) {
			entity.preferences ["trait.overeater"] = true;
		}
		if (UnityEngine.Random.Range (0, 6) == 1) {
			entity.preferences ["trait.clumsy"] = true;
		}
		if (UnityEngine.Random.Range (0, 6) == 1) {
			entity.preferences ["trait.quicklearner"] = true;
		}
	}

	/// <summary>
	/// Folds the offset into chunk and block by hand, with 32 blocks per chunk on x and z. Block x
	/// 31 plus 1 gives 32, which moves to the next chunk x at block 0. The whole y value goes into
	/// chunk y and block y becomes 0. Only player units are searched.
	/// </summary>
	public Transform FindUnitAt (Vector3 cPos, Vector3 bPos, Vector3 check) {
		Vector3 cP = cPos;
		Vector3 bP = bPos + check;
		while (bP.x < 0f) {
			cP.x--;
			bP.x = 32f + bP.x;
		}
		while (bP.x > 31f) {
			cP.x++;
			bP.x = bP.x - 32;
		}
		while (bP.y < 0f) {
			cP.y += bP.y;
			bP.y = 0f;
		}
		while (bP.y > 0f) {
			cP.y += bP.y;
			bP.y = 0f;
		}
		while (bP.z < 0f) {
			cP.z--;
			bP.z = 32f + bP.z;
		}
		while (bP.z > 31f) {
			cP.z++;
			bP.z = bP.z - 32f;
		}
		for (int i = 0; i < playerUnits.Count; i++) {
			if (playerUnits [i].GetComponent<APlayableEntity> ().coordinate.block == bP && playerUnits [i].GetComponent<APlayableEntity> ().coordinate.chunk == cP) {
				return playerUnits [i].transform;
			}
		}
		return null;
	}

	/// <summary>
	/// Null entries are skipped before the alive check.
	/// </summary>
	public int LiveUnitCount () {
		int cnt = 0;
		for (int i = 0; i < playerUnits.Count; i++) {
			if (playerUnits [i] != null && playerUnits [i].GetComponent<APlayableEntity> ().isAlive ()) {
				cnt++;
			}
		}
		return cnt;
	}

	/// <summary>
	/// Marks the enemy as spotted. It pauses time when the first toggle option is on, and has a 1
	/// in 8 chance to start the attack music.
	/// </summary>
	public void EnemySpotted (Transform enemy) {
		enemy.GetComponent<Enemy>().spotted = true;
		if (AManager<Options>.getInstance().toggleOptions[0]) {
			AManager<TimeManager>.getInstance().pause ();
		}
		if (UnityEngine.Random.Range (0, 8) == 1) {
			AManager<MusicManager>.getInstance().PlayAttackTrack ();
		}
	}

	/// <summary>
	/// True when any listed enemy is not dead.
	/// </summary>
	public bool CheckForEnemies () {
		if (enemyUnits.Count == 0) {
			return false;
		}

		for (int i = 0; i < enemyUnits.Count; i++) {
			if (enemyUnits [i].GetComponent<Enemy> ().action != "dead") {
				return true;
			}
		}
		return false;
	}
}

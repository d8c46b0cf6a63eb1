/*
 * Adds to a living entity what a player-controlled settler needs: professions, five equipment
 * slots with attached models, per-unit preferences, and autonomous eating and sleeping. Update
 * interrupts the current task to eat or sleep unless the unit is dead, not the player's, driven in
 * first person, or already in a busy task. One equipment array index also picks the skeleton bone
 * a model attaches to. Save state is a slash-separated text line; it comes before the base data in
 * the text format and after it in the binary format.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Timber_and_Stone;
using Timber_and_Stone.API.Event;
using Timber_and_Stone.Event;
using Timber_and_Stone.Tasks;
using UnityEngine;

public abstract class APlayableEntity : ALivingEntity
{
	public Gender gender;
	public float? workPercent;
	private AProfession profession;
	private List<AProfession> professions;
	private Resource[] equipment;
	private Transform[] equipmentModels;

	/// <summary>
	/// Bone paths in slot order: right hand, left hand, head, spine, pelvis. Set finds a slot's
	/// bone by the same index, and setModel uses the spine entry (index 3) for mainBone.
	/// </summary>
	private static readonly string[] equipmentBones = {
		"Bip01/Bip01 Pelvis/Bip01 Spine/Bip01 Neck/Bip01 R Clavicle/Bip01 R UpperArm/Bip01 R Forearm/Bip01 R Hand",
		"Bip01/Bip01 Pelvis/Bip01 Spine/Bip01 Neck/Bip01 L Clavicle/Bip01 L UpperArm/Bip01 L Forearm/Bip01 L Hand",
		"Bip01/Bip01 Pelvis/Bip01 Spine/Bip01 Neck/Bip01 Head",
		"Bip01/Bip01 Pelvis/Bip01 Spine",
		"Bip01/Bip01 Pelvis"
	};

	/// <summary>
	/// Twelve two-hour blocks of the day; isTired indexes this by hour / 2, e.g. hour 13 gives
	/// index 6, "sleep.schedule.midday".
	/// </summary>
	private static readonly string[] sleepSchedule = {
		"sleep.schedule.midnight", "sleep.schedule.latenight", "sleep.schedule.dawn", "sleep.schedule.earlymorning",
		"sleep.schedule.morning", "sleep.schedule.latemorning", "sleep.schedule.midday", "sleep.schedule.afternoon",
		"sleep.schedule.lateafternoon", "sleep.schedule.dusk", "sleep.schedule.evening", "sleep.schedule.night"
	};

	/// <summary>
	/// While any of these task types is on the stack, Update starts neither eating nor sleeping.
	/// </summary>
	private static readonly Type[] busyTasks = {
		typeof(TaskEatFood), typeof(TaskSleep), typeof(TaskStopped), typeof(TaskAttackTarget), typeof(TaskFlee), typeof(TaskForcedMove)
	};

	public Preferences preferences { get; private set; }

	/// <summary>
	/// Slot indexes: 0 right hand, 1 left hand, 2 helm, 3 chest, 4 boots. The same indexes drive
	/// Equip, Set, TakeDamage and the save line.
	/// </summary>
	public Resource weaponR
	{
		get
		{
			return equipment[0];
		}
	}

	public Resource weaponL
	{
		get
		{
			return equipment[1];
		}
	}

	public Resource armorHelm
	{
		get
		{
			return equipment[2];
		}
	}

	public Resource armorChest
	{
		get
		{
			return equipment[3];
		}
	}

	public Resource armorBoots
	{
		get
		{
			return equipment[4];
		}
	}

	/// <summary>
	/// Sizes the equipment and model arrays to match the five bone paths and installs the nested
	/// TaskProfession as defaultTask.
	/// </summary>
	protected override void Awake()
	{
		base.Awake();
		preferences = new Preferences();
		professions = new List<AProfession>();
		equipment = new Resource[5];
		equipmentModels = new Transform[5];
		defaultTask = new TaskProfession(this);
	}

	protected override void Update()
	{
		base.Update();
		ControlPlayer player = faction as ControlPlayer;
		// Only living, player-owned units that are not driven in first person manage their own
		// needs.
		if (!isAlive() || player == null || player.firstPersonUnit == this)
		{
			return;
		}
		foreach (Type busy in busyTasks)
		{
			if (taskStackContains(busy))
			{
				return;
			}
		}
		// Eats when the hour equals timeToEat mod 24, hunger is above 0.25, and resource 4
		// (FoodResource.MEAT) is in stock or in the inventory; e.g. timeToEat 26 triggers at hour
		// 2. Eating is checked before sleep.
		if (AManager<TimeManager>.getInstance().hour == timeToEat % 24 && hunger > 0.25f && AManager<ResourceManager>.getInstance().materials[4] + inventory.Quantity(4) > 0)
		{
			interruptTask(new TaskEatFood(this));
		}
		else if (isTired())
		{
			interruptTask(new TaskSleep(this));
		}
	}

	/// <summary>
	/// In autonomous mode, any enabled threshold trips it: winded at fatigue 0.35 or less, fatigued
	/// at 0.175, exhausted at 0. With the default flags only the fatigued test is on, so a unit
	/// sleeps at 0.175 or less. Otherwise it sleeps when scheduling is on and the flag for the
	/// current two-hour block is set.
	/// </summary>
	private bool isTired()
	{
		if (preferences["sleep.autonomous"])
		{
			return preferences["sleep.autonomous.winded"] && fatigue <= 0.35f ||
				preferences["sleep.autonomous.fatigued"] && fatigue <= 0.175f ||
				preferences["sleep.autonomous.exhausted"] && fatigue <= 0f;
		}
		return preferences["sleep.schedule"] && preferences[sleepSchedule[AManager<TimeManager>.getInstance().hour / 2]];
	}

	public AProfession getProfession()
	{
		return profession;
	}

	/// <summary>
	/// Matches the exact runtime type, so subclasses are not found; returns null if the unit lacks
	/// that profession.
	/// </summary>
	public AProfession getProfession(Type type)
	{
		return professions.Find(p => p.GetType() == type);
	}

	public T getProfession<T>() where T : AProfession
	{
		return getProfession(typeof(T)) as T;
	}

	public List<AProfession> getProfessions()
	{
		return professions;
	}

	/// <summary>
	/// Re-sorts after every add, so the list stays in AProfession's default comparison order.
	/// </summary>
	public void addProfession(AProfession newProfession)
	{
		professions.Add(newProfession);
		professions.Sort();
	}

	/// <summary>
	/// The unit must already hold a profession of that type. The model and avatar are picked by
	/// gender, and setModel reattaches equipment to the new model.
	/// </summary>
	public void SetProfession(Type type)
	{
		profession = getProfession(type);
		setModel(profession.getModel(gender == Gender.Female));
		setAvatar(profession.getAvatar(gender == Gender.Female));
	}

	public override List<string> getWorkPools()
	{
		return profession.getWorkPools();
	}

	/// <summary>
	/// Only crafting and structure building are limited by profession; any other task is allowed.
	/// </summary>
	public override bool canPerformWork(AWorkTask task)
	{
		WorkCraftResource craft = task as WorkCraftResource;
		if (craft != null)
		{
			return canCraft(craft.recipe);
		}
		WorkBuildStructure build = task as WorkBuildStructure;
		if (build != null)
		{
			return canBuildStructure(build.structure.GetComponent<BuildStructure>());
		}
		return true;
	}

	/// <summary>
	/// Needs the active profession's name to match the recipe's crafter and its level to reach the
	/// required level.
	/// </summary>
	public override bool canCraft(CraftingRecipe recipe)
	{
		return recipe.requiredCrafter == profession.getProfessionName() && profession.getLevel() >= recipe.requiredLevel;
	}

	public override bool canBuildStructure(BuildStructure structure)
	{
		return structure.requiredCrafter == profession.getProfessionName() && profession.getLevel() >= structure.requiredCrafterLevel;
	}

	/// <summary>
	/// Points mainBone at the spine bone when it exists, else at the model root, then re-runs Set
	/// for every slot so equipment models move onto the new skeleton.
	/// </summary>
	public override void setModel(Transform model)
	{
		base.setModel(model);
		Transform spine = getModel().Find(equipmentBones[3]);
		mainBone = spine != null ? spine : getModel();
		for (int slot = 0; slot < equipment.Length; slot++)
		{
			Set(slot, equipment[slot]);
		}
	}

	public bool EquipHandR(Resource item)
	{
		return Equip(0, item);
	}

	public bool EquipHandL(Resource item)
	{
		return Equip(1, item);
	}

	public bool EquipHelm(Resource item)
	{
		return Equip(2, item);
	}

	public bool EquipChest(Resource item)
	{
		return Equip(3, item);
	}

	public bool EquipBoots(Resource item)
	{
		return Equip(4, item);
	}

	public void SetHandR(Resource item)
	{
		Set(0, item);
	}

	public void SetHandL(Resource item)
	{
		Set(1, item);
	}

	public void SetHelm(Resource item)
	{
		Set(2, item);
	}

	public void SetChest(Resource item)
	{
		Set(3, item);
	}

	public void SetBoots(Resource item)
	{
		Set(4, item);
	}

	public void UnequipAll()
	{
		for (int slot = 0; slot < equipment.Length; slot++)
		{
			Equip(slot, null);
		}
	}

	/// <summary>
	/// An item equal to the slot's current one succeeds with no change. A new item must be removed
	/// from inventory or nothing changes, and the old item goes back to inventory with a count of
	/// 1. Null unequips, which is how UnequipAll empties every slot.
	/// </summary>
	private bool Equip(int slot, Resource item)
	{
		if (item == equipment[slot])
		{
			return true;
		}
		if (item != null && !inventory.Remove(item))
		{
			return false;
		}
		if (equipment[slot] != null)
		{
			inventory.Add(equipment[slot], 1);
		}
		Set(slot, item);
		return true;
	}

	/// <summary>
	/// Changes the slot without touching inventory; loading and Equip both use it. The old model is
	/// destroyed first. A new one is made only for a Tool or Armor with a model while the unit has
	/// a model, and it is parented at zero offset to the slot's bone, or to the root if the bone is
	/// missing.
	/// </summary>
	private void Set(int slot, Resource item)
	{
		equipment[slot] = item;
		if (equipmentModels[slot] != null)
		{
			Destroy(equipmentModels[slot].gameObject);
			equipmentModels[slot] = null;
		}
		GameObject model = item is Tool ? ((Tool)item).model : item is Armor ? ((Armor)item).model : null;
		if (model == null || getModel() == null)
		{
			return;
		}
		Transform bone = getModel().Find(equipmentBones[slot]);
		equipmentModels[slot] = ((GameObject)Instantiate(model)).transform;
		equipmentModels[slot].parent = bone != null ? bone : getModel();
		equipmentModels[slot].localPosition = Vector3.zero;
		equipmentModels[slot].localRotation = Quaternion.identity;
	}

	/// <summary>
	/// Tints every renderer pale yellow; reading renderer.material gives each renderer its own
	/// material instance, so other objects sharing the material keep their colour.
	/// </summary>
	public void Select()
	{
		foreach (Renderer renderer in getModel().GetComponentsInChildren<Renderer>())
		{
			renderer.material.color = new Color(1f, 1f, 0.6f);
		}
	}

	public void Deselect()
	{
		foreach (Renderer renderer in getModel().GetComponentsInChildren<Renderer>())
		{
			renderer.material.color = Color.white;
		}
	}

	/// <summary>
	/// A critical hit multiplies damage by 1.5, then a left-hand Armor may block everything by its
	/// blockChance, then each armor in slots 2 to 4 scales by 1 - damageReduction. E.g. 10 crit
	/// gives 15; with reductions 0.2 and 0.1 it becomes 15 × 0.8 × 0.9 = 10.8.
	/// </summary>
	public override void TakeDamage(Transform unit, float damage, float critChance)
	{
		bool critical = UnityEngine.Random.value < critChance;
		if (critical)
		{
			damage *= 1.5f;
		}
		Armor shield = weaponL as Armor;
		if (shield != null && UnityEngine.Random.value < shield.blockChance)
		{
			damage = 0f;
		}
		for (int slot = 2; slot < equipment.Length; slot++)
		{
			Armor armor = equipment[slot] as Armor;
			if (armor != null)
			{
				damage *= 1f - armor.damageReduction;
			}
		}
		// The record truncates to int (10.8 shows as 10), while the base class receives the float
		// amount.
		incomingDamage = new DamageTaken((int)damage, critical);
		base.TakeDamage(unit, damage, critChance);
	}

	/// <summary>
	/// Raises the pre and post death events back to back, releases any occupiable, and adds the
	/// unit to the dead list only once.
	/// </summary>
	public override void OnDeath()
	{
		EventDeathPlayableEntity evt = new EventDeathPlayableEntity(this);
		EventManager.getInstance().InvokePre(evt);
		EventManager.getInstance().InvokePost(evt);
		setUsingOccupiable(null);
		if (!AManager<UnitManager>.getInstance().deadUnitList.Contains(this))
		{
			AManager<UnitManager>.getInstance().deadUnitList.Add(this);
		}
	}

	/// <summary>
	/// Ten slash-separated fields, indexes 0 to 9: profession type:xp pairs joined by commas,
	/// preference bits, a female flag, the active profession's name, five item indexes with -1 for
	/// an empty slot, then inventoryMaxWeight.
	/// </summary>
	private string getPlayableSaveLine()
	{
		List<string> experience = new List<string>();
		foreach (AProfession prof in professions)
		{
			experience.Add(prof.GetType() + ":" + prof.currentXP);
		}
		string text = string.Join(",", experience.ToArray()) + "/";
		text = text + preferences.getSaveLine() + "/";
		text = text + (gender == Gender.Female) + "/";
		text = text + profession.getProfessionName() + "/";
		foreach (Resource item in equipment)
		{
			text = text + (item == null ? -1 : item.index) + "/";
		}
		return text + inventoryMaxWeight;
	}

	/// <summary>
	/// A missing profession is created through a constructor taking (unit, xp); an existing one
	/// just gets its experience. The active profession is then looked up by name, so the line must
	/// include that profession's entry.
	/// </summary>
	private void loadPlayableSaveLine(string[] array)
	{
		foreach (string entry in array[0].Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
		{
			string[] pair = entry.Split(':');
			Type type = Type.GetType(pair[0]);
			AProfession prof = getProfession(type);
			if (prof == null)
			{
				addProfession((AProfession)Activator.CreateInstance(type, this, int.Parse(pair[1])));
			}
			else
			{
				prof.setExperience(int.Parse(pair[1]));
			}
		}
		preferences.loadSaveLine(array[1]);
		gender = bool.Parse(array[2]) ? Gender.Female : Gender.Male;
		SetProfession(professions.Find(p => p.getProfessionName() == array[3]).GetType());
		// Uses Set rather than Equip, so loaded equipment never draws from inventory.
		for (int slot = 0; slot < equipment.Length; slot++)
		{
			int id = int.Parse(array[4 + slot]);
			Set(slot, id < 0 ? null : Resource.FromID(id));
		}
		inventoryMaxWeight = float.Parse(array[9]);
	}

	public override string getSaveLine()
	{
		return getPlayableSaveLine() + "/" + base.getSaveLine();
	}

	/// <summary>
	/// Parses the playable fields from the whole line, then removeFromLine drops the leading fields
	/// so the base class parses the rest.
	/// </summary>
	public override void loadSaveLine(ref string line)
	{
		loadPlayableSaveLine(line.Split('/'));
		removeFromLine(0, 9, ref line);
		base.loadSaveLine(ref line);
	}

	/// <summary>
	/// After the base data, writes the playable line as a length-prefixed string, timeToEat as
	/// Int32, then one byte that is 1 for a migrant; Load reads them back in this order.
	/// </summary>
	public override void Save(Stream stream)
	{
		base.Save(stream);
		SaveHelper.WriteBytes(stream, SaveHelper.GetBytes(getPlayableSaveLine()));
		SaveHelper.WriteBytes(stream, SaveHelper.GetBytes(timeToEat));
		stream.WriteByte((byte)(faction is MigrantFactionController ? 1 : 0));
	}

	public override void Load(Stream stream)
	{
		base.Load(stream);
		loadPlayableSaveLine(SaveHelper.GetString(stream).Split('/'));
		timeToEat = SaveHelper.GetInt32(stream);
		// A migrant byte rebinds faction to the world's migrant controller and pushes TaskMigrate
		// through interruptTaskIgnoreAlive.
		if (stream.ReadByte() == 1)
		{
			faction = AManager<WorldManager>.getInstance().controllerObj.GetComponent<MigrantFactionController>();
			interruptTaskIgnoreAlive(new TaskMigrate(this));
		}
	}

	public enum Gender
	{
		Male,
		Female
	}

	/// <summary>
	/// Named boolean flags per unit. Keys are lowercased and registered in a static list shared by
	/// all units; unset keys read from defaults, and keys missing there read false. Save lines
	/// encode one '0' or '1' per name in saveNames, by position, so startNewSave or startNewLoad
	/// must set that list before any unit's line is written or read.
	/// </summary>
	public class Preferences
	{
		private static List<string> names = new List<string>();
		/// <summary>
		/// Name order used for encoding; each unit's line must be decoded with the same order it
		/// was written with.
		/// </summary>
		private static List<string> saveNames = new List<string>();
		private static Dictionary<string, bool> defaults = new Dictionary<string, bool> {
			{ "sleep.autonomous", true }, { "sleep.autonomous.fatigued", true }, { "sleep.autonomous.wellrested", true },
			{ "preference.hunt.berries", true }, { "preference.hunt.grass", true }, { "preference.hunt.chicken", true },
			{ "preference.hunt.sheep", true }, { "preference.hunt.boar", true }, { "preference.loot", true }
		};
		/// <summary>
		/// Holds only flags set on this unit; everything else reads from defaults.
		/// </summary>
		private Dictionary<string, bool> values = new Dictionary<string, bool>();

		public bool this[string key]
		{
			get
			{
				// Reading a key also registers it, so names grows with every key ever queried.
				key = register(key);
				bool value;
				if (!values.TryGetValue(key, out value))
				{
					defaults.TryGetValue(key, out value);
				}
				return value;
			}
			set
			{
				values[register(key)] = value;
			}
		}

		private static string register(string key)
		{
			key = key.ToLower();
			if (!names.Contains(key))
			{
				names.Add(key);
			}
			return key;
		}

		public static void startNewSave()
		{
			// Snapshots the registered names as this save's order; getPrefStringList gives the
			// comma-separated list to store with the save.
			saveNames = new List<string>(names);
		}

		public static string getPrefStringList()
		{
			return string.Join(",", saveNames.ToArray());
		}

		public static void StartNewLoad(Stream stream)
		{
			startNewLoad(SaveHelper.GetString(stream));
		}

		public static void startNewLoad(string prefList)
		{
			// Adopts the order stored in a save, so each line decodes by the positions it was
			// written with.
			saveNames = new List<string>(prefList.Split(','));
		}

		public string getSaveLine()
		{
			string text = string.Empty;
			foreach (string name in saveNames)
			{
				text += this[name] ? '1' : '0';
			}
			return text;
		}

		public void loadSaveLine(string line)
		{
			// Clears first, so flags not covered by the line revert to defaults; characters or
			// names beyond the shorter of the two are ignored. E.g. names "a,b" with line "10" set
			// a true and b false.
			values.Clear();
			for (int i = 0; i < line.Length && i < saveNames.Count; i++)
			{
				this[saveNames[i]] = line[i] == '1';
			}
		}
	}

	/// <summary>
	/// Picks the default task, in order: a first-person unit adventures, a migrant exits by road
	/// when its migrant.leaving flag is set and otherwise keeps migrating, and any other unit does
	/// its profession's task or wanders when there is none.
	/// </summary>
	private class TaskProfession : ATask
	{
		private APlayableEntity unit;

		public TaskProfession(APlayableEntity unit)
		{
			this.unit = unit;
			name = null;
		}

		public override IEnumerable<ATask> task()
		{
			ControlPlayer player = unit.faction as ControlPlayer;
			if (player != null && player.firstPersonUnit == unit)
			{
				yield return new TaskAdventure();
				yield break;
			}
			if (unit.faction is MigrantFactionController)
			{
				yield return unit.preferences["migrant.leaving"] ? (ATask)new TaskExitMapViaRoads(unit) : new TaskMigrate(unit);
				yield break;
			}
			ATask work = unit.getProfession().getProfessionTask();
			yield return work ?? new TaskWander(unit, 1f);
		}
	}
}

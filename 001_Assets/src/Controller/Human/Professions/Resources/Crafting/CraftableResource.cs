/*
 * Defines the data for items that can be crafted. A CraftableResource holds its recipes, and each
 * CraftingRecipe names its result, crafting time, workshops, crafter, level and inputs. Tool,
 * Weapon and Armor add combat and model fields on top. Every constructor passes its id down to
 * Resource, which registers the object under that id.
 */
using UnityEngine;
using Timber_and_Stone;
using Timber_and_Stone.API;
using Timber_and_Stone.Utility.Tuple;

public class CraftingRecipe {
	public string uid;

	public CraftableResource resultingResource;
	public float craftingTime;

	public string[] requiredWorkshops;
	public string requiredCrafter;

	public int requiredLevel;
	public Pair<int, int>[] requiredResources;
	public int amountCrafted;

	/// <summary>
	/// Starts requiredWorkshops as an empty array, so code that loops over it works before any
	/// workshop is assigned.
	/// </summary>
	public CraftingRecipe() {
		requiredWorkshops = new string[0];
	}
}

public class CraftableResource : Resource {
	public string craftingName;
	public CraftingRecipe[] craftingRecipies;

	public CraftableResource(int id) : base(id) {
	}
}

public class Tool : CraftableResource {
	public EDamageType damageType;
	public float criticalChance;
	public int damageAdd;
	public EToolHand hand;
	public bool breakable;
	public GameObject model;

	public Tool(int id) : base(id) {
	}
}

public class Weapon : Tool {
	public EWeaponType weaponType;
	public float range;

	public Weapon(int id) : base(id) {
	}
}

public class Armor : CraftableResource {

	public bool heavy;
	public float damageReduction;
	public EArmorType armorType;
	public GameObject model;
	/// <summary>
	/// Nullable, so null means no speed modifier was set, which is different from an explicit 0.
	/// </summary>
	public float? speedMod;
	public float blockChance;

	public Armor(int id) : base(id) {
	}
}

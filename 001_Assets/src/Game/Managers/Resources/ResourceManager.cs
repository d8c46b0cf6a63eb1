/*
 * Keeps the settlement's stock of every resource and the catalogue of resources, recipes, tools,
 * weapons and armor, and turns stock into storage, wealth and food figures. Start allocates the
 * arrays, runs RegisterResources to fill the catalogue and storageTable, wires requestTable to the
 * public id lists and registers the object as the "vanilla.resources" save section. Each frame
 * Update rebuilds currentStored from stock times mass and clears the storage-cap cache that
 * GetStorageCap refills on demand. Save writes three length-prefixed blocks (watched GUI ids,
 * maintained recipes, name=count text), and Load hands the stored version to the reader for that
 * layout.
 */
using Timber_and_Stone;
using Timber_and_Stone.API;
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Text;
using System.IO;
using Timber_and_Stone.Event;
using Timber_and_Stone.Utility.Tuple;

/// <summary>
/// Derives from AManager&lt;ResourceManager&gt;, the same base through which this class reaches
/// CraftingManager, AssetManager and GUIManager with getInstance(). The materials and resources
/// arrays are both sized 150 in Start and both indexed by resource id, so any id registered in
/// RegisterResources has to stay below 150; the highest id used here is 140.
/// </summary>
public class ResourceManager : AManager<ResourceManager>, ISaveSection {
    /// <summary>
    /// Stores the ammounts of raw and created resources in the settlement
    /// </summary>
    public int[] materials;
    /// <summary>
    /// Stores the ammount of tools kept in storage, by index number
    /// </summary>
    public int[] keepInStorage;

    ///<summary>
    /// Resources to keep in storage, with amount
    ///</summary>
    public Dictionary<CraftingRecipe, int> maintainInStorage;

    /// <summary>
    /// Catalogue slots by id. UpdateStored pairs resources[i] with materials[i], while Save and the
    /// loaders use resources[i].index into materials, so a slot number and the index of the
    /// resource in it are expected to match. Unfilled ids such as 0, 25-29 and 111-119 stay null,
    /// and every loop over this array in the class tests for null first.
    /// </summary>
    public Resource[] resources;
    public Transform[] buildObjects;
    /// <summary>
    /// Request slot number to the list of resource ids that can satisfy it, filled once in Start.
    /// Slots 0, 18, 19, 27, 28 and 29 are never assigned, so reading them gives null.
    /// </summary>
    public List<int>[] requestTable {get; private set;}
    /// <summary>
    /// Food stock (materials[4], the Food resource) recorded at the previous
    /// CalculateFoodProduction call; the next call measures the change against it.
    /// </summary>
    public int lastFood;
    /// <summary>
    /// Window of per-call food changes, trimmed by CalculateFoodProduction to at most eight
    /// entries. Nothing in this class creates the list, so it has to be assigned before the first
    /// CalculateFoodProduction call.
    /// </summary>
    public List<int> foodDifference;
    /// <summary>
    /// Mean of the foodDifference window: the average change in food stock per
    /// CalculateFoodProduction call, negative while stock is falling.
    /// </summary>
    public float foodProduction;

    /// <summary>
    /// Maint ain these resources in storage
    /// </summary>
    public HashSet<Resource> buyList {get; private set;}
    /// <summary>
    /// Automatically sell these resources
    /// </summary>
    public HashSet<Resource> sellList {get; private set;}

    /// <summary>
    /// Each listIndex* list holds resource ids for one request category. Start stores these same
    /// list objects in requestTable (sword in slot 1, polearm in 2, bow in 3 and so on), so adding
    /// ids to a list later shows up through requestTable, while assigning a new list to the field
    /// after Start does not.
    /// </summary>
    public List<int> listIndexSword;
    public List<int> listIndexPolearm;
    public List<int> listIndexBow;
    public List<int> listIndexCrossbow;

    public List<int> listIndexArrowBest;
    public List<int> listIndexArrowWorst;
    public List<int> listIndexArrowFire;
    public List<int> listIndexCrossbowBolt;

    public List<int> listIndexPickaxe;
    public List<int> listIndexAxe;
    public List<int> listIndexHammer;
    public List<int> listIndexHoe;
    public List<int> listIndexFishingPole;
    public List<int> listIndexShears;
    public List<int> listIndexKnife;
    public List<int> listIndexTongs;
    public List<int> listIndexCrook;
    public List<int> listIndexSaw;

    public List<int> listIndexLightHelm;
    public List<int> listIndexHeavyHelm;

    public List<int> listIndexLightChest;
    public List<int> listIndexHeavyChest;

    public List<int> listIndexLightLegs;
    public List<int> listIndexHeavyLegs;
    public List<int> listIndexShield;

    public List<int> listIndexLadder;
    public List<int> listIndexTorch;

    /// <summary>
    /// Stored in requestTable slot 32.
    /// </summary>
    public List<int> listIndexFood;


    ///<summary>
    /// The ammount of stuff in storage.
    ///</summary>
    public float[] currentStored;
    /// <summary>
    /// Per-frame cache for GetStorageCap, one entry per storage type and sized to currentStored in
    /// Start. null means the type has not been summed since the last Update; Update sets every
    /// entry back to null.
    /// </summary>
    private float?[] storageCap;

    /// <summary>
    /// Resource ids grouped by storage type: storageTable[s] lists each registered id whose
    /// storageIndex is s. RegisterResources builds it with twelve lists, so storage types 0 to 11
    /// are valid; storageTable[9], for example, holds only 55 (Coin).
    /// </summary>
    public List<int>[] storageTable;

    /// <summary>
    /// The order of these steps matters. storageCap takes its length from currentStored, which must
    /// already be assigned; resources must exist before RegisterResources, whose final pass reads
    /// it; requestTable is filled after registration; and the save section is registered last, once
    /// every array that Save and Load touch exists.
    /// </summary>
    void Start(){
        // currentStored is not created in this class, so it has to be assigned before Start runs;
        // its length decides how many storage types can be cached and how many UpdateStored can
        // fill.
        storageCap = new float?[currentStored.Length];

        // One count per possible resource id. AddResource, ReduceResource and the loaders index
        // this array directly, so an id of 150 or more throws IndexOutOfRangeException.
        materials = new int[150];
        maintainInStorage = new Dictionary<CraftingRecipe, int>();
        resources = new Resource[150];
        buyList = new HashSet<Resource>();
        sellList = new HashSet<Resource>();

        // Must come after resources is allocated: the pass at the end of RegisterResources reads
        // every slot of resources to build storageTable.
        RegisterResources();
        // 35 slots, so 34 (tongs) is the highest request slot; unassigned slots stay null.
        requestTable = new List<int>[35];
        requestTable[1] = listIndexSword;
        requestTable[2] = listIndexPolearm;
        requestTable[3] = listIndexBow;
        requestTable[4] = listIndexArrowBest;
        requestTable[5] = listIndexArrowWorst;
        requestTable[6] = listIndexArrowFire;
        requestTable[7] = listIndexCrossbow;
        requestTable[8] = listIndexCrossbowBolt;
        // Slot 9 has no public list behind it: it is a fresh list holding only 109, the Club
        // defined in RegisterResources, so no field can change it later.
        requestTable[9] = new List<int>{109};
        requestTable[10] = listIndexPickaxe;
        requestTable[11] = listIndexAxe;
        requestTable[12] = listIndexHammer;
        requestTable[13] = listIndexHoe;
        requestTable[14] = listIndexFishingPole;
        requestTable[15] = listIndexShears;
        requestTable[16] = listIndexKnife;
        requestTable[17] = listIndexCrook;

        requestTable[20] = listIndexLightHelm;
        requestTable[21] = listIndexHeavyHelm;
        requestTable[22] = listIndexLightLegs;
        requestTable[23] = listIndexLightChest;
        requestTable[24] = listIndexHeavyChest;
        requestTable[25] = listIndexHeavyLegs;
        requestTable[26] = listIndexShield;

        requestTable[30] = listIndexLadder;
        // Slot 31 likewise is a fixed list holding only 83, the Torch.
        requestTable[31] = new List<int>{83};
        requestTable[32] = listIndexFood;
        requestTable[33] = listIndexSaw;
        requestTable[34] = listIndexTongs;
        // Registered under the key "vanilla.resources". Placing this last means the catalogue,
        // materials, maintainInStorage and the buy and sell sets all exist before the section is
        // registered.
        GameSave.sections.Add("vanilla.resources",this);
    }

    /// <summary>
    /// Rebuilds currentStored from the current stock, then empties the storage-cap cache so the
    /// next GetStorageCap call for each type sums the buildings again. A cap is therefore summed at
    /// most once per type between two Updates, and a storage building added mid-frame is counted
    /// from the next frame at the latest.
    /// </summary>
    void Update(){
        UpdateStored();
        for(int i = 0; i < storageCap.Length;i++)
        {
            // Cleared after UpdateStored; GetStorageCap refills entries only when asked, so no
            // cached cap survives past the next Update.
            storageCap[i] = null;
        }
    }

    /// <summary>
    /// Find a resource by its name
    /// </summary>
    /// <param name="name"></param>
    /// <returns></returns>
    public Resource findResource(string name){
        // Linear scan over every slot comparing the display name (not the uid) with ==, so
        // matching is exact and case-sensitive and the lowest id with that name wins. Returns null
        // when resources has not been built yet or nothing matches; "Timber" finds id 40, "timber"
        // finds nothing.
        if (resources != null) {
            for (int i = 0; i < resources.Length; i++) {
                if (resources[i] != null && resources[i].name == name) {
                    return resources[i];
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Debug helper: sets all 150 counts to 999, unused ids included.
    /// </summary>
    public void CheatResources(){
        for(int i = 0;i < materials.Length;i++){
            materials[i] = 999;
        }
    }

    /// <summary>
    /// Casts the unsigned count to int without a check; in the default unchecked context a count
    /// above int.MaxValue becomes negative and so lowers the stock instead.
    /// </summary>
    public void AddResource(int index, uint count){
        AddResource(index, (int)count);
    }

    /// <summary>
    /// Give the player resources
    /// </summary>
    /// <param name="index"> Index </param>
    /// <param name="count"> How many to give</param>
	public void AddResource(int index, int count) {
        // No clamp here: a negative count can take a stock below zero, unlike ReduceResource,
        // which floors at zero.
        materials[index]+= count;
	}

    /// <summary>
    /// Totals coins: materials[55] (the Coin resource) plus the coin entries in the resource lists
    /// of every built structure and of each structure reached through its downgradeObj chain.
    /// Example: 40 coins stored and one built structure whose position 1 holds 55 with amount 10,
    /// and whose downgrade's position 1 holds 55 with amount 5, gives 40 + 10 + 5 = 55.
    /// </summary>
    public float getWealth(){
        float value = 0;

        value += materials[55];

        // Only structures in CraftingManager's builtStructures count. For each, every position i
        // of its own resourceTypes list is tested at every level of its downgrade chain.
        foreach(BuildStructure build in AManager<CraftingManager>.getInstance().builtStructures){
            for(int i = 0;i < build.resourceTypes.Length;i++){
                BuildStructure ab = build;
                // Walks from the structure down its downgrade chain testing position i at each
                // level. The i < length test skips levels with a shorter list, and positions
                // beyond the top structure's list length are never visited at any level.
                while (true) {
                    if (i < ab.resourceTypes.Length && ab.resourceTypes[i] == 55) {
                        value += ab.resourceAmounts[i];
                    }

                    // A level without a downgradeObj ends the walk, so a structure with no
                    // downgrade is tested once per position.
                    Transform down = ab.downgradeObj;
                    if (down == null) {
                        break;
                    }
                    ab = down.GetComponent<BuildStructure>();
                }
            }
        }

        return value;
    }

    /// <summary>
    /// Rebuilds currentStored from scratch: each positive stock adds count times mass to the slot
    /// named by its storageIndex, and each slot is then rounded to a whole number. Example: 10 Raw
    /// Wood (mass 1.0) and 10 Timber (mass 0.5) both use storage 2, giving 10 + 5 = 15; 3 Food at
    /// mass 0.25 gives 0.75, which rounds to 1.
    /// </summary>
    public void UpdateStored(){
        for(int i = 0;i < currentStored.Length;i++){
            currentStored[i] = 0f;
        }
        for(int i = 0;i < materials.Length;i++){
            // Zero or negative stocks and ids with no registered resource add nothing. Every
            // storageIndex in use must be below currentStored.Length; the highest one
            // RegisterResources sets is 10.
            if(materials[i] > 0 && resources[i] != null){
                currentStored[resources[i].storageIndex] += materials[i]*resources[i].mass;
            }
        }
        for(int i = 0;i < currentStored.Length;i++){
            // Rounding happens only after all stocks are summed, so many small masses can still
            // add up to a stored unit. Mathf.Round sends exact halves to the even neighbour: 2.5
            // becomes 2 and 3.5 becomes 4.
            currentStored[i] = Mathf.Round(currentStored[i]);
        }
    }

    /// <summary>
    /// Subtracts and floors the result at zero, so taking more than is held empties the stock
    /// instead of going negative: 5 minus 8 leaves 0.
    /// </summary>
    public void ReduceResource(int index, int count){
        materials[index] -= count;
        if(materials[index] < 0){
            materials[index] = 0;
        }
    }

    /// <summary>
    /// Sums storageAmount over CraftingManager's storage structures for one type, cached until the
    /// next Update. A structure counts if its storageIndex equals type or it is tagged "Wagon", so
    /// a wagon adds to every type: two type-2 buildings of 100 plus a wagon of 50 give 250 for type
    /// 2, and the wagon's 50 also counts toward type 3. type must be below storageCap.Length.
    /// </summary>
    public float GetStorageCap(int type){

        // null, not zero, marks an entry as not yet computed, because zero is a valid cap for a
        // type with no buildings.
        if(storageCap[type] != null){
            return (float)storageCap[type];
        }

        ICollection<BuildStructure> buildings = AManager<CraftingManager>.getInstance().storageStructures;
        float storage = 0;

        foreach(BuildStructure build in buildings){
            if(build.storageIndex == type || build.tag == "Wagon"){
                storage += build.storageAmount;
            }
        }

        // Even a zero total is cached, so a type with no buildings is not summed again within the
        // same frame.
        storageCap[type] = storage;

        return storage;
    }

    /// <summary>
    /// Appends the food change since the previous call, keeps the latest eight changes and sets
    /// foodProduction to their mean. Example: with lastFood 100 and 90 food now, -10 is appended.
    /// If stock has hit zero, the entry is lowered by a further 20, so going from 10 to 0 records
    /// -30. With entries [-10, 5] foodProduction becomes -2.5.
    /// </summary>
    public void CalculateFoodProduction(){
        foodDifference.Add(materials[4] - lastFood);
        lastFood = materials[4];
        // Tested after lastFood is updated, so this reads the current food stock.
        if(lastFood == 0){
            foodDifference[foodDifference.Count-1] -= 20;
        }
        // Exactly one entry is added per call, so removing the oldest once is enough to hold the
        // window at eight.
        if(foodDifference.Count > 8){
            foodDifference.RemoveAt(0);
        }

        int tempSum = 0;
        for(int i = 0;i < foodDifference.Count;i++){
            tempSum += foodDifference[i];
        }
        // Float division; the list always holds at least the entry just appended, so the count is
        // never zero here.
        foodProduction = tempSum / (float)(foodDifference.Count);
    }

    /// <summary>
    /// Gives a breakable Tool a flat 2% chance per call to break. null, any item that is not a
    /// Tool, and a Tool without breakable set all return false. Of the items defined in
    /// RegisterResources, six set breakable: Stone Tongs, Stone Hammer, Stone Pick, Stone Hoe,
    /// Stone Axe and Fishing Rod.
    /// </summary>
    public bool CheckForBreakage(Resource item, bool clumsy){

        float breakChance = 0.02f;

        if(item == null  || !(item is Tool)){
            return false;
        }
        if(!(((Tool)item).breakable)){
            return false;
        }
        // UnityEngine.Random.value is uniform over [0, 1], so about 2 calls in 100 return true.
        if(UnityEngine.Random.value < breakChance){
            return true;
        }
        else{
            return false;
        }

    }

    /// <summary>
    /// Rolls the item's own criticalChance: Sharp Pick at 0.08 returns true on about 8 calls in
    /// 100, Solid Pick at 0.04 on about 4. null and non-Tool items return false.
    /// </summary>
    public bool CheckForCrit(Resource item){
        if(item == null || !(item is Tool)){
            return false;
        }
        if(UnityEngine.Random.value < ((Tool)item).criticalChance){
            return true;
        }
        else{
            return false;
        }

    }

    /// <summary>
    /// Define all resources in the game
    /// </summary>
    private void RegisterResources(){
        //Define raw materials
        new Resource(1){storageIndex = 3, name = "Dirt", uid = "vanilla.dirt", value = 0.025f, mass = 0.25f, description = string.Empty};
        // Raw materials, ids 1-24, have no recipes. None of these objects is assigned here, yet
        // the pass at the end of this method reads them from resources by id; storageIndex picks
        // the storage type each one counts toward in UpdateStored.
        new Resource(2){storageIndex = 3, name = "Raw Stone", uid = "vanilla.stone", value = 0.025f, mass = 0.25f, description = string.Empty};
        new Resource(3){storageIndex = 2, name = "Raw Wood", uid = "vanilla.wood", value = 0.05f, mass = 1.0f, description = string.Empty};
        // Food, id 4, is the stock CalculateFoodProduction tracks; it shares storage type 1 with
        // the seeds at ids 30-37.
        new Resource(4){storageIndex = 1, name = "Food", uid = "vanilla.food", value = 0.075f, mass = 0.25f, description = string.Empty};
        new Resource(5){storageIndex = 3, name = "Sand", uid = "vanilla.sand", value = 0.05f, mass = 0.25f, description = string.Empty};
        new Resource(6){storageIndex = 10, name = "Bones", uid = "vanilla.bones", value = 0.04f, mass = 0.3f, description = string.Empty};
        new Resource(7){storageIndex = 10, name = "Feathers", uid = "vanilla.feathers", value = 0.1f, mass = 0.1f, description = string.Empty};
        new Resource(8){storageIndex = 10, name = "Spider Silk", uid = "vanilla.silk", value = 0.1f, mass = 0.3f, description = string.Empty};
        new Resource(9){storageIndex = 3, name = "Coal", uid = "vanilla.coal", value = 0.3f, mass = 0.6f, description = string.Empty};
        new Resource(10){storageIndex = 10, name = "Animal Hide", uid = "vanilla.hide", value = 2.0f, mass = 0.8f, description = string.Empty};
        new Resource(11){storageIndex = 10, name = "Animal Fur", uid = "vanilla.fur", value = 0.06f, mass = 0.2f, description = string.Empty};
        new Resource(12){storageIndex = 10, name = "Fat", uid = "vanilla.fat", value = 0.1f, mass = 0.3f, description = string.Empty};
        new Resource(13){storageIndex = 5, name = "Wheat", uid = "vanilla.wheat", value = 0.1f, mass = 0.2f, description = string.Empty};
        new Resource(14){storageIndex = 10, name = "Flax Fiber", uid = "vanilla.flaxfiber", value = 0.06f, mass = 0.2f, description = string.Empty};
        new Resource(15){storageIndex = 10, name = "Cotton", uid = "vanilla.cotton", value = 0.1f, mass = 0.2f, description = string.Empty};
        new Resource(16){storageIndex = 10, name = "Wool", uid = "vanilla.wool", value = 0.1f, mass = 0.3f, description = string.Empty};
        new Resource(17){storageIndex = 10, name = "Seedling", uid = "vanilla.seedling", value = 1.0f, mass = 0.1f, description = string.Empty};
        new Resource(18){storageIndex = 4, name = "Scrap Metal", uid = "vanilla.scrapmetal", value = 0.3f, mass = 1.0f, description = string.Empty};
        new Resource(19){storageIndex = 4, name = "Tin Ore", uid = "vanilla.ore.tin", value = 0.3f, mass = 0.8f, description = string.Empty};
        new Resource(20){storageIndex = 4, name = "Copper Ore", uid = "vanilla.ore.copper", value = 0.25f, mass = 0.8f, description = string.Empty};
        new Resource(21){storageIndex = 4, name = "Iron Ore", uid = "vanilla.ore.iron", value = 2f, mass = 0.8f, description = string.Empty};
        new Resource(22){storageIndex = 4, name = "Silver Ore", uid = "vanilla.ore.silver", value = 2f, mass = 0.8f, description = string.Empty};
        new Resource(23){storageIndex = 4, name = "Gold Ore", uid = "vanilla.ore.silver", value = 4f, mass = 0.8f, description = string.Empty};
        new Resource(24){storageIndex = 4, name = "Mithril Ore", uid = "vanilla.ore.mithril", value = 5f, mass = 0.8f, description = string.Empty};

        // Seeds, ids 30-37, all with value 10, mass 0.1 and storage type 1; ids 25-29 are left
        // unregistered and stay null in resources.
        new Resource(30){storageIndex = 1, name = "Carrot Seed", uid = "vanilla.seed.carrot", value = 10, mass = 0.1f, description = string.Empty};
        new Resource(31){storageIndex = 1, name = "Corn Seed", uid = "vanilla.seed.corn", value = 10, mass = 0.1f, description = string.Empty};
        new Resource(32){storageIndex = 1, name = "Cotton Seed", uid = "vanilla.seed.cotton", value = 10, mass = 0.1f, description = string.Empty};
        new Resource(33){storageIndex = 1, name = "Flax Seed", uid = "vanilla.seed.flax", value = 10, mass = 0.1f, description = string.Empty};
        new Resource(34){storageIndex = 1, name = "Potato Seed", uid = "vanilla.seed.potato", value = 10, mass = 0.1f, description = string.Empty};
        new Resource(35){storageIndex = 1, name = "Pumpkin Seed", uid = "vanilla.seed.pumpkin", value = 10, mass = 0.1f, description = string.Empty};
        new Resource(36){storageIndex = 1, name = "Turnip Seed", uid = "vanilla.seed.turnip", value = 10, mass = 0.1f, description = string.Empty};
        new Resource(37){storageIndex = 1, name = "Wheat Seed", uid = "vanilla.seed.wheat", value = 10, mass = 0.1f, description = string.Empty};

        //Define materials
        CraftableResource wood1 = new CraftableResource(40){storageIndex = 2, name = "Timber", uid = "vanilla.timber", value = 0.15f, mass = 0.5f, description = string.Empty, craftingRecipies = new[]{
            new CraftingRecipe{
                // In each Pair the first number is a registered resource id, here 3 (Raw Wood),
                // followed by 2; amountCrafted is 4. Pairs hold plain ids, so a recipe can name a
                // resource defined further down this method.
                uid = "vanilla.timber.1",
                craftingTime = 10.0f,
                requiredWorkshops = new string[]{"Timbering Bench"},
                requiredCrafter = "Carpenter",
                requiredLevel = 2,
                requiredResources = new[]{new Pair<int, int>(3, 2)},
                amountCrafted = 4
            }
        }};
        // Links every recipe back to the resource it makes. Save writes resultingResource.uid in
        // front of the recipe uid for each maintained recipe, so each recipe needs this link;
        // every block below that defines recipes repeats this loop.
        foreach(CraftingRecipe recipe in wood1.craftingRecipies){
            recipe.resultingResource = wood1;
        }

        // Strong Timber uses the same Timbering Bench, crafter and input id (Raw Wood, 3) as
        // Timber, but needs level 10 and lists 4 where Timber lists 2, for the same amountCrafted
        // of 4.
        CraftableResource wood2 = new CraftableResource(41){storageIndex = 2, name = "Strong Timber", uid = "vanilla.strongtimber", value = 0.22f, mass = 0.5f, description = string.Empty, craftingRecipies = new[]{
            new CraftingRecipe{
                uid = "vanilla.strongtimber.1",
                craftingTime = 20.0f,
                requiredWorkshops = new string[]{"Timbering Bench"},
                requiredCrafter = "Carpenter",
                requiredLevel = 10,
                requiredResources = new[]{new Pair<int, int>(3, 4)},
                amountCrafted = 4
            }
        }};

        foreach(CraftingRecipe recipe in wood2.craftingRecipies){
            recipe.resultingResource = wood2;
        }

        // Twine has three alternative recipes from different inputs (Animal Fur 11, Flax Fiber 14,
        // Spider Silk 8) and none names a workshop. The uid suffixes .1, .2 and .3 are what Save
        // and the loaders use to tell them apart in maintainInStorage.
        CraftableResource twine = new CraftableResource(42){storageIndex = 10, name = "Twine", uid = "vanilla.twine", value = 0.1f, mass = 0.2f, description = string.Empty, craftingRecipies = new[]{
            new CraftingRecipe{
                uid = "vanilla.twine.1",
                craftingTime = 6.0f,
                requiredCrafter = "Tailor",
                requiredLevel = 1,
                requiredResources = new[]{new Pair<int, int>(11, 1)},
                amountCrafted = 2
            },
            new CraftingRecipe{
                uid = "vanilla.twine.2",
                craftingTime = 6.0f,
                requiredCrafter = "Tailor",
                requiredLevel = 2,
                requiredResources = new[]{new Pair<int, int>(14, 2)},
                amountCrafted = 1
            },
            new CraftingRecipe{
                uid = "vanilla.twine.3",
                craftingTime = 6.0f,
                requiredCrafter = "Tailor",
                requiredLevel = 5,
                requiredResources = new[]{new Pair<int, int>(8, 1)},
                amountCrafted = 2
            }
        }};

        foreach(CraftingRecipe recipe in twine.craftingRecipies){
            recipe.resultingResource = twine;
        }

        // Rope can come from Twine (42), defined just above, or from Leather (47), defined further
        // down; recipes refer to ids, so the order of definition does not matter here.
        CraftableResource rope = new CraftableResource(43){storageIndex = 10, name = "Rope", uid = "vanilla.rope", value = 0.5f, mass = 0.5f, description = string.Empty, craftingRecipies = new[]{
            new CraftingRecipe{
                uid = "vanilla.rope.1",
                craftingTime = 10.0f,
                requiredCrafter = "Tailor",
                requiredLevel = 5,
                requiredResources = new[]{new Pair<int, int>(42, 4)},
                amountCrafted = 1
            },
            new CraftingRecipe{
                uid = "vanilla.rope.2",
                craftingTime = 10.0f,
                requiredCrafter = "Tailor",
                requiredLevel = 8,
                requiredResources = new[]{new Pair<int, int>(47, 1)},
                amountCrafted = 1
            }
        }};

        foreach(CraftingRecipe recipe in rope.craftingRecipies){
            recipe.resultingResource = rope;
        }

        // Plaster and Brick list the same inputs (Dirt, id 1, and Raw Stone, id 2); they differ in
        // id, workshops and required level.
        CraftableResource plaster = new CraftableResource(44){storageIndex = 3, name = "Plaster", uid = "vanilla.plaster", value = 0.1f, mass = 0.25f, description = string.Empty, craftingRecipies = new[]{
            new CraftingRecipe{
                uid = "vanilla.plaster.1",
                craftingTime = 10.0f,
                requiredWorkshops = new[]{"Workbench"},
                requiredCrafter = "Stone Mason",
                requiredLevel = 6,
                requiredResources = new[]{new Pair<int, int>(1, 1), new Pair<int, int>(2, 3)},
                amountCrafted = 4
            }
        }};

        foreach(CraftingRecipe recipe in plaster.craftingRecipies){
            recipe.resultingResource = plaster;
        }

        CraftableResource brick = new CraftableResource(45){storageIndex = 3, name = "Brick", uid = "vanilla.brick", value = 0.1f, mass = 0.25f, description = string.Empty, craftingRecipies = new[]{
            new CraftingRecipe{
                uid = "vanilla.brick.1",
                craftingTime = 10.0f,
                requiredWorkshops = new[]{"Workbench", "Forge"},
                requiredCrafter = "Stone Mason",
                requiredLevel = 3,
                requiredResources = new[]{new Pair<int, int>(1, 1), new Pair<int, int>(2, 3)},
                amountCrafted = 4
            }
        }};

        foreach(CraftingRecipe recipe in brick.craftingRecipies){
            recipe.resultingResource = brick;
        }

        // Cloth has three Loom recipes, one each from Wool (16), Cotton (15) and Flax Fiber (14),
        // all at level 3.
        CraftableResource cloth = new CraftableResource(46){storageIndex = 10, name = "Cloth", uid = "vanilla.cloth", value = 0.5f, mass = 0.3f, description = string.Empty, craftingRecipies = new[]{
            new CraftingRecipe{
                uid = "vanilla.cloth.1",
                craftingTime = 10.0f,
                requiredWorkshops = new[]{"Loom"},
                requiredCrafter = "Tailor",
                requiredLevel = 3,
                requiredResources = new[]{new Pair<int, int>(16, 1)},
                amountCrafted = 2
            },
            new CraftingRecipe{
                uid = "vanilla.cloth.2",
                craftingTime = 10.0f,
                requiredWorkshops = new[]{"Loom"},
                requiredCrafter = "Tailor",
                requiredLevel = 3,
                requiredResources = new[]{new Pair<int, int>(15, 3)},
                amountCrafted = 1
            },
            new CraftingRecipe{
                uid = "vanilla.cloth.3",
                craftingTime = 10.0f,
                requiredWorkshops = new[]{"Loom"},
                requiredCrafter = "Tailor",
                requiredLevel = 3,
                requiredResources = new[]{new Pair<int, int>(14, 4)},
                amountCrafted = 1
            }
        }};

        foreach(CraftingRecipe recipe in cloth.craftingRecipies){
            recipe.resultingResource = cloth;
        }

        // Leather (47) is made from Animal Hide (10) on the Tanning Rack and is an input to Rope's
        // second recipe as well as many swords, bows and armor pieces further down.
        CraftableResource leather = new CraftableResource(47){storageIndex = 10, name = "Leather", uid = "vanilla.leather", value = 3, mass = 0.6f, description = string.Empty, craftingRecipies = new[]{
            new CraftingRecipe{
                uid = "vanilla.leather.1",
                craftingTime = 16.0f,
                requiredWorkshops = new[]{"Tanning Rack"},
                requiredCrafter = "Tailor",
                requiredLevel = 5,
                requiredResources = new[]{new Pair<int, int>(10, 1)},
                amountCrafted = 1
            }
        }};

        foreach(CraftingRecipe recipe in leather.craftingRecipies){
            recipe.resultingResource = leather;
        }

        CraftableResource wheel = new CraftableResource(48){storageIndex = 10, name = "Wheel", uid = "vanilla.wheel", value = 5, mass = 2f, description = string.Empty, craftingRecipies = new[]{
            new CraftingRecipe{
                uid = "vanilla.wheel.1",
                craftingTime = 16.0f,
                requiredWorkshops = new[]{"Workbench"},
                requiredCrafter = "Carpenter",
                requiredLevel = 9,
                requiredResources = new[]{new Pair<int, int>(40, 2), new Pair<int, int>(52, 1)},
                amountCrafted = 1
            }
        }};

        foreach(CraftingRecipe recipe in wheel.craftingRecipies){
            recipe.resultingResource = wheel;
        }

        CraftableResource woodGear = new CraftableResource(49){storageIndex = 10, name = "Wooden Gear", uid = "vanilla.gear.wooden", value = 2.0f, mass = 1f, description = string.Empty, craftingRecipies = new[]{
            new CraftingRecipe{
                uid = "vanilla.gear.wooden.1",
                craftingTime = 16.0f,
                requiredWorkshops = new[]{"Workbench"},
                requiredCrafter = "Carpenter",
                requiredLevel = 12,
                requiredResources = new[]{new Pair<int, int>(40, 1)},
                amountCrafted = 1
            }
        }};

        foreach(CraftingRecipe recipe in woodGear.craftingRecipies){
            recipe.resultingResource = woodGear;
        }

        // Metal Gear is made from one Solid Ingot (53) at a Forge and Workbench, the metal
        // counterpart of the Timber-based Wooden Gear above.
        CraftableResource metalGear = new CraftableResource(50){storageIndex = 10, name = "Metal Gear", uid = "vanilla.gear.metal", value = 10f, mass = 1.3f, description = string.Empty, craftingRecipies = new[]{
            new CraftingRecipe{
                uid = "vanilla.gear.metal.1",
                craftingTime = 18.0f,
                requiredWorkshops = new[]{"Forge", "Workbench"},
                requiredCrafter = "Blacksmith",
                requiredLevel = 14,
                requiredResources = new[]{new Pair<int, int>(53, 1)},
                amountCrafted = 1
            }
        }};

        foreach(CraftingRecipe recipe in metalGear.craftingRecipies){
            recipe.resultingResource = metalGear;
        }

        CraftableResource chain = new CraftableResource(51){storageIndex = 10, name = "Chain", uid = "vanilla.chain", value = 6f, mass = 1.0f, description = string.Empty, craftingRecipies = new[]{
            new CraftingRecipe{
                uid = "vanilla.chain.1",
                craftingTime = 22.0f,
                requiredWorkshops = new[]{"Forge", "Workbench"},
                requiredCrafter = "Blacksmith",
                requiredLevel = 8,
                requiredResources = new[]{new Pair<int, int>(52, 2)},
                amountCrafted = 1
            }
        }};

        foreach(CraftingRecipe recipe in chain.craftingRecipies){
            recipe.resultingResource = chain;
        }

        //Metals
        CraftableResource ingotStandard = new CraftableResource(52){storageIndex = 4, name = "Standard Ingot", uid = "vanilla.ingot.standard", value = 2f, mass = 1.25f, description = string.Empty, craftingRecipies = new[]{
            new CraftingRecipe{
                uid = "vanilla.ingot.standard.1",
                craftingTime = 12.0f,
                requiredWorkshops = new[]{"Forge"},
                requiredCrafter = "Blacksmith",
                requiredLevel = 1,
                requiredResources = new[]{new Pair<int, int>(20, 2)},
                amountCrafted = 1
            },
            new CraftingRecipe{
                uid = "vanilla.ingot.standard.2",
                craftingTime = 12.0f,
                requiredWorkshops = new[]{"Forge"},
                requiredCrafter = "Blacksmith",
                requiredLevel = 3,
                requiredResources = new[]{new Pair<int, int>(18, 2)},
                amountCrafted = 1
            }
        }};

        foreach(CraftingRecipe recipe in ingotStandard.craftingRecipies){
            recipe.resultingResource = ingotStandard;
        }

        // Solid Ingot (53) comes either from Iron Ore (21) or from a Standard Ingot (52) combined
        // with Tin Ore (19); Strong Ingot (54), next, needs either a Solid Ingot with Coal (9) or
        // Mithril Ore (24).
        CraftableResource ingotSolid = new CraftableResource(53){storageIndex = 4, name = "Solid Ingot", uid = "vanilla.ingot.solid", value = 6f, mass = 1.25f, description = string.Empty, craftingRecipies = new[]{
            new CraftingRecipe{
                uid = "vanilla.ingot.solid.1",
                craftingTime = 18.0f,
                requiredWorkshops = new[]{"Forge"},
                requiredCrafter = "Blacksmith",
                requiredLevel = 6,
                requiredResources = new[]{new Pair<int, int>(21, 2)},
                amountCrafted = 1
            },
            new CraftingRecipe{
                uid = "vanilla.ingot.solid.2",
                craftingTime = 18.0f,
                requiredWorkshops = new[]{"Forge"},
                requiredCrafter = "Blacksmith",
                requiredLevel = 7,
                requiredResources = new[]{new Pair<int, int>(52, 1), new Pair<int, int>(19, 1)},
                amountCrafted = 1
            }
        }};

        foreach(CraftingRecipe recipe in ingotSolid.craftingRecipies){
            recipe.resultingResource = ingotSolid;
        }

        CraftableResource ingotStrong = new CraftableResource(54){storageIndex = 4, name = "Strong Ingot", uid = "vanilla.ingot.strong", value = 10f, mass = 1.25f, description = string.Empty, craftingRecipies = new[]{
            new CraftingRecipe{
                uid = "vanilla.ingot.solid.strong.1",
                craftingTime = 26.0f,
                requiredWorkshops = new[]{"Forge"},
                requiredCrafter = "Blacksmith",
                requiredLevel = 13,
                requiredResources = new[]{new Pair<int, int>(53, 1), new Pair<int, int>(9, 1)},
                amountCrafted = 1
            },
            new CraftingRecipe{
                uid = "vanilla.ingot.solid.strong.2",
                craftingTime = 26.0f,
                requiredWorkshops = new[]{"Forge"},
                requiredCrafter = "Blacksmith",
                requiredLevel = 16,
                requiredResources = new[]{new Pair<int, int>(24, 2)},
                amountCrafted = 1
            }
        }};

        foreach(CraftingRecipe recipe in ingotStrong.craftingRecipies){
            recipe.resultingResource = ingotStrong;
        }

        // Coin, id 55, is the stock getWealth reads and the only resource placed in storage type
        // 9. Its three recipes take Gold Ore (23), Silver Ore (22) or Copper Ore (20), the copper
        // recipe yielding 2 instead of 4.
        CraftableResource coin = new CraftableResource(55){storageIndex = 9, name = "Coin", uid = "vanilla.coin", value = 1, mass = 0.1f, description = string.Empty, craftingRecipies = new[]{
            new CraftingRecipe{
                uid = "vanilla.coin.1",
                craftingTime = 10.0f,
                requiredWorkshops = new[]{"Forge"},
                requiredCrafter = "Blacksmith",
                requiredLevel = 8,
                requiredResources = new[]{new Pair<int, int>(23, 1)},
                amountCrafted = 4
            },
            new CraftingRecipe{
                uid = "vanilla.coin.2",
                craftingTime = 10.0f,
                requiredWorkshops = new[]{"Forge"},
                requiredCrafter = "Blacksmith",
                requiredLevel = 6,
                requiredResources = new[]{new Pair<int, int>(22, 4)},
                amountCrafted = 4
            },
            new CraftingRecipe{
                uid = "vanilla.coin.3",
                craftingTime = 10.0f,
                requiredWorkshops = new[]{"Forge"},
                requiredCrafter = "Blacksmith",
                requiredLevel = 4,
                requiredResources = new[]{new Pair<int, int>(20, 8)},
                amountCrafted = 2
            }
        }};

        foreach(CraftingRecipe recipe in coin.craftingRecipies){
            recipe.resultingResource = coin;
        }

        CraftableResource bandages = new CraftableResource(56){storageIndex = 10, name = "Bandages", uid = "vanilla.bandages", value = 4f, mass = 0.2f, description = string.Empty, craftingRecipies = new[]{
            new CraftingRecipe{
                uid = "vanilla.bandages.1",
                craftingTime = 10.0f,
                requiredCrafter = "Tailor",
                requiredLevel = 8,
                requiredResources = new[]{new Pair<int, int>(46, 2)},
                amountCrafted = 1
            }
        }};

        foreach(CraftingRecipe recipe in bandages.craftingRecipies){
            recipe.resultingResource = bandages;
        }
        
        //Define tools
        Tool tool1 = new Tool(60){storageIndex = 6, name = "Knife", uid = "vanilla.tool.knife.standard", value = 5f, mass = 2.0f, description = string.Empty, model = AManager<AssetManager>.getInstance().modelKnife[0], hand = EToolHand.RIGHT, damageAdd = 8, craftingRecipies = new[]{
            new CraftingRecipe{
                // Tools, ids 60-85, go to storage type 6. Each takes its model from AssetManager
                // while Start runs, indexing arrays such as modelKnife and modelPick directly, so
                // AssetManager's model arrays must already be filled by then.
                uid = "vanilla.tool.knife.standard.1",
                craftingTime = 10.0f,
                requiredCrafter = "Blacksmith",
                requiredWorkshops = new[]{"Forge", "Anvil"},
                requiredLevel = 3,
                requiredResources = new[]{new Pair<int, int>(52, 1), new Pair<int, int>(3, 1)},
                amountCrafted = 1
            }
        }};

        foreach(CraftingRecipe recipe in tool1.craftingRecipies){
            recipe.resultingResource = tool1;
        }

        // criticalChance set here (0.06) is the value CheckForCrit rolls against; tools that leave
        // it unset, such as the Knife above, keep whatever default Tool gives it.
        Tool tool2 = new Tool(61){storageIndex = 6, name = "Sharp Knife", uid = "vanilla.tool.knife.solid", value = 8f, mass = 1.2f, description = string.Empty, model = AManager<AssetManager>.getInstance().modelKnife[0], criticalChance = 0.06f, hand = EToolHand.RIGHT, damageAdd = 12, craftingRecipies = new[]{
            new CraftingRecipe{
                uid = "vanilla.tool.knife.solid.1",
                craftingTime = 14.0f,
                requiredCrafter = "Blacksmith",
                requiredWorkshops = new[]{"Forge", "Anvil"},
                requiredLevel = 9,
                requiredResources = new[]{new Pair<int, int>(53, 1), new Pair<int, int>(3, 1)},
                amountCrafted = 1
            }
        }};

        foreach(CraftingRecipe recipe in tool2.craftingRecipies){
            recipe.resultingResource = tool2;
        }

        Tool tool3 = new Tool(62){storageIndex = 6, name = "Shears", uid = "vanilla.tool.shears.standard", value = 7f, mass = 2.0f, description = string.Empty, model = AManager<AssetManager>.getInstance().modelShears[0], hand = EToolHand.RIGHT, damageAdd = 4, craftingRecipies = new[]{
            new CraftingRecipe{
                uid = "vanilla.tool.shears.standard.1",
                craftingTime = 10.0f,
                requiredCrafter = "Blacksmith",
                requiredWorkshops = new[]{"Forge", "Workbench"},
                requiredLevel = 4,
                requiredResources = new[]{new Pair<int, int>(52, 3)},
                amountCrafted = 1
            }
        }};

        foreach(CraftingRecipe recipe in tool3.craftingRecipies){
            recipe.resultingResource = tool3;
        }

        Tool tool4 = new Tool(63){storageIndex = 6, name = "Sharp Shears", uid = "vanilla.tool.shears.solid", value = 20f, mass = 1.2f, description = string.Empty, model = AManager<AssetManager>.getInstance().modelShears[0], criticalChance = 0.06f, hand = EToolHand.RIGHT, damageAdd = 6, craftingRecipies = new[]{
            new CraftingRecipe{
                uid = "vanilla.tool.shears.solid.1",
                craftingTime = 14.0f,
                requiredCrafter = "Blacksmith",
                requiredWorkshops = new[]{"Forge", "Workbench"},
                requiredLevel = 10,
                requiredResources = new[]{new Pair<int, int>(53, 3)},
                amountCrafted = 1
            }
        }};

        foreach(CraftingRecipe recipe in tool4.craftingRecipies){
            recipe.resultingResource = tool4;
        }

        // breakable = true is what lets CheckForBreakage break this tool; Stone Hammer, Stone
        // Pick, Stone Hoe, Stone Axe and Fishing Rod also set it, and no other item in this method
        // does.
        Tool tool5 = new Tool(64){storageIndex = 6, name = "Stone Tongs", uid = "vanilla.tool.tongs.stone", value = 0.2f, mass = 3.0f, description = string.Empty, breakable = true, model = AManager<AssetManager>.getInstance().modelTongs[0], hand = EToolHand.RIGHT, damageType = EDamageType.CRUSHING, damageAdd = 3, craftingRecipies = new[]{
            new CraftingRecipe{
                uid = "vanilla.tool.tongs.stone",
                craftingTime = 6.0f,
                requiredCrafter = "Stone Mason",
                requiredLevel = 1,
                requiredResources = new[]{new Pair<int, int>(2, 3)},
                amountCrafted = 1
            }
        }};

        foreach(CraftingRecipe recipe in tool5.craftingRecipies){
            recipe.resultingResource = tool5;
        }

        Tool tool6 = new Tool(65){storageIndex = 6, name = "Solid Tongs", uid = "vanilla.tool.tongs.standard", value = 8f, mass = 2.0f, description = string.Empty, model = AManager<AssetManager>.getInstance().modelTongs[1], hand = EToolHand.RIGHT, damageType = EDamageType.CRUSHING, damageAdd = 4, craftingRecipies = new[]{
            new CraftingRecipe{
                uid = "vanilla.tool.tongs.standard.1",
                craftingTime = 10.0f,
                requiredCrafter = "Blacksmith",
                requiredWorkshops = new[]{"Forge", "Anvil"},
                requiredLevel = 6,
                requiredResources = new[]{new Pair<int, int>(52, 3), new Pair<int, int>(3, 1)},
                amountCrafted = 1
            }
        }};

        foreach(CraftingRecipe recipe in tool6.craftingRecipies){
            recipe.resultingResource = tool6;
        }

        Tool tool7 = new Tool(66){storageIndex = 6, name = "Strong Tongs", uid = "vanilla.tool.tongs.solid", value = 20f, mass = 1.2f, description = string.Empty, model = AManager<AssetManager>.getInstance().modelTongs[1], hand = EToolHand.RIGHT, damageType = EDamageType.CRUSHING, damageAdd = 5, craftingRecipies = new[]{
            new CraftingRecipe{
                uid = "vanilla.tool.tongs.solid.1",
                craftingTime = 14.0f,
                requiredCrafter = "Blacksmith",
                requiredWorkshops = new[]{"Forge", "Anvil"},
                requiredLevel = 10,
                requiredResources = new[]{new Pair<int, int>(53, 3), new Pair<int, int>(3, 1)},
                amountCrafted = 1
            }
        }};

        foreach(CraftingRecipe recipe in tool7.craftingRecipies){
            recipe.resultingResource = tool7;
        }

        Tool tool8 = new Tool(67){storageIndex = 6, name = "Stone Hammer", uid = "vanilla.tool.hammer.stone", value = 0.2f, mass = 3.0f, description = string.Empty, model = AManager<AssetManager>.getInstance().modelHammer[0], hand = EToolHand.RIGHT, damageType = EDamageType.CRUSHING, damageAdd = 5, breakable = true, craftingRecipies = new[]{
            new CraftingRecipe{
                uid = "vanilla.tool.hammer.stone.1",
                craftingTime = 6.0f,
                requiredCrafter = "Stone Mason",
                requiredLevel = 1,
                requiredResources = new[]{new Pair<int, int>(2, 3), new Pair<int, int>(3, 1)},
                amountCrafted = 1
            }
        }};

        foreach(CraftingRecipe recipe in tool8.craftingRecipies){
            recipe.resultingResource = tool8;
        }

        Tool tool9 = new Tool(68){storageIndex = 6, name = "Solid Hammer", uid = "vanilla.tool.hammer.standard", value = 8f, mass = 2.0f, description = string.Empty, model = AManager<AssetManager>.getInstance().modelHammer[1], hand = EToolHand.RIGHT, damageType = EDamageType.CRUSHING, damageAdd = 7, craftingRecipies = new[]{
            new CraftingRecipe{
                uid = "vanilla.tool.hammer.standard.1",
                craftingTime = 10.0f,
                requiredCrafter = "Blacksmith",
                requiredWorkshops = new[]{"Forge", "Anvil"},
                requiredLevel = 6,
                requiredResources = new[]{new Pair<int, int>(52, 3), new Pair<int, int>(3, 1)},
                amountCrafted = 1
            }
        }};

        foreach(CraftingRecipe recipe in tool9.craftingRecipies){
            recipe.resultingResource = tool9;
        }

        Tool tool10 = new Tool(69){storageIndex = 6, name = "Strong Hammer", uid = "vanilla.tool.hammer.solid", value = 20f, mass = 1.2f, description = string.Empty, model = AManager<AssetManager>.getInstance().modelHammer[1], hand = EToolHand.RIGHT, damageType = EDamageType.CRUSHING, damageAdd = 10, craftingRecipies = new[]{
            new CraftingRecipe{
                uid = "vanilla.tool.hammer.solid.1",
                craftingTime = 14.0f,
                requiredCrafter = "Blacksmith",
                requiredLevel = 10,
                requiredWorkshops = new[]{"Forge", "Anvil"},
                requiredResources = new[]{new Pair<int, int>(53, 3), new Pair<int, int>(3, 1)},
                amountCrafted = 1
            }
        }};

        foreach(CraftingRecipe recipe in tool10.craftingRecipies){
            recipe.resultingResource = tool10;
        }

        Tool tool11 = new Tool(70){storageIndex = 6, name = "Stone Pick", uid = "vanilla.tool.pick.stone", value = 0.2f, mass = 3.0f, description = string.Empty, model = AManager<AssetManager>.getInstance().modelPick[0], hand = EToolHand.RIGHT, damageType = EDamageType.SLASHING, damageAdd = 6, breakable = true, craftingRecipies = new[]{
            new CraftingRecipe{
                uid = "vanilla.tool.pick.stone.1",
                craftingTime = 6.0f,
                requiredCrafter = "Stone Mason",
                requiredLevel = 1,
                requiredResources = new[]{new Pair<int, int>(2, 4), new Pair<int, int>(3, 1)},
                amountCrafted = 1
            }
        }};

        foreach(CraftingRecipe recipe in tool11.craftingRecipies){
            recipe.resultingResource = tool11;
        }

        // Pick tiers step up their main input: Stone Pick uses Raw Stone (2), Solid Pick Standard
        // Ingot (52) and Sharp Pick Solid Ingot (53), with damageAdd 6, 9 and 15 and
        // criticalChance unset, 0.04 and 0.08.
        Tool tool12 = new Tool(71){storageIndex = 6, name = "Solid Pick", uid = "vanilla.tool.pick.standard", value = 10f, mass = 2.0f, description = string.Empty, model = AManager<AssetManager>.getInstance().modelPick[1], hand = EToolHand.RIGHT, damageType = EDamageType.SLASHING, damageAdd = 9, criticalChance = 0.04f, craftingRecipies = new[]{
            new CraftingRecipe{
                uid = "vanilla.tool.pick.standard.1",
                craftingTime = 10.0f,
                requiredCrafter = "Blacksmith",
                requiredWorkshops = new[]{"Forge", "Anvil"},
                requiredLevel = 6,
                requiredResources = new[]{new Pair<int, int>(52, 4), new Pair<int, int>(3, 1)},
                amountCrafted = 1
            }
        }};

        foreach(CraftingRecipe recipe in tool12.craftingRecipies){
            recipe.resultingResource = tool12;
        }

        Tool tool13 = new Tool(72){storageIndex = 6, name = "Sharp Pick", uid = "vanilla.tool.pick.solid", value = 25f, mass = 1.2f, description = string.Empty, model = AManager<AssetManager>.getInstance().modelPick[2], hand = EToolHand.RIGHT, damageType = EDamageType.SLASHING, damageAdd = 15, criticalChance = 0.08f, craftingRecipies = new[]{
            new CraftingRecipe{
                uid = "vanilla.tool.pick.solid.1",
                craftingTime = 14.0f,
                requiredCrafter = "Blacksmith",
                requiredWorkshops = new[]{"Forge", "Anvil"},
                requiredLevel = 10,
                requiredResources = new[]{new Pair<int, int>(53, 4), new Pair<int, int>(3, 1)},
                amountCrafted = 1
            }
        }};

        foreach(CraftingRecipe recipe in tool13.craftingRecipies){
            recipe.resultingResource = tool13;
        }

        Tool tool14 = new Tool(73){storageIndex = 6, name = "Stone Hoe", uid = "vanilla.tool.hoe.stone", value = 0.2f, mass = 3.0f, description = string.Empty, model = AManager<AssetManager>.getInstance().modelHoe[0], hand = EToolHand.RIGHT, damageType = EDamageType.SLASHING, damageAdd = 5, breakable = true, craftingRecipies = new[]{
            new CraftingRecipe{
                uid = "vanilla.tool.hoe.stone.1",
                craftingTime = 6.0f,
                requiredCrafter = "Stone Mason",
                requiredLevel = 1,
                requiredResources = new[]{new Pair<int, int>(2, 2), new Pair<int, int>(3, 1)},
                amountCrafted = 1
            }
        }};

        foreach(CraftingRecipe recipe in tool14.craftingRecipies){
            recipe.resultingResource = tool14;
        }

        Tool tool15 = new Tool(74){storageIndex = 6, name = "Solid Hoe", uid = "vanilla.tool.hoe.standard", value = 8f, mass = 2.0f, description = string.Empty, model = AManager<AssetManager>.getInstance().modelHoe[1], hand = EToolHand.RIGHT, damageType = EDamageType.SLASHING, damageAdd = 7, criticalChance = 0.04f, craftingRecipies = new[]{
            new CraftingRecipe{
                uid = "vanilla.tool.hoe.standard.1",
                craftingTime = 10.0f,
                requiredCrafter = "Blacksmith",
                requiredWorkshops = new[]{"Forge", "Anvil"},
                requiredLevel = 6,
                requiredResources = new[]{new Pair<int, int>(52, 2), new Pair<int, int>(3, 1)},
                amountCrafted = 1
            }
        }};

        foreach(CraftingRecipe recipe in tool15.craftingRecipies){
            recipe.resultingResource = tool15;
        }

        Tool tool16 = new Tool(75){storageIndex = 6, name = "Strong Hoe", uid = "vanilla.tool.hoe.solid", value = 14f, mass = 1.2f, description = string.Empty, model = AManager<AssetManager>.getInstance().modelHoe[1], hand = EToolHand.RIGHT, damageType = EDamageType.SLASHING, damageAdd = 10, criticalChance = 0.08f, craftingRecipies = new[]{
            new CraftingRecipe{
                uid = "vanilla.tool.hoe.solid.1",
                craftingTime = 14.0f,
                requiredCrafter = "Blacksmith",
                requiredWorkshops = new[]{"Forge", "Anvil"},
                requiredLevel = 10,
                requiredResources = new[]{new Pair<int, int>(53, 2), new Pair<int, int>(3, 1)},
                amountCrafted = 1
            }
        }};

        foreach(CraftingRecipe recipe in tool16.craftingRecipies){
            recipe.resultingResource = tool16;
        }

        Tool tool17 = new Tool(76){storageIndex = 6, name = "Stone Axe", uid = "vanilla.tool.axe.stone", value = 0.2f, mass = 3.0f, description = string.Empty, hand = EToolHand.RIGHT, model = AManager<AssetManager>.getInstance().modelAxe[0], damageType = EDamageType.SLASHING, damageAdd = 6, breakable = true, craftingRecipies = new[]{
            new CraftingRecipe{
                uid = "vanilla.tool.axe.stone.1",
                craftingTime = 6.0f,
                requiredCrafter = "Stone Mason",
                requiredLevel = 1,
                requiredResources = new[]{new Pair<int, int>(2, 2), new Pair<int, int>(3, 2)},
                amountCrafted = 1
            }
        }};

        foreach(CraftingRecipe recipe in tool17.craftingRecipies){
            recipe.resultingResource = tool17;
        }

        Tool tool18 = new Tool(77){storageIndex = 6, name = "Solid Axe", uid = "vanilla.tool.axe.standard", value = 8f, mass = 2.0f, description = string.Empty, hand = EToolHand.RIGHT, model = AManager<AssetManager>.getInstance().modelAxe[1], damageType = EDamageType.SLASHING, damageAdd = 9, criticalChance = 0.04f, craftingRecipies = new[]{
            new CraftingRecipe{
                uid = "vanilla.tool.axe.standard.1",
                craftingTime = 10.0f,
                requiredCrafter = "Blacksmith",
                requiredWorkshops = new[]{"Forge", "Anvil"},
                requiredLevel = 6,
                requiredResources = new[]{new Pair<int, int>(52, 2), new Pair<int, int>(3, 2)},
                amountCrafted = 1
            }
        }};

        foreach(CraftingRecipe recipe in tool18.craftingRecipies){
            recipe.resultingResource = tool18;
        }

        Tool tool19 = new Tool(78){storageIndex = 6, name = "Sharp Axe", uid = "vanilla.tool.axe.solid", value = 14f, mass = 1.2f, description = string.Empty, model = AManager<AssetManager>.getInstance().modelAxe[1], hand = EToolHand.RIGHT, damageType = EDamageType.SLASHING, damageAdd = 15, criticalChance = 0.08f, craftingRecipies = new[]{
            new CraftingRecipe{
                uid = "vanilla.tool.axe.solid.1",
                craftingTime = 14.0f,
                requiredCrafter = "Blacksmith",
                requiredWorkshops = new[]{"Forge", "Anvil"},
                requiredLevel = 10,
                requiredResources = new[]{new Pair<int, int>(53, 2), new Pair<int, int>(3, 2)},
                amountCrafted = 1
            }
        }};

        foreach(CraftingRecipe recipe in tool19.craftingRecipies){
            recipe.resultingResource = tool19;
        }

        // Fishing Rod is the one breakable tool made by a Carpenter; the other breakable tools are
        // Stone Mason work. It needs Twine (42) as well as Raw Wood.
        Tool tool20 = new Tool(79){storageIndex = 6, name = "Fishing Rod", uid = "vanilla.tool.fishingrod.standard", value = 0.3f, mass = 2.5f, description = string.Empty, model = AManager<AssetManager>.getInstance().modelFishRod[0], hand = EToolHand.RIGHT, damageType = EDamageType.CRUSHING, damageAdd = 5, breakable = true, craftingRecipies = new[]{
            new CraftingRecipe{
                uid = "vanilla.tool.fishingrod.standard.1",
                craftingTime = 10.0f,
                requiredCrafter = "Carpenter",
                requiredWorkshops = new[]{"Workbench"},
                requiredLevel = 3,
                requiredResources = new[]{new Pair<int, int>(3, 2), new Pair<int, int>(42, 2)},
                amountCrafted = 1
            }
        }};

        foreach(CraftingRecipe recipe in tool20.craftingRecipies){
            recipe.resultingResource = tool20;
        }

        Tool tool21 = new Tool(80){storageIndex = 6, name = "Strong Fishing Rod", uid = "vanilla.tool.fishingrod.solid", value = 6f, mass = 1.5f, description = string.Empty, model = AManager<AssetManager>.getInstance().modelFishRod[0], hand = EToolHand.RIGHT, damageType = EDamageType.CRUSHING, damageAdd = 8, criticalChance = 0.06f, craftingRecipies = new[]{
            new CraftingRecipe{
                uid = "vanilla.tool.fishingrod.solid.1",
                craftingTime = 16.0f,
                requiredCrafter = "Carpenter",
                requiredWorkshops = new[]{"Workbench"},
                requiredLevel = 11,
                requiredResources = new[]{new Pair<int, int>(40, 1), new Pair<int, int>(42, 3)},
                amountCrafted = 1
            }
        }};

        foreach(CraftingRecipe recipe in tool21.craftingRecipies){
            recipe.resultingResource = tool21;
        }

        Tool tool22 = new Tool(81){storageIndex = 6, name = "Stone Handsaw", uid = "vanilla.tool.handsaw.stone", mass = 3.2f, description = string.Empty, model = AManager<AssetManager>.getInstance().modelSaw[0], hand = EToolHand.RIGHT, damageType = EDamageType.SLASHING, damageAdd = 6, craftingRecipies = new[]{
            new CraftingRecipe{
                uid = "vanilla.tool.handsaw.stone.1",
                craftingTime = 1f,
                requiredCrafter = "Stone Mason",
                requiredLevel = 1,
                requiredResources = new[]{new Pair<int, int>(2, 3), new Pair<int, int>(3, 1)},
                amountCrafted = 1
            }
        }};

        foreach(CraftingRecipe recipe in tool22.craftingRecipies){
            recipe.resultingResource = tool22;
        }

        Tool tool23 = new Tool(82){storageIndex = 6, name = "Sharp Handsaw", uid = "vanilla.tool.handsaw.solid", mass = 1.2f, description = string.Empty, model = AManager<AssetManager>.getInstance().modelSaw[0], hand = EToolHand.RIGHT, damageType = EDamageType.SLASHING, damageAdd = 10, craftingRecipies = new[]{
            new CraftingRecipe{
                uid = "vanilla.tool.handsaw.solid.1",
                craftingTime = 1f,
                requiredCrafter = "Blacksmith",
                requiredWorkshops = new[]{"Forge", "Anvil"},
                requiredLevel = 9,
                requiredResources = new[]{new Pair<int, int>(53, 4), new Pair<int, int>(3, 1)},
                amountCrafted = 1
            }
        }};

        foreach(CraftingRecipe recipe in tool23.craftingRecipies){
            recipe.resultingResource = tool23;
        }

        // Torch, id 83, is also the sole member of requestTable slot 31. It is the one tool in
        // this method that sets no hand.
        Tool tool24 = new Tool(83){storageIndex = 6, name = "Torch", uid = "vanilla.tool.torch", value = 2f, mass = 0.7f, description = string.Empty, model = AManager<AssetManager>.getInstance().modelTorch[0], damageType = EDamageType.FIRE, damageAdd = 10, craftingRecipies = new[]{
            new CraftingRecipe{
                uid = "vanilla.tool.torch.1",
                craftingTime = 8.0f,
                requiredCrafter = "Carpenter",
                requiredLevel = 4,
                requiredResources = new[]{new Pair<int, int>(3, 1), new Pair<int, int>(12, 1), new Pair<int, int>(46, 1)},
                amountCrafted = 1
            }
        }};

        foreach(CraftingRecipe recipe in tool24.craftingRecipies){
            recipe.resultingResource = tool24;
        }

        Tool tool25 = new Tool(84){storageIndex = 6, name = "Herding Crook", uid = "vanilla.tool.crook", value = 2f, mass = 1.5f, description = string.Empty, model = AManager<AssetManager>.getInstance().modelCrook[0], hand = EToolHand.RIGHT, damageType = EDamageType.CRUSHING, damageAdd = 8, craftingRecipies = new[]{
            new CraftingRecipe{
                uid = "vanilla.tool.crook.1",
                craftingTime = 12.0f,
                requiredCrafter = "Carpenter",
                requiredWorkshops = new[]{"Workbench"},
                requiredLevel = 2,
                requiredResources = new[]{new Pair<int, int>(3, 3)},
                amountCrafted = 1
            }
        }};

        foreach(CraftingRecipe recipe in tool25.craftingRecipies){
            recipe.resultingResource = tool25;
        }

        Tool tool26 = new Tool(85){storageIndex = 6, name = "Solid Handsaw", uid = "vanilla.tool.handsaw.standard", mass = 2.5f, description = string.Empty, hand = EToolHand.RIGHT, model = AManager<AssetManager>.getInstance().modelAxe[1], damageType = EDamageType.SLASHING, damageAdd = 8, craftingRecipies = new[]{
            new CraftingRecipe{
                uid = "vanilla.tool.handsaw.standard.1",
                craftingTime = 1f,
                requiredCrafter = "Blacksmith",
                requiredWorkshops = new[]{"Forge", "Anvil"},
                requiredLevel = 5,
                requiredResources = new[]{new Pair<int, int>(52, 3), new Pair<int, int>(3, 1)},
                amountCrafted = 1
            }
        }};

        foreach(CraftingRecipe recipe in tool26.craftingRecipies){
            recipe.resultingResource = tool26;
        }

        //Define weapons
        Weapon weapon1 = new Weapon(90){storageIndex = 7, name = "Shortsword", uid = "vanilla.weapon.shortsword", value = 5f, mass = 1.8f, description = string.Empty, model = AManager<AssetManager>.getInstance().modelSword[0], hand = EToolHand.RIGHT, damageType = EDamageType.SLASHING, damageAdd = 15, criticalChance = 0.02f, range = 0.39f, weaponType = EWeaponType.SWORD, craftingRecipies = new[]{
            new CraftingRecipe{
                // Weapons, ids 90-110, go to storage type 7. Swords and the Club use range 0.39,
                // polearms 0.79 and bows 3 to 6; arrows and bolts set no range or model.
                uid = "vanilla.weapon.shortsword.1",
                craftingTime = 20.0f,
                requiredCrafter = "Blacksmith",
                requiredWorkshops = new[]{"Forge", "Anvil"},
                requiredLevel = 5,
                requiredResources = new[]{new Pair<int, int>(52, 2), new Pair<int, int>(3, 1)},
                amountCrafted = 1
            }
        }};

        foreach(CraftingRecipe recipe in weapon1.craftingRecipies){
            recipe.resultingResource = weapon1;
        }

        Weapon weapon2 = new Weapon(91){storageIndex = 7, name = "Gladius", uid = "vanilla.weapon.gladius", value = 10f, mass = 2.0f, description = string.Empty, model = AManager<AssetManager>.getInstance().modelSword[0], hand = EToolHand.RIGHT, damageType = EDamageType.SLASHING, damageAdd = 18, criticalChance = 0.05f, range = 0.39f, weaponType = EWeaponType.SWORD, craftingRecipies = new[]{
            new CraftingRecipe{
                uid = "vanilla.weapon.gladius.1",
                craftingTime = 30.0f,
                requiredCrafter = "Blacksmith",
                requiredWorkshops = new[]{"Forge", "Anvil"},
                requiredLevel = 8,
                requiredResources = new[]{new Pair<int, int>(52, 2), new Pair<int, int>(3, 1), new Pair<int, int>(47, 1)},
                amountCrafted = 1
            }
        }};

        foreach(CraftingRecipe recipe in weapon2.craftingRecipies){
            recipe.resultingResource = weapon2;
        }

        Weapon weapon3 = new Weapon(92){storageIndex = 7, name = "Spatha", uid = "vanilla.weapon.spatha", value = 31f, mass = 2.3f, description = string.Empty, model = AManager<AssetManager>.getInstance().modelSword[0], hand = EToolHand.RIGHT, damageType = EDamageType.SLASHING, damageAdd = 20, criticalChance = 0.10f, range = 0.39f, weaponType = EWeaponType.SWORD, craftingRecipies = new[]{
            new CraftingRecipe{
                uid = "vanilla.weapon.spatha.1",
                craftingTime = 40.0f,
                requiredCrafter = "Blacksmith",
                requiredWorkshops = new[]{"Forge", "Anvil"},
                requiredLevel = 12,
                requiredResources = new[]{new Pair<int, int>(53, 4), new Pair<int, int>(47, 1)},
                amountCrafted = 1
            }
        }};

        foreach(CraftingRecipe recipe in weapon3.craftingRecipies){
            recipe.resultingResource = weapon3;
        }

        Weapon weapon4 = new Weapon(93){storageIndex = 7, name = "Broadsword", uid = "vanilla.weapon.broadsword", value = 60f, mass = 2.5f, description = string.Empty, model = AManager<AssetManager>.getInstance().modelSword[0], hand = EToolHand.RIGHT, damageType = EDamageType.SLASHING, damageAdd = 30, criticalChance = 0.10f, range = 0.39f, weaponType = EWeaponType.SWORD, craftingRecipies = new[]{
            new CraftingRecipe{
                uid = "vanilla.weapon.broadsword.1",
                craftingTime = 50.0f,
                requiredCrafter = "Blacksmith",
                requiredWorkshops = new[]{"Forge", "Anvil"},
                requiredLevel = 16,
                requiredResources = new[]{new Pair<int, int>(54, 5), new Pair<int, int>(47, 1)},
                amountCrafted = 1
            }
        }};

        foreach(CraftingRecipe recipe in weapon4.craftingRecipies){
            recipe.resultingResource = weapon4;
        }

        // Bows set no hand or damageType and differ in range and criticalChance. The two
        // longest-ranged bows, Compound Bow (4.5) and Longbow (6), also need Leather (47).
        Weapon weapon5 = new Weapon(94){storageIndex = 7, name = "Shortbow", uid = "vanilla.weapon.shortbow", value = 5f, mass = 1.5f, description = string.Empty, model = AManager<AssetManager>.getInstance().modelBow[0], criticalChance = 0.05f, range = 3f, weaponType = EWeaponType.BOW, craftingRecipies = new[]{
            new CraftingRecipe{
                uid = "vanilla.weapon.shortbow.1",
                craftingTime = 20.0f,
                requiredCrafter = "Carpenter",
                requiredWorkshops = new[]{"Workbench"},
                requiredLevel = 5,
                requiredResources = new[]{new Pair<int, int>(3, 2), new Pair<int, int>(42, 1)},
                amountCrafted = 1
            }
        }};

        foreach(CraftingRecipe recipe in weapon5.craftingRecipies){
            recipe.resultingResource = weapon5;
        }

        Weapon weapon6 = new Weapon(95){storageIndex = 7, name = "Self Bow", uid = "vanilla.weapon.selfbow", value = 8f, mass = 2f, description = string.Empty, model = AManager<AssetManager>.getInstance().modelBow[1], criticalChance = 0.10f, range = 4f, weaponType = EWeaponType.BOW, craftingRecipies = new[]{
            new CraftingRecipe{
                uid = "vanilla.weapon.selfbow.1",
                craftingTime = 30.0f,
                requiredCrafter = "Carpenter",
                requiredWorkshops = new[]{"Workbench"},
                requiredLevel = 9,
                requiredResources = new[]{new Pair<int, int>(40, 1), new Pair<int, int>(42, 1)},
                amountCrafted = 1
            }
        }};

        foreach(CraftingRecipe recipe in weapon6.craftingRecipies){
            recipe.resultingResource = weapon6;
        }

        Weapon weapon7 = new Weapon(96){storageIndex = 7, name = "Compound Bow", uid = "vanilla.weapon.compoundbow", value = 15f, mass = 2.5f, description = string.Empty, model = AManager<AssetManager>.getInstance().modelBow[1], criticalChance = 0.15f, range = 4.5f, weaponType = EWeaponType.BOW, craftingRecipies = new[]{
            new CraftingRecipe{
                uid = "vanilla.weapon.compoundbow.1",
                craftingTime = 40.0f,
                requiredCrafter = "Carpenter",
                requiredWorkshops = new[]{"Workbench"},
                requiredLevel = 12,
                requiredResources = new[]{new Pair<int, int>(40, 2), new Pair<int, int>(42, 1), new Pair<int, int>(47, 1)},
                amountCrafted = 1
            }
        }};

        foreach(CraftingRecipe recipe in weapon7.craftingRecipies){
            recipe.resultingResource = weapon7;
        }

        Weapon weapon8 = new Weapon(97){storageIndex = 7, name = "Longbow", uid = "vanilla.weapon.longbow", value = 25f, mass = 2.8f, description = string.Empty, model = AManager<AssetManager>.getInstance().modelBow[2], criticalChance = 0.25f, range = 6f, weaponType = EWeaponType.BOW, craftingRecipies = new[]{
            new CraftingRecipe{
                uid = "vanilla.weapon.longbow.1",
                craftingTime = 50.0f,
                requiredCrafter = "Carpenter",
                requiredWorkshops = new[]{"Workbench"},
                requiredLevel = 17,
                requiredResources = new[]{new Pair<int, int>(41, 2), new Pair<int, int>(42, 2), new Pair<int, int>(47, 1)},
                amountCrafted = 1
            }
        }};

        foreach(CraftingRecipe recipe in weapon8.craftingRecipies){
            recipe.resultingResource = weapon8;
        }

        // Crossbow is typed BOW, is made by an Engineer and needs Rope (43) along with Strong
        // Timber and a Solid Ingot.
        Weapon weapon9 = new Weapon(98){storageIndex = 7, name = "Crossbow", uid = "vanilla.weapon.crossbow", value = 20f, mass = 3.5f, description = string.Empty, model = AManager<AssetManager>.getInstance().modelCrossbow[0], criticalChance = 0.30f, range = 4f, weaponType = EWeaponType.BOW, craftingRecipies = new[]{
            new CraftingRecipe{
                uid = "vanilla.weapon.crossbow.1",
                craftingTime = 70.0f,
                requiredCrafter = "Engineer",
                requiredWorkshops = new[]{"Workbench", "Anvil"},
                requiredLevel = 12,
                requiredResources = new[]{new Pair<int, int>(41, 2), new Pair<int, int>(53, 1), new Pair<int, int>(43, 1)},
                amountCrafted = 1
            }
        }};

        foreach(CraftingRecipe recipe in weapon9.craftingRecipies){
            recipe.resultingResource = weapon9;
        }

        // Arrows, ids 99-102, are typed ARROW and made four at a time; each recipe uses Raw Wood
        // (3) and Feathers (7) plus one further input that differs per kind.
        Weapon arrow1 = new Weapon(99){storageIndex = 7, name = "Stone Arrow", uid = "vanilla.weapon.arrow.stone", value = 0.2f, mass = 0.1f, description = string.Empty, hand = EToolHand.RIGHT, damageAdd = 10, weaponType = EWeaponType.ARROW, craftingRecipies = new[]{
            new CraftingRecipe{
                uid = "vanilla.weapon.arrow.stone.1",
                craftingTime = 8.0f,
                requiredCrafter = "Carpenter",
                requiredLevel = 1,
                requiredResources = new[]{new Pair<int, int>(3, 1), new Pair<int, int>(2, 1), new Pair<int, int>(7, 1)},
                amountCrafted = 4
            }
        }};

        foreach(CraftingRecipe recipe in arrow1.craftingRecipies){
            recipe.resultingResource = arrow1;
        }

        Weapon arrow2 = new Weapon(100){storageIndex = 7, name = "Bodkin Arrow", uid = "vanilla.weapon.arrow.standard", value = 0.4f, mass = 0.1f, description = string.Empty, hand = EToolHand.RIGHT, damageAdd = 14, weaponType = EWeaponType.ARROW, craftingRecipies = new[]{
            new CraftingRecipe{
                uid = "vanilla.weapon.arrow.standard.1",
                craftingTime = 16.0f,
                requiredCrafter = "Carpenter",
                requiredWorkshops = new[]{"Workbench"},
                requiredLevel = 5,
                requiredResources = new[]{new Pair<int, int>(3, 1), new Pair<int, int>(52, 1), new Pair<int, int>(7, 1)},
                amountCrafted = 4
            }
        }};

        foreach(CraftingRecipe recipe in arrow2.craftingRecipies){
            recipe.resultingResource = arrow2;
        }

        Weapon arrow3 = new Weapon(101){storageIndex = 7, name = "Broadhead Arrow", uid = "vanilla.weapon.arrow.solid", value = 0.7f, mass = 0.1f, description = string.Empty, hand = EToolHand.RIGHT, damageAdd = 20, weaponType = EWeaponType.ARROW, craftingRecipies = new[]{
            new CraftingRecipe{
                uid = "vanilla.weapon.arrow.solid.1",
                craftingTime = 24.0f,
                requiredCrafter = "Carpenter",
                requiredWorkshops = new[]{"Workbench"},
                requiredLevel = 10,
                requiredResources = new[]{new Pair<int, int>(3, 1), new Pair<int, int>(53, 1), new Pair<int, int>(7, 1)},
                amountCrafted = 4
            }
        }};

        foreach(CraftingRecipe recipe in arrow3.craftingRecipies){
            recipe.resultingResource = arrow3;
        }

        Weapon arrow4 = new Weapon(102){storageIndex = 7, name = "Fire Arrow", uid = "vanilla.weapon.arrow.fire", value = 0.7f, mass = 0.2f, description = string.Empty, hand = EToolHand.RIGHT, damageType = EDamageType.FIRE, damageAdd = 24, weaponType = EWeaponType.ARROW, craftingRecipies = new[]{
            new CraftingRecipe{
                uid = "vanilla.weapon.arrow.fire.1",
                craftingTime = 24.0f,
                requiredCrafter = "Carpenter",
                requiredWorkshops = new[]{"Workbench"},
                requiredLevel = 8,
                requiredResources = new[]{new Pair<int, int>(3, 1), new Pair<int, int>(46, 2), new Pair<int, int>(7, 1)},
                amountCrafted = 4
            }
        }};

        foreach(CraftingRecipe recipe in arrow4.craftingRecipies){
            recipe.resultingResource = arrow4;
        }

        // Crossbow Bolts and the Ballista Bolt below are also typed ARROW; the Ballista Bolt has
        // damageAdd 200 and is made one at a time.
        Weapon bolt1 = new Weapon(103){storageIndex = 7, name = "Crossbow Bolts", uid = "vanilla.weapon.bolt.solid", value = 1f, mass = 0.2f, description = string.Empty, hand = EToolHand.RIGHT, damageAdd = 32, weaponType = EWeaponType.ARROW, craftingRecipies = new[]{
            new CraftingRecipe{
                uid = "vanilla.weapon.bolt.solid.1",
                craftingTime = 30.0f,
                requiredCrafter = "Engineer",
                requiredWorkshops = new[]{"Forge", "Workbench"},
                requiredLevel = 10,
                requiredResources = new[]{new Pair<int, int>(3, 1), new Pair<int, int>(53, 2)},
                amountCrafted = 4
            }
        }};

        foreach(CraftingRecipe recipe in bolt1.craftingRecipies){
            recipe.resultingResource = bolt1;
        }

        Weapon bolt2 = new Weapon(104){storageIndex = 7, name = "Ballista Bolt", uid = "vanilla.weapon.ballistabolt.strong", value = 25f, mass = 5f, description = string.Empty, hand = EToolHand.RIGHT, damageAdd = 200, weaponType = EWeaponType.ARROW, craftingRecipies = new[]{
            new CraftingRecipe{
                uid = "vanilla.weapon.ballistabolt.strong.1",
                craftingTime = 40.0f,
                requiredCrafter = "Carpenter",
                requiredWorkshops = new[]{"Workbench"},
                requiredLevel = 14,
                requiredResources = new[]{new Pair<int, int>(41, 1), new Pair<int, int>(54, 2)},
                amountCrafted = 1
            }
        }};

        foreach(CraftingRecipe recipe in bolt2.craftingRecipies){
            recipe.resultingResource = bolt2;
        }

        // Polearms, ids 105-108, share range 0.79 and move from Standard Ingot (52) through Solid
        // Ingot (53) to Strong Ingot (54) as their required level rises from 5 to 18.
        Weapon polearm1 = new Weapon(105){storageIndex = 7, name = "Spear", uid = "vanilla.weapon.spear", value = 8f, mass = 3f, description = string.Empty, model = AManager<AssetManager>.getInstance().modelPolearm[0], hand = EToolHand.RIGHT, damageAdd = 10, criticalChance = 0.06f, range = 0.79f, weaponType = EWeaponType.POLEARM, craftingRecipies = new[]{
            new CraftingRecipe{
                uid = "vanilla.weapon.spear.1",
                craftingTime = 20.0f,
                requiredCrafter = "Blacksmith",
                requiredWorkshops = new[]{"Forge", "Anvil"},
                requiredLevel = 5,
                requiredResources = new[]{new Pair<int, int>(52, 1), new Pair<int, int>(3, 2)},
                amountCrafted = 1
            }
        }};

        foreach(CraftingRecipe recipe in polearm1.craftingRecipies){
            recipe.resultingResource = polearm1;
        }

        Weapon polearm2 = new Weapon(106){storageIndex = 7, name = "Voulge", uid = "vanilla.weapon.voulge", value = 15f, mass = 3.5f, description = string.Empty, hand = EToolHand.RIGHT, model = AManager<AssetManager>.getInstance().modelPolearm[1], damageAdd = 12, criticalChance = 0.10f, range = 0.79f, weaponType = EWeaponType.POLEARM, craftingRecipies = new[]{
            new CraftingRecipe{
                uid = "vanilla.weapon.voulge.1",
                craftingTime = 30.0f,
                requiredCrafter = "Blacksmith",
                requiredWorkshops = new[]{"Forge", "Anvil"},
                requiredLevel = 10,
                requiredResources = new[]{new Pair<int, int>(52, 2), new Pair<int, int>(3, 2)},
                amountCrafted = 1
            }
        }};

        foreach(CraftingRecipe recipe in polearm2.craftingRecipies){
            recipe.resultingResource = polearm2;
        }

        Weapon polearm3 = new Weapon(107){storageIndex = 7, name = "Glaive", uid = "vanilla.weapon.glaive", value = 20f, mass = 4f, description = string.Empty, hand = EToolHand.RIGHT, model = AManager<AssetManager>.getInstance().modelPolearm[2], damageAdd = 15, criticalChance = 0.16f, range = 0.79f, weaponType = EWeaponType.POLEARM, craftingRecipies = new[]{
            new CraftingRecipe{
                uid = "vanilla.weapon.glaive.1",
                craftingTime = 40.0f,
                requiredCrafter = "Blacksmith",
                requiredWorkshops = new[]{"Forge", "Anvil"},
                requiredLevel = 13,
                requiredResources = new[]{new Pair<int, int>(53, 2), new Pair<int, int>(40, 1)},
                amountCrafted = 1
            }
        }};

        foreach(CraftingRecipe recipe in polearm3.craftingRecipies){
            recipe.resultingResource = polearm3;
        }

        Weapon polearm4 = new Weapon(108){storageIndex = 7, name = "Halberd", uid = "vanilla.weapon.halberd", value = 40f, mass = 4f, description = string.Empty, model = AManager<AssetManager>.getInstance().modelPolearm[3], hand = EToolHand.RIGHT, damageAdd = 22, criticalChance = 0.20f, range = 0.79f, weaponType = EWeaponType.POLEARM, craftingRecipies = new[]{
            new CraftingRecipe{
                uid = "vanilla.weapon.halberd.1",
                craftingTime = 50.0f,
                requiredCrafter = "Blacksmith",
                requiredWorkshops = new[]{"Forge", "Anvil"},
                requiredLevel = 18,
                requiredResources = new[]{new Pair<int, int>(54, 3), new Pair<int, int>(40, 2)},
                amountCrafted = 1
            }
        }};

        foreach(CraftingRecipe recipe in polearm4.craftingRecipies){
            recipe.resultingResource = polearm4;
        }

        //Define blunt tools
        Weapon blunt1 = new Weapon(109){storageIndex = 7, name = "Club", uid = "vanilla.weapon.club", value = 2f, mass = 4f, description = string.Empty, model = AManager<AssetManager>.getInstance().modelSword[4], hand = EToolHand.RIGHT, damageType = EDamageType.CRUSHING, damageAdd = 8, range = 0.39f, weaponType = EWeaponType.SWORD, craftingRecipies = new[]{
            new CraftingRecipe{
                // Club, id 109, is typed SWORD with crushing damage and is the sole member of
                // requestTable slot 9.
                uid = "vanilla.weapon.club.1",
                craftingTime = 15.0f,
                requiredCrafter = "Carpenter",
                requiredLevel = 1,
                requiredResources = new[]{new Pair<int, int>(3, 2)},
                amountCrafted = 1
            }
        }};

        foreach(CraftingRecipe recipe in blunt1.craftingRecipies){
            recipe.resultingResource = blunt1;
        }

        // Ball O' Fire, id 110, sets no craftingRecipies, value or mass, so no back-link loop
        // follows it.
        Weapon blunt2 = new Weapon(110){storageIndex = 7, name = "Ball O' Fire", uid = "vanilla.weapon.fireball", description = string.Empty, hand = EToolHand.RIGHT, damageType = EDamageType.FIRE, damageAdd = 80, weaponType = EWeaponType.ARROW};

        //Define armor
        Armor chest1 = new Armor(120){storageIndex = 8, name = "Tunic", uid = "vanilla.armor.chest.tunic", value = 5f, mass = 1.0f, description = string.Empty, damageReduction = 0.04f, armorType = EArmorType.CHEST, craftingRecipies = new[]{
            new CraftingRecipe{
                // Armor, ids 120-140, goes to storage type 8. Chest pieces 120-125 and helmets
                // 126-131 rise in damageReduction from 0.04 to 0.28; heavy = true is set on chest
                // pieces 123-125, helmets 129-131 and boots 134-136.
                uid = "vanilla.armor.chest.tunic.1",
                craftingTime = 20.0f,
                requiredCrafter = "Tailor",
                requiredWorkshops = new[]{"Loom"},
                requiredLevel = 5,
                requiredResources = new[]{new Pair<int, int>(46, 4)},
                amountCrafted = 1
            }
        }};

        foreach(CraftingRecipe recipe in chest1.craftingRecipies){
            recipe.resultingResource = chest1;
        }

        Armor chest2 = new Armor(121){storageIndex = 8, name = "Gambeson", uid = "vanilla.armor.chest.gambeson", value = 10f, mass = 1.2f, description = string.Empty, damageReduction = 0.08f, armorType = EArmorType.CHEST, craftingRecipies = new[]{
            new CraftingRecipe{
                uid = "vanilla.armor.chest.gambeson.1",
                craftingTime = 40.0f,
                requiredCrafter = "Tailor",
                requiredWorkshops = new[]{"Loom"},
                requiredLevel = 9,
                requiredResources = new[]{new Pair<int, int>(46, 5)},
                amountCrafted = 1
            }
        }};

        foreach(CraftingRecipe recipe in chest2.craftingRecipies){
            recipe.resultingResource = chest2;
        }

        Armor chest3 = new Armor(122){storageIndex = 8, name = "Brigandine", uid = "vanilla.armor.chest.brigandine", value = 15f, mass = 1.5f, description = string.Empty, damageReduction = 0.12f, armorType = EArmorType.CHEST, craftingRecipies = new[]{
            new CraftingRecipe{
                uid = "vanilla.armor.chest.brigandine.1",
                craftingTime = 60.0f,
                requiredCrafter = "Tailor",
                requiredWorkshops = new[]{"Loom"},
                requiredLevel = 14,
                requiredResources = new[]{new Pair<int, int>(46, 3), new Pair<int, int>(47, 2), new Pair<int, int>(52, 1)},
                amountCrafted = 1
            }
        }};

        foreach(CraftingRecipe recipe in chest3.craftingRecipies){
            recipe.resultingResource = chest3;
        }

        // From Hauberk on, chest pieces are Blacksmith work at Forge and Anvil; the three lighter
        // ones above are Tailor work at the Loom.
        Armor chest4 = new Armor(123){storageIndex = 8, name = "Hauberk", uid = "vanilla.armor.chest.hauberk", value = 25f, mass = 2.5f, description = string.Empty, damageReduction = 0.16f, armorType = EArmorType.CHEST, heavy = true, craftingRecipies = new[]{
            new CraftingRecipe{
                uid = "vanilla.armor.chest.hauberk.1",
                craftingTime = 40.0f,
                requiredCrafter = "Blacksmith",
                requiredWorkshops = new[]{"Forge", "Anvil"},
                requiredLevel = 6,
                requiredResources = new[]{new Pair<int, int>(53, 3), new Pair<int, int>(47, 2)},
                amountCrafted = 1
            }
        }};

        foreach(CraftingRecipe recipe in chest4.craftingRecipies){
            recipe.resultingResource = chest4;
        }

        Armor chest5 = new Armor(124){storageIndex = 8, name = "Breastplate", uid = "vanilla.armor.chest.breastplate", value = 50f, mass = 2.7f, description = string.Empty, damageReduction = 0.22f, armorType = EArmorType.CHEST, heavy = true, craftingRecipies = new[]{
            new CraftingRecipe{
                uid = "vanilla.armor.chest.breastplate.1",
                craftingTime = 60.0f,
                requiredCrafter = "Blacksmith",
                requiredWorkshops = new[]{"Forge", "Anvil"},
                requiredLevel = 13,
                requiredResources = new[]{new Pair<int, int>(54, 4), new Pair<int, int>(47, 2)},
                amountCrafted = 1
            }
        }};

        foreach(CraftingRecipe recipe in chest5.craftingRecipies){
            recipe.resultingResource = chest5;
        }

        Armor chest6 = new Armor(125){storageIndex = 8, name = "Cuirass", uid = "vanilla.armor.chest.cuirass", value = 90f, mass = 3f, description = string.Empty, damageReduction = 0.28f, armorType = EArmorType.CHEST, heavy = true, craftingRecipies = new[]{
            new CraftingRecipe{
                uid = "vanilla.armor.chest.cuirass.1",
                craftingTime = 80.0f,
                requiredCrafter = "Blacksmith",
                requiredWorkshops = new[]{"Forge", "Anvil"},
                requiredLevel = 20,
                requiredResources = new[]{new Pair<int, int>(54, 7), new Pair<int, int>(47, 3)},
                amountCrafted = 1
            }
        }};

        foreach(CraftingRecipe recipe in chest6.craftingRecipies){
            recipe.resultingResource = chest6;
        }

        // Arming Cap is the only helmet a Tailor makes; the other helmets need a Blacksmith.
        Armor helm1 = new Armor(126){storageIndex = 8, name = "Arming Cap", uid = "vanilla.armor.helm.armingcap", value = 5f, mass = 0.7f, description = string.Empty, damageReduction = 0.04f, armorType = EArmorType.HELMET, craftingRecipies = new[]{
            new CraftingRecipe{
                uid = "vanilla.armor.helm.armingcap.1",
                craftingTime = 20.0f,
                requiredCrafter = "Tailor",
                requiredWorkshops = new[]{"Loom"},
                requiredLevel = 4,
                requiredResources = new[]{new Pair<int, int>(46, 2)},
                amountCrafted = 1
            }
        }};

        foreach(CraftingRecipe recipe in helm1.craftingRecipies){
            recipe.resultingResource = helm1;
        }

        Armor helm2 = new Armor(127){storageIndex = 8, name = "Chainmail Coif", uid = "vanilla.armor.helm.chainmailcoif", value = 10f, mass = 0.8f, description = string.Empty, damageReduction = 0.08f, armorType = EArmorType.HELMET, craftingRecipies = new[]{
            new CraftingRecipe{
                uid = "vanilla.armor.helm.chainmailcoif.1",
                craftingTime = 40.0f,
                requiredCrafter = "Blacksmith",
                requiredWorkshops = new[]{"Forge", "Anvil"},
                requiredLevel = 7,
                requiredResources = new[]{new Pair<int, int>(53, 2), new Pair<int, int>(46, 2)},
                amountCrafted = 1
            }
        }};

        foreach(CraftingRecipe recipe in helm2.craftingRecipies){
            recipe.resultingResource = helm2;
        }

        Armor helm3 = new Armor(128){storageIndex = 8, name = "Spangenhelm", uid = "vanilla.armor.helm.spangenhelm", value = 54f, mass = 1.0f, description = string.Empty, damageReduction = 0.12f, armorType = EArmorType.HELMET, craftingRecipies = new[]{
            new CraftingRecipe{
                uid = "vanilla.armor.helm.spangenhelm.1",
                craftingTime = 60.0f,
                requiredCrafter = "Blacksmith",
                requiredWorkshops = new[]{"Forge", "Anvil"},
                requiredLevel = 9,
                requiredResources = new[]{new Pair<int, int>(54, 4), new Pair<int, int>(46, 2)},
                amountCrafted = 1
            }
        }};

        foreach(CraftingRecipe recipe in helm3.craftingRecipies){
            recipe.resultingResource = helm3;
        }

        Armor helm4 = new Armor(129){storageIndex = 8, name = "Barbute Helm", uid = "vanilla.armor.helm.barbute", value = 40f, mass = 1.7f, description = string.Empty, damageReduction = 0.16f, armorType = EArmorType.HELMET, heavy = true, craftingRecipies = new[]{
            new CraftingRecipe{
                uid = "vanilla.armor.helm.barbute.1",
                craftingTime = 40.0f,
                requiredCrafter = "Blacksmith",
                requiredWorkshops = new[]{"Forge", "Anvil"},
                requiredLevel = 7,
                requiredResources = new[]{new Pair<int, int>(53, 2), new Pair<int, int>(47, 1)},
                amountCrafted = 1
            }
        }};

        foreach(CraftingRecipe recipe in helm4.craftingRecipies){
            recipe.resultingResource = helm4;
        }

        Armor helm5 = new Armor(130){storageIndex = 8, name = "Great Helm", uid = "vanilla.armor.helm.great", value = 58f, mass = 1.9f, description = string.Empty, damageReduction = 0.22f, armorType = EArmorType.HELMET, heavy = true, craftingRecipies = new[]{
            new CraftingRecipe{
                uid = "vanilla.armor.helm.great.1",
                craftingTime = 60.0f,
                requiredCrafter = "Blacksmith",
                requiredWorkshops = new[]{"Forge", "Anvil"},
                requiredLevel = 14,
                requiredResources = new[]{new Pair<int, int>(54, 4), new Pair<int, int>(46, 2), new Pair<int, int>(47, 1)},
                amountCrafted = 1
            }
        }};

        foreach(CraftingRecipe recipe in helm5.craftingRecipies){
            recipe.resultingResource = helm5;
        }

        Armor helm6 = new Armor(131){storageIndex = 8, name = "Armet", uid = "vanilla.armor.helm.armet", value = 64f, mass = 2.1f, description = string.Empty, damageReduction = 0.28f, armorType = EArmorType.HELMET, heavy = true, craftingRecipies = new[]{
            new CraftingRecipe{
                uid = "vanilla.armor.helm.armet.1",
                craftingTime = 80.0f,
                requiredCrafter = "Blacksmith",
                requiredWorkshops = new[]{"Forge", "Anvil"},
                requiredLevel = 20,
                requiredResources = new[]{new Pair<int, int>(54, 5), new Pair<int, int>(46, 2), new Pair<int, int>(47, 1)},
                amountCrafted = 1
            }
        }};

        foreach(CraftingRecipe recipe in helm6.craftingRecipies){
            recipe.resultingResource = helm6;
        }

        // Pattens and Leather Boots set speedMod (1.05 and 1.08) and no damageReduction; the heavy
        // boots 134-136 set damageReduction and no speedMod.
        Armor boot1 = new Armor(132){storageIndex = 8, name = "Pattens", uid = "vanilla.armor.boot.pattens", value = 8f, mass = 0.5f, description = string.Empty, speedMod = 1.05f, armorType = EArmorType.BOOTS, craftingRecipies = new[]{
            new CraftingRecipe{
                uid = "vanilla.armor.boot.pattens.1",
                craftingTime = 20.0f,
                requiredCrafter = "Carpenter",
                requiredWorkshops = new[]{"Workbench"},
                requiredLevel = 3,
                requiredResources = new[]{new Pair<int, int>(3, 2), new Pair<int, int>(46, 2)},
                amountCrafted = 1
            }
        }};

        foreach(CraftingRecipe recipe in boot1.craftingRecipies){
            recipe.resultingResource = boot1;
        }

        Armor boot2 = new Armor(133){storageIndex = 8, name = "Leather Boots", uid = "vanilla.armor.boot.leather", value = 18f, mass = 0.7f, description = string.Empty, speedMod = 1.08f, armorType = EArmorType.BOOTS, craftingRecipies = new[]{
            new CraftingRecipe{
                uid = "vanilla.armor.boot.leather.1",
                craftingTime = 50.0f,
                requiredCrafter = "Tailor",
                requiredWorkshops = new[]{"Loom"},
                requiredLevel = 7,
                requiredResources = new[]{new Pair<int, int>(47, 4)},
                amountCrafted = 1
            }
        }};

        foreach(CraftingRecipe recipe in boot2.craftingRecipies){
            recipe.resultingResource = boot2;
        }

        Armor boot3 = new Armor(134){storageIndex = 8, name = "Sabatons", uid = "vanilla.armor.boot.sabatons", value = 35f, mass = 1.7f, description = string.Empty, damageReduction = 0.08f, armorType = EArmorType.BOOTS, heavy = true, craftingRecipies = new[]{
            new CraftingRecipe{
                uid = "vanilla.armor.boot.sabatons.1",
                craftingTime = 40.0f,
                requiredCrafter = "Blacksmith",
                requiredWorkshops = new[]{"Forge", "Anvil"},
                requiredLevel = 8,
                requiredResources = new[]{new Pair<int, int>(47, 3), new Pair<int, int>(53, 4)},
                amountCrafted = 1
            }
        }};

        foreach(CraftingRecipe recipe in boot3.craftingRecipies){
            recipe.resultingResource = boot3;
        }

        Armor boot4 = new Armor(135){storageIndex = 8, name = "Cuisses", uid = "vanilla.armor.boot.cuisses", value = 51f, mass = 1.8f, description = string.Empty, damageReduction = 0.12f, armorType = EArmorType.BOOTS, heavy = true, craftingRecipies = new[]{
            new CraftingRecipe{
                uid = "vanilla.armor.boot.cuisses.1",
                craftingTime = 60.0f,
                requiredCrafter = "Blacksmith",
                requiredWorkshops = new[]{"Forge", "Anvil"},
                requiredLevel = 13,
                requiredResources = new[]{new Pair<int, int>(47, 3), new Pair<int, int>(54, 4)},
                amountCrafted = 1
            }
        }};

        foreach(CraftingRecipe recipe in boot4.craftingRecipies){
            recipe.resultingResource = boot4;
        }

        Armor boot5 = new Armor(136){storageIndex = 8, name = "Greaves", uid = "vanilla.armor.boot.greaves", value = 77f, mass = 1.8f, description = string.Empty, damageReduction = 0.16f, armorType = EArmorType.BOOTS, heavy = true, craftingRecipies = new[]{
            new CraftingRecipe{
                uid = "vanilla.armor.boot.greaves.1",
                craftingTime = 80.0f,
                requiredCrafter = "Blacksmith",
                requiredWorkshops = new[]{"Forge", "Anvil"},
                requiredLevel = 20,
                requiredResources = new[]{new Pair<int, int>(47, 3), new Pair<int, int>(54, 6)},
                amountCrafted = 1
            }
        }};

        foreach(CraftingRecipe recipe in boot5.craftingRecipies){
            recipe.resultingResource = boot5;
        }

        // Shields, ids 137-140, set blockChance (0.05 rising to 0.2) and a model but no armorType.
        Armor shield1 = new Armor(137){storageIndex = 8, name = "Buckler", uid = "vanilla.armor.shield.buckler", value = 8f, mass = 2.2f, description = string.Empty, blockChance = 0.05f, model = AManager<AssetManager>.getInstance().modelShield[0], craftingRecipies = new[]{
            new CraftingRecipe{
                uid = "vanilla.armor.shield.buckler.1",
                craftingTime = 20.0f,
                requiredCrafter = "Carpenter",
                requiredWorkshops = new[]{"Workbench"},
                requiredLevel = 6,
                requiredResources = new[]{new Pair<int, int>(40, 3), new Pair<int, int>(52, 1)},
                amountCrafted = 1
            }
        }};

        foreach(CraftingRecipe recipe in shield1.craftingRecipies){
            recipe.resultingResource = shield1;
        }

        Armor shield2 = new Armor(138){storageIndex = 8, name = "Kite Shield", uid = "vanilla.armor.shield.kite", value = 23f, mass = 2.6f, description = string.Empty, blockChance = 0.1f, model = AManager<AssetManager>.getInstance().modelShield[1], craftingRecipies = new[]{
            new CraftingRecipe{
                uid = "vanilla.armor.shield.kite.1",
                craftingTime = 40.0f,
                requiredCrafter = "Blacksmith",
                requiredWorkshops = new[]{"Forge", "Anvil"},
                requiredLevel = 9,
                requiredResources = new[]{new Pair<int, int>(53, 3), new Pair<int, int>(47, 1)},
                amountCrafted = 1
            }
        }};

        foreach(CraftingRecipe recipe in shield2.craftingRecipies){
            recipe.resultingResource = shield2;
        }

        Armor shield3 = new Armor(139){storageIndex = 8, name = "Heater Shield", uid = "vanilla.armor.shield.heater", value = 47f, mass = 3f, description = string.Empty, model = AManager<AssetManager>.getInstance().modelShield[1], blockChance = 0.15f, craftingRecipies = new[]{
            new CraftingRecipe{
                uid = "vanilla.armor.shield.heater.1",
                craftingTime = 60.0f,
                requiredCrafter = "Blacksmith",
                requiredWorkshops = new[]{"Forge", "Anvil"},
                requiredLevel = 14,
                requiredResources = new[]{new Pair<int, int>(54, 4), new Pair<int, int>(47, 1)},
                amountCrafted = 1
            }
        }};

        foreach(CraftingRecipe recipe in shield3.craftingRecipies){
            recipe.resultingResource = shield3;
        }

        Armor shield4 = new Armor(140){storageIndex = 8, name = "Tower Shield", uid = "vanilla.armor.shield.tower", value = 71f, mass = 3.5f, description = string.Empty, blockChance = 0.2f, model = AManager<AssetManager>.getInstance().modelShield[1], craftingRecipies = new[]{
            new CraftingRecipe{
                uid = "vanilla.armor.shield.tower.1",
                craftingTime = 80.0f,
                requiredCrafter = "Blacksmith",
                requiredWorkshops = new[]{"Forge", "Anvil"},
                requiredLevel = 19,
                requiredResources = new[]{new Pair<int, int>(54, 6), new Pair<int, int>(47, 1)},
                amountCrafted = 1
            }
        }};

        foreach(CraftingRecipe recipe in shield4.craftingRecipies){
            recipe.resultingResource = shield4;
        }

        // Twelve lists, one per storage type 0 to 11, built only after every resource above
        // exists. Each registered id is added to the list of its storageIndex: Dirt (storage 3)
        // joins Raw Stone, Sand, Coal, Plaster and Brick in storageTable[3].
        storageTable = new List<int>[12];
        for(int i = 0;i < storageTable.Length;i++){
            storageTable[i] = new List<int>();
        }
        // Walks ids in ascending order, so each list ends up sorted by id. A storageIndex of 12 or
        // more would throw IndexOutOfRangeException here.
        for(int i = 0;i < resources.Length; i++){
            if(resources[i] != null)
                storageTable[resources[i].storageIndex].Add(i);
        }


    }

    /// <summary>
    /// Constant value this section reports through ISaveSection.
    /// </summary>
    public float priority { get { return -80; } }
    /// <summary>
    /// Hands the stream to the reader for the stored version. Version 1 holds only the count text,
    /// version 2 puts the maintained-recipe block in front of it, and version 3, the one Save
    /// writes, adds the watched-id block before both. Any other version matches no case and leaves
    /// all state as it was.
    /// </summary>
    public void Load(Stream stream, ushort version) {
        switch (version) {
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
    /// Reads the smallest layout: a 32-bit value, then UTF-8 text running to the end of the stream
    /// with one name=count[,flags] line per resource. It clears maintainInStorage, then sets the
    /// count of every registered resource from the text and, where flags are present, its buyList
    /// and sellList membership.
    /// </summary>
    public void LoadVersion1(Stream stream) {
        uint size = stream.GetUInt32();

        Dictionary<string, string> data = new Dictionary<string, string>();

        if (stream == null)
            return;
        
        //Read all text
        string text;
        StringBuilder sb = new StringBuilder();
        byte[] buffer = new byte[256];
        int k;
        // Reads 256 bytes at a time until Read returns 0, so the text has to be the final part of
        // the section's data.
        while ((k = stream.Read(buffer, 0, buffer.Length)) > 0) {
            sb.Append(Encoding.UTF8.GetString(buffer, 0, k));
        }
        text = sb.ToString();

        //Split text into lines
        string[] lines = text.Split(new char[] { '\n' });
        // Each line splits at the first '=' only, so a value may itself contain '='. A line
        // without '=' is skipped, including the empty piece after the final '\n' that Save writes.
        foreach (string line in lines) {
            //Split lines into key value pair
            string[] keyValuePair = line.Split(new char[] { '=' }, 2);

            //Make sure its valid
            if (keyValuePair.Length != 2) {
                continue;
            }

            //Trim key/value
            keyValuePair[0] = keyValuePair[0].Trim();
            // Keys are resource display names as Save writes them. A name appearing on two lines
            // makes data.Add throw ArgumentException, which ends the load.
            if (keyValuePair[0] == string.Empty) {
                continue;
            }
            if (keyValuePair[1] != null) {
                keyValuePair[1] = keyValuePair[1].Trim();
            } else {
                keyValuePair[1] = string.Empty;
            }
            

            //Add
            data.Add(keyValuePair[0], keyValuePair[1]);
        }

        //Clear maintained recipes
        maintainInStorage.Clear();

        //Load all resources
        foreach (Resource resource in resources) {
            if (resource == null)
                continue;

            //Find value
            string val;
            // A resource with no line gets an empty value; Split turns that into one empty part,
            // TryParse fails and the count becomes 0, so a missing line means zero stock.
            if (!data.TryGetValue(resource.name, out val))
                val = string.Empty;
            
            int i;
            string[] odata = val.Split(new char[] { ',' });
            // The count is zeroed first, so a value with three or more comma parts matches no case
            // and the resource ends at zero.
            materials[resource.index] = 0;
            // Two parts are count and flags: bit 1 puts the resource on buyList, bit 2 on
            // sellList, and a clear bit removes it. "Coin=120,3" sets 120 and adds Coin to both
            // sets; "Coin=120,2" sets 120, removes it from buyList and adds it to sellList. With
            // one part the sets keep whatever they held for that resource.
            switch (odata.Length) {
                case 2:
                    int.TryParse(odata[1], out i);
                    if ((i & 1) != 0)
                        buyList.Add(resource);
                    else
                        buyList.Remove(resource);

                    if ((i & 2) != 0)
                        sellList.Add(resource);
                    else
                        sellList.Remove(resource);
                    
                    // C# does not allow falling through between cases, so goto case 1 reuses the
                    // count parsing for the two-part form.
                    goto case 1;
                case 1:
                    // When parsing fails TryParse sets i to 0, so a garbled count loads as zero.
                    int.TryParse(odata[0], out i);
                    materials[resource.index] = i;
                    break;
            }
        }
    }

    /// <summary>
    /// Reads the maintained-recipe block (a 32-bit byte length, then entries) ahead of the same
    /// count text LoadVersion1 reads. Entries are matched against the current catalogue by uid, and
    /// any that match nothing are dropped rather than stopping the load.
    /// </summary>
    public void LoadVersion2(Stream stream) {
        maintainInStorage.Clear();
        // Byte length of the block Save builds from maintainInStorage.
        int ammount = stream.GetInt32();

        //Read to memory stream
        MemoryStream ms = new MemoryStream();
        byte[] me = new byte[ammount];
        // The block is copied into its own MemoryStream so the entry loop can stop at the block's
        // end, leaving the outer stream positioned at the count section that follows.
        stream.Read(me,0,ammount);
        ms.WriteBytes(me);
        ms.Seek(0,SeekOrigin.Begin);

        //Parse memory stream
        while(ms.Position < ms.Length){
            //Get vars
            string data = ms.GetString();
            // Each key is "resourceUid/recipeUid", for example "vanilla.twine/vanilla.twine.2";
            // split[0] selects the resource and split[1] the recipe.
            string[] split = data.Split(new char[]{'/'});
            // The amount is read before the skip test, so a skipped entry still consumes its bytes
            // and the next GetString starts on the next entry.
            short amm = ms.GetInt16();
            if(amm <= 0){
                continue;
            }

            //Find resource
            Resource res = null;
            // Linear search by uid; the first resource in id order whose uid matches is used.
            foreach(Resource resource in resources){
                if (resource == null)
                    continue;

                if (resource.uid == split[0]){
                    res = resource;
                    break;
                }
            }

            if(res == null)
                continue;
            // Only craftable resources carry recipes, so an entry naming a raw material adds
            // nothing.
            if(res is CraftableResource){
                CraftableResource craft = res as CraftableResource;
                if (craft == null)
                    continue;
                //Find crafted type
                foreach(CraftingRecipe recipe in craft.craftingRecipies){
                    // Only the recipe whose uid matches exactly is kept; if the same recipe
                    // appears twice in the block, maintainInStorage.Add throws ArgumentException.
                    if (recipe.uid != split[1])
                        continue;
                    //Add result
                    maintainInStorage.Add(recipe, amm);
                    break;
                }
            }

        }

        //Resource count
        uint size = stream.GetUInt32();

        // From here the layout and parsing are the same as in LoadVersion1: a 32-bit value, then
        // name=count[,flags] text up to the end of the stream.
        Dictionary<string, string> data1 = new Dictionary<string, string>();

        if (stream == null)
            return;
        
        //Read all text
        string text;
        StringBuilder sb = new StringBuilder();
        byte[] buffer = new byte[256];
        int k;
        while ((k = stream.Read(buffer, 0, buffer.Length)) > 0) {
            sb.Append(Encoding.UTF8.GetString(buffer, 0, k));
        }
        text = sb.ToString();

        //Split text into lines
        string[] lines = text.Split(new char[] { '\n' });
        foreach (string line in lines) {
            //Split lines into key value pair
            string[] keyValuePair = line.Split(new char[] { '=' }, 2);

            //Make sure its valid
            if (keyValuePair.Length != 2) {
                continue;
            }

            //Trim key/value
            keyValuePair[0] = keyValuePair[0].Trim();
            if (keyValuePair[0] == string.Empty) {
                continue;
            }
            if (keyValuePair[1] != null) {
                keyValuePair[1] = keyValuePair[1].Trim();
            } else {
                keyValuePair[1] = string.Empty;
            }
            

            //Add
            data1.Add(keyValuePair[0], keyValuePair[1]);
        }

        //Load all resources
        foreach (Resource resource in resources) {
            if (resource == null)
                continue;

            //Find value
            string val;
            if (!data1.TryGetValue(resource.name, out val))
                val = string.Empty;
            
            int i;
            string[] odata = val.Split(new char[] { ',' });
            materials[resource.index] = 0;
            switch (odata.Length) {
                case 2:
                    int.TryParse(odata[1], out i);
                    if ((i & 1) != 0)
                        buyList.Add(resource);
                    else
                        buyList.Remove(resource);

                    if ((i & 2) != 0)
                        sellList.Add(resource);
                    else
                        sellList.Remove(resource);
                    
                    goto case 1;
                case 1:
                    int.TryParse(odata[0], out i);
                    materials[resource.index] = i;
                    break;
            }
        }
    }

    /// <summary>
    /// Reads the layout Save writes: a 16-bit byte length with that many bytes of 32-bit
    /// watched-resource ids, then the maintained-recipe block and the count text handled as in
    /// LoadVersion2. GUIManager's watch list is replaced, not merged.
    /// </summary>
    public void LoadVersion3(Stream stream) {
        // Byte length of the watched-id block, 16 bits wide to match the ushort Save writes.
        ushort rSize = stream.GetUInt16();

        MemoryStream ms = new MemoryStream();
        byte[] buff = new byte[rSize];
        // Copied into its own stream so the id loop stops exactly at the block's end; each id
        // takes four bytes, so a length of 12 yields three ids.
        stream.Read(buff, 0, rSize);
        ms.WriteBytes(buff);
        ms.Seek(0, SeekOrigin.Begin);

        GUIManager guiManager = GUIManager.getInstance();
        // GUIManager has to be available whenever a save is loaded, since its watch list is
        // cleared and refilled here.
        guiManager.watchedResources.Clear();
        while (ms.Position < ms.Length)
        {
            guiManager.watchedResources.Add(ms.GetInt32());
        }

        maintainInStorage.Clear();
        // Byte length of the maintained-recipe block as a 32-bit int; from here that block is
        // parsed as in LoadVersion2, with ms and buff replaced by fresh ones.
        int ammount = stream.GetInt32();

        //Read to memory stream
        ms = new MemoryStream();
        buff = new byte[ammount];
        stream.Read(buff, 0, ammount);
        ms.WriteBytes(buff);
        ms.Seek(0, SeekOrigin.Begin);

        //Parse memory stream
        while (ms.Position < ms.Length)
        {
            //Get vars
            string data = ms.GetString();
            string[] split = data.Split(new char[] { '/' });
            short amm = ms.GetInt16();
            if (amm <= 0)
            {
                continue;
            }

            //Find resource
            Resource res = null;
            foreach (Resource resource in resources)
            {
                if (resource == null)
                    continue;

                if (resource.uid == split[0])
                {
                    res = resource;
                    break;
                }
            }

            if (res == null)
                continue;
            if (res is CraftableResource)
            {
                CraftableResource craft = res as CraftableResource;
                if (craft == null)
                    continue;
                //Find crafted type
                foreach (CraftingRecipe recipe in craft.craftingRecipies)
                {
                    if (recipe.uid != split[1])
                        continue;
                    //Add result
                    maintainInStorage.Add(recipe, amm);
                    break;
                }
            }

        }

        //Resource count
        uint size = stream.GetUInt32();

        Dictionary<string, string> data1 = new Dictionary<string, string>();

        if (stream == null)
            return;

        //Read all text
        string text;
        StringBuilder sb = new StringBuilder();
        byte[] buffer = new byte[256];
        int k;
        while ((k = stream.Read(buffer, 0, buffer.Length)) > 0)
        {
            sb.Append(Encoding.UTF8.GetString(buffer, 0, k));
        }
        text = sb.ToString();

        //Split text into lines
        string[] lines = text.Split(new char[] { '\n' });
        foreach (string line in lines)
        {
            //Split lines into key value pair
            string[] keyValuePair = line.Split(new char[] { '=' }, 2);

            //Make sure its valid
            if (keyValuePair.Length != 2)
            {
                continue;
            }

            //Trim key/value
            keyValuePair[0] = keyValuePair[0].Trim();
            if (keyValuePair[0] == string.Empty)
            {
                continue;
            }
            if (keyValuePair[1] != null)
            {
                keyValuePair[1] = keyValuePair[1].Trim();
            }
            else
            {
                keyValuePair[1] = string.Empty;
            }


            //Add
            data1.Add(keyValuePair[0], keyValuePair[1]);
        }

        //Load all resources
        foreach (Resource resource in resources)
        {
            if (resource == null)
                continue;

            //Find value
            string val;
            // As in the older readers, a resource without a line in the text loads with zero
            // stock.
            if (!data1.TryGetValue(resource.name, out val))
                val = string.Empty;

            int i;
            string[] odata = val.Split(new char[] { ',' });
            materials[resource.index] = 0;
            switch (odata.Length)
            {
                case 2:
                    int.TryParse(odata[1], out i);
                    if ((i & 1) != 0)
                        buyList.Add(resource);
                    else
                        buyList.Remove(resource);

                    if ((i & 2) != 0)
                        sellList.Add(resource);
                    else
                        sellList.Remove(resource);

                    goto case 1;
                case 1:
                    int.TryParse(odata[0], out i);
                    materials[resource.index] = i;
                    break;
            }
        }
    }

    /// <summary>
    /// Writes three blocks in a fixed order, each a byte length followed by its bytes: watched GUI
    /// ids (ushort length), maintained recipes (int length) and the count text (uint length). Each
    /// block is assembled in a MemoryStream first because its length has to be written before its
    /// contents; LoadVersion3 reads them back in the same order.
    /// </summary>
    public void Save(Stream stream, out ushort version) {
        // Load sends version 3 to LoadVersion3, so this number and that reader have to change
        // together.
        version = 3;

        MemoryStream ms = new MemoryStream();
        // Each watched id is read back with GetInt32; since the length field is a ushort, the
        // block has to stay within 65535 bytes, which is 16383 ids.
        foreach (int tab in GUIManager.getInstance().watchedResources)
        {
            ms.WriteBytes(tab.GetBytes());
        }
        stream.WriteBytes(((ushort)ms.Length).GetBytes());
        // Writing left the position at the end, so the stream is rewound before it is copied out.
        ms.Seek(0, SeekOrigin.Begin);
        ms.CopyStream(stream);

        ms = new MemoryStream();
        // One entry per maintained recipe: the "resourceUid/recipeUid" string, then the amount
        // cast to short, so amounts must stay within -32768 to 32767. The loaders skip entries
        // whose amount is zero or less.
        foreach(KeyValuePair<CraftingRecipe, int> item in maintainInStorage){
            String craft = item.Key.resultingResource.uid + "/" + item.Key.uid;
            ms.WriteBytes(craft.GetBytes());
            ms.WriteBytes(((short)item.Value).GetBytes());
        }
        stream.WriteBytes(((int)ms.Length).GetBytes());
        ms.Seek(0,SeekOrigin.Begin);
        ms.CopyStream(stream);

        ms = new MemoryStream();
        for (int i = 0; i < resources.Length; i++) {
            Resource r = resources[i];
            if (r == null)
                continue;

            int ind = r.index;
            // Flags use the bits the loaders test: 1 for buyList and 2 for sellList, so a resource
            // on both sets writes 3.
            int flags = (buyList.Contains(r) ? 1 : 0) + (sellList.Contains(r) ? 2 : 0);

            // Resources with no stock and no flags are left out; the loaders set any resource
            // missing from the text to zero, so nothing is lost.
            if (materials[ind] <= 0 && flags == 0)
                continue;

            // Lines look like "Raw Wood=25" or "Coin=120,3"; the display name is the key, matched
            // against resource.name on load.
            string val = r.name + '=' + materials[ind];
            if (flags > 0)
                val += "," + flags;

            // Each line ends in '\n', the separator the loaders split on.
            ms.WriteBytes(System.Text.Encoding.UTF8.GetBytes(val + '\n'));
        }

        // This block has to remain the last one written, because the loaders read its text until
        // the stream runs out.
        stream.WriteBytes(((uint)ms.Length).GetBytes());
        ms.Seek(0, SeekOrigin.Begin);
        ms.CopyStream(stream);
    }
}

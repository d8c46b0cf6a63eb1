/*
 * Drives one placeable structure in a voxel world, from the placement preview through
 * construction, use and removal. While choosing is set, Update rotates the preview and
 * CheckPositions tests the rotated footprint against the chunk grid, tinting it blue or red. After
 * placement it keeps revalidating with PostPlaceMentCheck and stamps block ID 97 through
 * AddBlocks; Build accumulates progress and OnCreate stamps ID 98, registers the structure with
 * CraftingManager and runs per-tag setup. DeConstruct, CancelConstruction and KickDoorOpen clear
 * the footprint with ID 0 before destroying the object, and GUIwindow, Save/Load and GetSaveLine
 * expose and persist the same shared fields.
 */
using ICSharpCode.SharpZipLib.Zip;
using System.Collections.Generic;
using System;
using UnityEngine;
using Timber_and_Stone;
using Timber_and_Stone.Blocks;

/// <summary>
/// Holds both the fixed description of a structure kind (cost, footprint offsets, stand positions,
/// materials) and the live state of one placed instance. The GUI window, damage handling and save
/// code all read and write these same fields, and footprint offsets are always local to the anchor
/// given by startingChunk and startingBlock.
/// </summary>
public class BuildStructure : MonoBehaviour, IGUIWindow, IDamageable {
    /// <summary>
    /// Title of the structure's window and the name used in the destroyed, burned-down and
    /// out-of-fuel messages; OnCreate also compares it with "Pennant Banner".
    /// </summary>
    public string structureName;
    public string tooltipInfo;
    public bool showAccessPoints;
    /// <summary>
    /// Written first by Save and GetSaveLine but skipped by Load, so whatever reads a save consumes
    /// it before calling Load. OnCreate treats a Table with value 52 as eligible for a random swap,
    /// and the upgrade tooltip pairs it with the upgrade target's value.
    /// </summary>
    public int resourceObjIndex;
    /// <summary>
    /// Profession shown with its skill icon and level in the window drawn while the structure is
    /// unbuilt.
    /// </summary>
    public string requiredCrafter;
    public int requiredCrafterLevel;
    /// <summary>
    /// Parallel to resourceAmounts: entry i is a material index whose required count is
    /// resourceAmounts[i]. CheckResources, the unbuilt window and the refund in DeConstruct all
    /// index both arrays with the same i, so they must have equal length.
    /// </summary>
    public int[] resourceTypes;
    public int[] resourceAmounts;
    /// <summary>
    /// Multiplier on how fast Build advances buildProgress; see the worked numbers at Build.
    /// </summary>
    public float craftingDelay;
    public int expAwarded;
    /// <summary>
    /// Only the value "D6X1" enables the neighbour test in EnemyCheck; any other shape makes it
    /// return false.
    /// </summary>
    public string shape;
    /// <summary>
    /// Local stand cells as (x, z) pairs in block units, with the Vector2 y holding z.
    /// ParseStandPos rotates them into standPos2, and GetBallistaStandPosition overwrites entry 0.
    /// </summary>
    public Vector2[] standPos;
    /// <summary>
    /// Footprint groups as local (x, y, z) block offsets from the anchor. AddBlocks stamps the
    /// unwalkable, walk-above, surface and spacer groups; CheckPositions tests all of them, and
    /// PostPlaceMentCheck tests only the unwalkable and walk-above groups for obstruction.
    /// </summary>
    public List<Vector3> blocksUnwalkable;
    public List<Vector3> blocksWalkAbove;
    public List<Vector3> blocksSurface;
    /// <summary>
    /// Offsets of cells that must stay solid for an attached structure. With exactly one entry,
    /// CheckPositions instead snaps the structure down and turns it toward a solid neighbour.
    /// </summary>
    public List<Vector3> blocksAttach;
    public List<Vector3> blocksSpacers;
    /// <summary>
    /// Final material applied by RenderTextured; the three transparent materials tint the object:
    /// blue for a valid spot, red for an invalid one, yellow for a target or dummy waiting to be
    /// rebuilt.
    /// </summary>
    public Material textures;
    public Material transBlue;
    public Material transRed;
    public Material transYellow;
    public bool requiresHammer;
    /// <summary>
    /// Tool resource indexes shown in the workshop and forge windows; a non-empty list sends any
    /// non-forge structure to the tool window instead of the per-tag switch.
    /// </summary>
    public List<int> workshopToolIndexes;
    /// <summary>
    /// When set on a built structure, Update calls CheckAttachments every frame, which can destroy
    /// the structure once its supports are gone.
    /// </summary>
    public bool attached;
    public bool beingBuilt;
    public bool beingUpgraded;
    public bool beingUsed;
    public bool canBuild;
    /// <summary>
    /// True while the player is still positioning the preview; Update then rotates on the rotate
    /// key and reruns CheckPositions each frame. Once cleared and before isBuilt is set, Update
    /// runs the post-placement checks instead.
    /// </summary>
    public bool choosing;
    /// <summary>
    /// Set by OnCreate and restored from flag bit 2097152 on load; it gates audio, attachment
    /// checks, lamp lighting, arrow hits, marker visibility and which window GUIwindow draws.
    /// </summary>
    public bool isBuilt;
    /// <summary>
    /// Fuel choice of a forge: the forge buttons set at most one of coalFuel and woodFuel, and
    /// Refuel clears both when the chosen fuel is out of stock. fuelLevel is 1 after a refuel and
    /// falls toward 0 as UseFuel is called.
    /// </summary>
    public bool coalFuel;
    public bool woodFuel;
    public bool hasFuel;
    public float fuelLevel;
    public float bedQuality;
    /// <summary>
    /// Anchor cell of the structure: chunk and in-chunk block coordinates that every local offset
    /// is added to. SetStartPositions keeps block x and z within 0 to 31 by moving one chunk at a
    /// time.
    /// </summary>
    public Vector3 startingChunk;
    public Vector3 startingBlock;
    /// <summary>
    /// Hit points; isAlive means health above zero, so a structure at 0 or less ignores further
    /// TakeDamage calls.
    /// </summary>
    public float health;
    /// <summary>
    /// Burn timer for campfires and goblin fires, counted down each frame by Campfire and
    /// GoblinFire; OnCreate and the campfire refuel button set it to 5.
    /// </summary>
    public float fire;
    /// <summary>
    /// Accumulated by Build and never clamped, so it can exceed 1; only the value Build returns is
    /// capped. DeConstruct resets it to 0 when a target or dummy is queued for rebuild.
    /// </summary>
    public float buildProgress;
    /// <summary>
    /// Yaw in degrees. Offsets are rotated only for 90, 180 and 270; any other value, including 0
    /// and the small random yaw given to crate swaps, leaves offsets unrotated.
    /// </summary>
    public int rotation;
    /// <summary>
    /// Unit working on this structure. CancelConstruction and KickDoorOpen interrupt its task, and
    /// OnCreate reads its Engineer level for target and dummy health and then clears it.
    /// </summary>
    public APlayableEntity crafter;
    /// <summary>
    /// Prefab instantiated by KickDoorOpen to leave a frame in place of the removed door.
    /// </summary>
    public GameObject doorFrameObj;
    /// <summary>
    /// Rotated copy of standPos rebuilt by ParseStandPos. GetWorkingPositions,
    /// GetAllWorkingPositions and GetBallistaStandPosition read it, so ParseStandPos has to run
    /// after any change to rotation or standPos.
    /// </summary>
    public Vector2[] standPos2;
    /// <summary>
    /// Seconds elapsed since placement was confirmed. Update starts the post-placement checks once
    /// it passes 1 and never resets it, so from then on the checks run every frame until the
    /// structure is built.
    /// </summary>
    public float resourceCheck;
    /// <summary>
    /// Marker transforms created by Init, one per standPos entry, parented to this structure.
    /// </summary>
    public List<Transform> accessPointObjects;
    /// <summary>
    /// Profession flags. On beds they limit use while bedAssigned is set. Some structures give them
    /// other meanings: lamp posts use stonemason and blacksmith as keep-lit and keep-unlit
    /// switches, forges use them as allowed-user switches, and targets and dummies use stonemason
    /// as the rebuild flag passed to DeConstruct. All except adventurer are packed into Save's flag
    /// word.
    /// </summary>
    public bool stonemason;
    public bool blacksmith;
    public bool tailor;
    public bool carpenter;
    public bool adventurer;
    public bool archer;
    public bool infantry;
    public bool fisherman;
    public bool woodchopper;
    public bool builder;
    public bool miner;
    public bool farmer;
    public bool herder;
    public bool forager;
    public bool trader;
    public bool engineer;
    /// <summary>
    /// Bed ownership mode. The bed window sets exactly one of the three, and Init sets bedFree when
    /// neither of the other two is set.
    /// </summary>
    public bool bedOwned;
    public bool bedFree;
    public bool bedAssigned;
    /// <summary>
    /// Set when CreateStructureFire spawns a fire. flammability is the 0-to-1 chance that a flaming
    /// arrow which leaves the structure standing sets it alight.
    /// </summary>
    public bool onFire;
    public float flammability;
    /// <summary>
    /// Unit moved to the structure's position when the structure is deconstructed or destroyed.
    /// </summary>
    public Transform sleeper;
    /// <summary>
    /// Name of the settler who owns the bed, chosen from the owner list; while it is empty the
    /// button reads "Choose Owner".
    /// </summary>
    public string ownerName;
    /// <summary>
    /// A value above 0 marks a storage structure. It selects the stockpile whose capacity
    /// storageAmount adds to, and it switches GUIwindow to the storage window and DeConstruct to
    /// storage cleanup.
    /// </summary>
    public int storageIndex;
    public int storageAmount;
    /// <summary>
    /// Window state kept between GUI calls; Update clears confirmRemove, ownershipGUI and
    /// showUpgrade whenever another object is selected.
    /// </summary>
    bool confirmRemove;
    bool ownershipGUI;
    bool listUnitsGUI;
    bool showUpgrade;
    /// <summary>
    /// Scroll offset of the bed owner list, reset to the top each time the list opens.
    /// </summary>
    Vector2 scrollPosition;
    string tempName;
    /// <summary>
    /// Next and previous storage tiers. upgradeObj enables the upgrade checkbox, and DeConstruct
    /// follows the downgradeObj chain to refund the cost of every lower tier.
    /// </summary>
    public Transform upgradeObj;
    public Transform downgradeObj;
	/// <summary>
	/// State of the upgrade checkbox. It is saved as flag bit 67108864 and, when restored as true,
	/// re-registered with CraftingManager by LoadVersion1.
	/// </summary>
	bool upgrade;

    /// <summary>
    /// Adds an Occupiable to beds, chairs and benches at startup; isOccupied and DeConstruct look
    /// it up and treat its absence as unoccupied.
    /// </summary>
    void Start () {
        canBuild = false;
        if (tag == "Bed" || tag == "Chair" || tag == "Bench") {
            gameObject.AddComponent(typeof(Occupiable));
        }
    }

    /// <summary>
    /// Derives the anchor from the current world position, then either tints the object as a valid
    /// preview or, for a placed instance, makes a bed with no ownership mode free for anyone. If
    /// showAccessPoints is set, one marker is built for each stand position at local position
    /// standPos scaled by 0.2 and turned toward the structure's centre; on a built structure the
    /// markers start hidden.
    /// </summary>
    public void Init(bool blue = false) {
        var info = Coordinate.FromWorld(transform.position);
        startingChunk = info.chunk;
        startingBlock = info.block;
        if (blue) {
            RenderBlue();
        } else {
            if (!bedAssigned && !bedOwned) {
                bedFree = true;
            }
        }
        if (showAccessPoints) {
            for (int i = 0; i < standPos.Length; i++) {
                Transform temp = Instantiate(AManager<DesignManager>.getInstance().accessPointObj, Vector3.zero, Quaternion.identity) as Transform;
                temp.parent = transform;
                temp.localPosition = new Vector3(standPos[i].x, 0, standPos[i].y) * 0.2f;
                temp.LookAt(transform.position);
                accessPointObjects.Add(temp);
            }
            if (isBuilt) {
                HideAccessPoints();
            }
        }
    }
	
	void Update () {
		// Any other selection closes the removal, ownership and upgrade states, so the window
		// reopens in its default view.
		if (AManager<WorldManager>.getInstance().controllerObj.GetComponent<ControlPlayer>().selectedObject != this) {
			ownershipGUI = false;
			confirmRemove = false;
			showUpgrade = false;
		}
        if (choosing) {
            // Doors show their open loop while being placed and are shut once placement is
            // confirmed.
            if (transform.tag == "Door") {
                animation.CrossFade("openloop", 0.1f);
            }
            // The rotate key steps rotation through 0, 90, 180 and 270, wrapping back to 0 at 360.
            // Campfire tags return before rotating, which also skips CheckPositions and the rest
            // of Update for that frame.
            if (AManager<Options>.getInstance().GetStructureRotateKey()) {
                if (tag == "Campfire" || tag == "Camp Fire") {
                    return;
                }
                rotation += 90;
                if (rotation > 359) {
                    rotation = 0;
                }
                var euler = transform.eulerAngles;
                euler.y = rotation;
                transform.eulerAngles = euler;
            }
            CheckPositions();
        } else {
            if (!isBuilt) {
                if (transform.tag == "Door") {
                    animation.CrossFade("shut", 0.1f);
                }
                // After the first second, every frame revalidates the site: a free site gets ID 97
                // stamped into its footprint through AddBlocks, and a blocked one stays red.
                resourceCheck += 1f * Time.deltaTime;
                if (resourceCheck > 1f) {
                    PostPlaceMentCheck();
                    if (canBuild) {
                        AddBlocks(97);
                    } else {
                        RenderRed();
                    }
                }
            }
        }
        if (tag == "Camp Fire" || tag == "Campfire") {
            Campfire();
        }
        if (tag == "GoblinFire") {
            GoblinFire();
        }
        if (tag == "Lamp Post") {
            LampLight();
        }
        if (isBuilt) {
            // While the game is paused (timeScale 0) any attached audio is stopped. Otherwise,
            // when it has finished, its volume is reset to the effects volume, but only a burning
            // "Campfire" or a fuelled forge plays it again.
            if (GetComponent<AudioSource>() != null && Time.timeScale == 0){
                audio.Stop();
            } else if (GetComponent<AudioSource>() != null && !audio.isPlaying) {
                audio.volume = AManager<Options>.getInstance().soundfxVolume;
                if (transform.tag == "Campfire" && fire > 0) {
                    audio.Play();
                } else if (transform.tag == "Forge" && hasFuel) {
                    audio.Play();
                }
            }
            if (attached) {
                CheckAttachments();
            }
        }
    }

    /// <summary>
    /// Destroys an attached structure once at least half of its support cells are empty (ID 0).
    /// Each blocksAttach offset is rotated and read from the chunk grid: 4 supports with 2 empty
    /// gives 2/4 = 0.5 and triggers TakeDamage with 9999, while 1 empty of 3 gives 0.33 and keeps
    /// it. An empty support list returns before the division.
    /// </summary>
    public void CheckAttachments() {
        float xCorrect = 0;
        float zCorrect = 0;
        var list = new List<Vector3>();
        list.AddRange(blocksAttach);
        int fails = 0;
        if (list.Count == 0) {
            return;
        }
        for (int i = 0; i < list.Count; i++) {
            // The corrections, added to the local offset, rotate (x, z) to (z, -x) at 90, (-z, x)
            // at 270 and (-x, -z) at 180; for example (1, 2) at 90 becomes (1 + 1, 2 - 3) = (2,
            // -1). Any other rotation leaves both corrections at 0. The same rule recurs in every
            // offset loop in this class.
            if (rotation == 90) {
                xCorrect = list[i].z - list[i].x;
                zCorrect = -list[i].z - list[i].x;
            } else if (rotation == 270) {
                xCorrect = -list[i].z - list[i].x;
                zCorrect = -list[i].z + list[i].x;
            } else if (rotation == 180) {
                xCorrect = list[i].x * -2f;
                zCorrect = list[i].z * -2f;
            }
            var block = AManager<ChunkManager>.getInstance().GetBlock(Coordinate.FromChunkBlock(startingChunk, startingBlock + new Vector3(list[i].x + xCorrect, list[i].y, list[i].z + zCorrect))).properties.getID();
            if (block == 0) {
                fails++;
            }
        }
        if ((float)fails / (float)list.Count >= 0.5f) {
            TakeDamage(null, 9999f, 0);
        }
    }

    /// <summary>
    /// Asks the unit's Enemy component, which must exist, whether CheckStandingOnNeighbor holds for
    /// the spacer cells at list positions 1 to 4 of a "D6X1" structure, using the rotated offset at
    /// height 0. The list is the blocksSpacers instance itself, not a copy; entries 0 and 5 onward
    /// are skipped, and any other shape returns false.
    /// </summary>
    public bool EnemyCheck(Transform unit) {
        float xCorrect = 0;
        float zCorrect = 0;
        var list = new List<Vector3>();
        if (shape == "D6X1") {
            list = blocksSpacers;
            for (int i = 0; i < list.Count; i++) {
                if (rotation == 90) {
                    xCorrect = list[i].z - list[i].x;
                    zCorrect = -list[i].z - list[i].x;
                } else if (rotation == 270) {
                    xCorrect = -list[i].z - list[i].x;
                    zCorrect = -list[i].z + list[i].x;
                } else if (rotation == 180) {
                    xCorrect = list[i].x * -2f;
                    zCorrect = list[i].z * -2f;
                }
                if (i > 0 && i < 5) {
                    if (unit.GetComponent<Enemy>().CheckStandingOnNeighbor(startingChunk, startingBlock + new Vector3(list[i].x + xCorrect, 0, list[i].z + zCorrect))) {
                        return true;
                    }
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Re-tests a site after the preview is confirmed. Offsets from the unwalkable, walk-above and
    /// spacer groups are rotated, but only the first two groups (indices below their combined
    /// count) are tested with BlockObstructed. Here valid means an obstruction was found, so it
    /// leads to red and canBuild false.
    /// </summary>
    public void PostPlaceMentCheck() {
        // A negative anchor chunk cancels construction. CancelConstruction destroys the object
        // only at the end of the frame, so the checks below still run once.
        if (startingChunk.x < 0 || startingChunk.z < 0 || startingChunk.y < 0) {
            CancelConstruction();
        }
        var valid = false;
        float xCorrect = 0;
        float zCorrect = 0;
        var list = new List<Vector3>();
        list.AddRange(blocksUnwalkable);
        list.AddRange(blocksWalkAbove);
        list.AddRange(blocksSpacers);
        for (int i = 0; i < list.Count; i++) {
            if (rotation == 90) {
                xCorrect = list[i].z - list[i].x;
                zCorrect = -list[i].z - list[i].x;
            } else if (rotation == 270) {
                xCorrect = -list[i].z - list[i].x;
                zCorrect = -list[i].z + list[i].x;
            } else if (rotation == 180) {
                xCorrect = list[i].x * -2f;
                zCorrect = list[i].z * -2f;
            }
            var coordinate = Coordinate.FromChunkBlock(startingChunk, startingBlock + new Vector3(list[i].x + xCorrect, list[i].y, list[i].z + zCorrect));
            if ((i < (blocksUnwalkable.Count + blocksWalkAbove.Count)) && AManager<ChunkManager>.getInstance().BlockObstructed(coordinate)) {
                valid = true;
            }
            // Every cell in the list, spacers included, goes back to DesignManager for
            // revalidation, whether or not it is obstructed.
            AManager<DesignManager>.getInstance().ReValidateBlock(coordinate);
        }
        if (!valid) {
            RenderBlue();
            canBuild = true;
        } else {
            RenderRed();
            canBuild = false;
        }
    }

    /// <summary>
    /// Subtracts damage and, once health reaches zero, deconstructs with a message chosen by tag or
    /// cause. Targets and dummies report wear and pass stonemason as the rebuild flag. A damager
    /// carrying a Fire component is reported as burned down, and any other damager as destroyed;
    /// these two cases trim storage but refund nothing.
    /// </summary>
    public virtual void TakeDamage (Transform damager, float damage, float critChance) {
        if (!isAlive()) {
            return;
        }
        health = health - damage;
        if (health <= 0) {
            if (tag == "ArcherTarget" || tag == "Dummy") {
                if (tag == "Dummy") {
                    AManager<GUIManager>.getInstance().AddTextLine("Training Dummy has deteriorated.", null, false);
                } else {
                    AManager<GUIManager>.getInstance().AddTextLine("Archery Target has deteriorated.", null, false);
                }
                DeConstruct(stonemason, false, false);
            } else if (damager != null && damager.GetComponent<Fire>() != null) {
                AManager<GUIManager>.getInstance().AddTextLine(structureName+" has burned down.", null, false);
                DeConstruct(false, false, true);
            } else if (damager != null) {
                AManager<GUIManager>.getInstance().AddTextLine(structureName+" has been destroyed.", null, false);
                DeConstruct(false, false, true);
            }
        }
    }

    /// <summary>
    /// Health strictly above zero; TakeDamage uses it to ignore hits after destruction.
    /// </summary>
    public bool isAlive () {
        return (health > 0);
    }

    /// <summary>
    /// Refills or restores forge fuel, then sets the fire effect, light and sound to match. With
    /// load false it spends one unit of the chosen fuel (material 9 for coal, 3 for wood, as
    /// labelled in the forge window) and sets fuelLevel to 1; if the chosen fuel is out of stock,
    /// both choices are cleared. With load true nothing is spent, and hasFuel is only raised if
    /// fuelLevel is above 0. Returns the resulting hasFuel; the children FORGEFIRE and Point light
    /// must exist.
    /// </summary>
    public bool Refuel(bool load) {
        if (!load) {
            if (coalFuel && AManager<ResourceManager>.getInstance().materials[9] > 0) {
                AManager<ResourceManager>.getInstance().ReduceResource(9, 1);
                hasFuel = true;
                fuelLevel = 1;
            } else if (woodFuel && AManager<ResourceManager>.getInstance().materials[3] > 0) {
                AManager<ResourceManager>.getInstance().ReduceResource(3, 1);
                hasFuel = true;
                fuelLevel = 1;
            } else {
                hasFuel = false;
                coalFuel = false;
                woodFuel = false;
            }
        } else {
            if (fuelLevel > 0) {
                hasFuel = true;
            }
        }
        if (hasFuel) {
            transform.Find("FORGEFIRE").particleSystem.Play();
            // Forge audio plays at a tenth of the effects volume.
            audio.volume = AManager<Options>.getInstance().soundfxVolume * 0.1f;
            audio.Play();
            transform.Find("Point light").light.enabled = true;
        } else {
            transform.Find("FORGEFIRE").particleSystem.Stop();
            audio.Stop();
            transform.Find("Point light").light.enabled = false;
        }
        return hasFuel;
    }

    /// <summary>
    /// Burns one work step of fuel: coal lasts about six steps (1 / 0.166666) and any other choice
    /// four (1 / 0.25). Once the level falls under 0.10 it refuels from stock and posts a message
    /// if that fails. With wood, fuelLevel goes 1, 0.75, 0.5, 0.25, and the fourth call reaches 0
    /// and triggers Refuel.
    /// </summary>
    public void UseFuel() {
        if (coalFuel) {
            fuelLevel -= 0.166666f;
        } else {
            fuelLevel -= (0.25f);
        }
        if (fuelLevel < 0.10f) {
            if (!Refuel(false)) {
                AManager<GUIManager>.getInstance().AddTextLine(structureName+" has run out of fuel.", transform, false);
            }
        }
    }

    /// <summary>
    /// Stores a new anchor after normalising it. A block height of 0 becomes height 1 with chunk y
    /// reduced by 1; then x and z are wrapped by one 32-block chunk step. For example block x 33
    /// becomes 1 with chunk x + 1, and block z -2 becomes 30 with chunk z - 1. Inputs outside -32
    /// to 63 are not brought into range by this single step.
    /// </summary>
    public void SetStartPositions(Vector3 chunk, Vector3 block) {
        if (block.y == 0) {
            block.y += 1;
            chunk.y -= 1;
        }
        startingChunk = chunk;
        startingBlock = block;
        if (startingBlock.x > 31) {
            startingBlock.x -= 32;
            startingChunk.x += 1;
        } else if (startingBlock.x < 0) {
            startingBlock.x += 32;
            startingChunk.x -= 1;
        }
        if (startingBlock.z > 31) {
            startingBlock.z -= 32;
            startingChunk.z += 1;
        } else if (startingBlock.z < 0) {
            startingBlock.z += 32;
            startingChunk.z -= 1;
        }
    }

    /// <summary>
    /// Sets the anchor from ChunkManager.Pick at a point 0.1 above the transform, taking element 0
    /// as the chunk and element 1 as the block.
    /// </summary>
    public void GetPosition() {
        var pos = AManager<ChunkManager>.getInstance().Pick(new Vector3(transform.position.x, transform.position.y + 0.1f, transform.position.z));
        startingChunk = pos[0];
        startingBlock = pos[1];
    }

    /// <summary>
    /// Writes one block ID into every footprint cell and adjusts a second cell for each offset.
    /// Groups are visited in the order unwalkable, walk-above, surface, spacers; for ID 98 they
    /// receive 98, 96, 95 and 97 in turn, while 97 and 0 go unchanged to every group. Update stamps
    /// 97 into a valid site, OnCreate and the furniture swaps stamp 98, and the removal paths stamp
    /// 0.
    /// </summary>
    public void AddBlocks(int blockIndex) {
        for (int i = 0; i < 4; i++) {
            var list = new List<Vector3>();
            if (i == 0) {
                list = blocksUnwalkable;
            } else if (i == 1) {
                list = blocksWalkAbove;
            } else if (i == 2) {
                list = blocksSurface;
            } else if (i == 3) {
                list = blocksSpacers;
            }
            for (int j = 0; j < list.Count; j++) {
                float xCorrect = 0;
                float zCorrect = 0;
                if (rotation == 90) {
                    xCorrect = list[j].z - list[j].x;
                    zCorrect = -list[j].z - list[j].x;
                } else if (rotation == 270) {
                    xCorrect = -list[j].z - list[j].x;
                    zCorrect = -list[j].z + list[j].x;
                } else if (rotation == 180) {
                    xCorrect = list[j].x * -2f;
                    zCorrect = list[j].z * -2f;
                }
                var newBlock = blockIndex;
                if (blockIndex == 98 && i == 1) {
                    newBlock = 96;
                }
                if (blockIndex == 98 && i == 2) {
                    newBlock = 95;
                }
                if (blockIndex == 98 && i == 3) {
                    newBlock = 97;
                }
                var originalCoordinate = Coordinate.FromChunkBlock(startingChunk, startingBlock);
                // Primary cell: the anchor plus the rotated offset, converted to whole block
                // steps.
                AManager<ChunkManager>.getInstance().SetBlock(originalCoordinate + (Vector3i)new Vector3(list[j].x + xCorrect, list[j].y, list[j].z + zCorrect), BlockProperties.fromID(newBlock));
                // Second cell: chunk y raised by 2 and block y lowered by 1 compared with the
                // primary cell's inputs.
                var belowCoordinate = Coordinate.FromChunkBlock(startingChunk + Vector3.up + Vector3.up, startingBlock + new Vector3(list[j].x + xCorrect, list[j].y - 1, list[j].z + zCorrect));
                // ID 96 only clears the second cell, and only if it holds 98 or 97. IDs 97 and 0
                // overwrite it only when it holds 0, 98, 97 or 95, so other blocks there are left
                // alone; any other ID, such as 98 or 95, overwrites it unconditionally.
                if (newBlock != 96) {
                    if (newBlock == 97 || newBlock == 0) {
                        var tempBlock = AManager<ChunkManager>.getInstance().GetBlock(belowCoordinate).properties.getID();
                        if (tempBlock == 0 || tempBlock == 98 || tempBlock == 97 || tempBlock == 95) {
                            AManager<ChunkManager>.getInstance().SetBlock(belowCoordinate, BlockProperties.fromID(newBlock));
                        }
                    } else {
                        AManager<ChunkManager>.getInstance().SetBlock(belowCoordinate, BlockProperties.fromID(newBlock));
                    }
                } else {
                    var tempBlock = AManager<ChunkManager>.getInstance().GetBlock(belowCoordinate).properties.getID();
                    if (tempBlock == 98 || tempBlock == 97) {
                        AManager<ChunkManager>.getInstance().SetBlock(belowCoordinate, BlockProperties.BlockAir);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Chooses the ballista's stand cell from the barrel pitch and writes it to standPos[0], then
    /// rotates it and returns the chunk and block with x and z wrapped one chunk step. Pitch 350 up
    /// to 10 gives (0, -3); above 10 up to 30 gives (1, -3); 340 gives (-1, -3); 45 gives (2, -2);
    /// anything from 60 up to but not including 270 gives (2, -2); 270 up to 330 gives (-2, -2).
    /// </summary>
    public Vector3[] GetBallistaStandPosition() {
        var shootAngle = GetComponent<Ballista>().barrel.localEulerAngles.x;
        if (shootAngle >= 350 || shootAngle <= 10) {
            standPos[0].x = 0f;
            standPos[0].y = -3f;
        } else if (shootAngle >= 330 && shootAngle < 350) {
            standPos[0].x = -1f;
            standPos[0].y = -3f;
        } else if (shootAngle >= 300 && shootAngle <= 330) {
            standPos[0].x = -2f;
            standPos[0].y = -2f;
        } else if (shootAngle > 10 && shootAngle <= 30) {
            standPos[0].x = 1f;
            standPos[0].y = -3f;
        } else if (shootAngle < 60 && shootAngle > 30) {
            standPos[0].x = 2f;
            standPos[0].y = -2f;
        } else if (shootAngle < 270) {
            standPos[0].x = 2f;
            standPos[0].y = -2f;
        } else {
            standPos[0].x = -2f;
            standPos[0].y = -2f;
        }
        // ParseStandPos refreshes standPos2 so that the new entry 0 is rotated before use.
        ParseStandPos();
        var vect = new Vector3[2];
        vect[0] = startingChunk;
        vect[1] = startingBlock + new Vector3(standPos2[0].x, 0f, standPos2[0].y);
        if (vect[1].x > 31) {
            vect[1].x -= 32;
            vect[0].x += 1;
        } else if (vect[1].x < 0) {
            vect[1].x += 32;
            vect[0].x -= 1;
        }
        if (vect[1].z > 31) {
            vect[1].z -= 32;
            vect[0].z += 1;
        } else if (vect[1].z < 0) {
            vect[1].z += 32;
            vect[0].z -= 1;
        }
        return vect;
    }

    /// <summary>
    /// Validates the preview at its current anchor and rotation each frame while choosing, then
    /// sets canBuild and the blue or red tint. An attachment stage runs first for structures with
    /// support offsets; the footprint stage after it can only add reasons to reject. It also
    /// refreshes standPos2 through ParseStandPos.
    /// </summary>
    public void CheckPositions() {
        bool notValid = false;
        float xCorrect = 0;
        float zCorrect = 0;
        var list = new List<Vector3>();
        if (blocksAttach.Count > 0) {
            list.AddRange(blocksAttach);
            // A single support marks a wall-hung piece. The anchor drops one chunk level at a
            // time, moving the object down 0.2 world units per level, until the cell under the
            // anchor is neither 0 nor 97. It then looks one chunk level up at the four horizontal
            // neighbours and faces the first solid (non-transparent) one in the order left 90,
            // right 270, forward 180, backward 0; with none solid the site stays invalid.
            if (blocksAttach.Count == 1) {
                notValid = true;
                var blockID = AManager<ChunkManager>.getInstance().GetBlock(Coordinate.FromChunkBlock(startingChunk, startingBlock + Vector3.down)).properties.getID();
                while (blockID == 0 || blockID == 97) {
                    startingChunk.y -= 1;
                    transform.position -= new Vector3(0, 0.2f, 0);
                    blockID = AManager<ChunkManager>.getInstance().GetBlock(Coordinate.FromChunkBlock(startingChunk, startingBlock + Vector3.down)).properties.getID();
                }
                BlockProperties front = AManager<ChunkManager>.getInstance().GetBlock(Coordinate.FromChunkBlock(startingChunk + Vector3.up, startingBlock + Vector3i.left)).properties;
                BlockProperties back = AManager<ChunkManager>.getInstance().GetBlock(Coordinate.FromChunkBlock(startingChunk + Vector3.up, startingBlock + Vector3i.right)).properties;
                BlockProperties left = AManager<ChunkManager>.getInstance().GetBlock(Coordinate.FromChunkBlock(startingChunk + Vector3.up, startingBlock + Vector3i.forward)).properties;
                BlockProperties right = AManager<ChunkManager>.getInstance().GetBlock(Coordinate.FromChunkBlock(startingChunk + Vector3.up, startingBlock + Vector3i.backward)).properties;
                BlockProperties up = AManager<ChunkManager>.getInstance().GetBlock(Coordinate.FromChunkBlock(startingChunk + Vector3.up, startingBlock + Vector3i.up)).properties;
                BlockProperties above = AManager<ChunkManager>.getInstance().GetBlock(Coordinate.FromChunkBlock(startingChunk + Vector3.up, startingBlock)).properties;
                if (!front.isTransparent()) {
                    notValid = false;
                    rotation = 90;
                } else if (!back.isTransparent()) {
                    notValid = false;
                    rotation = 270;
                } else if (!left.isTransparent()) {
                    notValid = false;
                    rotation = 180;
                } else if (!right.isTransparent()) {
                    notValid = false;
                    rotation = 0;
                }
                // Even with a wall found, the spot is rejected if the cell above is solid, the
                // cell under the anchor has an ID from 63 to 65, or the anchor cell one level up
                // is not empty.
                if (up.isTransparent() == false || (blockID > 62 && blockID < 66) || above.getID() != 0) {
                    notValid = true;
                }
                var newEuler = transform.eulerAngles;
                newEuler.y = rotation;
                transform.eulerAngles = newEuler;
            } else {
                // With several supports, any transparent support cell rejects the site.
                notValid = false;
                for (int i = 0; i < list.Count; i++) {
                    if (rotation == 90) {
                        xCorrect = list[i].z - list[i].x;
                        zCorrect = -list[i].z - list[i].x;
                    } else if (rotation == 270) {
                        xCorrect = -list[i].z - list[i].x;
                        zCorrect = -list[i].z + list[i].x;
                    } else if (rotation == 180) {
                        xCorrect = list[i].x * -2f;
                        zCorrect = list[i].z * -2f;
                    }
                    var built = AManager<ChunkManager>.getInstance().GetBlock(Coordinate.FromChunkBlock(startingChunk, startingBlock + new Vector3(list[i].x + xCorrect, list[i].y, list[i].z + zCorrect))).properties.isTransparent();
                    if (built) {
                        notValid = true;
                    }
                }
            }
        }
        // Footprint stage: the unwalkable cells are tested twice, once as given and once one block
        // higher through listUp, together with the walk-above, surface and spacer groups.
        list = new List<Vector3>();
        var listUp = new List<Vector3>();
        listUp.AddRange(blocksUnwalkable);
        for (int i = 0; i < listUp.Count; i++) {
            listUp[i] = new Vector3(listUp[i].x, listUp[i].y + 1, listUp[i].z);
        }
        list.AddRange(blocksUnwalkable);
        list.AddRange(listUp);
        list.AddRange(blocksWalkAbove);
        list.AddRange(blocksSurface);
        list.AddRange(blocksSpacers);
        for (int i = 0; i < list.Count; i++) {
            if (rotation == 90) {
                xCorrect = list[i].z - list[i].x;
                zCorrect = -list[i].z - list[i].x;
            } else if (rotation == 270) {
                xCorrect = -list[i].z - list[i].x;
                zCorrect = -list[i].z + list[i].x;
            } else if (rotation == 180) {
                xCorrect = list[i].x * -2f;
                zCorrect = list[i].z * -2f;
            }
            var built = AManager<ChunkManager>.getInstance().GetBlock(Coordinate.FromChunkBlock(startingChunk, startingBlock + new Vector3(list[i].x + xCorrect, list[i].y, list[i].z + zCorrect))).properties;
            var builtUp = AManager<ChunkManager>.getInstance().GetBlock(Coordinate.FromChunkBlock(startingChunk + Vector3.up, startingBlock + new Vector3(list[i].x + xCorrect, list[i].y, list[i].z + zCorrect))).properties;
            var builtDown = AManager<ChunkManager>.getInstance().GetBlock(Coordinate.FromChunkBlock(startingChunk + Vector3.down, startingBlock + new Vector3(list[i].x + xCorrect, list[i].y, list[i].z + zCorrect))).properties;
            // An occupied cell (any ID but 0) rejects the site.
            if (built.getID() != 0) {
                notValid = true;
            }
            // Also rejected when the cell one chunk level below has an ID from 63 to 65.
            if (builtDown.getID() > 62 && builtDown.getID() < 66) {
                notValid = true;
            }
            // Cells in the bottom row (offset y 0) must rest on a non-transparent cell, except
            // that a cell below with ID 96 is accepted.
            if (builtDown.isTransparent() && builtDown.getID() != 96) {
                if (list[i].y == 0) {
                    notValid = true;
                }
            }
            // Further rejections: a farm block under a footprint column, a military designation
            // one block down, or any collider with a WildFauna component within 0.1 units of the
            // column's height-0 cell.
            if (AManager<ChunkManager>.getInstance().CheckForFarmBlock(startingChunk, startingBlock, new Vector3(list[i].x + xCorrect, -1f, list[i].z + zCorrect))) {
                notValid = true;
            }
            if (AManager<DesignManager>.getInstance().isBlockInMilitaryDesignations(Coordinate.FromChunkBlock(startingChunk, startingBlock + new Vector3(list[i].x + xCorrect, -1f, list[i].z + zCorrect)))) {
                notValid = true;
            }
			var response = Coordinate.FromChunkBlock(startingChunk, startingBlock + new Vector3(list[i].x + xCorrect, 0f, list[i].z + zCorrect));
			var colliders = Physics.OverlapSphere(response.world, 0.1f);
            foreach (Collider col in colliders) {
                if (col.transform.GetComponent<WildFauna>() != null) {
                    notValid = true;
                }
            }
        }
        ParseStandPos();
        if (!notValid) {
            RenderBlue();
            canBuild = true;
        } else {
            RenderRed();
            canBuild = false;
        }
    }

    /// <summary>
    /// Fills standPos2 with each standPos entry rotated by the footprint rule, reading the Vector2
    /// y as z; for example (1, -3) at rotation 180 becomes (-1, 3). The array is reallocated on
    /// each call, so its length always matches standPos.
    /// </summary>
    public void ParseStandPos() {
        float xCorrect = 0;
        float zCorrect = 0;
        standPos2 = new Vector2[standPos.Length];
        for (int i = 0; i < standPos.Length; i++) {
            if (rotation == 90) {
                xCorrect = standPos[i].y - standPos[i].x;
                zCorrect = -standPos[i].y - standPos[i].x;
            } else if (rotation == 270) {
                xCorrect = -standPos[i].y - standPos[i].x;
                zCorrect = -standPos[i].y + standPos[i].x;
            } else if (rotation == 180) {
                xCorrect = standPos[i].x * -2f;
                zCorrect = standPos[i].y * -2f;
            }
            standPos2[i] = new Vector2(standPos[i].x + xCorrect, standPos[i].y + zCorrect);
        }
    }

    /// <summary>
    /// Returns true only if stock meets every required amount; an empty requirement list returns
    /// true. Every entry is checked, even after one fails.
    /// </summary>
    public bool CheckResources() {
        bool gotResources = true;
        for (int i = 0; i < resourceTypes.Length; i++) {
            if (AManager<ResourceManager>.getInstance().materials[resourceTypes[i]] < resourceAmounts[i]) {
                gotResources = false;
            }
        }
        return gotResources;
    }

    /// <summary>
    /// Adds pace × craftingDelay × 0.3 per call and returns the progress capped at 1. With pace 1
    /// and craftingDelay 0.5 each call adds 0.15, so the seventh call stores 1.05 and returns 1.
    /// </summary>
    public float Build(float pace) {
        this.buildProgress += pace * craftingDelay * 0.3f;
        if (buildProgress < 1f) {
            return buildProgress;
        } else {
            return 1f;
        }
    }

    /// <summary>
    /// Completes construction. The shared steps apply the final material, mark the structure built,
    /// stamp ID 98 into the footprint (except for a tree structure), register it, hide the markers
    /// and parent it to the chunk object one chunk level below the anchor. The tag then selects
    /// extra setup. The tree branch and a failed furniture roll return early and leave crafter set.
    /// </summary>
    public void OnCreate() {
        RenderTextured();
        isBuilt = true;
        beingBuilt = false;
        if (transform.tag != "Tree Structure") {
            AddBlocks(98);
        }
        AManager<CraftingManager>.getInstance().StructureIsBuilt(this);
        HideAccessPoints();
        transform.parent = AManager<ChunkManager>.getInstance().chunkArray[(int)startingChunk.x, (int)startingChunk.y-1, (int)startingChunk.z].chunkObj;
        switch (transform.tag) {
            // A tree structure turns into a real tree. The anchor drops one chunk level if its
            // cell holds 97, that cell becomes a tree base, a TreeFlora is created with health 61
            // and registered, and the structure is removed from builtStructures.
            case ("Tree Structure"):
                if (AManager<ChunkManager>.getInstance().GetBlock(Coordinate.FromChunkBlock(startingChunk, startingBlock)).properties.getID() == 97) {
                    startingChunk.y -= 1;
                }
                float voxelSize = AManager<ChunkManager>.getInstance().voxelSize;
                AManager<ChunkManager>.getInstance().SetBlock(Coordinate.FromChunkBlock(startingChunk, startingBlock), BlockProperties.BlockTreeBase);
                Transform tempTree = Instantiate(AManager<AssetManager>.getInstance().tree, transform.position, Quaternion.identity) as Transform;
                tempTree.transform.parent = AManager<ChunkManager>.getInstance().chunkArray[(int)startingChunk.x, (int)startingChunk.y, (int)startingChunk.z].chunkObj.transform;
                tempTree.GetComponent<TreeFlora>().blockPos = new Vector3(startingBlock.x, 0, startingBlock.z);
                tempTree.GetComponent<TreeFlora>().chunkPos = startingChunk;
                AManager<TerrainObjectManager>.getInstance().AddTree(tempTree.GetComponent<TreeFlora>());
                tempTree.GetComponent<TreeFlora>().health = 61f;
                tempTree.GetComponent<TreeFlora>().Init();
                AManager<CraftingManager>.getInstance().builtStructures.Remove(this);
                return;
            case ("Door"):
                transform.FindChild("HingeObject").GetComponent<Door>().isBuilt = true;
                break;
            // The pennant banner is reset to identity rotation (rotation 0) and its child meshes
            // are enabled, and its wave animation plays.
            case ("Banner"):
                if (structureName == "Pennant Banner") {
                    transform.rotation = Quaternion.identity;
                    rotation = 0;
                    animation.CrossFade("wavy", 0.1f);
                    transform.FindChild("Box001").renderer.enabled = true;
                    transform.FindChild("Object001").renderer.enabled = true;
                    transform.FindChild("Object002").renderer.enabled = true;
                    transform.FindChild("Object003").renderer.enabled = true;
                    transform.FindChild("Object004").renderer.enabled = true;
                }
                break;
            case ("Lamp Post"):
                transform.Find("Point light").light.enabled = true;
                break;
            case ("Fireplace"):
                transform.Find("FIREPLACE01/Point light").light.enabled = true;
                transform.Find("FIREPLACE01/FIRE").particleSystem.Play();
                break;
            // A new campfire burns with fire 5 and light range 12, and turns grass directly under
            // each rotated unwalkable cell into dirt.
            case ("Campfire"):
                fire = 5f;
                transform.Find("Point light").light.enabled = true;
                transform.Find("Point light").light.range = 12f;
                transform.Find("FIRE").particleSystem.Play();
                audio.Play();
                var list = blocksUnwalkable;
                for (int i = 0; i < list.Count; i++) {
                    float xCorrect = 0;
                    float zCorrect = 0;
                    if (rotation == 90) {
                        xCorrect = list[i].z - list[i].x;
                        zCorrect = -list[i].z - list[i].x;
                    } else if (rotation == 270) {
                        xCorrect = -list[i].z - list[i].x;
                        zCorrect = -list[i].z + list[i].x;
                    } else if (rotation == 180) {
                        xCorrect = list[i].x * -2f;
                        zCorrect = list[i].z * -2f;
                    }
                    if (AManager<ChunkManager>.getInstance().GetBlock(Coordinate.FromChunkBlock(startingChunk, startingBlock + new Vector3(list[i].x + xCorrect, list[i].y - 1, list[i].z + zCorrect))).properties is BlockGrass) {
                        AManager<ChunkManager>.getInstance().SetBlock(Coordinate.FromChunkBlock(startingChunk, startingBlock + new Vector3(list[i].x + xCorrect, list[i].y - 1, list[i].z + zCorrect)), BlockProperties.BlockDirt);
                    }
                }
                break;
            case ("Sconce"):
                transform.Find("Point light").light.enabled = true;
                transform.Find("FIRE").particleSystem.Play();
                break;
            // The forge turns grass to dirt under its rotated unwalkable cells plus seven fixed
            // offsets forming an L along x -2 and z 2. Those seven are added after the rotation
            // step, so they are not rotated.
            case ("Forge"):
                var list2 = new List<Vector3>(blocksUnwalkable);
                for (int i = 0; i < list2.Count; i++) {
                    float xCorrect = 0;
                    float zCorrect = 0;
                    if (rotation == 90) {
                        xCorrect = list2[i].z - list2[i].x;
                        zCorrect = -list2[i].z - list2[i].x;
                    } else if (rotation == 270) {
                        xCorrect = -list2[i].z - list2[i].x;
                        zCorrect = -list2[i].z + list2[i].x;
                    } else if (rotation == 180) {
                        xCorrect = list2[i].x * -2f;
                        zCorrect = list2[i].z * -2f;
                    }
                    // The rotated offsets are stored back so the later loop adds them without any
                    // further correction.
                    list2[i] = new Vector3(list2[i].x + xCorrect, list2[i].y, list2[i].z + zCorrect);
                }
                list2.Add(new Vector3(-2, 0, -1));
                list2.Add(new Vector3(-2, 0, 0));
                list2.Add(new Vector3(-2, 0, 1));
                list2.Add(new Vector3(-2, 0, 2));
                list2.Add(new Vector3(-1, 0, 2));
                list2.Add(new Vector3(0, 0, 2));
                list2.Add(new Vector3(1, 0, 2));
                for (int i = 0; i < list2.Count; i++) {
                    if (AManager<ChunkManager>.getInstance().GetBlock(Coordinate.FromChunkBlock(startingChunk, startingBlock + new Vector3(list2[i].x, list2[i].y - 1, list2[i].z))).properties is BlockGrass) {
                        AManager<ChunkManager>.getInstance().SetBlock(Coordinate.FromChunkBlock(startingChunk, startingBlock + new Vector3(list2[i].x, list2[i].y - 1, list2[i].z)), BlockProperties.BlockDirt);
                    }
                }
                AManager<CraftingManager>.getInstance().AddWorkshop(this);
                break;
            case ("Anvil"):
                AManager<CraftingManager>.getInstance().AddWorkshop(this);
                break;
            case ("Loom"):
                AManager<CraftingManager>.getInstance().AddWorkshop(this);
                break;
            case ("Timbering Bench"):
                AManager<CraftingManager>.getInstance().AddWorkshop(this);
                break;
            case ("Tanning Rack"):
                AManager<CraftingManager>.getInstance().AddWorkshop(this);
                break;
            case ("Workbench"):
                AManager<CraftingManager>.getInstance().AddWorkshop(this);
                break;
            case ("Bed"):
                AManager<CraftingManager>.getInstance().bedStructures.Add(this);
                break;
            case ("Chair"):
                AManager<CraftingManager>.getInstance().chairStructures.Add(this);
                break;
            case ("Bench"):
                AManager<CraftingManager>.getInstance().chairStructures.Add(this);
                break;
            case ("ArcherTarget"):
                // Targets and dummies get 130 to 159 health (integer Random.Range excludes 160)
                // plus 8 per Engineer level of the crafter, so level 3 adds 24; crafter must be
                // set at this point.
                health = UnityEngine.Random.Range(130, 160) + (crafter.getProfession(typeof(Timber_and_Stone.Profession.Human.Engineer)).getLevel() * 8);
                break;
            case ("Dummy"):
                health = UnityEngine.Random.Range(130, 160) + (crafter.getProfession(typeof(Timber_and_Stone.Profession.Human.Engineer)).getLevel() * 8);
                break;
            case ("Trough"):
                AManager<CraftingManager>.getInstance().troughStructures.Add(this);
                break;
            case ("Table"):
                // Half of the time (Range(0, 2) is 0 or 1) a Table with resourceObjIndex 52 is
                // swapped for buildObjects[53]; otherwise the method returns early.
                if (resourceObjIndex == 52 && UnityEngine.Random.Range(0, 2) > 0) {
                    // Swap pattern shared with the branches below. The replacement is set up as
                    // already built, stamped with ID 98, textured and registered; then this
                    // structure is deconstructed without refund or storage loss. Because
                    // DeConstruct stamps ID 0 over this footprint, the replacement stamps 98 a
                    // second time to restore any cells the two share.
                    Transform tempStruc = Instantiate(AManager<ResourceManager>.getInstance().buildObjects[53], transform.position, transform.rotation) as Transform;
                    tempStruc.GetComponent<BuildStructure>().Init(false);
                    tempStruc.GetComponent<BuildStructure>().choosing = false;
                    tempStruc.GetComponent<BuildStructure>().isBuilt = true;
                    tempStruc.GetComponent<BuildStructure>().beingBuilt = false;
                    tempStruc.GetComponent<BuildStructure>().rotation = rotation;
                    tempStruc.GetComponent<BuildStructure>().AddBlocks(98);
                    tempStruc.GetComponent<BuildStructure>().RenderTextured();
                    AManager<CraftingManager>.getInstance().StructureIsBuilt(tempStruc.GetComponent<BuildStructure>());
                    tempStruc.GetComponent<BuildStructure>().HideAccessPoints();
                    tempStruc.parent = AManager<ChunkManager>.getInstance().chunkArray[(int)startingChunk.x, (int)startingChunk.y - 1, (int)startingChunk.z].chunkObj;
                    DeConstruct(false, false, false);
                    tempStruc.GetComponent<BuildStructure>().AddBlocks(98);
                } else {
                    return;
                }
                break;
            case ("Resource Crate"):
				// Resource crates swap three times in four (sr is 1 to 3, picking buildObjects 48
				// to 50) and first get a random yaw of -8 to 7 degrees. That yaw is also stored in
				// rotation, so the replacement's offsets get no rotation correction.
				int sr = UnityEngine.Random.Range(0, 4);
				rotation = UnityEngine.Random.Range (-8, 8);
				transform.Rotate(new Vector3(0, rotation, 0));
				if (sr > 0) {
					Transform furniture = AManager<ResourceManager>.getInstance().buildObjects[47 + sr];
					Transform tempStruc = Instantiate(furniture, transform.position, transform.rotation) as Transform;
					tempStruc.GetComponent<BuildStructure>().Init(false);
					tempStruc.GetComponent<BuildStructure>().choosing = false;
					tempStruc.GetComponent<BuildStructure>().isBuilt = true;
					tempStruc.GetComponent<BuildStructure>().beingBuilt = false;
					tempStruc.GetComponent<BuildStructure>().rotation = rotation;
					tempStruc.GetComponent<BuildStructure>().AddBlocks(98);
					tempStruc.GetComponent<BuildStructure>().RenderTextured();
					AManager<CraftingManager>.getInstance().StructureIsBuilt(tempStruc.GetComponent<BuildStructure>());
					tempStruc.GetComponent<BuildStructure>().HideAccessPoints();
					tempStruc.GetComponent<BuildStructure>().ParseStandPos();
					tempStruc.parent = AManager<ChunkManager>.getInstance().chunkArray[(int)startingChunk.x, (int)startingChunk.y - 1, (int)startingChunk.z].chunkObj;
					DeConstruct(false, false, false);
					tempStruc.GetComponent<BuildStructure>().AddBlocks(98);
				} else {
					return;
				}
                break;
            case ("Food Crate"):
				// Food crates follow the same rule, picking buildObjects 78 to 80.
				int fc = UnityEngine.Random.Range(0, 4);
				rotation = UnityEngine.Random.Range (-8, 8);
				transform.Rotate(new Vector3(0, rotation, 0));
				if (fc > 0) {
					Transform furniture = AManager<ResourceManager>.getInstance().buildObjects[77 + fc];
					Transform tempStruc = Instantiate(furniture, transform.position, transform.rotation) as Transform;
					tempStruc.GetComponent<BuildStructure>().Init(false);
					tempStruc.GetComponent<BuildStructure>().choosing = false;
					tempStruc.GetComponent<BuildStructure>().isBuilt = true;
					tempStruc.GetComponent<BuildStructure>().beingBuilt = false;
					tempStruc.GetComponent<BuildStructure>().rotation = rotation;
					tempStruc.GetComponent<BuildStructure>().AddBlocks(98);
					tempStruc.GetComponent<BuildStructure>().RenderTextured();
					AManager<CraftingManager>.getInstance().StructureIsBuilt(tempStruc.GetComponent<BuildStructure>());
					tempStruc.GetComponent<BuildStructure>().HideAccessPoints();
					tempStruc.GetComponent<BuildStructure>().ParseStandPos();
					tempStruc.parent = AManager<ChunkManager>.getInstance().chunkArray[(int)startingChunk.x, (int)startingChunk.y - 1, (int)startingChunk.z].chunkObj;
					DeConstruct(false, false, false);
					tempStruc.GetComponent<BuildStructure>().AddBlocks(98);
				} else {
					return;
				}
                break;
            case ("Food Barrel"):
				// Food barrels turn by a random multiple of 90 degrees and are swapped for
				// buildObjects[51] half of the time.
				int fb = UnityEngine.Random.Range(0, 2);
				rotation = UnityEngine.Random.Range(0, 4) * 90;
				transform.Rotate(new Vector3(0, rotation, 0));
				if (fb > 0) {
					Transform furniture = AManager<ResourceManager>.getInstance().buildObjects[51];
					Transform tempStruc = Instantiate(furniture, transform.position, transform.rotation) as Transform;
					tempStruc.GetComponent<BuildStructure>().Init(false);
					tempStruc.GetComponent<BuildStructure>().choosing = false;
					tempStruc.GetComponent<BuildStructure>().isBuilt = true;
					tempStruc.GetComponent<BuildStructure>().rotation = rotation;
					tempStruc.GetComponent<BuildStructure>().beingBuilt = false;
					tempStruc.GetComponent<BuildStructure>().AddBlocks(98);
					tempStruc.GetComponent<BuildStructure>().RenderTextured();
					AManager<CraftingManager>.getInstance().StructureIsBuilt(tempStruc.GetComponent<BuildStructure>());
					tempStruc.GetComponent<BuildStructure>().HideAccessPoints();
					tempStruc.GetComponent<BuildStructure>().ParseStandPos();
					tempStruc.parent = AManager<ChunkManager>.getInstance().chunkArray[(int)startingChunk.x, (int)startingChunk.y - 1, (int)startingChunk.z].chunkObj;
					DeConstruct(false, false, false);
					tempStruc.GetComponent<BuildStructure>().AddBlocks(98);
				} else {
					return;
				}
                break;
            case ("Fish Rack"):
                // Fish racks are swapped for buildObjects[57] half of the time.
                if (UnityEngine.Random.Range(0, 2) > 0) {
                    Transform tempStruc = Instantiate(AManager<ResourceManager>.getInstance().buildObjects[57], transform.position, transform.rotation) as Transform;
                    tempStruc.GetComponent<BuildStructure>().Init(false);
                    tempStruc.GetComponent<BuildStructure>().choosing = false;
                    tempStruc.GetComponent<BuildStructure>().isBuilt = true;
                    tempStruc.GetComponent<BuildStructure>().beingBuilt = false;
                    tempStruc.GetComponent<BuildStructure>().rotation = rotation;
                    tempStruc.GetComponent<BuildStructure>().AddBlocks(98);
                    tempStruc.GetComponent<BuildStructure>().RenderTextured();
                    AManager<CraftingManager>.getInstance().StructureIsBuilt(tempStruc.GetComponent<BuildStructure>());
                    tempStruc.GetComponent<BuildStructure>().HideAccessPoints();
                    tempStruc.GetComponent<BuildStructure>().ParseStandPos();
                    tempStruc.parent = AManager<ChunkManager>.getInstance().chunkArray[(int)startingChunk.x, (int)startingChunk.y - 1, (int)startingChunk.z].chunkObj;
                    DeConstruct(false, false, false);
                    tempStruc.GetComponent<BuildStructure>().AddBlocks(98);
                } else {
                    return;
                }
                break;
        }
        crafter = null;
    }

    /// <summary>
    /// True only if an Occupiable exists and reports itself occupied.
    /// </summary>
    public bool isOccupied() {
        var occ = GetComponent<Occupiable>();
        return (occ != null && occ.isOccupied());
    }

    /// <summary>
    /// Removes the structure, in this order: the occupant is interrupted and the footprint cleared
    /// with ID 0; resources are refunded if asked; storage walk tasks are reset; stored goods are
    /// trimmed to the reduced capacity if asked; the structure is unregistered; finally it is
    /// either queued for rebuild or destroyed.
    /// </summary>
    public void DeConstruct(bool rebuild, bool returnResources, bool reduceStorage) {
        Occupiable occ = GetComponent<Occupiable>();
		if (occ != null && occ.isOccupied()) {
            occ.unit.interruptTask();
        }
        AddBlocks(0);

        var crafting = AManager<CraftingManager>.getInstance();
        var resource = AManager<ResourceManager>.getInstance();
		if (returnResources) {
			// Refunds this structure's cost and then each lower tier's cost reached through
			// downgradeObj, so removing a tier-2 store whose downgradeObj is tier 1 returns both
			// costs.
			var downgrade = this;
			while (true) {
				for (int i = 0; i < downgrade.resourceTypes.Length; i++) {
					resource.AddResource (downgrade.resourceTypes [i], downgrade.resourceAmounts [i]);
				}
				if (downgrade.downgradeObj == null) {
					break;
                }
                else {
					downgrade = downgrade.downgradeObj.GetComponent<BuildStructure> ();
				}
			}
		}
        // Any living unit whose walk-to-storage task includes this structure's storage type has
        // that task reset.
        if (storageIndex > 0) {
			foreach (Transform transform in AManager<UnitManager>.getInstance().allAliveUnits) {
				ALivingEntity unit;
                if (Timber_and_Stone.Utility.Extension_Methods.OutComponent<ALivingEntity>(transform, out unit)) {
                    var task = unit.getTaskStackTask<Timber_and_Stone.Tasks.TaskWalkToStorage>();
                    if(task != null && task.storageTypes.Contains(storageIndex)) {
                        task.reset();
                    }
                }
            }
        }

        // Random materials of the stockpile are removed one unit at a time until the stored amount
        // fits the capacity minus this structure's share; with cap 500, storageAmount 200 and 350
        // stored, removal continues until 300 remain. A wagon does this for every stockpile index
        // from 1.
        if (storageIndex > 0 && tag != "Wagon" && reduceStorage) {
			while (resource.currentStored[storageIndex] > resource.GetStorageCap(storageIndex) - storageAmount) {
				// storageTable[index] lists the material indexes of that stockpile; a pick with no
				// stock removes nothing and the loop draws again.
				var mat = resource.storageTable[storageIndex][UnityEngine.Random.Range(0,resource.storageTable[storageIndex].Count)];
				if (resource.materials[mat] > 0)
                {
					resource.ReduceResource(mat, 1);
					resource.UpdateStored();
				}
			}
		} else if (tag == "Wagon" && reduceStorage) {
			for (int j = 1; j < resource.storageTable.Length; j++) {
				while (resource.currentStored[j] > resource.GetStorageCap(j) - storageAmount) {
					var mat = resource.storageTable[j][UnityEngine.Random.Range(0,resource.storageTable[j].Count)];
					if (resource.materials[mat] > 0) {
						resource.ReduceResource(mat, 1);
						resource.UpdateStored();
					}
				}
			}
		}
        crafting.RemoveStructure(this);
        // Targets and dummies with rebuild set stay in the world as a yellow, unbuilt shell with
        // progress 0 and are queued again with CraftingManager. Every other case moves any sleeper
        // onto the structure's position, squares it up and turns it -90 degrees, then destroys the
        // object.
        if (rebuild) {
            if (tag == "ArcherTarget" || tag == "Dummy") {
                isBuilt = false;
                canBuild = true;
                RenderYellow();
                buildProgress = 0;
                AManager<CraftingManager>.getInstance().AddStructure(transform);
            } else {
                if (sleeper != null) {
                    sleeper.position = transform.position;
                    sleeper.GetComponent<ALivingEntity>().SquareUp(true);
                    sleeper.rotation = transform.rotation;
                    sleeper.Rotate(new Vector3(0, -90, 0));
                    Debug.Log(sleeper);
                }
                Destroy(gameObject);
            }
        } else {
            if (sleeper != null) {
                sleeper.position = transform.position;
                sleeper.GetComponent<ALivingEntity>().SquareUp(true);
                sleeper.rotation = transform.rotation;
                sleeper.Rotate(new Vector3(0, -90, 0));
                Debug.Log(sleeper);
            }
            Destroy(gameObject);
        }
    }

    /// <summary>
    /// Aborts an unfinished structure: interrupts the crafter, notifies CraftingManager, clears the
    /// footprint to ID 0 and destroys the object.
    /// </summary>
    public void CancelConstruction() {
        if (crafter != null) {
            crafter.interruptTask();
        }
        AManager<CraftingManager>.getInstance().CancelConstruction(this);
        AddBlocks(0);
        Destroy(gameObject);
    }

    /// <summary>
    /// Shows the access markers; a built ballista also passes the selection on to its Ballista
    /// component.
    /// </summary>
    public void Select() {
        ShowAccessPoints();
        if (transform.tag == "Ballista" && isBuilt) {
            GetComponent<Ballista>().Select();
            return;
        }
    }

    /// <summary>
    /// Markers stay visible on an unbuilt structure after deselection and are hidden only once it
    /// is built.
    /// </summary>
    public void Deselect() {
        if (transform.tag == "Ballista") {
            GetComponent<Ballista>().Deselect();
        }
        if (isBuilt) {
            HideAccessPoints();
        }
    }

    /// <summary>
    /// The three Render methods swap the material of each child renderer except those tagged
    /// Particles or Access Point, so effects and markers keep their own look.
    /// </summary>
    public void RenderBlue() {
        var renderers = GetComponentsInChildren<Renderer>();
        foreach (Renderer renderer in renderers) {
            if (renderer.transform.tag != "Particles" && renderer.transform.tag != "Access Point") {
                renderer.material = transBlue;
            }
        }
    }

    public void RenderYellow() {
        var renderers = GetComponentsInChildren<Renderer>();
        foreach (Renderer renderer in renderers) {
            if (renderer.transform.tag != "Particles" && renderer.transform.tag != "Access Point") {
                renderer.material = transYellow;
            }
        }
    }

    public void RenderRed() {
        var renderers = GetComponentsInChildren<Renderer>();
        foreach (Renderer renderer in renderers) {
            if (renderer.transform.tag != "Particles" && renderer.transform.tag != "Access Point") {
                renderer.material = transRed;
            }
        }
    }

    /// <summary>
    /// Toggles only renderers tagged Access Point and leaves the structure's own renderers
    /// unchanged.
    /// </summary>
    public void ShowAccessPoints() {
        var renderers = GetComponentsInChildren<Renderer>();
        foreach (Renderer renderer in renderers) {
            if (renderer.transform.tag == "Access Point") {
                renderer.enabled = true;
            }
        }
    }

    public void HideAccessPoints() {
        var renderers = GetComponentsInChildren<Renderer>();
        foreach (Renderer renderer in renderers) {
            if (renderer.transform.tag == "Access Point") {
                renderer.enabled = false;
            }
        }
    }

    /// <summary>
    /// Restores the final material on each renderer that is neither an effect nor a marker.
    /// </summary>
    public void RenderTextured() {
        var renderers = GetComponentsInChildren<Renderer>();
        foreach (Renderer renderer in renderers) {
            if (renderer.transform.tag != "Particles" && renderer.transform.tag != "Access Point") {
                renderer.material = textures;
                var temp = renderer.transform.renderer.sharedMaterial;
                renderer.transform.renderer.sharedMaterial = temp;
            }
        }
    }

    /// <summary>
    /// Builds the slash-separated text record. The field order is fixed and every field ends in a
    /// slash, so a reader that splits on '/' depends on this order. A ballista stores its barrel x
    /// angle, loaded, autoFire, autoReload, showTargetZone and barrel z angle in the slots that
    /// other structures use for fire, infantry, fisherman, woodchopper, builder and fuelLevel.
    /// </summary>
    public string GetSaveLine() {
        string writeLine = string.Empty;
        writeLine += resourceObjIndex + "/";
        writeLine += transform.position.x + "/" + transform.position.y + "/" + transform.position.z + "/";
        writeLine += rotation + "/";
        writeLine += startingChunk.x + "/" + startingChunk.y + "/" + startingChunk.z + "/";
        writeLine += startingBlock.x + "/" + startingBlock.y + "/" + startingBlock.z + "/";
        // Two constant 6 fields and a blank field fill fixed slots, so the fields after them keep
        // their positions.
        writeLine += 6 + "/" + 6 + "/";
        writeLine += woodFuel + "/" + coalFuel + "/";
        writeLine += " /";
        if (transform.tag == "Ballista") {
            writeLine += GetComponent<Ballista>().barrel.localEulerAngles.x + "/";
        } else {
            writeLine += fire + "/";
        }
        writeLine += health + "/";
        writeLine += stonemason + "/";
        writeLine += blacksmith + "/";
        writeLine += tailor + "/";
        writeLine += carpenter + "/";
        writeLine += archer + "/";
        if (transform.tag == "Ballista") {
            writeLine += GetComponent<Ballista>().loaded + "/";
        } else {
            writeLine += infantry + "/";
        }
        if (transform.tag == "Ballista") {
            writeLine += GetComponent<Ballista>().autoFire + "/";
        } else {
            writeLine += fisherman + "/";
        }
        if (transform.tag == "Ballista") {
            writeLine += GetComponent<Ballista>().autoReload + "/";
        } else {
            writeLine += woodchopper + "/";
        }
        if (transform.tag == "Ballista") {
            writeLine += GetComponent<Ballista>().showTargetZone + "/";
        } else {
            writeLine += builder + "/";
        }
        writeLine += miner + "/";
        writeLine += farmer + "/";
        writeLine += herder + "/";
        writeLine += forager + "/";
        writeLine += trader + "/";
        writeLine += engineer + "/";
        if (transform.tag == "Ballista") {
            writeLine += GetComponent<Ballista>().barrel.localEulerAngles.z + "/";
        } else {
            writeLine += fuelLevel + "/";
        }
        writeLine += bedOwned + "/";
        writeLine += bedFree + "/";
        writeLine += bedAssigned + "/";
        writeLine += ownerName + "/";
        writeLine += adventurer + "/";
        return writeLine;
    }

    /// <summary>
    /// Uses the unit's current coordinate.
    /// </summary>
    public Vector3[] GetWorkingPositions(APlayableEntity unit) {
        return GetWorkingPositions(unit.coordinate);
    }
    /// <summary>
    /// Returns the stand cell nearest to position by world distance, as chunk and block, or null
    /// when none passes. Each rotated stand offset is normalised; cells that are broken, not
    /// walkable or over water are skipped, and a cell moves up or down one chunk level when
    /// WalkableBlock returns 1 or 2. A stand cell equal to position is returned at once, before the
    /// walkability test. standPos2 must be current.
    /// </summary>
    public Vector3[] GetWorkingPositions(Coordinate position) {
        var fin = new Vector3[2];
        float maxDis = 9999;
        for (int i = 0; i < standPos2.Length; i++) {
            var testStand = new Vector3[2];
            testStand[0] = startingChunk;
            testStand[1] = startingBlock + new Vector3(standPos2[i].x, 0f, standPos2[i].y);
            // These loops wrap x and z into 0 to 31 however far they stray, unlike the single step
            // in SetStartPositions.
            while (testStand[1].x < 0) {
                testStand[0].x -= 1;
                testStand[1].x = 32 + testStand[1].x;
            }
            while (testStand[1].x > 31) {
                testStand[0].x += 1;
                testStand[1].x = testStand[1].x - 32;
            }
            // The block height is moved entirely into chunk y, leaving block y at 0.
            while (testStand[1].y < 0) {
                testStand[0].y += testStand[1].y;
                testStand[1].y = 0;
            }
            while (testStand[1].y > 0) {
                testStand[0].y += testStand[1].y;
                testStand[1].y = 0;
            }
            while (testStand[1].z < 0) {
                testStand[0].z -= 1;
                testStand[1].z = 32 + testStand[1].z;
            }
            while (testStand[1].z > 31) {
                testStand[0].z += 1;
                testStand[1].z = testStand[1].z - 32;
            }
            if (AManager<ChunkManager>.getInstance().BrokenPosition(testStand[0], testStand[1])) {
                continue;
            }
            if ((position.chunk == testStand[0] && position.block == testStand[1])) {
                return testStand;
            }
            int testHeight = AManager<ChunkManager>.getInstance().WalkableBlock(testStand[0], testStand[1], Vector3.zero, false, true, true, false);
            if (testHeight == -1) {
                continue;
            }
            if (AManager<ChunkManager>.getInstance().GetBlock(Coordinate.FromChunkBlock(testStand[0], testStand[1] + Vector3.down)).properties is BlockWater) {
                continue;
            }
            if (testHeight == 1) {
                testStand[0] += Vector3.up;
            }
            if (testHeight == 2) {
                testStand[0] += Vector3.down;
            }
            float dis = Vector3.Distance(position.world, AManager<ChunkManager>.getInstance().GetWorldPosition(testStand[0], testStand[1]));
            if (dis < maxDis) {
                fin = testStand;
                maxDis = dis;
            }
        }
        // maxDis drops below its 9999 start only when some candidate is measured, so a value above
        // 1000 means either none was found or the nearest lies more than 1000 units away.
        if (maxDis > 1000) {
            return null;
        }
        return fin;
    }

    /// <summary>
    /// Lists every usable stand cell for the unit. It applies the same broken, walkability (here
    /// with the unit's collider) and water tests and the same height shift as GetWorkingPositions,
    /// but never returns early on a match. The result is an empty array, not null, when no cell
    /// qualifies.
    /// </summary>
    public Coordinate[] GetAllWorkingPositions(ALivingEntity unit) {
        var locations = new List<Coordinate>();

        for(int standingPositionIndex = 0; standingPositionIndex < standPos2.Length; standingPositionIndex++) {
            var standingPositionBlockCoordinate = Coordinate.FromChunkBlock(startingChunk, startingBlock + new Vector3(standPos2[standingPositionIndex].x, 0, standPos2[standingPositionIndex].y));
            if (AManager<ChunkManager>.getInstance().BrokenPosition(standingPositionBlockCoordinate.chunk, standingPositionBlockCoordinate.block)) {
                //Not traversable
                continue;
            }
            int heightDifference = AManager<ChunkManager>.getInstance().WalkableBlock(standingPositionBlockCoordinate.chunk, standingPositionBlockCoordinate.block, Vector3.zero, false, true, true, false, unit.collider);
            if (heightDifference == -1) {
                //Cannot stand here
                continue;
            }
            if (AManager<ChunkManager>.getInstance().GetBlock(Coordinate.FromChunkBlock(standingPositionBlockCoordinate.chunk, standingPositionBlockCoordinate.block + Vector3.down)).properties is BlockWater) {
                continue;
            }
            if (heightDifference == 1) {
                standingPositionBlockCoordinate = Coordinate.FromChunkBlock(standingPositionBlockCoordinate.chunk + Vector3.up, standingPositionBlockCoordinate.block);
            }
            if (heightDifference == 2) {
                standingPositionBlockCoordinate = Coordinate.FromChunkBlock(standingPositionBlockCoordinate.chunk + Vector3.down, standingPositionBlockCoordinate.block);
            }
            locations.Add(standingPositionBlockCoordinate);
        }
        return locations.ToArray();
    }

    /// <summary>
    /// Turns on every child renderer except the one named HIGHLIGHT, then turns the access markers
    /// off again if the structure is built.
    /// </summary>
    public void Show() {
        var renderers = GetComponentsInChildren<Renderer>();
        foreach (Renderer renderer in renderers) {
            if (renderer.transform.name != "HIGHLIGHT") {
                renderer.enabled = true;
            }
            if (renderer.transform.tag == "Access Point" && isBuilt) {
                renderer.enabled = false;
            }
        }
    }

    /// <summary>
    /// Sets the lamp light each frame for a built lamp post, with earlier checks taking priority:
    /// blacksmith forces it off, hours before 6 or after 18 light it, and option flag 5 keeps it
    /// lit by day.
    /// </summary>
    public void LampLight() {
        if (!isBuilt) {
            return;
        }
        if (stonemason) { //using Stonemason as an override
            transform.Find("Point light").light.enabled = true;
        } else if (blacksmith) {
            transform.Find("Point light").light.enabled = false;
        } else if (AManager<TimeManager>.getInstance().hour < 6 || AManager<TimeManager>.getInstance().hour > 18) {
            transform.Find("Point light").light.enabled = true;
        } else if (AManager<Options>.getInstance().toggleOptions[5]) {
            transform.Find("Point light").light.enabled = true;
        } else {
            transform.Find("Point light").light.enabled = false;
        }
    }

    /// <summary>
    /// Burns fire down by 0.005 per second of game time. From a full 5 it takes 800 seconds to fall
    /// below 1, after which the light range follows 12 × fire. At 1000 seconds it goes out and
    /// light, flames and sound stop. Update calls this for both campfire tags, whether or not the
    /// fire is built.
    /// </summary>
    public void Campfire() {
        fire -= 0.005f * Time.deltaTime;
        if (fire < 1f) {
            transform.Find("Point light").light.range = 12f * fire;
        }
        if (fire < 0f) {
            transform.Find("Point light").light.enabled = false;
            transform.Find("FIRE").particleSystem.Stop();
            audio.Pause();
        }
    }

    /// <summary>
    /// Same countdown at 0.0015 per second, but a goblin fire that runs out destroys its object.
    /// </summary>
    public void GoblinFire() {
        fire -= 0.0015f * Time.deltaTime;
        if (fire < 1f) {
            transform.Find("Point light").light.range = 12f * fire;
        }
        if (fire < 0f) {
            Destroy(gameObject);
        }
    }

    /// <summary>
    /// Arrows stick into a built structure other than an archery target and deal 10 to 19 damage
    /// (integer Range excludes 20); a ballista ignores arrows whose weapon index is 104. If the
    /// structure survives and the arrow carries a fire object, the structure ignites with
    /// probability flammability.
    /// </summary>
    public virtual void OnTriggerEnter (Collider collider) {
        if (collider.transform.tag == "Arrow" && isBuilt && transform.tag != "ArcherTarget") {
            if (transform.tag == "Ballista") {
                if (collider.transform.GetComponent<Arrow>().arrowWeapon.index == 104) {
                    return;
                }
            }
            // Making the arrow a child means it moves with the structure and is destroyed with it.
            collider.transform.parent = transform;
            collider.GetComponent<Arrow>().Stick();
            TakeDamage(null, UnityEngine.Random.Range(10, 20), 0);
            if (health > 0) {
                if (collider.GetComponent<Arrow>().fireObj != null) {
                    if (UnityEngine.Random.Range(0f, 1f) < flammability) {
                        CreateStructureFire();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Spawns a fire effect at up to one 0.2 step from the structure in x and z and 0.1 above it,
    /// tipped -90 degrees about x, and binds it to this structure through Fire.Init. TakeDamage
    /// reports a destruction from such a source as burning down.
    /// </summary>
    public void CreateStructureFire() {
        onFire = true;
        var furniture = AManager<AssetManager>.getInstance().fireObj;
        var tempStruc = Instantiate(furniture, transform.position + new Vector3(UnityEngine.Random.Range(-1,2) * 0.2f, 0.1f, UnityEngine.Random.Range(-1, 2) * 0.2f), Quaternion.identity) as Transform;
        tempStruc.Rotate(new Vector3(-90, 0, 0));
        tempStruc.GetComponent<Fire>().Init(transform);
    }

    /// <summary>
    /// Replaces a door with its frame. The crafter is interrupted and the footprint cleared to ID
    /// 0; then, if a frame prefab is set, the frame gets the same parent, anchor and rotation and
    /// stamps ID 98. The door is then unregistered and destroyed.
    /// </summary>
    public void KickDoorOpen() {
        if (crafter != null) {
            crafter.interruptTask();
        }
        AddBlocks(0);
        if (doorFrameObj != null) {
            var result = (GameObject)Instantiate(doorFrameObj, transform.position, transform.rotation);
            Transform newDoorFrame = result.transform;
            newDoorFrame.parent = transform.parent;
            // The frame is added to builtStructures directly; OnCreate is not called for it here.
            AManager<CraftingManager>.getInstance().builtStructures.Add(newDoorFrame.GetComponent<BuildStructure>());
            newDoorFrame.GetComponent<BuildStructure>().startingChunk = startingChunk;
            newDoorFrame.GetComponent<BuildStructure>().startingBlock = startingBlock;
            newDoorFrame.GetComponent<BuildStructure>().rotation = rotation;
            newDoorFrame.GetComponent<BuildStructure>().Init(false);
            newDoorFrame.GetComponent<BuildStructure>().AddBlocks(98);
        }
        AManager<CraftingManager>.getInstance().RemoveStructure(this);
        Destroy(gameObject);
    }

    /// <summary>
    /// Draws this structure's immediate-mode window beside its screen position: x is the viewport x
    /// in pixels plus 20, and y flips viewport y because GUI coordinates grow downward. Most
    /// windows set mouseInGUI while the cursor is inside. Unbuilt structures get the cost window.
    /// Built ones get the storage window when storageIndex is above 0, and otherwise a confirm
    /// dialog, a workshop tool window or a window chosen by tag.
    /// </summary>
    public void GUIwindow() {
        GUIManager gm = AManager<GUIManager>.getInstance();
        GUI.skin = gm.skin;
        var screenPos = Camera.main.WorldToViewportPoint(transform.position);
        Rect rect = new Rect(0f, 0f, 0f, 0f);
        var count = 0;
        if (!isBuilt) {
            var adjustment = 188;
            rect = new Rect(Screen.width * screenPos.x + 20, Screen.height - Screen.height * screenPos.y, 276, adjustment);
            if (rect.Contains(Event.current.mousePosition)) {
                gm.mouseInGUI = true;
            }
            gm.DrawWindow(rect, structureName, false);
            if (gm.DrawButton(new Rect(rect.xMin + 26, rect.yMin + 34, rect.width - 48, 28), "Cancel Construction")) {
                CancelConstruction();
            }
            count = 0;
            gm.DrawTextCenteredWhite(new Rect(rect.xMin, rect.yMin + 68, rect.width, 24), "Required Resources:");
            // Resource icons are spread over equal columns. An amount drawn in gray means stock is
            // below the requirement, and GUI.color is reset to white after each entry.
            var width = rect.width / resourceTypes.Length;
            for (int i = 0; i < resourceTypes.Length; i++) {
                GUI.DrawTexture(new Rect(rect.x - 18 + (width * i) + (width / 2f), rect.y + 98, 32, 32), Resource.FromID(resourceTypes[i]).icon);
                GUI.Label(new Rect(rect.x - 18 + (width * i) + (width / 2f), rect.y + 98, 32, 32), new GUIContent(string.Empty, "resource tooltip/"+Resource.FromID(resourceTypes[i]).index));
                if (AManager<ResourceManager>.getInstance().materials[resourceTypes[i]] < resourceAmounts[i]) {
                    GUI.color = UnityEngine.Color.gray;
                }
                gm.DrawTextLeftWhite(new Rect(rect.x + 20 - 18 + (width * i) + (width / 2f), rect.y + 98 + 18, 32, 32), string.Empty + resourceAmounts[i], GUI.color);
                GUI.color = UnityEngine.Color.white;
            }
            gm.DrawTextLeftWhite(new Rect(rect.xMax - 188, rect.yMax - 30, 168, 24), "Crafted by:");
            GUI.DrawTexture(new Rect(rect.xMax - 66, rect.yMax - 40, 32, 32), AManager<AssetManager>.getInstance().GetSkillIconFromProfession(requiredCrafter));
            GUI.Label(new Rect(rect.xMax - 66, rect.yMax - 40, 32, 32), new GUIContent(string.Empty, "skill tooltip/" + requiredCrafterLevel + "/" + requiredCrafter));
            gm.DrawTextLeftWhite(new Rect(rect.xMax - 66 + 18, rect.yMax - 42 + 16, 72, 28), "Lv." + requiredCrafterLevel);
        } else {
			if (storageIndex > 0) {
				var text = string.Empty;
				// Confirm step for storage. The warning replaces the safe message when current
				// stock exceeds the capacity left after removing storageAmount, which for a wagon
				// is checked for indexes 1 to 9. Deconstruct here refunds the cost and trims
				// storage.
				if (confirmRemove) {
					rect = new Rect(Screen.width * screenPos.x + 20 - 50, Screen.height - Screen.height * screenPos.y, 400, 172);
					if (rect.Contains(Event.current.mousePosition)) {
						gm.mouseInGUI = true;
					}
					gm.DrawWindow(rect, structureName, false);
					if (tag == "Wagon") {
						text = "The stockpile capacities are high enough to allow you to deconstruct this structure without loss in resources.";
						for (int i = 1; i < 10; i++) {
							if (AManager<ResourceManager>.getInstance().currentStored[i] > AManager<ResourceManager>.getInstance().GetStorageCap(i) - storageAmount) {
								text = "Warning: Destroying this structure will reduce the storage capacity below your current amounts, resulting in loss of resources.";
							}
						}
					} else {
                        text = "The stockpile capacities are high enough to allow you to deconstruct this structure without loss in resources.";
						if (AManager<ResourceManager>.getInstance().currentStored[storageIndex] > AManager<ResourceManager>.getInstance().GetStorageCap(storageIndex) - storageAmount) {
							text = "Warning: Destroying this structure will reduce the storage capacity below your current amounts, resulting in loss of resources.";
						}
					}
                    gm.DrawTextCenteredBlack(new Rect(rect.xMin + 8, rect.yMin + 32, rect.width - 16, 96), text);
					if (gm.DrawButton(new Rect(rect.xMin + 26, rect.yMax - 42, 160, 28), "Deconstruct")) {
						DeConstruct(false, true, true);
					}
					if (gm.DrawButton(new Rect(rect.xMax - 186, rect.yMax - 42, 160, 28), "Cancel")) {
						confirmRemove = false;
					}
				} else {
					if (upgradeObj != null) {
						rect = new Rect(Screen.width * screenPos.x + 20, Screen.height - Screen.height * screenPos.y, 320, 180);
						if (rect.Contains(Event.current.mousePosition)) {
							gm.mouseInGUI = true;
						}
						gm.DrawWindow(rect, structureName, false);
						// Stock and capacity are floored and passed through FormatNumberPostfix
						// for display.
						text = "Current Storage: "+Timber_and_Stone.Utility.Utility.FormatNumberPostfix(Mathf.FloorToInt(AManager<ResourceManager>.getInstance().currentStored[storageIndex]))+" / "+Timber_and_Stone.Utility.Utility.FormatNumberPostfix(Mathf.FloorToInt(AManager<ResourceManager>.getInstance().GetStorageCap(storageIndex)))+" \n"+structureName+" provides "+storageAmount+".";
                        gm.DrawTextCenteredBlack(new Rect(rect.xMin + 8, rect.yMin + 34, rect.width - 16, 72), text);
						if (gm.DrawButton(new Rect(rect.xMin + 20, rect.yMax - 38, rect.width - 40, 28), "Deconstruct")) {
							confirmRemove = true;
						}
						// When DrawCheckBox returns true, the current upgrade value either queues
						// the upgrade with CraftingManager or cancels it.
						if (gm.DrawCheckBox(new Rect(rect.xMin + 64, rect.y + 106, 200, 28), "Upgrade storage.", ref upgrade)) {
							if (upgrade) {
								AManager<CraftingManager>.getInstance().AddUpgrade(transform);
							} else {
								AManager<CraftingManager>.getInstance().CancelUpgrade(this);
							}
						}
						// An invisible label carries a tooltip key built from this structure's and
						// the upgrade target's object indexes.
						GUI.Label(new Rect(rect.xMin + 64, rect.y + 106, 200, 28), new GUIContent(string.Empty, "upgrade tooltip/" + resourceObjIndex + "/" + upgradeObj.GetComponent<BuildStructure>().resourceObjIndex), gm.hiddenButtonStyle);
					} else {
						rect = new Rect(Screen.width * screenPos.x + 20, Screen.height - Screen.height * screenPos.y, 320, 146);
						if (rect.Contains(Event.current.mousePosition)) {
							gm.mouseInGUI = true;
						}
						gm.DrawWindow(rect, structureName, false);
						if (tag == "Wagon") {
							text = "The wagon provides "+storageAmount+" mass for all storage types.";
						} else {
							text = "Current Storage: "+Timber_and_Stone.Utility.Utility.FormatNumberPostfix(Mathf.FloorToInt(AManager<ResourceManager>.getInstance().currentStored[storageIndex]))+" / "+Timber_and_Stone.Utility.Utility.FormatNumberPostfix(Mathf.FloorToInt(AManager<ResourceManager>.getInstance().GetStorageCap(storageIndex)))+" \n"+structureName+" provides "+storageAmount+".";
						}
                        gm.DrawTextCenteredBlack(new Rect(rect.xMin + 8, rect.yMin + 32, rect.width - 16, 72), text);
						if (gm.DrawButton(new Rect(rect.xMin + 20, rect.yMax - 42, rect.width - 40, 28), "Deconstruct")) {
							confirmRemove = true;
						}
					}
				}
			} else {
				// Non-storage confirm dialog; confirming refunds the cost and leaves storage
				// untouched.
				if (confirmRemove) {
					rect = new Rect(Screen.width * screenPos.x + 20, Screen.height - Screen.height * screenPos.y, 320, 96);
					gm.DrawWindow(rect, "Deconstruct " + structureName + "?", false);
					gm.DrawTextCenteredBlack(new Rect(rect.xMin + 6, rect.yMin + 30, rect.width - 12, 24), "Are you sure?");
					if (gm.DrawButton(new Rect(rect.xMin + 30, rect.yMax - 34, 115, 28), "Confirm")) {
						confirmRemove = false;
						DeConstruct(false, true, false);
					}
					if (gm.DrawButton(new Rect(rect.xMin + 175, rect.yMax - 36, 115, 28), "Cancel")) {
						confirmRemove = false;
					}
				} else {
					// Workshops with required tools, other than the forge, show those tools in
					// columns of 120 / count pixels.
					if (workshopToolIndexes.Count > 0 && tag != "Forge") {
						rect = new Rect(Screen.width * screenPos.x + 20, Screen.height - Screen.height * screenPos.y, 284, 108);
						if (rect.Contains(Event.current.mousePosition)) {
							gm.mouseInGUI = true;
						}
						gm.DrawWindow(rect, structureName, false);
						gm.DrawTextLeftBlack(new Rect(rect.x + 12, rect.y + 38, rect.width - 32, 48), "Required Tool:");
						var width = 120 / workshopToolIndexes.Count;
						for (int i = 0; i < workshopToolIndexes.Count; i++) {
							GUI.DrawTexture(new Rect(16 + rect.x + 152 + (width * i), rect.y + 34, 32, 32), Resource.FromID(workshopToolIndexes[i]).icon);
							GUI.Label(new Rect(16 + rect.x + 152 + (width * i), rect.y + 34, 32, 32), new GUIContent(string.Empty, "resource tooltip/" + workshopToolIndexes[i]));
						}
						if (gm.DrawButton(new Rect(rect.xMin + 20, rect.yMax - 40, rect.width - 40, 28), "Deconstruct")) {
							confirmRemove = true;
						}
					} else {
						switch (transform.tag) {
							case "Ballista":
								GetComponent<Ballista>().GUIwindow();
								break;
							case "Bed":
								// Window height follows the ownership mode: 90 as a base, 184 for
								// free or owned, 376 for assigned to fit the profession grid, and
								// 96 more while the owner list is open.
								if (ownershipGUI) {
									var adjustment = 90;
									if (bedFree) {
										adjustment = 184;
									}
									if (bedAssigned) {
										adjustment = 376;
									}
									if (bedOwned) {
										adjustment = 184;
										if (listUnitsGUI) {
											adjustment += 96;
										}
									}
									rect = new Rect(Screen.width * screenPos.x + 20, Screen.height - Screen.height * screenPos.y, 300, adjustment);
									if (rect.Contains(Event.current.mousePosition)) {
										gm.mouseInGUI = true;
									}
									gm.DrawWindow(rect, structureName, false);
									// Invisible buttons over the three radio rows each set exactly
									// one ownership mode; the radio buttons drawn below only show
									// the current state.
									if (GUI.Button(new Rect(rect.xMin + 18, rect.yMin + 30, 250, 24), string.Empty, gm.hiddenButtonStyle)) {
										bedFree = true;
										bedAssigned = false;
										bedOwned = false;
									}
									if (GUI.Button(new Rect(rect.xMin + 18, rect.yMin + 30 + 24, 250, 24), string.Empty, gm.hiddenButtonStyle)) {
										bedFree = false;
										bedAssigned = true;
										bedOwned = false;
									}
									if (GUI.Button(new Rect(rect.xMin + 18, rect.yMin + 30 + 24 + 24, 250, 24), string.Empty, gm.hiddenButtonStyle)) {
										bedFree = false;
										bedAssigned = false;
										bedOwned = true;
									}
									gm.DrawRadioButton(new Rect(rect.xMin + 12, rect.yMin + 30, 280, 22), "Available to anyone.", bedFree);
									gm.DrawRadioButton(new Rect(rect.xMin + 12, rect.yMin + 30 + 24, 280, 22), "Assigned to profession.", bedAssigned);
									gm.DrawRadioButton(new Rect(rect.xMin + 12, rect.yMin + 30 + 24 + 24, 280, 22), "Owned by settler.", bedOwned);
									GUI.Box(new Rect(rect.xMin + 8, rect.y + 118, rect.width - 16, 24), string.Empty, gm.boxStyle);
									gm.DrawTextLeftWhite(new Rect(rect.x + 16, rect.yMin + 118, rect.width, 24), "Details:");
									if (bedFree) {
										gm.DrawTextCenteredBlack(new Rect(rect.xMin, rect.yMin + 118 + 30, rect.width, 24), "Can be occupied by anyone.");
									}
									// Assigned beds show every profession flag as a checkbox in
									// two columns.
									if (bedAssigned) {
										gm.DrawTextLeftBlack(new Rect(rect.xMin + 12, rect.yMin + 118 + 30, rect.width - 36, 24), "Limit use to:");
										gm.DrawCheckBox(new Rect(rect.xMin + 12, rect.yMin + 118 + 30 + 24, 140, 24), "Adventurer", ref adventurer);
										gm.DrawCheckBox(new Rect(rect.xMin + 156, rect.yMin + 118 + 30 + 24, 140, 24), "Archer", ref archer);
										gm.DrawCheckBox(new Rect(rect.xMin + 12, rect.yMin + 118 + 30 + 48, 140, 24), "Blacksmith", ref blacksmith);
										gm.DrawCheckBox(new Rect(rect.xMin + 156, rect.yMin + 118 + 30 + 48, 140, 24), "Builder", ref builder);
										gm.DrawCheckBox(new Rect(rect.xMin + 12, rect.yMin + 118 + 30 + 72, 140, 24), "Carpenter", ref carpenter);
										gm.DrawCheckBox(new Rect(rect.xMin + 156, rect.yMin + 118 + 30 + 72, 140, 24), "Fisherman", ref fisherman);
										gm.DrawCheckBox(new Rect(rect.xMin + 12, rect.yMin + 118 + 30 + 96, 140, 24), "Engineer", ref engineer);
										gm.DrawCheckBox(new Rect(rect.xMin + 156, rect.yMin + 118 + 30 + 96, 140, 24), "Farmer", ref farmer);
										gm.DrawCheckBox(new Rect(rect.xMin + 12, rect.yMin + 118 + 30 + 120, 140, 24), "Forager", ref forager);
										gm.DrawCheckBox(new Rect(rect.xMin + 156, rect.yMin + 118 + 30 + 120, 140, 24), "Infantry", ref infantry);
										gm.DrawCheckBox(new Rect(rect.xMin + 12, rect.yMin + 118 + 30 + 144, 140, 24), "Miner", ref miner);
										gm.DrawCheckBox(new Rect(rect.xMin + 156, rect.yMin + 118 + 30 + 144, 140, 24), "Herder", ref herder);
										gm.DrawCheckBox(new Rect(rect.xMin + 12, rect.yMin + 118 + 30 + 168, 140, 24), "Mason", ref stonemason);
										gm.DrawCheckBox(new Rect(rect.xMin + 156, rect.yMin + 118 + 30 + 168, 140, 24), "Tailor", ref tailor);
										gm.DrawCheckBox(new Rect(rect.xMin + 12, rect.yMin + 118 + 30 + 192, 140, 24), "Trader", ref trader);
										gm.DrawCheckBox(new Rect(rect.xMin + 156, rect.yMin + 118 + 30 + 192, 140, 24), "Chopper", ref woodchopper);
									}
									if (bedOwned) {
										gm.DrawTextLeftBlack(new Rect(rect.xMin + 12, rect.yMin + 118 + 34, 100, 24), "Owner:");
										count = 0;
										if (listUnitsGUI) {
											var listFrame = new Rect(rect.xMin + 88, rect.yMin + 118 + 30, 206, 120);
											gm.DrawWindow(listFrame, string.Empty, false, true);
											// The scroll height allows 24 pixels per live unit.
											var scroll = new Rect(0, 0, 184, AManager<UnitManager>.getInstance().LiveUnitCount() * 24);
											scrollPosition = GUI.BeginScrollView(listFrame, scrollPosition, scroll);
											var units = new List<APlayableEntity>(AManager<UnitManager>.getInstance().playerUnits);
											// placement maps each unit name to its index in
											// playerUnits before sorting, so tooltips keep the
											// original index. Unit names must be unique here,
											// because Dictionary.Add throws on a repeated key.
											var placement = new Dictionary<string, int>();
											for (int i = 0; i < units.Count; i++) {
												placement.Add(units[i].unitName, i);
											}
											units.Sort((A, B) => A.unitName.CompareTo(B.unitName));
											for (int i = 0; i < units.Count; i++) {
												// Only living units are listed, and count tracks the
												// rows actually drawn, so skipped dead units leave
												// no gaps.
												if (units[i].isAlive()) {
													if (GUI.Button(new Rect(0, count * 24, 200, 24), new GUIContent(string.Empty, "unitname tooltip/" + placement[units[i].unitName]), gm.blankButtonStyle)) {
														listUnitsGUI = false;
														ownerName = units[i].unitName;
													}
													gm.DrawTextLeftBlack(new Rect(4, 4 + (count * 24), 200, 24), units[i].unitName);
													count++;
                                                }
                                            }
                                            GUI.EndScrollView();
                                        } else {
											if (gm.DrawButton(new Rect(rect.xMin + 88, rect.yMin + 118 + 30, 196, 28), ownerName == string.Empty ? "Choose Owner" : ownerName)) {
												scrollPosition = new Vector2(0, 0);
												listUnitsGUI = true;
											}
										}
									}
								} else {
									if (confirmRemove) {
										rect = new Rect(Screen.width * screenPos.x + 20, Screen.height - Screen.height * screenPos.y, 276, 126);
										if (rect.Contains(Event.current.mousePosition)) {
											gm.mouseInGUI = true;
										}
										gm.DrawWindow(rect, structureName, false);
										gm.DrawTextLeftBlack(new Rect(rect.xMin + 12, rect.yMin + 30, rect.width - 12, 24), "Deconstruct? Are you sure?");
										if (GUI.Button(new Rect(rect.xMin + 36, rect.yMin + 60, 90, 24), "Confirm", gm.buttonStyle)) {
											confirmRemove = false;
											DeConstruct(false, true, false);
										}
										if (GUI.Button(new Rect(rect.xMin + 150, rect.yMin + 60, 90, 24), "Cancel", gm.buttonStyle)) {
											confirmRemove = false;
										}
									} else {
										rect = new Rect(Screen.width * screenPos.x + 20, Screen.height - Screen.height * screenPos.y, 276, 100);
										if (rect.Contains(Event.current.mousePosition)) {
											gm.mouseInGUI = true;
										}
										gm.DrawWindow(rect, structureName, false);
										if (gm.DrawButton(new Rect(rect.xMin + 40, rect.y + 32, 189, 28), "Ownership")) {
											ownershipGUI = true;
										}
										if (gm.DrawButton(new Rect(rect.xMin + 40, rect.yMax - 36, 189, 28), "Deconstruct Bed")) {
											confirmRemove = true;
										}
									}
								}
								break;
							case "Trough":
								rect = new Rect(Screen.width * screenPos.x + 20, Screen.height - Screen.height * screenPos.y, 276, 110);
								if (rect.Contains(Event.current.mousePosition)) {
									gm.mouseInGUI = true;
								}
								gm.DrawWindow(rect, structureName, false);
								// Troughs use fuelLevel as their fill bar.
								gm.DrawProgressBar(new Rect(rect.xMin + 30, rect.yMin + 34, rect.width - 60, 20), fuelLevel, true);
								if (gm.DrawButton(new Rect(rect.xMin + 20, rect.yMin + 64, rect.width - 40, 28), "Deconstruct")) {
									confirmRemove = true;
								}
								break;
							case "Forge":
								rect = new Rect(Screen.width * screenPos.x + 20, Screen.height - Screen.height * screenPos.y, 400, 256);
								if (rect.Contains(Event.current.mousePosition)) {
									gm.mouseInGUI = true;
								}
								gm.DrawWindow(rect, structureName, false);
								gm.DrawProgressBar(new Rect(rect.xMin + 30, rect.yMin + 34, rect.width - 60, 20), fuelLevel, true);
								gm.DrawTextCenteredBlack(new Rect(rect.xMin, rect.yMin + 58, rect.width, 24), "Choose fuel source:");
								// Picking a fuel makes it the only choice and refuels at once when
								// the level is at or below 0.10.
								if (gm.DrawButton(new Rect(rect.xMin + 18, rect.yMin + 85, 178, 36), string.Empty, coalFuel)) {
									coalFuel = true;
									woodFuel = false;
									if (fuelLevel <= 0.10f) {
										Refuel(false);
									}
								}
								GUI.DrawTexture(new Rect(rect.xMin + 22, rect.yMin + 87, 32, 32), AManager<ResourceManager>.getInstance().resources[9].icon);
								if (coalFuel) {
									gm.DrawTextLeftWhite(new Rect(rect.xMin + 68, rect.yMin + 94, 134, 24), "Coal   " + Timber_and_Stone.Utility.Utility.FormatNumberPostfix(AManager<ResourceManager>.getInstance().materials[9]));
								} else {
									gm.DrawTextLeftBlack(new Rect(rect.xMin + 68, rect.yMin + 94, 134, 24), "Coal   " + Timber_and_Stone.Utility.Utility.FormatNumberPostfix(AManager<ResourceManager>.getInstance().materials[9]));
								}
								if (gm.DrawButton(new Rect(rect.xMin + 204, rect.yMin + 85, 178, 36), string.Empty, woodFuel)) {
									coalFuel = false;
									woodFuel = true;
									if (fuelLevel <= 0.10f) {
										Refuel(false);
									}
								}
								GUI.DrawTexture(new Rect(rect.xMin + 208, rect.yMin + 87, 32, 32), AManager<ResourceManager>.getInstance().resources[3].icon);
								if (woodFuel) {
									gm.DrawTextLeftWhite(new Rect(rect.xMin + 254, rect.yMin + 94, 134, 24), "Wood  " + Timber_and_Stone.Utility.Utility.FormatNumberPostfix(AManager<ResourceManager>.getInstance().materials[3]));
								} else {
									gm.DrawTextLeftBlack(new Rect(rect.xMin + 254, rect.yMin + 94, 134, 24), "Wood  " + Timber_and_Stone.Utility.Utility.FormatNumberPostfix(AManager<ResourceManager>.getInstance().materials[3]));
								}
								// The forge uses blacksmith and stonemason as per-profession use
								// permissions.
								gm.DrawCheckBox(new Rect(rect.xMin + 66, rect.yMin + 130, 300, 22), "Allow use by Blacksmith.", ref blacksmith);
								gm.DrawCheckBox(new Rect(rect.xMin + 66, rect.yMin + 154, 300, 22), "Allow use by Stonemason.", ref stonemason);
								gm.DrawTextLeftBlack(new Rect(rect.x + 69, rect.y + 186, rect.width - 32, 48), "Required Tool:");
								var width = 120 / workshopToolIndexes.Count;
								for (int i = 0; i < workshopToolIndexes.Count; i++) {
									GUI.DrawTexture(new Rect(41 + rect.x + 184 + (width * i), rect.y + 182, 32, 32), Resource.FromID(workshopToolIndexes[i]).icon);
									GUI.Label(new Rect(41 + rect.x + 184 + (width * i), rect.y + 182, 32, 32), new GUIContent(string.Empty, "resource tooltip/" + workshopToolIndexes[i]));
								}
								if (gm.DrawButton(new Rect(rect.xMin + 32, rect.yMax - 40, rect.width - 64, 28), "Deconstruct Forge")) {
									confirmRemove = true;
								}
								break;
							case "GoblinFire":
                                // Selecting a goblin fire is undone at once, so it never shows a
                                // window.
                                AManager<WorldManager>.getInstance().controllerObj.GetComponent<ControlPlayer>().selectedObject = null;
								break;
							case ("Camp Fire"):
							case ("Campfire"):
								rect = new Rect(Screen.width * screenPos.x + 20, Screen.height - Screen.height * screenPos.y, 206, 108);
								if (rect.Contains(Event.current.mousePosition)) {
									gm.mouseInGUI = true;
								}
								gm.DrawWindow(rect, "Campfire", false);
								// Refuelling costs 2 of material 3 and does nothing when fewer are
								// in stock. On success it relights the fire at 5 with light range
								// 5 and clears the selection.
								if (gm.DrawButton(new Rect(rect.x + 4, rect.y + 36, rect.width - 8, 32), "Refuel:         x 2")) {
									if (AManager<ResourceManager>.getInstance().materials[3] >= 2) {
										fire = 5f;
										transform.Find("Point light").light.enabled = true;
										transform.Find("Point light").light.range = 5f;
										transform.Find("FIRE").particleSystem.Play();
										audio.Play();
										AManager<ResourceManager>.getInstance().ReduceResource(3, 2);
                                        AManager<WorldManager>.getInstance().controllerObj.GetComponent<ControlPlayer>().selectedObject = null;
									}
								}
								GUI.DrawTexture(new Rect(rect.x + 106, rect.y + 36, 32, 32), AManager<AssetManager>.getInstance().resourceIcons[3]);
								// Campfires are removed without a confirm step, and their cost is
								// refunded.
								if (gm.DrawButton(new Rect(rect.x + 4, rect.yMax - 36, rect.width - 8, 30), "Remove Campfire")) {
									DeConstruct(false, true, false);
                                    AManager<WorldManager>.getInstance().controllerObj.GetComponent<ControlPlayer>().selectedObject = null;
                                    confirmRemove = false;
								}
								break;
							case ("Lamp Post"):
								rect = new Rect(Screen.width * screenPos.x + 20, Screen.height - Screen.height * screenPos.y, 276, 120);
								if (rect.Contains(Event.current.mousePosition)) {
									gm.mouseInGUI = true;
								}
								gm.DrawWindow(rect, structureName, false);
								// Lamp post switches: each click toggles its own flag and clears
								// the other, so at most one of keep-lit and keep-unlit is active;
								// the GUI.Toggle calls only draw them.
								if (GUI.Button(new Rect(rect.xMin + 18, rect.yMin + 30, 250, 24), string.Empty, gm.hiddenButtonStyle)) {
									stonemason = !stonemason;
									blacksmith = false;
								}
								if (GUI.Button(new Rect(rect.xMin + 18, rect.yMin + 30 + 24, 250, 24), string.Empty, gm.hiddenButtonStyle)) {
									stonemason = false;
									blacksmith = !blacksmith;
								}
								GUI.Toggle(new Rect(rect.xMin + 18, rect.yMin + 30, 250, 24), stonemason, "Keep lamp post lit.");
								GUI.Toggle(new Rect(rect.xMin + 18, rect.yMin + 30 + 24, 250, 24), blacksmith, "Keep lamp post unlit.");
								if (GUI.Button(new Rect(rect.xMin + 40, rect.yMin + 84, 189, 24), "Deconstruct Post", gm.buttonStyle)) {
									confirmRemove = true;
								}
								break;
							case ("ArcherTarget"):
								rect = new Rect(Screen.width * screenPos.x + 20, Screen.height - Screen.height * screenPos.y, 276, 96);
								if (rect.Contains(Event.current.mousePosition)) {
									gm.mouseInGUI = true;
								}
								// While option flag 10 is off, a background box is drawn behind
								// the window.
								if (!AManager<Options>.getInstance().toggleOptions[10]) {
									GUI.Box(rect, string.Empty, gm.boxBGStyle);
								}
								gm.DrawWindow(rect, structureName, false);
								// stonemason serves as the rebuild flag that TakeDamage passes to
								// DeConstruct.
								gm.DrawCheckBox(new Rect(rect.xMin + 12, rect.yMin + 32, 300, 24), "Rebuild once broken.", ref stonemason);
								if (gm.DrawButton(new Rect(rect.xMin + 40, rect.yMin + 60, rect.width - 80, 28), "Deconstruct")) {
									confirmRemove = true;
								}
								break;
							case ("Dummy"):
								rect = new Rect(Screen.width * screenPos.x + 20, Screen.height - Screen.height * screenPos.y, 276, 96);
								if (rect.Contains(Event.current.mousePosition)) {
									gm.mouseInGUI = true;
								}
								if (!AManager<Options>.getInstance().toggleOptions[10]) {
									GUI.Box(rect, string.Empty, gm.boxBGStyle);
								}
								gm.DrawWindow(rect, structureName, false);
								gm.DrawCheckBox(new Rect(rect.xMin + 12, rect.yMin + 32, 300, 24), "Rebuild once broken.", ref stonemason);
								if (gm.DrawButton(new Rect(rect.xMin + 40, rect.yMin + 60, rect.width - 80, 28), "Deconstruct")) {
									confirmRemove = true;
								}
								break;
							default:
								rect = new Rect(Screen.width * screenPos.x + 20, Screen.height - Screen.height * screenPos.y, 284, 90);
								if (rect.Contains(Event.current.mousePosition)) {
									gm.mouseInGUI = true;
								}
								gm.DrawWindow(rect, structureName, false);
								if (gm.DrawButton(new Rect(rect.xMin + 20, rect.yMin + 36, rect.width - 40, 28), "Deconstruct")) {
									confirmRemove = true;
								}
								break;
						}
					}
				}
			}
        }

    }

    /// <summary>
    /// Writes the binary record in the fixed order LoadVersion1 reads back: object index, version
    /// 1, position, rotation, anchor chunk and block, fire, health, fuelLevel and ownerName. These
    /// are followed by a ushort ballista section length with that many bytes, and last a 64-bit
    /// flag word.
    /// </summary>
    public void Save(System.IO.MemoryStream stream) {
        SaveHelper.WriteBytes(stream, SaveHelper.GetBytes(resourceObjIndex));
        SaveHelper.WriteBytes(stream, SaveHelper.GetBytes((ushort)1));
        SaveHelper.WriteBytes(stream, SaveHelper.GetBytes(transform.position.x));
        SaveHelper.WriteBytes(stream, SaveHelper.GetBytes(transform.position.y));
        SaveHelper.WriteBytes(stream, SaveHelper.GetBytes(transform.position.z));
        SaveHelper.WriteBytes(stream, SaveHelper.GetBytes(rotation));
        SaveHelper.WriteBytes(stream, SaveHelper.GetBytes(startingChunk.x));
        SaveHelper.WriteBytes(stream, SaveHelper.GetBytes(startingChunk.y));
        SaveHelper.WriteBytes(stream, SaveHelper.GetBytes(startingChunk.z));
        SaveHelper.WriteBytes(stream, SaveHelper.GetBytes(startingBlock.x));
        SaveHelper.WriteBytes(stream, SaveHelper.GetBytes(startingBlock.y));
        SaveHelper.WriteBytes(stream, SaveHelper.GetBytes(startingBlock.z));
        SaveHelper.WriteBytes(stream, SaveHelper.GetBytes(fire));
        SaveHelper.WriteBytes(stream, SaveHelper.GetBytes(health));
        SaveHelper.WriteBytes(stream, SaveHelper.GetBytes(fuelLevel));
        SaveHelper.WriteBytes(stream, SaveHelper.GetBytes(ownerName));
        // Flag bits: 1 woodFuel, 2 coalFuel, 4 bedOwned, 8 bedFree, 16 bedAssigned, 64 through
        // 1048576 for stonemason through engineer, 2097152 isBuilt, 4194304 through 33554432
        // ballista state and 67108864 upgrade.
        ulong flags = 0;
        if (woodFuel) {
            flags |= 1;
        }
        if (coalFuel) {
            flags |= 2;
        }
        if (bedOwned) {
            flags |= 4;
        }
        if (bedFree) {
            flags |= 8;
        }
        if (bedAssigned) {
            flags |= 16;
        }
        if (stonemason) {
            flags |= 64;
        }
        if (blacksmith) {
            flags |= 128;
        }
        if (tailor) {
            flags |= 256;
        }
        if (carpenter) {
            flags |= 512;
        }
        if (archer) {
            flags |= 1024;
        }
        if (infantry) {
            flags |= 2048;
        }
        if (fisherman) {
            flags |= 4096;
        }
        if (woodchopper) {
            flags |= 8192;
        }
        if (builder) {
            flags |= 16384;
        }
        if (miner) {
            flags |= 32768;
        }
        if (farmer) {
            flags |= 65536;
        }
        if (herder) {
            flags |= 131072;
        }
        if (forager) {
            flags |= 262144;
        }
        if (trader) {
            flags |= 524288;
        }
        if (engineer) {
            flags |= 1048576;
        }
        if (isBuilt) {
            flags |= 2097152;
        }
        // The ballista section is written before the flags because it also sets flag bits 4194304
        // to 33554432; a length of 0 means there is no section.
        if (transform.tag != "Ballista") {
            SaveHelper.WriteBytes(stream, SaveHelper.GetBytes((ushort)0));
        } else {
            var ballista = GetComponent<Ballista>();
            if (ballista == null) {
                SaveHelper.WriteBytes(stream, SaveHelper.GetBytes((ushort)0));
            } else {
                // The barrel angles go into a separate stream first, so that their byte length can
                // be written ahead of them.
                var ballistaStream = new System.IO.MemoryStream();
                SaveHelper.WriteBytes(ballistaStream, SaveHelper.GetBytes(ballista.barrel.localEulerAngles.x));
                SaveHelper.WriteBytes(ballistaStream, SaveHelper.GetBytes(ballista.barrel.localEulerAngles.z));
                if (ballista.loaded) {
                    flags |= 4194304;
                }
                if (ballista.autoFire) {
                    flags |= 8388608;
                }
                if (ballista.autoReload) {
                    flags |= 16777216;
                }
                if (ballista.showTargetZone) {
                    flags |= 33554432;
                }
                SaveHelper.WriteBytes(stream, SaveHelper.GetBytes((ushort)ballistaStream.Length));
                ballistaStream.Seek(0, System.IO.SeekOrigin.Begin);
                SaveHelper.CopyStream(ballistaStream, stream);
            }
        }
        if (upgrade) {
            flags |= 67108864;
        }
        SaveHelper.WriteBytes(stream, SaveHelper.GetBytes(flags));
    }

    /// <summary>
    /// Skips the leading object index, reads the format version and dispatches on it. Only version
    /// 1 is understood; any other version leaves the rest of the stream unread.
    /// </summary>
    public void Load(System.IO.Stream stream) {
        SaveHelper.GetInt32(stream);
        ushort version = SaveHelper.GetUInt16(stream);
        switch (version) {
		case 1:
			LoadVersion1(stream);
			break;
        }
    }

	/// <summary>
	/// Restores the fields Save wrote, in the same order. The anchor is normalised again with
	/// SetStartPositions, and the object is parented to the chunk object at the anchor's chunk. A
	/// nonzero ballista length is followed by reading exactly two floats, so such a record needs a
	/// Ballista component on this object.
	/// </summary>
	private void LoadVersion1(System.IO.Stream stream) {
		choosing = false;
		transform.position = new Vector3(SaveHelper.GetSingle(stream), SaveHelper.GetSingle(stream), SaveHelper.GetSingle(stream));
		var euler = transform.eulerAngles;
		rotation = SaveHelper.GetInt32(stream);
		euler.y = rotation;
		transform.eulerAngles = euler;
		startingChunk = new Vector3(SaveHelper.GetSingle(stream), SaveHelper.GetSingle(stream), SaveHelper.GetSingle(stream));
		startingBlock = new Vector3(SaveHelper.GetSingle(stream), SaveHelper.GetSingle(stream), SaveHelper.GetSingle(stream));
		SetStartPositions(startingChunk, startingBlock);
		transform.parent = AManager<ChunkManager>.getInstance().chunkArray[(int)startingChunk.x, (int)startingChunk.y, (int)startingChunk.z].chunkObj;
		fire = SaveHelper.GetSingle(stream);
		health = SaveHelper.GetSingle(stream);
		fuelLevel = SaveHelper.GetSingle(stream);
		ownerName = SaveHelper.GetString(stream);
		ushort ballistaPresent = SaveHelper.GetUInt16(stream);
		if (ballistaPresent > 0) {
			var ballista = GetComponent<Ballista>();
			var ballistaEuler = ballista.barrel.localEulerAngles;
			ballistaEuler.x = SaveHelper.GetSingle(stream);
			ballistaEuler.z = SaveHelper.GetSingle(stream);
			ballista.barrel.localEulerAngles = ballistaEuler;
		}
		ulong flags = SaveHelper.GetUInt64(stream);
		woodFuel = (flags & 1) > 0;
		coalFuel = (flags & 2) > 0;
		bedOwned = (flags & 4) > 0;
		bedFree = (flags & 8) > 0;
		bedAssigned = (flags & 16) > 0;
		stonemason = (flags & 64) > 0;
		blacksmith = (flags & 128) > 0;
		tailor = (flags & 256) > 0;
		carpenter = (flags & 512) > 0;
		archer = (flags & 1024) > 0;
		infantry = (flags & 2048) > 0;
		fisherman = (flags & 4096) > 0;
		woodchopper = (flags & 8192) > 0;
		builder = (flags & 16384) > 0;
		miner = (flags & 32768) > 0;
		farmer = (flags & 65536) > 0;
		herder = (flags & 131072) > 0;
		forager = (flags & 262144) > 0;
		trader = (flags & 524288) > 0;
		engineer = (flags & 1048576) > 0;
		isBuilt = ((flags & 2097152) > 0);
		upgrade = ((flags & 67108864) > 0);
		if (ballistaPresent > 0) {
			var ballista = GetComponent<Ballista>();
			ballista.loaded = ((flags & 4194304) > 0);
			ballista.autoFire= ((flags & 8388608) > 0);
			ballista.autoReload = ((flags & 16777216) > 0);
			ballista.showTargetZone = ((flags & 33554432) > 0);
		}
		// standPos2 is not saved, so it is rebuilt from the restored rotation.
		ParseStandPos();
		if (upgrade) {
			AManager<CraftingManager>.getInstance().AddUpgrade(transform);
		}
	}
}

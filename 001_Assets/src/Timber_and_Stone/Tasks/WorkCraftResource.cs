/*
 * A work task that crafts one recipe. getPriority returns infinity unless the result can be
 * stored, stored materials cover every ingredient and each required workshop exists, and otherwise
 * a flat 1000. task() builds an item list of every ingredient unit plus a tool for each distinct
 * workshop tag, fetches it, then runs one work stage per listed workshop, or one stage with none,
 * walking to a free working position and filling the work meter each time. Afterwards it raises an
 * EventCraft through pre and post handlers; unless the event is denied, ingredients are removed,
 * rewards added and experience granted, and an inventory-emptying task follows.
 */
using System.Collections.Generic;
using UnityEngine;
using Timber_and_Stone.Utility;
using Timber_and_Stone.API.Event;
using Timber_and_Stone.Event;
using Timber_and_Stone.Profession;
using Timber_and_Stone.Profession.Human;

using Tuple = Timber_and_Stone.Utility.Tuple;

namespace Timber_and_Stone.Tasks {
    public class WorkCraftResource : AWorkTask {
        public CraftingRecipe recipe {
            get;
            private set;
        }

        public Resource resource {
            get;
            private set;
        }

        /// <summary>
        /// The result is resolved through ResourceManager's table by the recipe's result index, and
        /// the task name is built from it.
        /// </summary>
        public WorkCraftResource(iPool pool, CraftingRecipe recipe) : base(pool) {
            this.recipe = recipe;
            this.resource = AManager<ResourceManager>.getInstance().resources[recipe.resultingResource.index];
            name = "Crafting " + resource.name;
        }

        /// <summary>
        /// Checks run in order and the first failure returns infinity; workshops are only checked
        /// for existence here, not for fuel, tools or free space.
        /// </summary>
        public override float getPriority(ALivingEntity entity) {
            Coordinate entityPos = entity.coordinate;
            if (!recipe.resultingResource.isStorageAvailable()) {
                return Mathf.Infinity;
            }
            foreach (Tuple.Pair<int, int> req in recipe.requiredResources) {
                int resourceID = req.item1;
                int amountRequired = req.item2;
                if (
                    AManager<ResourceManager>.getInstance().materials[resourceID] < amountRequired
                ) {
                    return Mathf.Infinity;
                }
            }

            // Cannot craft item due to workbench shortfall
            if (recipe.requiredWorkshops != null) {
                foreach (string workshop in recipe.requiredWorkshops) {
                    if (!AManager<CraftingManager>.getInstance().CheckWorkshop(workshop)) {
                        // The complaint bubble is shown on roughly half of the calls.
                        if (UnityEngine.Random.value < 0.5f) {
                            entity.setBubble("I need a " + workshop.ToLower() + " to craft " + recipe.resultingResource.name.ToLower() + ".");
                        }
                        return Mathf.Infinity;
                    }
                }
            }

            // A fixed value once every check passes, so the unit's distance plays no part, unlike
            // the chopping tasks.
            return 1000f;
        }

        public override IEnumerable<ATask> task() {
            ItemList itemList = new ItemList(ItemList.Mode.All);
            // Each ingredient pair adds its ID once per required unit, e.g. a pair (id, 2) adds id
            // twice, so the All-mode list asks for two separate items.
            for (int i = 0; i < recipe.requiredResources.Length; i++) {
                int resourceID = recipe.requiredResources[i].item1;
                for (int j = 0; j < recipe.requiredResources[i].item2; j++) {
                    Resource reqRes = Resource.FromID(resourceID);
                    itemList.choices.Add(resourceID);
                }
            }

            // Checking toolsets for forge, workbench, etc.
            // Procures an axe, hammer, or whatever needed to use equipment.
            if (recipe.requiredWorkshops.Length > 0) {
                // HashSet to merge duplicates and prevent duplicate inventory checks
                foreach (string workshopTag in new HashSet<string>(recipe.requiredWorkshops)) {
                    // found becomes true at the first workshop with this tag that is usable; a
                    // Forge without fuel only shows a bubble and the search moves on, and if no
                    // workshop qualifies the task ends here.
                    bool found = false;
                    foreach (BuildStructure workshop in AManager<CraftingManager>.getInstance().workshops) {
                        if (workshop.tag == workshopTag) {
                            // Forge needs fuel to work
                            if (workshop.tag == "Forge" && !workshop.hasFuel) {
                                unit.setBubble("The " + workshop.structureName + " needs fuel.");
                                continue;
                            }

                            found = true;
                            // The bubble only explains the shortage when the tool is neither
                            // carried, in hand, nor in storage; the tool requirement is still
                            // added below, so the item fetch decides success.
                            if (workshop.workshopToolIndexes.Count > 0) {
                                if (!unit.inventory.Contains(workshop.workshopToolIndexes)) {
                                    // Equipment is not in inventory; check if weapon in hand
                                    if (unit.weaponR == null || !workshop.workshopToolIndexes.Contains(unit.weaponR.index)) {
                                        // Check if proper equipment (i.e. un-equipped tool) is in storage
                                        bool toolInStorage = false;
                                        foreach (int toolID in workshop.workshopToolIndexes) {
                                            if (AManager<ResourceManager>.getInstance().materials[toolID] > 0) {
                                                toolInStorage = true;
                                            }
                                        }
                                        if (!toolInStorage) {
                                            switch (workshop.tag) {
                                                case "Forge":
                                                    unit.setBubble("I need tongs to work the forge.");
                                                    break;
                                                case "Carpentry Bench":
                                                case "Masonry Bench":
                                                case "Workbench":
                                                    unit.setBubble("I need a hammer to work the workbench.");
                                                    break;
                                                case "Loom":
                                                    unit.setBubble("I need shears to work the loom.");
                                                    break;
                                                case "Anvil":
                                                    unit.setBubble("I need a hammer to work the anvil.");
                                                    break;
                                                case "Timbering Bench":
                                                    unit.setBubble("I need an axe to work the timbering bench");
                                                    break;
                                                case "Tanning Rack":
                                                    unit.setBubble("I need a knife to work the tanning rack");
                                                    break;
                                            }
                                        }
                                    }
                                }
                                // A nested Any list, so the All-mode list is satisfied by one of
                                // this workshop's tools.
                                itemList.choices.Add(ItemList.Any(workshop.workshopToolIndexes.ToArray()));
                            }
                            // Only the first matching workshop of each tag is considered.
                            break;
                        }
                    }
                    if (!found) {
                        yield break;
                    }
                }
            }

            // Gathers every ingredient and tool in one fetch; any failure ends the task before
            // work starts.
            TaskGetItems getTask = new TaskGetItems(unit, itemList);
            yield return getTask;
            if (!getTask.completedSuccessfully) {
                yield break;
            }
            unit.setBubble("");

            // One stage per workshop entry, duplicates included; a recipe without workshops still
            // gets one stage.
            int stages = recipe.requiredWorkshops.Length;
            if (recipe.requiredWorkshops.Length == 0) {
                stages = 1;
            }
            for (int stage = 0; stage < stages; stage++) {
                string workshop = "";
                if (recipe.requiredWorkshops.Length > 0) {
                    workshop = recipe.requiredWorkshops[stage];
                    var workshops = AManager<CraftingManager>.getInstance().workshops;
                    Dictionary<Coordinate, BuildStructure> positions = new Dictionary<Coordinate, BuildStructure>();
                    List<int> tools = new List<int>();
                    // Collects unused workshops of this stage's tag, keyed by working coordinate;
                    // a Forge must also suit the unit's StoneMason or Blacksmith profession and
                    // have fuel. tools comes from the last unused matching workshop visited.
                    foreach (BuildStructure struc in workshops) {
                        if (struc.tag == workshop && !struc.beingUsed) {
                            tools = struc.workshopToolIndexes;
                            if(workshop == "Forge" && ((unit.getProfession() is StoneMason && !struc.stonemason) || (unit.getProfession() is Blacksmith && !struc.blacksmith))) {
                                continue;
                            }

                            if(workshop == "Forge" && !struc.hasFuel) {
                                continue;
                            }

                            // GetWorkingPositions gives a chunk and block pair; entries whose
                            // position is null are not added.
                            if(struc.GetWorkingPositions(unit) != null || struc.shape == "1X1") {
                                var pos = struc.GetWorkingPositions(unit);
                                if (pos != null) positions[Coordinate.FromChunkBlock(pos[0], pos[1])] = struc;
                            }
                        }
                    }
                    // Equips the first tool the unit accepts, or empties the right hand when the
                    // workshop needs none.
                    if (tools.Count > 0) {
                        foreach (int index in tools) {
                            if (unit.EquipHandR(Resource.FromID(index))) {
                                break;
                            }
                        }
                    } else {
                        unit.EquipHandR(null);
                    }

                    // Find closest position
                    Coordinate[] target = new Coordinate[positions.Count];
                    int number = 0;
                    foreach (KeyValuePair<Coordinate, BuildStructure> kv in positions) {
                        target[number++] = kv.Key;
                    }

                    // Every candidate position is passed to a single path task, which ends at one
                    // of them.
                    TaskSmartWalk<TaskGetPathToBlock> path = new TaskSmartWalk<TaskGetPathToBlock>(unit, delegate(Coordinate start) {
                        return new TaskGetPathToBlock(start, target, unit.collider);
                    });

                    yield return path;
                    if (!path.completedSuccessfully) {
                        yield break;
                    }

                    // The unit's coordinate after walking picks the workshop it reached, so it
                    // must match one of the keys exactly.
                    unit.LookAtIgnoreHeight(positions[unit.coordinate].transform.position);

                    if (workshop == "Forge") {
                        // A Forge uses fuel once per stage.
                        positions[unit.coordinate].UseFuel();
                    }
                } else {
                    unit.EquipHandR(null);
                }

                // A stage without a workshop uses the default hammer animation.
                switch (workshop) {
                    case "Loom":
                        unit.getModel().animation.CrossFade("gather", 0.1f);
                        break;
                    case "Forge":
                        unit.getModel().animation.CrossFade("hunt", 0.1f);
                        break;
                    default:
                        unit.getModel().animation.CrossFade("hammer", 0.1f);
                        break;
                }

                unit.fatigueRate = 1f;
                float workPace = 0f;
                while (workPace < 1f) {
                    if (unit.preferences["trait.hardworker"]) {
                        // Example at level 0, fatigue 0.25 and craftingTime 2: 0.25 * 1 / 2 =
                        // 0.125 per second, about 8 seconds per stage, or 6.4 seconds with the
                        // hardworker bonus.
                        workPace += (0.25f + unit.getProfession().getLevel() * 0.05f) * Time.deltaTime * (unit.fatigue + 0.75f) * 1.25f / recipe.craftingTime;
                    } else {
                        workPace += (0.25f + unit.getProfession().getLevel() * 0.05f) * Time.deltaTime * (unit.fatigue + 0.75f) / recipe.craftingTime;
                    }
                    // The meter spans all stages, e.g. half way through the second of two stages
                    // gives (1 + 0.5) / 2 = 0.75.
                    unit.workPercent = (stage + workPace) / stages;
                    yield return null;
                }

                // Reset and breakage are checked after every stage, so a tool can break between
                // stages.
                unit.fatigueRate = 0f;
                unit.workPercent = null;
                if (AManager<ResourceManager>.getInstance().CheckForBreakage(unit.weaponR, unit.preferences["trait.clumsy"])) {
                    if (unit.preferences["notification.brokentool"]) {
                        AManager<GUIManager>.getInstance().AddTextLine(unit.unitName + "'s " + unit.weaponR.name + " has broken.", unit.transform, false);
                    }
                    unit.SetHandR(null);
                }
            }

            Dictionary<Resource, int> rewards = new Dictionary<Resource, int>();
            rewards.Add(resource, recipe.amountCrafted);
            // 35 is the base experience; handlers may change the reward, the experience or the
            // result.
            EventCraft evtCraft = new EventCraft(unit, rewards, 35);
            EventManager.getInstance().InvokePre(evtCraft);
            EventManager.getInstance().InvokePost(evtCraft);

            // On Deny nothing is consumed or granted, yet the task is still marked successful
            // below.
            if (evtCraft.result != Result.Deny) {
                // The cast requires the crafted resource to be a CraftableResource.
                CraftableResource cre = (CraftableResource)resource;
                if (unit.preferences["notification.craftersuccess"]) {
                    AManager<GUIManager>.getInstance().AddTextLine(unit.unitName + " successfully crafts " + (cre.craftingName == null ? cre.name : cre.craftingName) + ".", unit.transform, false);
                }

                for (int i = 0; i < recipe.requiredResources.Length; i++) {
                    unit.inventory.Remove(Resource.FromID(recipe.requiredResources[i].item1), recipe.requiredResources[i].item2);
                }

                foreach (KeyValuePair<Resource, int> r in evtCraft.reward) {
                    unit.inventory.Add(r.Key, r.Value);
                }
                unit.getProfession().AddExperience(evtCraft.experience);
            }

            // Success is set before the inventory is emptied, so the outcome of that final task
            // does not change it.
            completedSuccessfully = true;
            yield return new TaskEmptyInventory(unit);
        }

        public override void cleanup() {
            unit.fatigueRate = 0f;
            unit.workPercent = null;
            unit.PlayAnimation(ALivingEntity.Animations.Idle);
            base.cleanup();
        }
    }
}

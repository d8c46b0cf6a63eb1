/*
 * Runs a crafting-style training job as a coroutine that yields sub-tasks for the unit to carry
 * out. First it checks that every required workshop tag has a matching workshop, and it queues the
 * recipe's resources plus one tool choice per workshop that uses tools. Next it gathers those
 * items. Then, for each workshop stage in order, it walks to a free matching workshop and
 * accumulates work each frame until that stage reaches 1. It shares progress through the unit's
 * fatigueRate and workPercent. Finally it awards experience, marks success and hands off to an
 * inventory-emptying task.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Timber_and_Stone;
using Timber_and_Stone.API.Event;
using Timber_and_Stone.Event;
using Timber_and_Stone.Tasks;
using Timber_and_Stone.Utility;

namespace Timber_and_Stone.Tasks
{
    class WorkTrain : AWorkTask
    {
        public CraftingRecipe recipe
        {
            get;
            private set;
        }
        
        /// <summary>
        /// The recipe is fixed for the task's lifetime, and every later step reads its
        /// requiredResources, requiredWorkshops and craftingTime.
        /// </summary>
        public WorkTrain(iPool pool, CraftingRecipe recipe)
            : base(pool)
        {
            this.recipe = recipe;
            this.name = "Training";
        }

        /// <summary>
        /// Returns the same constant for every entity, so the choosing unit's position or state
        /// never changes this task's priority.
        /// </summary>
        public override float getPriority(ALivingEntity entity)
        {
            return 1000;
        }

        public override IEnumerable<ATask> task()
        {

            //Get required materials.

            ItemList gather = new ItemList(ItemList.Mode.All);

            // Each requiredResources entry pairs a resource ID (item1) with a count (item2), and
            // the ID is added once per unit of count. For example, an entry (id, 3) puts three
            // copies of id into the gather list.
            for (int ci = 0; ci < recipe.requiredResources.Length; ci++)
            {
                int resourceID = recipe.requiredResources[ci].item1;

                for (int cc = 0; cc < recipe.requiredResources[ci].item2; cc++)
                {
                    Resource reqRes = Resource.FromID(resourceID);

                    gather.choices.Add((int)resourceID);
                }
            }

            // This pre-check runs before anything is gathered. The HashSet makes a tag listed
            // twice get checked once. If any tag has no acceptable workshop, the whole task ends
            // without success.
            if (recipe.requiredWorkshops.Length > 0)
            {
                foreach (string workshopTag in new HashSet<string>(recipe.requiredWorkshops))
                {
                    bool found = false;

                    // Only the first workshop with the tag that passes the fuel check is used,
                    // because the break at the end of the match stops the search there.
                    foreach (BuildStructure workshop in AManager<CraftingManager>.getInstance().workshops)
                    {
                        if (workshop.tag == workshopTag)
                        {
                            // A forge without fuel shows a bubble and is passed over, so found
                            // stays false unless a later forge with the same tag has fuel.
                            if (workshop.tag == "Forge" && !workshop.hasFuel)
                            {
                                unit.setBubble("The " + workshop.structureName + " needs fuel.");
                                continue;
                            }

                            found = true;

                            // The tool checks only pick a bubble message. Whenever the workshop
                            // lists tools, an any-of-these-tools choice is still added to the
                            // gather list below.
                            if (workshop.workshopToolIndexes.Count > 0)
                            {
                                if (!unit.inventory.Contains(workshop.workshopToolIndexes))
                                {
                                    bool skip = false;
                                    if (unit.weaponR != null)
                                    {
                                        if (workshop.workshopToolIndexes.Contains(unit.weaponR.index))
                                        {
                                            skip = true;
                                        }
                                    }

                                    if (!skip)
                                    {

                                        //See if it's in storage.
                                        bool toolInStorage = false;
                                        foreach (int toolID in workshop.workshopToolIndexes)
                                        {
                                            // Storage counts are indexed by resource ID, and any
                                            // tool ID with a positive count sets toolInStorage.
                                            if (AManager<ResourceManager>.getInstance().materials[toolID] > 0)
                                            {
                                                toolInStorage = true;
                                            }
                                        }

                                        //We don't have the tool or it's not in storage. Abort!
                                        if (!toolInStorage)
                                        {
                                            // Tags not listed here produce no bubble.
                                            switch (workshop.tag)
                                            {
                                                case "Forge":
                                                    unit.setBubble("I need tongs to work the forge.");
                                                    break;
                                                case "Carpentry Bench":
                                                    unit.setBubble("I need a hammer to work the workbench.");
                                                    break;
                                                case "Masonry Bench":
                                                    unit.setBubble("I need a hammer to work the workbench.");
                                                    break;
                                                case "Workbench":
                                                    unit.setBubble("I need a hammer to work the workbench.");
                                                    break;
                                                case "Loom":
                                                    unit.setBubble("I need shears to work the loom.");
                                                    break;
                                                case "Anvil":
                                                    unit.setBubble("I need a hammer to work the anvil.");
                                                    break;
                                            }
                                            
                                        }
                                    } 
                                }

                                // A single Any entry is satisfied by any one of the workshop's
                                // tool IDs, not by all of them.
                                gather.choices.Add(ItemList.Any(workshop.workshopToolIndexes.ToArray()));
                            }

                            break;
                        }
                    }

                    if (!found)
                    {
                        yield break;
                    }
                }
            }

            // Gathering is skipped when nothing was queued, for example a recipe with no resources
            // whose workshops list no tools. A failed gather ends the task without success.
            if (gather.Count > 0)
            {
                TaskGetItems getTask = new TaskGetItems(unit, gather);
                yield return getTask;

                if (!getTask.completedSuccessfully)
                {
                    yield break;
                }
            }

            //Gather the required tools and walk to workshop if applicable.
            int stages = recipe.requiredWorkshops.Length;

            // stages counts workshop entries including duplicates, with a minimum of one, so a
            // recipe with no workshop still runs one work loop using the default animation.
            if (stages == 0)
            {
                stages = 1;
            }

            // Stage rcp uses requiredWorkshops[rcp], so workshops are visited in the order the
            // recipe lists them.
            for (int rcp = 0; rcp < stages; rcp++)
            {
                string workshop = string.Empty;

                if (recipe.requiredWorkshops.Length > 0)
                {
                    workshop = recipe.requiredWorkshops[rcp];

                    //Find a workshop or forge.
                    HashSet<BuildStructure> workshops = AManager<CraftingManager>.getInstance().workshops;

                    Dictionary<Coordinate, BuildStructure> positions = new Dictionary<Coordinate, BuildStructure>();
                    List<int> tools = new List<int>();
                    // A candidate must match the tag and not be beingUsed, and forges are further
                    // filtered by profession flags and fuel. tools is assigned before those forge
                    // checks, so it holds the tool list of the last unused matching structure
                    // visited.
                    foreach (BuildStructure struc in workshops)
                    {
                        if (struc.tag == workshop && !struc.beingUsed)
                        {
                            tools = struc.workshopToolIndexes;

                            if (workshop == "Forge")
                            {
                                if (unit.getProfession() is Profession.Human.StoneMason && !struc.stonemason)
                                {                                   
                                    continue;
                                }

                                if (unit.getProfession() is Profession.Human.Blacksmith && !struc.blacksmith)
                                {                                 
                                    continue;
                                }

                                if (!struc.hasFuel)
                                {                                   
                                    continue;
                                }
                            }


                            // Each working position becomes a Coordinate built from pos[0] and
                            // pos[1]. It is keyed so the arrival lookup below can map the unit's
                            // final coordinate back to its structure, and a later structure with
                            // the same coordinate replaces an earlier one.
                            if (struc.GetWorkingPositions(unit) != null || struc.shape == "1X1")
                            {
                                Vector3[] pos = struc.GetWorkingPositions(unit);
                                if (pos != null)
                                {
                                    positions[Coordinate.FromChunkBlock(pos[0], pos[1])] = struc;
                                }
                            }
                        }
                    }

                    // The unit equips the first tool ID that EquipHandR accepts, trying them in
                    // list order. With no tools, the right hand is emptied.
                    if (tools.Count != 0)
                    {
                        foreach (int index in tools)
                        {
                            if (unit.EquipHandR(Resource.FromID(index)))
                            {
                                break;
                            }
                        }
                    }
                    else
                    {
                        unit.EquipHandR(null);
                    }

                    // The dictionary keys are copied into an array because TaskGetPathToBlock
                    // takes the candidate destinations as a Coordinate array.
                    Coordinate[] target = new Coordinate[positions.Count];
                    int number = 0;
                    foreach (KeyValuePair<Coordinate, BuildStructure> kv in positions)
                    {
                        target[number++] = kv.Key;
                    }

                    // The lambda receives the start supplied by TaskSmartWalk and captures target
                    // and unit, so each path request aims at all candidate working positions at
                    // once.
                    TaskSmartWalk<TaskGetPathToBlock> path = new TaskSmartWalk<TaskGetPathToBlock>(unit, (start) => { return new TaskGetPathToBlock(start, target, unit.collider); });
                    yield return path;

                    if (!path.completedSuccessfully)
                    {
                        yield break;
                    }

                    // This lookup requires the unit to stand exactly on one of the target keys
                    // after walking.
                    unit.LookAtIgnoreHeight(positions[unit.coordinate].transform.position);
                }
                else
                {
                    unit.EquipHandR(null);
                }
                
                // An empty workshop string, used when the recipe has no workshops, falls to the
                // hammer animation.
                switch (workshop)
                {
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
                while (workPace < 1f)
                {
                    // Per step, workPace grows by (0.25 + 0.05·level)·deltaTime·(fatigue +
                    // 0.75)/craftingTime, times 1.25 for hardworkers. For example, with level 2,
                    // fatigue 0.25, deltaTime 0.02 and craftingTime 10, that is 0.35·0.02·1.0/10 =
                    // 0.0007, or 0.000875 for a hardworker.
                    if (unit.preferences["trait.hardworker"])
                    {
                        workPace += ((0.25f + (unit.getProfession().getLevel() * 0.05f)) * Time.deltaTime * (unit.fatigue + 0.75f) * 1.25f) / recipe.craftingTime;
                    }
                    else
                    {
                        workPace += ((0.25f + (unit.getProfession().getLevel() * 0.05f)) * Time.deltaTime * (unit.fatigue + 0.75f)) / recipe.craftingTime;
                    }

                    // Progress spans all stages. For example, in the second of two stages (rcp 1)
                    // at workPace 0.5, workPercent is (1 + 0.5)/2 = 0.75.
                    unit.workPercent = (float)(rcp + workPace) / stages;

                    yield return null;
                }

                // Fatigue accrual and the progress display are switched off between stages and
                // turned back on inside the next stage's loop.
                unit.fatigueRate = 0f;
                unit.workPercent = null;
            }

            //Track stats.
            unit.getProfession().AddExperience(35);
            // Success is set before the inventory-emptying task is yielded, so the outcome does
            // not depend on that final step.
            completedSuccessfully = true;
            yield return new TaskEmptyInventory(unit);
        }

        /// <summary>
        /// Called when the task ends. It clears the progress display and returns the unit to idle
        /// before base cleanup.
        /// </summary>
        public override void cleanup()
        {
            unit.workPercent = null;
            unit.PlayAnimation(ALivingEntity.Animations.Idle);

            base.cleanup();
        }
    }

}

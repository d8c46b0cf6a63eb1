using System.Collections;
using System.Collections.Generic;
using Timber_and_Stone;
using Timber_and_Stone.Utility;
using UnityEngine;
    
namespace Timber_and_Stone.Tasks
{
    /// <summary> Defines a Work Task which has an Entity gather a thing from an animal. </summary>
    class WorkGatherAnimal : AWorkTask
    {
        /// <summary>
        /// Records which counter task() took a gather from (1, 2 or 3) so cleanup() can give it
        /// back on failure. At -1 nothing was taken and nothing is restored.
        /// </summary>
        private int counterType = -1;

        /// <summary> Constructor for WorkGatherAnimal. </summary>
        /// <param name="pool"> The WorkPool that this WorkGatherAnimal belongs to. </param>
        /// <param name="animal"> The AnimalObject this instance of WorkGatherAnimal focuses on. </param>
        public WorkGatherAnimal(iPool pool, WildFauna animal)
            : base(pool)
        {
            this.animal = animal;
            this.name = "Gathering from  " + animal.tag;
        }
        /// <summary> The AnimalObject this WorkTasks' gathering is focused on. </summary>
        public WildFauna animal { get; private set; }

        //Returns the priority of the WorkTask.
        public override float getPriority(ALivingEntity entity)
        {
            var entityCoord = entity.coordinate;

            // If the resource is fresh, check if the target resource is it's primary item.
            // If it is, early exit if the storage is full.
            if( animal.resourceCounter > 1f )
            {
                // PositiveInfinity ranks this task behind every finite score, so a primary item
                // with no storage room is not chosen. Tags other than these three fall through to
                // the distance score.
                switch( animal.tag.ToLower() )
                {
                    case "chicken":
                        if ( ! Resource.FromID(7).isStorageAvailable() ) return float.PositiveInfinity;
                        break;
                    case "sheep":
                        if ( ! Resource.FromID(16).isStorageAvailable() ) return float.PositiveInfinity;
                        break;
                    case "boar":
                        if ( ! Resource.FromID(11).isStorageAvailable() ) return float.PositiveInfinity;
                        break;
                    default:
                        break;
                }
            }
            // otherwise if the resource has been gathered at least once, check to see if the target resource is it's fallback item.
            // If it is, early exit if the storage is full.
            else if( animal.resourceCounter2 > 1f )
            {
                // Only chickens have a fallback item checked here. Other tags score by distance
                // alone, although task() gains nothing from them in this state.
                switch( animal.tag.ToLower() )
                {
                    case "chicken":
                        if ( ! Resource.FromID(4).isStorageAvailable() ) return float.PositiveInfinity;
                        break;
                    default:
                        break;
                }
            }

            // Calculate the distance between us and the animal.
            return Vector3.Distance((Vector3)entityCoord.absolute, (Vector3)Coordinate.FromWorld(animal.transform.position).absolute) + getPriorityOffset();
        }

        //Returns the task for the WorkTask.
        public override IEnumerable<ATask> task()
        {
            // Stays null for tags without a case and for the third counter. Those runs skip the
            // tool, walk and work steps and still end as a success.
            Resource gainedResource = null;
            int amount = 0;

            // First, attempt to take, if possible, the animals primary resource.
            // If unable, attempt to take, if possible, the animals fallback resource (currently chicken has the fallback ability).
            // Assign the target resource and how much to gain based on what type of gather we're doing.

            //If (this is the animals first Gather)
            if (animal.resourceCounter > 1f)
            {
                // A counter must be above 1, not above 0, to allow a gather. Starting from 3 it
                // allows two gathers and stops at 1.
                switch (animal.tag.ToLower())
                {
                    case "chicken":
                        gainedResource = Resource.FromID(7);
                        // Integer Random.Range excludes the maximum, so chickens give 1 to 3,
                        // sheep 3 to 5 and boars 5 to 7.
                        amount = UnityEngine.Random.Range(1, 4);
                        break;
                    case "sheep":
                        gainedResource = Resource.FromID(16);
                        amount = UnityEngine.Random.Range(3, 6);
                        break;
                    case "boar":
                        gainedResource = Resource.FromID(11);
                        amount = UnityEngine.Random.Range(5, 8);
                        break;
                    default:
                        break;
                }
                // Subtract a gather from the primary resource.
                animal.resourceCounter -= 1;
                // The counter is taken before any yield, so cleanup() needs this to restore the
                // right one if a later step fails.
                counterType = 1;
            }
            // else if (this is the animals second Gather)
            else if (animal.resourceCounter2 > 1f)
            {
                switch (animal.tag.ToLower())
                {
                    case "chicken":
                        gainedResource = Resource.FromID(4);
                        // Gives 2 to 4, since the maximum is excluded.
                        amount = UnityEngine.Random.Range(2, 5);
                        break;
                }
                // Subtract a gather from the fallback resource.
                animal.resourceCounter2 -= 1;
                counterType = 2;
            }
            // else if (this is the animals third Gather)
            else if (animal.resourceCounter3 > 1f)
            {
                // Only subtract a third gather; no resource is gained.
                animal.resourceCounter3 -= 1;
                counterType = 3;
            }

            // If we have a gained resource (the animal has resources left):
            if (gainedResource != null)
            {
                // Higher profession levels have a better chance to gain more resources when gathering.
                if (UnityEngine.Random.Range(0, 20) < unit.getProfession().getLevel() * 5) amount++;
                // Range(0, 20) yields 0 to 19, so each roll succeeds with chance level*k/20,
                // capped at certain. At level 2 the four rolls succeed with 10/20, 5/20, 2/20 and
                // 1/20.
                if (UnityEngine.Random.Range(0, 20) < unit.getProfession().getLevel() * 2.5) amount++;
                if (UnityEngine.Random.Range(0, 20) < unit.getProfession().getLevel()) amount++;
                if (UnityEngine.Random.Range(0, 20) < unit.getProfession().getLevel() * .5) amount++;

                if (animal.tag.ToLower() == "chicken") // Chickens can be gathered from without a tool.
                {
                    // Empties the right hand, so the crit check below runs with no tool in hand.
                    unit.EquipHandR(null);
                }
                else // Everything else must be gathered from with a tool.
                {
                    // Get a tool.
                    int[] tools = { 63, 62 }; // 63 = shears, 62 = scissors
                    if (animal.tag.ToLower() == "sheep")
                        tools = new int[] { 63, 61, 62, 60 }; // 61 = iron knife, 60 = stone knife
                    // ItemList.Any is satisfied by any one of the ids. Sheep also accept either
                    // knife.
                    TaskGetItems checkTool = new TaskGetItems(unit, ItemList.Any(tools));
                    yield return checkTool;
                    if (!checkTool.completedSuccessfully)
                    {
                        unit.setBubble("I need shears to gather from animals!");
                        skipFailCounter = true;
                        yield break;
                    }

                    // Equip one of the tools.
                    foreach (int id in tools)
                        if (unit.EquipHandR(Resource.FromID(id)))
                            break;
                }

                // Go to the animal.
                TaskSmartWalkMovingTarget follow = new TaskSmartWalkMovingTarget(unit, animal.transform);
                // Follows the animal's transform, so the walk tracks it while it moves.
                yield return follow;

                // If for some reason this failed, early exit.
                if (!follow.completedSuccessfully)
                    yield break;

                // Do the work now that we're there.
                float workPerItem = gainedResource.mass * 16f;
                float totalWork = workPerItem * amount;
                unit.workPercent = 0f;
                float workPace = 0f;
                unit.fatigueRate = 1f;
                unit.getModel().animation.CrossFade("gather", 0.1f);
                while (workPace < totalWork)
                {
                    // While unit is working, move to poke the animal when it moves.
                    TaskSmartWalkMovingTarget updateFollow = new TaskSmartWalkMovingTarget(unit, animal.transform);
                    // Each pass re-walks to the animal before adding progress. If a walk fails,
                    // the task ends unfinished and cleanup() restores the counter.
                    yield return updateFollow;

                    if (!updateFollow.completedSuccessfully)
                        yield break;

                    unit.getModel().animation.CrossFade("gather", 0.1f);
                    unit.LookAtIgnoreHeight(Coordinate.FromChunkBlock(animal.currentChunk, animal.currentBlock));
                    if (unit.preferences["trait.hardworker"])
                        workPace += 1 * Time.deltaTime * 1.25f;
                    else
                        workPace += 1 * Time.deltaTime;
                    // Runs from 0 toward 1 for the progress display.
                    unit.workPercent = workPace / totalWork;
                    yield return null;
                }
                //Clean up.
                unit.PlayAnimation(ALivingEntity.Animations.Idle);
                unit.workPercent = null;
                unit.fatigueRate = 0f;

                // Check for a critical hit (50% more resources).
                if (AManager<ResourceManager>.getInstance().CheckForCrit(unit.weaponR))
                    amount = Mathf.CeilToInt(amount * 1.5f);
                // A crit rounds up, so 5 becomes 8 (7.5 rounded up).
                unit.inventory.Add(gainedResource, amount);
                if (unit.preferences["notification.collect"])
                    AManager<GUIManager>.getInstance().AddTextLine(unit.unitName + " gathered " + amount + " " + gainedResource.name + " from " + animal.tag, unit.transform, false);

                // Give profession experience.
                unit.getProfession().AddExperience(25);
            }
            // Phew, that was a lot, lets return success.
            completedSuccessfully = true;
            // Also reached when nothing was gained, so the third counter or an unknown tag keeps
            // its decrement.
            yield break;
        }

        // Clean up.
        public override void cleanup()
        {
            if (!completedSuccessfully) //So that if we didn't get anything we also don't take away resources from the animal.
            {
                switch (counterType)
                {
                    case 1:
                        animal.resourceCounter++;
                        break;
                    case 2:
                        animal.resourceCounter2++;
                        break;
                    case 3:
                        animal.resourceCounter3++;
                        break;
                    default:
                        break;
                }
            }

            //Exit the animation.
            unit.workPercent = null;
            unit.fatigueRate = 0f;
            unit.PlayAnimation(ALivingEntity.Animations.Idle);
            // Empties the right hand even after success, so the tool is not left equipped.
            unit.EquipHandR(null);
            base.cleanup();
        }
    }
}

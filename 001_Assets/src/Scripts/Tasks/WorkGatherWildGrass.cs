using System.Collections;
using System.Collections.Generic;
using Timber_and_Stone;
using Timber_and_Stone.Blocks;
using Timber_and_Stone.Utility;
using UnityEngine;

namespace Timber_and_Stone.Tasks
{
    /// <summary>Defines a Work Task to harvest wild grass.</summary>
    public class WorkGatherWildGrass : AWorkTask
    {
        private Coordinate grassPos;
        /// <summary>
        /// Never reset in task(), so an interrupted gather resumes from the progress already made.
        /// </summary>
        private float? workCompleted = 0f;

        /// <summary>Constructor for WorkGatherWildGrass.</summary>
        /// <param name="workpool">The WorkPool that this WorkGatherWildGrass belongs to.</param>
        /// <param name="coord">The Coordinate for the wild grass to be cut.</param>
        public WorkGatherWildGrass(iPool workpool, Coordinate coord)
            : base(workpool)
        {
            this.name = "Foraging Wild Grass";
            this.grassPos = coord;
        }

        // Resources used for the gather process.
        private static Resource resourceWheat = Resource.FromID(13);
        private static Resource resourceSeed = Resource.FromID(37);
        /// <summary>
        /// Listed in order of preference: the iron knife is equipped before the stone one.
        /// </summary>
        private static Resource[] resourceTools = Resource.FromID( new int[] { 61, 60 } ); // 61 = iron knife, 60 = stone knife

        //Returns the cost greater for entities far away from the task
        public override float getPriority(ALivingEntity entity)
        {
            // Exit early if there's no space left for wheat.
            if (!resourceWheat.isStorageAvailable())
                return float.PositiveInfinity;

            var entityCoord = entity.coordinate;
            return Vector3.Distance((Vector3)entityCoord.absolute, (Vector3)grassPos.absolute) + getPriorityOffset(); // Distance
        }

        public override IEnumerable<ATask> task()
        {
            // Check if we have an iron or stone knife.
            TaskGetItems checkTool = new TaskGetItems(unit, ItemList.Any(resourceTools));
            yield return checkTool;
            if (!checkTool.completedSuccessfully)
            {
                unit.setBubble("Gathering wildgrass requires a knife.");
                skipFailCounter = true;
                yield break;
            }

            // Equip the best knife.
            foreach (Resource r in resourceTools)
                if (unit.EquipHandR(r))
                    break;

            //Path to the wild grass.
            Coordinate target = grassPos + Vector3i.up;
            // Walks to a neighbour of the space above the grass rather than onto it.
            TaskSmartWalk path = new TaskSmartWalk(unit, start => new TaskGetPathClosestNeighbor(start, target, unit.collider));
            yield return path;
            if (!path.completedSuccessfully)
                yield break;

            // Play the gather animation and look at the grass.
            unit.getModel().animation.CrossFade("gather", 0.1f);
            unit.LookAtIgnoreHeight(target);

            // Start the work visual.
            unit.workPercent = workCompleted;
            unit.fatigueRate = 1f;

            // Continue until completed.
            do
            {
                // Progress per second is (0.07 + 0.005*level)*(fatigue + 0.75). At level 2 and
                // fatigue 0.25 that is 0.08, about 12.5 seconds, or 10 seconds for a hard worker.
                // The loop runs at least once.
                if (unit.preferences["trait.HardWorker"])
                    workCompleted += (((0.07f) + (0.005f) * unit.getProfession().getLevel()) * Time.deltaTime) * (unit.fatigue + 0.75f) * 1.25f;
                else
                    workCompleted += (((0.07f) + (0.005f) * unit.getProfession().getLevel()) * Time.deltaTime) * (unit.fatigue + 0.75f);
                unit.workPercent = workCompleted;
                yield return null;
            } while (workCompleted < 1f);

            //Stop the work visual.
            unit.workPercent = null;
            unit.fatigueRate = 0f;
            int randWheat = 0;

            // 40% chance of one wheat, plus one more on a crit, so 0, 1 or 2 wheat.
            if (Random.value < 0.4f)
                randWheat++;

            if (AManager<ResourceManager>.getInstance().CheckForCrit(unit.weaponR))
                randWheat++;

            //If we gathered any, give to unit.
            if (randWheat > 0)
            {
                //Add items to inventory.
                unit.inventory.Add(resourceWheat, randWheat);

                //Update popup.
                if (unit.preferences["notification.collect"])
                    AManager<GUIManager>.getInstance().AddTextLine(unit.unitName + " collects " + randWheat + " " + resourceWheat.name + ".", unit.transform, false);

            }

            // The seed roll is independent of wheat and also needs seed storage room.
            if (Random.value < 0.05f && resourceSeed.isStorageAvailable())
            {
                //Add items to inventory.
                unit.inventory.Add(resourceSeed, 1);

                //Update popup.
                if (unit.preferences["notification.collect"])
                    AManager<GUIManager>.getInstance().AddTextLine(unit.unitName + " collects 1 " + resourceSeed.name + ".", unit.transform, false);
            }

            // Perform post-work actions.
            if (randWheat > 0)
            {
                //update unit profession, chance for item destroyed.
                unit.getProfession().AddExperience(25);
                // Experience and breakage apply only when wheat was gained. A seed-only or empty
                // gather costs no tool wear.
                if (AManager<ResourceManager>.getInstance().CheckForBreakage(unit.weaponR, unit.preferences["trait.clumsy"])) // Chance of breaking the tool.
                {
                    if (unit.preferences["notification.brokentool"])
                        AManager<GUIManager>.getInstance().AddTextLine(unit.unitName + "'s " + unit.weaponR.name + " has broken.", unit.transform, false);
                    unit.SetHandR(null);
                }
            }

            // We successfully completed the work.
            this.completedSuccessfully = true;
            yield break;
        }

        // Cleanup.
        public override void cleanup()
        {
            unit.fatigueRate = 0f;
            unit.workPercent = null;
            unit.PlayAnimation(ALivingEntity.Animations.Idle);

            //Clear the grass if we successfully completed the task.
            if (completedSuccessfully)
            {
                // The grass is cleared on success even when no wheat was gained. An interrupted
                // gather leaves it standing for a later attempt.
                AManager<ChunkManager>.getInstance().SetBlock(grassPos, BlockProperties.BlockGrass);
                AManager<TerrainObjectManager>.getInstance().RemoveWildGrass(grassPos);
            }

            base.cleanup();
        }
    }
}

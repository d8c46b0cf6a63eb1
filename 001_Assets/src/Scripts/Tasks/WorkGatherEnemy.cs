using System.Collections;
using System.Collections.Generic;
using Timber_and_Stone;
using Timber_and_Stone.Tasks;
using Timber_and_Stone.Utility;
using UnityEngine;

namespace Timber_and_Stone.Tasks
{
    /// <summary> Defines a Work Task which has an Entity gather all resources from an enemy corpse. </summary>
    class WorkGatherEnemy : AWorkTask
    {
        private float? workCompleted = 0f;

        /// <summary> Constructor for WorkGatherEnemy. </summary>
        /// <param name="workpool"> The WorkPool that this WorkGatherEnemy belongs to. </param>
        /// <param name="enemy"> The Enemy this instance of WorkGatherEnemy focuses on. </param>
        public WorkGatherEnemy(iPool workpool, Enemy enemy)
            : base(workpool)
        {
            this.name = "Gathering from dead " + enemy.unitName;
            this.enemy = enemy;
        }

        /// <summary> The Enemy this WorkTasks' gathering is focused on. </summary>
        public Enemy enemy { get; private set; }

        //Returns the priority of the WorkTask.
        public override float getPriority(ALivingEntity entity)
        {
            var entityCoord = entity.coordinate;
            var coord = Coordinate.FromWorld(enemy.transform.position);
            return Vector3.Distance((Vector3)entityCoord.absolute, (Vector3)coord.absolute) + getPriorityOffset();
        }

        //Returns the task for the WorkTask.
        public override IEnumerable<ATask> task()
        {
            // cleanup() clears this flag again.
            enemy.beingGathered = true;
            Coordinate target = Coordinate.FromWorld(enemy.transform.position);

            //Do a normal walk path for accuracy, rather than walking onto the same tile as the corpse.
            TaskSmartWalk walkTask = new TaskSmartWalk(unit, start => new TaskGetPathClosestNeighbor(start, target, unit.collider));
            yield return walkTask;
            // A failed walk leaves the corpse in place and the task unfinished.
            if (!walkTask.completedSuccessfully) yield break;

            // Once in range, use a natural loot task to fetch a random item on the enemy.
            TaskLoot loot = new TaskLoot(unit, enemy);
            // Success depends only on the inventory being empty afterwards. A loot that leaves
            // items ends the task unfinished, so another pass is needed.
            yield return loot;

            // If the lootable is empty of resources, remove the body and complete this work.
            if (enemy.inventory.Count == 0)
            {
                enemy.RemoveCorpse();
                completedSuccessfully = true;

                // Give the unit experience.
                (unit.GetComponent<APlayableEntity>()).getProfession().AddExperience(20);
            }
            yield break;
        }

        // Clean up.
        public override void cleanup()
        {
            workCompleted = unit.workPercent;
            unit.workPercent = null;
            enemy.beingGathered = false;
            unit.fatigueRate = 0f;
            unit.PlayAnimation(ALivingEntity.Animations.Idle);
            base.cleanup();
        }
    }
}

/*
 * A work task in which a unit walks beside a living entity and loots it. The target is flagged
 * beingGathered for as long as the task runs, and cleanup clears the flag again. Once the target's
 * inventory is empty it is removed from the unit manager and from the dead-unit list, and the
 * worker gets 20 experience. Priority is the distance to the target plus the pool's offset.
 */
using System.Collections;
using System.Collections.Generic;
using Timber_and_Stone;
using UnityEngine;

namespace Timber_and_Stone.Tasks
{
    class WorkLootLivingEntity : AWorkTask
    {
        public WorkLootLivingEntity(iPool workpool, ALivingEntity targetEntity) : base (workpool)
        {
            this.name = "Gathering from " + targetEntity.unitName;
            this.targetEntity = targetEntity;
        }
        private float? workCompleted = 0;
        public ALivingEntity targetEntity { get; private set; }

        public bool removeTask = false;
        
        public override float getPriority(ALivingEntity entity)
        {
            Coordinate entityCoord = entity.coordinate;
            Coordinate targetCoord = Coordinate.FromWorld(targetEntity.transform.position);

            return Vector3.Distance(entityCoord.absolute, targetCoord.absolute) + getPriorityOffset();
        }

        public override IEnumerable<ATask> task()
        {
            // Set before walking; cleanup clears it on every exit, including a failed walk.
            targetEntity.beingGathered=true;
            
            // The target coordinate is read once here, so the path aims at where the entity was
            // when the task started.
            Coordinate target = Coordinate.FromWorld(targetEntity.transform.position);
            TaskSmartWalk walkTask;
            yield return walkTask = new TaskSmartWalk(unit, start => new TaskGetPathClosestNeighbor(start, target,unit.collider));
            
            if (!walkTask.completedSuccessfully)
                yield break;
            var loot = new TaskLoot(unit, targetEntity);
            yield return loot;
            // If the entity still holds items, the task ends without success and removeTask stays
            // false.
            if (targetEntity.inventory.Count == 0)
            {
                AManager<UnitManager>.getInstance().RemoveUnit(targetEntity);
                AManager<UnitManager>.getInstance().deadUnitList.Remove(targetEntity);
                removeTask = true;
                completedSuccessfully = true;
                // The worker's profession is reached through its APlayableEntity component.
                unit.GetComponent<APlayableEntity>().getProfession().AddExperience(20);
            }
        }

        public override void cleanup()
        {
            // Saves the unit's progress before it is cleared; workCompleted is not read anywhere
            // else in this class.
            workCompleted = unit.workPercent;
            unit.workPercent = null;
            targetEntity.beingGathered = false;
            unit.fatigueRate = 0;
            unit.PlayAnimation(ALivingEntity.Animations.Idle);

            base.cleanup();
        }
    }
}

/*
 * A work task in which a unit slaughters a wild animal that is flagged for slaughter. The unit
 * fetches and equips one of two listed items, follows the moving animal, kills it over a timed
 * wait if it is still alive, and then loots it. The animal is removed and experience is granted
 * only once its inventory is empty. Priority is the distance to the animal plus the pool's offset.
 * cleanup resets the fatigue rate, the work progress and the animation that task() changed.
 */
using System.Collections;
using System.Collections.Generic;
using Timber_and_Stone;
using Timber_and_Stone.Utility;
using UnityEngine;

namespace Timber_and_Stone.Tasks
{
    class WorkSlaughterAnimal : AWorkTask
    {

        public WorkSlaughterAnimal(iPool pool, WildFauna animal) : base (pool)
        {
            this.animal = animal;
            this.name = "Slaughtering " + animal.tag;
        }
        public WildFauna animal { get; private set; }

        public bool removeTask { get; private set; }

        public override float getPriority(ALivingEntity entity)
        {
            Coordinate entityCoord = entity.coordinate;

            return Vector3.Distance(entityCoord.absolute, Coordinate.FromWorld(animal.transform.position).absolute) + getPriorityOffset();
        }
        
        public override IEnumerable<ATask> task()
        {
            // If the animal is no longer flagged, the task ends as successful without fetching
            // anything.
            if (animal.slaughter == false)
            {
                this.completedSuccessfully = true;
                yield break;
            }

            // The same array is used for fetching and for equipping; equipping tries the ids in
            // this order and stops at the first that succeeds.
            int[] weaponList = new[] {61, 60};
            TaskGetItems toolCheck;
                
            yield return toolCheck = new TaskGetItems(unit, ItemList.Any(weaponList));
                
            if (!toolCheck.completedSuccessfully)
            {
                unit.setBubble("I need a knife to slaughter animals.");
                // Ends without success and sets skipFailCounter; a failed walk later ends without
                // setting it.
                this.skipFailCounter = true;
                yield break;
            }

            foreach (int id in weaponList)
            {
                if (unit.EquipHandR(Resource.FromID(id)))
                    break;
            }
                    
            TaskSmartWalkMovingTarget task;
            yield return task = new TaskSmartWalkMovingTarget(unit, animal.transform);
            
            if (!task.completedSuccessfully)
            {
                yield break;
            }
            // The flag is checked again because it may have been cleared while the unit was
            // walking.
            if (animal.slaughter == false)
            {
                this.completedSuccessfully = true;
                yield break;
            }
            unit.workPercent = 0;
            unit.fatigueRate = 1;
            if (animal.isAlive())
            {
                unit.getModel().animation.CrossFade("hunt", 0.1f);
                // Progress grows by deltaTime/10 each frame, so reaching 0.15 takes about 1.5
                // seconds; the animal's action is forced to idle on every frame until it dies.
                while (unit.workPercent < 0.15f)
                {
                    unit.workPercent += Time.deltaTime / 10f;
                    animal.action = "idle";
                    yield return null;
                }
                animal.Dead();
            }
            else
            {
                // An animal that is already dead skips the kill wait, and progress jumps straight
                // to 0.15.
                unit.workPercent = 0.15f;
            }
            var loot = new TaskLoot(unit, animal);
            yield return loot;
            if (loot.completedSuccessfully)
            {
                completedSuccessfully = true;
                if (unit.preferences["notification.collect"])
                {
                    foreach (var kv in loot.gathered)
                        AManager<GUIManager>.getInstance().AddTextLine(unit.unitName + " gathered " + kv.Value + " " + kv.Key.name + ".", unit.transform);
                }
            }
                    
            // If loot remains, the animal stays and removeTask stays false, though a successful
            // loot has already marked the task complete; removal and the 20 experience happen only
            // when the inventory is empty.
            if (animal.inventory.Count == 0)
            {
                removeTask = true;
                AManager<UnitManager>.getInstance().RemoveAnimal(animal.transform);
                completedSuccessfully = true;
                unit.getProfession().AddExperience(20);
            }
        }

        public override void cleanup()
        {
            unit.fatigueRate = 0;
            unit.workPercent = null;
            unit.PlayAnimation(ALivingEntity.Animations.Idle);

            base.cleanup();
        }
    }
}

/*
 * Hunts one wild animal. getPriority scores the job by the unit's straight-line distance to the
 * animal plus the shared offset. task() marks the animal as being gathered, then arms the unit: a
 * bow and arrows when the unit's requested items include key 3, or else a knife. The unit attacks
 * the animal if it is still alive, then loots it. Once the carcass inventory is empty, the animal
 * is removed and removeTask is set; cleanup releases the animal and resets the unit on every exit.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Timber_and_Stone;
using Timber_and_Stone.Tasks;
using Timber_and_Stone.Utility;

namespace Timber_and_Stone.Tasks
{
    /// <summary>Defines a Work Task for an Entity to hunt an Animal from the Wild Fauna.</summary>
    class WorkHuntAnimal : AWorkTask
    {
        /// <summary>Defines the WorkHuntAnimal constructor.</summary>
        public WorkHuntAnimal( iPool workpool, WildFauna animal )
            : base( workpool )
        {
            this.name = "Hunting " + animal.tag;
            this.animal = animal;
            // Starts false and becomes true only when looting leaves the animal's inventory empty,
            // so callers can tell whether the animal is gone.
            this.removeTask = false;
        }
        /// <summary>The AnimalObject this WorkTasks' hunting is focused on.</summary>
        public WildFauna animal { get; private set; }
        /// <summary>If this WorkTask should be removed after completion.</summary>
        public bool removeTask { get; private set; }

        //Returns the priority of the WorkTask.
        public override float getPriority( ALivingEntity entity )
        {
            var entityCoord = entity.coordinate;
            var coord = Coordinate.FromWorld( animal.transform.position );
            // For example, an animal 6 blocks away with a zero offset gives a priority of 6.
            return Vector3.Distance( (Vector3)entityCoord.absolute, (Vector3)coord.absolute ) + getPriorityOffset();
        }

        //Returns the WorkTasks assigned animal.
        public WildFauna getAnimal()
        {
            return animal;
        }

        //Returns the task for the WorkTask.
        public override IEnumerable<ATask> task()
        {
            // Set before any early exit; cleanup clears it again whether the task succeeds, fails
            // or stops partway.
            animal.beingGathered = true;
            bool hasBow = false;
            if( unit.inventory.requested.ContainsKey( 3 ) )
            {
                List<int> equipBowList = new List<int>();
                equipBowList.AddRange( AManager<ResourceManager>.getInstance().listIndexBow );
                // The order of this array is also the order in which equipping is tried below, and
                // the first id that equips wins.
                int[] equipBow = equipBowList.ToReverseArray();
                equipBowList.Clear();
                equipBowList.AddRange( AManager<ResourceManager>.getInstance().listIndexArrowWorst );
                int[] equipArrow = equipBowList.ToReverseArray();
                // Needs one bow and one arrow type together. If either cannot be fetched, the
                // whole request fails and the unit falls back to a knife.
                ItemList equipBowAND = ItemList.All( ItemList.Any( equipBow ), ItemList.Any( equipArrow ) );
                ATask task = new TaskGetItems( unit, equipBowAND );
                yield return task;

                if( task.completedSuccessfully )
                {
                    // The bow goes in the left hand, and the arrows go in the right hand in the
                    // next loop.
                    foreach( int resId in equipBow )
                    {
                        if( unit.EquipHandL( Resource.FromID( resId ) ) )
                        {
                            break;
                        }
                    }
                    foreach( int resId in equipArrow )
                    {
                        if( unit.EquipHandR( Resource.FromID( resId ) ) )
                        {
                            break;
                        }
                    }
                    // Set whenever the fetch succeeded, even if no EquipHand call returned true.
                    hasBow = true;
                }
            }

            if( !hasBow )
            {
                int[] equiplist = { 61/*iron knife*/, 60/*stone knife*/ };
                ATask task = new TaskGetItems( unit, ItemList.Any( equiplist ) );
                yield return task;

                // With no knife, the unit shows a bubble and skipFailCounter is set before
                // stopping, as in the other gathering tasks.
                if( !task.completedSuccessfully )
                {
                    unit.setBubble( "I need a knife to hunt." );
                    skipFailCounter = true;
                    yield break;
                }

                foreach( int resId in equiplist )
                {
                    if( unit.EquipHandR( Resource.FromID( resId ) ) )
                        break;
                }
            }

            // Makes sure the Count check after looting never reads a null inventory.
            if( animal.inventory == null )
            {
                //If it doesn't have one, assign it.
                animal.inventory = new Inventory();
            }

            // An animal that is already dead skips the attack and goes straight to looting.
            if( ( ! animal.dead ) )
            {
                ATask hunt = new TaskAttackTarget( unit, animal.transform );
                yield return hunt; // Hunt until dead...
                // A failed attack ends the task without looting.
                if( !hunt.completedSuccessfully )
                    yield break;
                yield return new TaskWait( 1f );
            }

            // Looting alone does not finish the hunt; the animal is removed only when its
            // inventory ends up empty.
            TaskLoot lootTask = new TaskLoot( unit, animal );
            yield return lootTask; // Loot the animal.

            if( lootTask.completedSuccessfully )
            {
                this.completedSuccessfully = true;
                if( unit.preferences["notification.collect"] )
                {
                    foreach( KeyValuePair<Resource, int> pair in lootTask.gathered )
                    {
                        AManager<GUIManager>.getInstance().AddTextLine( unit.unitName + " gathered " + pair.Value + " " + pair.Key.name + ".", unit.transform, false );
                    }
                }
            }

            // Also marks success when the loot task failed, as long as nothing is left. The 20
            // experience is granted only on this emptying pass.
            if( animal.inventory.Count == 0 )
            {
                this.removeTask = true;
                AManager<UnitManager>.getInstance().RemoveAnimal( animal.transform );
                this.completedSuccessfully = true;
                unit.getProfession().AddExperience(20); // Hunting grants profession experience.
            }
            yield break;
        }

        //Cleanup.
        public override void cleanup()
        {
            // Resets the work bar, fatigue and animation even though this task never sets
            // workPercent or fatigueRate itself.
            unit.workPercent = null;
            animal.beingGathered = false;
            unit.fatigueRate = 0f;
            unit.PlayAnimation(ALivingEntity.Animations.Idle);
            base.cleanup();
        }
    }
}

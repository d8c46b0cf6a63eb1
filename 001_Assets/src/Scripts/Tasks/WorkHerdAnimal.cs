using System.Collections;
using System.Collections.Generic;
using Timber_and_Stone;
using Timber_and_Stone.Utility;
using UnityEngine;

namespace Timber_and_Stone.Tasks
{
    /// <summary>Defines a Work Task for an Entity to herd an Animal from the Wild Fauna.</summary>
    class WorkHerdAnimal : AWorkTask
    {
        /// <summary>Constructor for WorkHerdAnimal.</summary>
        /// <param name="pool">The WorkPool that this WorkHerdAnimal belongs to.</param>
        /// <param name="animal">The AnimalObject this instance of WorkHerdAnimal focuses on.</param>
        public WorkHerdAnimal( iPool pool, WildFauna animal )
            : base( pool )
        {
            this.animal = animal;
            this.name = "Herding " + animal.tag;
        }
        /// <summary>The AnimalObject this WorkTasks' herding is focused on.</summary>
        public WildFauna animal { get; private set; }

        //Returns the priority of the WorkTask.
        public override float getPriority( ALivingEntity entity )
        {
            var entityCoord = entity.coordinate;
            var coord = Coordinate.FromWorld( animal.transform.position );
            return Vector3.Distance( (Vector3)entityCoord.absolute, (Vector3)coord.absolute ) + getPriorityOffset();
        }

        //Returns the task for the WorkTask.
        public override IEnumerable<ATask> task()
        {
            // Only a warning. The fetch below still runs and is what decides failure.
            if( ( !unit.inventory.Contains( 84/*crook*/ ) ) && ( AManager<ResourceManager>.getInstance().materials[84/*crook*/] <= 0 ) )
            {
                //Don't have crook warning.
                unit.setBubble("I need a shepherd's crook to herd animals.");
            }

            // Check if we have a crook.
            ATask task = new TaskGetItems( this.unit, ItemList.Any( new int[] { 84 } ) );
            yield return task;
            if( ! task.completedSuccessfully )
            {
                skipFailCounter = true;
                yield break;
            }

            // Equip the crook.
            unit.EquipHandR( Resource.FromID( 84 ) );

            // Go to the animal still moving.
            ATask pathMoving = new TaskSmartWalkMovingTarget( unit, animal.transform );
            // Tracks the animal's transform while it moves.
            yield return pathMoving;
            if( ! pathMoving.completedSuccessfully )
            {
                yield break;
            }

            // Look at the animal and play the hunt animation.
            unit.LookAtIgnoreHeight( Coordinate.FromWorld( animal.transform.position ) );
            unit.getModel().animation.CrossFade( "hunt", 0.1f );
            yield return new TaskWait( 1f );

            // Immediately after catching the animal, stop its AI.
            animal.action = "unconscious"; // Prevents the animal from running away.
            animal.animation.CrossFade("idle", 0.1f);
            animal.GetComponent<Collider>().enabled = false; // Prevent interruptions (via clicking near animal instead of doors etc).

            // Carry it in our hands.
            animal.transform.parent = unit.transform;
            animal.transform.localRotation = Quaternion.Euler( 0, 90, 0 );
            animal.transform.localPosition = new Vector3( 0.03f, 0.1f, 0.1f );
            yield return new TaskWait( 1f );

            // Always uses the first livestock zone. At least one zone with at least one coordinate
            // must exist, or the index is out of range.
            LivestockDesignation designation = ( AManager<DesignManager>.getInstance().livestockZones[0] ).GetComponent<LivestockDesignation>();
            int index = Random.Range( 0, designation.coordinates.Count );
            Coordinate target = designation.coordinates[index];
            // Put animal in it's place.
            TaskSmartWalk path = new TaskSmartWalk( unit, start => new TaskGetPathClosestNeighbor( start, target, unit.collider ), "haul", "watermove" );
            yield return path;
            if( ! path.completedSuccessfully )
            {
                yield break;
            }
            // Releases the animal one block above the chosen zone block.
            target = Coordinate.FromChunkBlock( target.chunk, target.block + Vector3.up );

            unit.LookAtIgnoreHeight( target ); // Little animation.
            // Experience only for animals not yet domesticated, so re-herding livestock gives
            // none.
            if( !animal.domesticated )
            {
                unit.getProfession().AddExperience( 25 );
            }
            // Release the animal at the destination as livestock.
            animal.domesticated = true;
            animal.transform.parent = null;
            animal.transform.position = target.world;
            // The collider stays disabled until cleanup() re-enables it.
            animal.action = "idle";
            yield return new TaskWait( 1f );

            completedSuccessfully = true;
            yield break;
        }

        //Cleanup
        public override void cleanup()
        {
            // Reset animal if needed.
            if( animal.transform.parent != null )
            {
                // A parent still set means the task stopped while carrying. The animal is dropped
                // at the unit's position, restarted as "idle" and stays undomesticated.
                animal.transform.parent = null;
                animal.transform.position = unit.coordinate.world;
                animal.action = "idle";
            }

            // Re-enable collider.
            animal.GetComponent<Collider>().enabled = true;

            // Return to idle.
            unit.PlayAnimation( ALivingEntity.Animations.Idle );
            base.cleanup();
        }
    }
}

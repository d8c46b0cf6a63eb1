using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Timber_and_Stone;
using Timber_and_Stone.Tasks;
using Timber_and_Stone.Utility;

namespace Timber_and_Stone.Tasks
{
    /// <summary> Defines a Work Task for an Entity to stand under arms against potential hostiles at a
    /// specified radius from the GuardPoint. </summary>
    public class WorkGuardPosition
        : AWorkTask
    {
        /// <summary>
        /// Set by TriggerOnBlockMove(). The walk and wait steps read it to decide whether to
        /// attack.
        /// </summary>
        private Transform targetEnemy;

        /// <summary> Constructor for WorkGuardPosition. </summary>
        /// <param name="pool"> The WorkPool that this WorkGuardPosition belongs to. </param>
        /// <param name="guardPoint"> GuardPoint instance defining position and radius for guarding. </param>
        public WorkGuardPosition( iPool pool, GuardPoint guardPoint )
            : base( pool )
        {
            this.guardPoint = guardPoint;
            this.name = "Guarding point";
        }
        /// <summary> GuardPoint defining position and radius for guarding. </summary>
        public GuardPoint guardPoint { get; private set; }

        //Returns the priority of the WorkTask.
        public override float getPriority( ALivingEntity entity )
        {
            var entityCoord = entity.coordinate;
            return Vector3.Distance( (Vector3)entityCoord.absolute, (Vector3)this.guardPoint.coordinate.absolute ); //No offsets for these tasks.
        }

        //Returns the task for the WorkTask.
        public override IEnumerable<ATask> task()
        {
            // Reset at the start so a target or success left from an earlier run of task() is not
            // reused.
            this.completedSuccessfully = false;
            this.targetEnemy = null;

            yield return new TaskMilitaryEquip( this.unit ); // Equip nearest weapon.

            // Three rounds of picking a point, walking to it, then attacking or waiting. The task
            // ends after the third round.
            for( int t = 0; t < 3; t += 1 )
            {
                // Choose a random location within the defined radius and stand on top of it.
                Coordinate target = this.guardPoint.radiusCoords[Random.Range( 0, this.guardPoint.radiusCoords.Count )];
                // Targets the space above the chosen block rather than the block itself.
                target += new Vector3i( 0, 1, 0 );

                // Walk there, stopping early when a hostile enemy is nearby.
                TaskSmartWalk walk = new TaskSmartWalk( unit, start => new TaskGetPathToBlock( start, target, unit.collider ) );
                walk.onMoveBlock += TriggerOnBlockMove;
                yield return walk;

                // Success is set after the first walk whether or not the point was reached. A
                // later interruption still counts as done.
                this.completedSuccessfully = true;

                // If interrupted by an enemies presence:
                if( targetEnemy != null )
                {
                    // Attack that enemy.
                    yield return new TaskAttackTarget( unit, targetEnemy );
                }
                else
                {
                    // Else if did not detect hostile enemies, wait until we finish our wait timer.
                    for( int x = Random.Range( 5, 16 ); x > 0; x-- )
                    {
                        // Range(5, 16) gives 5 to 15 one-second waits, since the maximum is
                        // excluded. The check runs after every second, and waiting resumes after
                        // an attack.
                        yield return new TaskWait( 1f );

                        // If a hostile enemy is nearby, attack it.
                        if( TriggerOnBlockMove() )
                        {
                            // Attack that enemy.
                            yield return new TaskAttackTarget( unit, targetEnemy );
                        }
                    }
                }
            }

            yield break;
        }

        // called upon cleanup
        public override void cleanup()
        {
            this.unit.PlayAnimation( ALivingEntity.Animations.Idle );
            base.cleanup();
        }

        /// <summary> Trigger for frequent checking if an enemy is within range of this entity. </summary>
        private bool TriggerOnBlockMove()
        {
            targetEnemy = LookForTarget();
            return (targetEnemy != null); // If there's something here, return TRUE and exit early from movement task.
        }

        /// <summary> Checks for a valid target registered to the AManager <UnitManager> for which to attack. </summary>
        /// <returns> Returns a transform for a target to attack based on priority or proximity depending on the Entity's current settings. </returns>
        public Transform LookForTarget()
        {
            float closestDist = float.PositiveInfinity; // Start closest distance at infinity, so anything nearby is closer.
            Transform closestTarget = null; // Our 'target'.

            // If the unit is allowed to target enemies marked as priority targets:
            if( unit.preferences["preference.attackchargetargets"] )
            {
                // For each priority enemy marked in the AManager <UnitManager>:
                foreach( Transform priorityEnemy in AManager<UnitManager>.getInstance().priorityEnemies )
                {
                    // Check for a valid target.
                    if( priorityEnemy == null )
                        continue;

                    // Check Distance between the enemy and us.
                    float distance = Vector3.Distance( unit.transform.position, priorityEnemy.transform.position );
                    // Dead priority enemies are skipped.
                    if( distance < closestDist && priorityEnemy.GetComponent<Enemy>().isAlive() ) // Check for a closer distance.
                    {
                        closestTarget = priorityEnemy;
                        closestDist = distance;
                    }
                }

                // If a priortity enemy was found, prepare it.
                if( closestTarget != null )
                {
                    // Any living priority enemy is chosen over a nearer ordinary one, at any
                    // distance.
                    return closestTarget;
                }
            }

            // Check for closest to us:
            float scanRadius = 4; // Scan 4 blocks around the unit.
            // The radius is 4.5 with good vision and 3.5 with bad. With both it is 4*1.125*0.875 =
            // 3.9375.
            if( unit.preferences["trait.goodvision"] )
                scanRadius *= 1.125f;
            if( unit.preferences["trait.badvision"] )
                scanRadius *= 0.875f; // Scan 12.5% downwards/upwards if on the bad/good vision side.

            // Check for all enemies within view range with Physics:
            Collider[] enemies = Physics.OverlapSphere( unit.transform.position, scanRadius );
            // closestTarget is still null here, because a found priority target has already
            // returned.
            closestDist = float.PositiveInfinity; // Reset closest to top.
            foreach( Collider enemy in enemies )
            {
                // Colliders without an Enemy component are ignored.
                Enemy script = enemy.GetComponent<Enemy>();
                if( script != null )
                {
                    float distance = Vector3.Distance( unit.transform.position, enemy.transform.position );
                    if( distance < closestDist && script.isAlive() ) // Check for a closer distance.
                    {
                        closestTarget = enemy.transform;
                        closestDist = distance;
                    }
                }
            }

            // Check if we found a valid target.
            return closestTarget;
        }
    }
}

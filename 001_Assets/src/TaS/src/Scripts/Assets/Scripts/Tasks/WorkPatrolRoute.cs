/*
 * A patrol task that walks a unit between the points of a PatrolRoute, three legs per run. It
 * either loops around the points in one direction or turns back at each end. Every block the walk
 * moves calls TriggerOnBlockMove, which looks for an enemy and returns whether it found one. After
 * each leg the unit attacks that enemy if one was found, and otherwise moves on to the next point.
 * index and dir are kept between runs, so a new run resumes where the last one stopped. Priority
 * is the distance to the nearest patrol point.
 */
using System.Collections;
using System.Collections.Generic;
using Timber_and_Stone;
using Timber_and_Stone.API;
using Timber_and_Stone.API.Event;
using Timber_and_Stone.Event;
using UnityEngine;
using Timber_and_Stone.Blocks;
using Timber_and_Stone.Utility;

namespace Timber_and_Stone.Tasks
{
    public class WorkPatrolRoute : AWorkTask
    {
        /// <summary>
        /// Picked at random when the task is built; looping keeps it for good, while ping-pong
        /// overwrites it at the ends.
        /// </summary>
        private int dir = UnityEngine.Random.value > 0.5f ? 1 : -1;
        private Transform targetEnemy;

        public WorkPatrolRoute(iPool pool, PatrolRoute route) : base (pool)
        {
            this.route = route;
            this.name = "Patrolling";
        }

        public PatrolRoute route { get; private set; }
        public int index { get; private set; }

        public override float getPriority(ALivingEntity entity)
        {
            Coordinate entityCoord = entity.coordinate;

            float nearest = float.PositiveInfinity;
            // A route with no points gives infinity.
            foreach (PatrolPoint p in route.patrolPoints)
            {
                nearest = Mathf.Min(nearest, Vector3.Distance(entityCoord.absolute, p.coordinate.absolute));
            }
            return nearest;
        }

        public override IEnumerable<ATask> task()
        {
            // task() does not yield, so these resets happen as soon as it is called, before the
            // chosen iterator runs.
            this.targetEnemy = null;
            completedSuccessfully = false;

            if (route.loop)
                return PatrolLoop();
            else
                return PatrolPingPong();
        }

        public override void cleanup()
        {
            unit.PlayAnimation(ALivingEntity.Animations.Idle);

            base.cleanup();
        }

        private IEnumerable<ATask> PatrolLoop()
        {
            yield return new TaskMilitaryEquip(unit);
            // Modulo wrap: with 4 points, index 0 and dir -1, the next index is (0-1+4)%4=3; after
            // an attack the index is kept and the same point is walked to again.
            for (int i = 0; i < 3; ++i)
            {
                var target = route.patrolPoints[index].coordinate;
                var walk = new TaskSmartWalk(unit, p => new TaskGetPathToBlock(p, target, unit.collider));
                walk.onMoveBlock += TriggerOnBlockMove;
                yield return walk;
                // Set after the first leg, whether or not the walk succeeded.
                completedSuccessfully = true;
                if (targetEnemy != null)
                    yield return new TaskAttackTarget(unit, targetEnemy);
                else
                    index = (index + dir + route.patrolPoints.Count) % route.patrolPoints.Count;
            }
        }

        private IEnumerable<ATask> PatrolPingPong()
        {
            yield return new TaskMilitaryEquip(unit);
            for (int i = 0; i < 3; ++i)
            {
                // At the last point dir becomes -1 and at the first it becomes 1; with a single
                // point both checks match, dir ends as 1 and the clamp keeps index at 0.
                if (index == route.patrolPoints.Count - 1)
                    dir = -1;
                if (index == 0)
                    dir = 1;
                var target = route.patrolPoints[index].coordinate;
                var walk = new TaskSmartWalk(unit, p => new TaskGetPathToBlock(p, target, unit.collider));
                walk.onMoveBlock += TriggerOnBlockMove;
                yield return walk;
                completedSuccessfully = true;
                if (targetEnemy != null)
                    yield return new TaskAttackTarget(unit, targetEnemy);
                else
                    index = Mathf.Clamp(index + dir, 0, route.patrolPoints.Count - 1);
            }
        }

        /// <summary>
        /// Stores the enemy for the leg loop and gives the walk true when one was found.
        /// </summary>
        private bool TriggerOnBlockMove()
        {
            targetEnemy = LookForTarget();
            return targetEnemy != null;
        }

        public Transform LookForTarget()
        {
            float minDist = float.PositiveInfinity;
            Transform target = null;
            // With this preference, the nearest living priority enemy at any distance is returned,
            // and the vision search is skipped.
            if (unit.preferences["preference.attackchargetargets"])
            {
                foreach (Transform enemy in AManager<UnitManager>.getInstance().priorityEnemies)
                {
                    if (enemy != null)
                    {
                        float tempDist = Vector3.Distance(this.unit.transform.position, enemy.transform.position);
                        if (tempDist < minDist)
                        {
                            if (enemy.GetComponent<Enemy>().isAlive() == true)
                            {
                                target = enemy;
                                minDist = tempDist;
                            }
                        }
                    }
                }

                if (target != null)
                    return target;
            }

            // The base vision range is 4, which becomes 4.5 with good vision and 3.5 with bad
            // vision; with both traits it is 3.9375.
            float visionRange = 4f;

            if (unit.preferences["trait.goodvision"])
                visionRange = visionRange * 1.125f;

            if (unit.preferences["trait.badvision"])
                visionRange = visionRange * 0.875f;


            // Nearest living Enemy among the colliders inside the sphere; null when there is none.
            Collider[] objectsInRange = Physics.OverlapSphere(this.unit.transform.position, visionRange);
            minDist = float.PositiveInfinity;
            foreach (Collider obj in objectsInRange)
            {
                Enemy enemy = obj.GetComponent<Enemy>();
                if (enemy != null)
                {
                    float tempDist = Vector3.Distance(this.unit.transform.position, obj.transform.position);
                    if (tempDist < minDist)
                    {
                        if (enemy.isAlive() == true)
                        {
                            target = obj.transform;
                            minDist = tempDist;
                        }
                    }
                }
            }
            return target;

        }
    }
}

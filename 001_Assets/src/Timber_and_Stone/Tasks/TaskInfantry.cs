/*
 * Idle behaviour for an infantry unit: after one equipment pass it runs three rounds, each opening
 * with an attack on a found target or a short wander, followed by several one-second pauses that
 * each look for a target again. Targets tagged "Dummy" are hit with TaskAttack and anything else
 * with TaskAttackTarget. LookForTarget chooses between charge targets and what the unit can see.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Timber_and_Stone.Utility;
using UnityEngine;

namespace Timber_and_Stone.Tasks
{
    class TaskInfantry : ATask
    {
        private APlayableEntity unit;

        public TaskInfantry(APlayableEntity unit)
        {
            this.unit = unit;
            this.name = "Military Idle";

            if (VSDebug.vsdebug)
                name += " (Infantry)";
        }

        public override IEnumerable<ATask> task()
        {
            yield return new TaskMilitaryEquip(unit);
            // Success is set once the equip subtask has run, whatever its outcome, so the idle
            // loop counts as completed from here on.
            this.completedSuccessfully = true;

            for (int m = 0; m < 3; m++)
            {
                Transform t = LookForTarget();

                if (t != null)
                {
                    if (t.tag == "Dummy")
                        yield return new TaskAttack(unit, t);
                    else
                        yield return new TaskAttackTarget(unit, t);
                }
                else
                {
                    yield return new TaskWander(unit, 1);
                }

                // Integer Random.Range excludes its upper bound, so this gives 5, 6 or 7 checks.
                for (int i = UnityEngine.Random.Range(5, 8); i > 0; i--)
                {
                    t = LookForTarget();

                    if (t != null)
                    {
                        if (t.tag == "Dummy")
                            yield return new TaskAttack(unit, t);
                        else
                            yield return new TaskAttackTarget(unit, t);
                    }

                    yield return new TaskWait(1);
                }
            }
        }

        public override void cleanup()
        {
            base.cleanup();
        }

        /// <summary>
        /// Returns the nearest living priority enemy when the unit's charge preference is set and
        /// one exists; otherwise scans a sphere around the unit. Returns null when nothing
        /// qualifies.
        /// </summary>
        public Transform LookForTarget()
        {
            float nearest = float.PositiveInfinity;

            Transform target = null;

            if (unit.preferences["preference.attackchargetargets"])
            {
                foreach (var entry in AManager<UnitManager>.getInstance().priorityEnemies)
                {
                    if (entry == null)
                        continue;

                    float distance = Vector3.Distance(unit.transform.position, entry.transform.position);

                    if (distance < nearest && entry.GetComponent<Enemy>().isAlive())
                    {
                        target = entry;
                        nearest = distance;
                    }
                }

                if (target != null)
                {
                    return target;
                }
            }

            float range = 6;

            if (unit.preferences["trait.goodvision"])
                range = 8;

            // Bad vision is checked last, so a unit with both traits gets range 4.
            if (unit.preferences["trait.badvision"])
                range = 4;

            Collider[] targetsInViewRadius = Physics.OverlapSphere(unit.transform.position, range);

            // Dummies are valid only for units with the infantry training preference at profession
            // level 10 or below.
            bool needsDummy = unit.preferences["preference.train.infantry"] && unit.getProfession().getLevel() <= 10;
            bool foundEnemy = false;

            nearest = float.PositiveInfinity;

            foreach (var entry in targetsInViewRadius)
            {
                float distance = Vector3.Distance(unit.transform.position, entry.transform.position);
                Enemy e = entry.GetComponent<Enemy>();
                if (e != null)
                {
                    if (!AManager<ChunkManager>.getInstance().CheckLOS(unit.coordinate.chunk, unit.coordinate.block, e.coordinate.chunk, e.coordinate.block, false, Vector3.zero, false, false))
                        continue;

                    foundEnemy = true;

                    // Once an enemy in sight turns up, a dummy picked earlier loses its distance
                    // claim, so any living enemy replaces it.
                    if (target != null && target.tag == "Dummy")
                    {
                        nearest = float.PositiveInfinity;
                    }

                    if (distance < nearest && e.isAlive())
                    {
                        target = entry.transform;
                        nearest = distance;
                    }
                }

                // A dummy counts only while no enemy has been seen earlier in the scan and only
                // when its structure is built.
                if (needsDummy && !foundEnemy && distance < nearest && entry.transform.tag == "Dummy" && entry.GetComponent<BuildStructure>().isBuilt)
                {
                    target = entry.transform;
                    nearest = distance;
                }
            }

            return target;
        }
    }
}

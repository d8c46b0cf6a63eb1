/*
 * A work task in which a unit mans a ballista. The unit equips its military gear, plus one bolt
 * (item 104) if the ballista is unloaded, and walks to the ballista's stand position. It then
 * marks the ballista as operated and, if needed, loads it over a timed wait before operating it
 * for one second. Priority is the distance to the ballista when it is loaded, loading or set to
 * auto-reload, and infinity otherwise. cleanup removes the operator mark.
 */
using System.Collections;
using System.Collections.Generic;
using Timber_and_Stone;
using Timber_and_Stone.Utility;
using UnityEngine;

namespace Timber_and_Stone.Tasks
{
    class WorkOperateBallista : AWorkTask
    {
        Ballista ballista;
        public WorkOperateBallista(iPool pool, Ballista ballista) : base (pool)
        {
            this.ballista = ballista;
            name = "Operating ballista";
        }

        public override float getPriority(ALivingEntity entity)
        {
            Coordinate entityCoord = entity.coordinate;

            // The condition reduces to loaded, loading or autoReload.
            if (ballista.loaded || (!ballista.loaded && (ballista.loading || ballista.autoReload)))
                return Vector3.Distance(entityCoord.absolute, Coordinate.FromWorld(ballista.transform.position).absolute);
            else
                return float.PositiveInfinity;
        }

        public override IEnumerable<ATask> task()
        {
            this.completedSuccessfully = false;

            BuildStructure buildStructure = ballista.GetComponent<BuildStructure>();

            var equip = new TaskMilitaryEquip(unit);

            if (!ballista.loaded)
                equip.otherItems = ItemList.All(104);

            yield return equip;

            // If no bolt is held after equipping, the unit says so, skipFailCounter is set and the
            // task ends.
            if (!ballista.loaded && !unit.inventory.Contains(104))
            {
                unit.setBubble("One does not simply fire a ballista without bolts");
                skipFailCounter = true;
                yield break;
            }

            TaskSmartWalk walkTask;
            // The stand position is looked up inside the lambda, so it is read when the walk task
            // calls it rather than when the task is created.
            yield return walkTask = new TaskSmartWalk(unit, start => {
                var locs = buildStructure.GetBallistaStandPosition();
                return new TaskGetPathToBlock(start, Coordinate.FromChunkBlock(locs[0], locs[1]), unit.collider);
            });

            if (!walkTask.completedSuccessfully)
                yield break;

            unit.LookAtIgnoreHeight(ballista.transform.position);

            ballista.hasOperator = true;

            if (!ballista.loaded)
            {
                ballista.PlayLoadAnimation();
                unit.getModel().animation.CrossFade("gather", 0.1f);

                unit.workPercent = 0f;
                // Progress rises by deltaTime/3 per frame; the bolt is used and loaded at 0.8,
                // after about 2.4 seconds, and loading ends at 1.0, after about 3 seconds.
                while (unit.workPercent < 0.8f)
                {
                    unit.workPercent += Time.deltaTime / 3f;
                    yield return null;
                }
                unit.inventory.Remove(104);
                ballista.LoadBolt();
                while (unit.workPercent < 1f)
                {
                    unit.workPercent += Time.deltaTime / 3f;
                    yield return null;
                }
            }
            // Reached directly when the ballista was already loaded, so no bolt is used in that
            // case.
            ballista.loaded = true;
            completedSuccessfully = true;
            
            yield return new TaskWait(1f, "Operating Ballista");
        }

        public override void cleanup()
        {
            unit.PlayAnimation(ALivingEntity.Animations.Idle);
            // Removes the operator mark set after walking, on every exit path.
            ballista.hasOperator = false;
            unit.workPercent = null;
            base.cleanup();
        }
    }
}

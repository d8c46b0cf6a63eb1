/*
 * A work task that sends a unit with an axe to a shrub, fills a work meter over time, then has the
 * terrain manager remove the shrub. The constructor fixes the target block from the shrub's chunk
 * and block positions, and getPriority ranks the task by distance. task() is a coroutine: it
 * yields a tool fetch and a walk, checking completedSuccessfully after each, then yields null once
 * per frame while working. The shrub's beingDeBushed flag is raised when task() starts and cleared
 * in cleanup(), which also resets the unit's fatigue rate, work meter and animation.
 */
using System.Collections.Generic;
using UnityEngine;
using Timber_and_Stone.Utility;
using Timber_and_Stone.Event;
using Timber_and_Stone.Profession;

namespace Timber_and_Stone.Tasks {
    class WorkChopShrub : AWorkTask {
        private Shrub shrub;

        private Coordinate target;

        /// <summary>
        /// Progress toward 1; the work loop stops as soon as it reaches or passes 1.
        /// </summary>
        private float workCompleted = 0;

        public WorkChopShrub(iPool pool, Shrub shrubObj) : base(pool) {
            shrub = shrubObj;
            target = Coordinate.FromChunkBlock(shrubObj.chunkPos, shrubObj.blockPos);
            name = "Removing shrub";
        }

        public override float getPriority(ALivingEntity entity) {
            Coordinate entityPos = entity.coordinate;
            // Straight-line distance from the unit to the shrub plus the pool's offset.
            return (Vector3.Distance(entityPos.absolute, target.absolute) + getPriorityOffset());
        }

        public Shrub getShrub() {
            return shrub;
        }

        public override IEnumerable<ATask> task() {
            int[] tools = { 78, 77, 76 }; // Axes
            shrub.beingDeBushed = true;

            TaskGetItems toolCheck = new TaskGetItems(unit, ItemList.Any(tools));
            yield return toolCheck;

            if (!toolCheck.completedSuccessfully) {
                unit.setBubble("I need an axe.");
                skipFailCounter = true;
                yield break;
            }

            // Equips the first ID, in list order, that EquipHandR accepts.
            foreach (int i in tools) {
                if (unit.EquipHandR(Resource.FromID(i))) {
                    break;
                }
            }

            TaskSmartWalk path = new TaskSmartWalk(unit, delegate(Coordinate start) {
                return new TaskGetPathClosestNeighbor(start, target, unit.collider);
            });
            yield return path;

            if (!path.completedSuccessfully) {
                yield break;
            }

            unit.getModel().animation.CrossFade("mine", 0.1f);
            unit.LookAtIgnoreHeight(target);

            unit.workPercent = 0;
            unit.fatigueRate = 1f;
            while (workCompleted < 1f) {
                // Example: at fatigue 0.75 the rate is 1 per second, so the work takes about one
                // second; at fatigue 0 it is 0.25 per second, about four seconds.
                workCompleted += 1f * Time.deltaTime * (unit.fatigue + 0.25f);
                unit.workPercent = workCompleted;
                yield return null;
            }
            AManager<TerrainObjectManager>.getInstance().DeBush(unit.transform, shrub);

            unit.getProfession().AddExperience(5);

            completedSuccessfully = true;
        }

        public override void cleanup() {
            unit.fatigueRate = 0f;
            unit.workPercent = null;
            shrub.beingDeBushed = false;
            unit.PlayAnimation(ALivingEntity.Animations.Idle);
            base.cleanup();
        }
    }
}

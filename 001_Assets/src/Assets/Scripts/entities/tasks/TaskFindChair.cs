/*
 * Sends a unit to sit on a nearby free chair or bench, rest there for a set time, then report
 * success. The coroutine first collects every unoccupied "1X1" seating structure whose working
 * position lies within maxRange, walks to whichever of those positions the pathfinder reaches, and
 * then finds the chair again from the unit's final coordinate. Seating snaps the unit onto the
 * chair, marks it as the occupiable in use and sets a negative fatigue rate for the wait.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using Timber_and_Stone.Event;

namespace Timber_and_Stone.Tasks {
    /// <summary>
    /// The seat found by the search is kept in a field so it stays set after the walk finishes.
    /// </summary>
    class TaskFindChair : ATask {
        BuildStructure chair;
        float remainingSitTime;
        public float maxRange;
        public APlayableEntity unit { get; private set; }
        /// <summary>
        /// Uses a default search radius of 32 world units.
        /// </summary>
        public TaskFindChair (APlayableEntity unit, float sitTime) : this (unit, sitTime, 32f) { }
        public TaskFindChair(APlayableEntity unit, float sitTime, float maxRange) {
            this.unit = unit;
            this.remainingSitTime = sitTime;
            this.maxRange = maxRange;
            this.name = "Sitting";
        }

        public override IEnumerable<ATask> task() {
            var chairs = AManager<CraftingManager>.getInstance().chairStructures;
            // Maps each reachable working position back to its chair; if two chairs share a
            // position, the later one replaces the earlier.
            var positions = new Dictionary<Coordinate, BuildStructure>();

            foreach (var struc in chairs) {
                if (struc.isOccupied()) continue;
                if (struc.shape != "1X1") continue;

                var pos = struc.GetWorkingPositions(unit);
                if (pos == null) continue;

                var coord = Coordinate.FromChunkBlock(pos[0], pos[1]);
                // Range is measured from the working position, not the chair itself.
                if (Vector3.Distance(coord.absolute, unit.coordinate.absolute) > maxRange) continue;

                positions[coord] = struc;
            }
            var target = new Coordinate[positions.Count];

            int number = 0;
            foreach (var kv in positions)
                target[number++] = kv.Key;
            // With no candidate chairs the task ends without setting completedSuccessfully.
            if(target.Length == 0) {
                yield break;
            }

            var path = new TaskSmartWalk<TaskGetPathToBlock>(unit, start => {
                var c = new TaskGetPathToBlock(start, target, unit.collider);
                return c;
            });
            yield return path;
            if (!path.completedSuccessfully)
                yield break;

            // The pathfinder was given all candidate positions, so the unit's arrival coordinate
            // is what identifies which chair was reached.
            chair = positions[unit.coordinate];
            if (chair == null) yield break;
            // Checked again because the chair was only free when the search ran, before the walk.
            if (chair.isOccupied()) yield break;

            unit.transform.rotation = chair.transform.rotation;
            unit.transform.position = chair.transform.position;
            unit.setUsingOccupiable(chair.GetComponent<Occupiable>());

            if (chair.transform.tag == "Chair") {
                unit.getModel().animation.CrossFade("sit", 0.1f);
            }
            else {
                unit.getModel().animation.CrossFade("sitbench", 0.1f);
            }
            unit.fatigueRate = -0.75f;

            yield return new TaskWait(remainingSitTime);
            completedSuccessfully = true;
        }

        public override void cleanup() {
            base.cleanup();
        }
    }
}

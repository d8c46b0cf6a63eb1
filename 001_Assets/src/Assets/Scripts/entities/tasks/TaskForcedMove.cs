/*
 * Walks a unit to a given chunk and block, then has it rest for half a second. Success reflects
 * only whether the walk succeeded; the rest happens even after a failed walk.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using Timber_and_Stone.Event;
using Timber_and_Stone.Utility;

namespace Timber_and_Stone.Tasks {
    class TaskForcedMove : ATask {
        private ALivingEntity unit;
        private Vector3i chunk;
        private Vector3i block;

        public TaskForcedMove(ALivingEntity unit, Vector3i chunk, Vector3i block) {
            this.name = "Forced Move";
            this.unit = unit;
            this.chunk = chunk;
            this.block = block;
        }

        public override IEnumerable<ATask> task() {

            var target = Coordinate.FromChunkBlock(chunk, block);

            var pathTask = new TaskSmartWalk(unit, startCoord => {
                return new TaskGetPathToBlock(startCoord, target, unit.collider);
            });
            yield return pathTask;
            yield return new TaskWait(0.5f, "Resting");

            completedSuccessfully = pathTask.completedSuccessfully;
        }
    }
}

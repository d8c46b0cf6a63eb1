/*
 * Finds a path to any cell next to a target block rather than to the block itself. The chunk
 * manager lists the neighbouring positions within a height and reach limit, and a block pathfinder
 * is run toward all of them at once. Its path is kept for getPath, and on failure the task waits
 * one second with a "Could not find path" label.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Timber_and_Stone.Tasks {
    class TaskGetPathClosestNeighbor : ATaskPathfinder {

        /// <summary>
        /// Four straight directions followed by the four diagonals, all in the horizontal plane.
        /// </summary>
        static public Vector3[] directions = { Vector3.forward, Vector3.right, Vector3.back, Vector3.left, 
                           Vector3.back + Vector3.left, Vector3.back + Vector3.right,
                           Vector3.forward + Vector3.left, Vector3.forward + Vector3.right };

        Coordinate start;
        Coordinate target;
        int heightLimit;
        int reachLimit;
        PathFinderPath path;

        public Collider ignoreCollider;

        /// <summary>
        /// Defaults: height limit 1, no ignored collider, reach limit 3.
        /// </summary>
        public TaskGetPathClosestNeighbor(Coordinate start, Coordinate target) : this(start, target, 1) { }
        public TaskGetPathClosestNeighbor(Coordinate start, Coordinate target, int heightLimit) : this(start, target, null, heightLimit) { }
        public TaskGetPathClosestNeighbor(Coordinate start, Coordinate target, Collider ignoreCollider) : this(start, target, ignoreCollider, 1) { }
        public TaskGetPathClosestNeighbor(Coordinate start, Coordinate target, Collider ignoreCollider, int heightLimit) : this(start, target, ignoreCollider, heightLimit, 3) { }
        public TaskGetPathClosestNeighbor(Coordinate start, Coordinate target, Collider ignoreCollider, int heightLimit, int reachLimit) {
            // The task is named only while debugging is on.
            if (VSDebug.vsdebug) this.name = "Pathing (Closest Neighbour)";
            else this.name = null;
            this.start = start;
            this.target = target;
            this.ignoreCollider = ignoreCollider;
            this.heightLimit = heightLimit;
            this.reachLimit = reachLimit;
        }
        public override System.Collections.Generic.IEnumerable<ATask> task() {
            var targets = AManager<ChunkManager>.getInstance().GetAllNeighborPositions(target, heightLimit, reachLimit);

           var pathTask = new TaskGetPathToBlock(start, targets, ignoreCollider);
            yield return pathTask;
            path = pathTask.getPath();

            // Success depends on pathFound rather than on the subtask's completion flag.
            completedSuccessfully = pathTask.getPath().pathFound;
            if (!completedSuccessfully)
                yield return new TaskWait(1f, "Could not find path");
        }

        /// <summary>
        /// Returns null until task has run its pathfinding.
        /// </summary>
        public override PathFinderPath getPath() {
            return path;
        }
    }
}

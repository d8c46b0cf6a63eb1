/*
 * Runs one pathfinding request as a task coroutine, from a start coordinate to whichever of
 * several target coordinates the shared Pathfinder can reach. Every constructor passes its
 * arguments on to the array form. The public fields useOnlyRoads, maxRange and ignoreCollider are
 * first read after task() has yielded once, so a caller can still set them after construction.
 * task() builds a Pathfinder.Pathfind with one of two walkability callbacks, enqueues it and polls
 * it each frame, then applies the range limit and records success and which target was reached;
 * getPath and getTargetIndex expose those results, and cleanup cancels a request still in flight.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Timber_and_Stone;
using Timber_and_Stone.Blocks;
using UnityEngine;

namespace Timber_and_Stone.Tasks
{
    class TaskGetPathToBlock : ATaskPathfinder
    {
        private Coordinate start;
        /// <summary>
        /// Candidate destinations; getTargetIndex reports a position in this array.
        /// </summary>
        private Coordinate[] target;

        private PathFinderPath path;
        /// <summary>
        /// Stays null until a path is found, then holds the first index whose coordinate equals the
        /// path's target.
        /// </summary>
        private int? targetIndex;

        public bool useOnlyRoads = false;

        public TaskGetPathToBlock(Coordinate start, Coordinate target)
            : this(start, new Coordinate[] { target }, null)
        {
        }

        public TaskGetPathToBlock(Coordinate start, Coordinate target, Collider ignoreCollider)
            : this(start, new Coordinate[] { target }, ignoreCollider)
        {
        }

        public TaskGetPathToBlock(Coordinate start, Coordinate[] target)
            : this(start, target, null)
        {
        }

        /// <summary>
        /// Infinity disables the length check in task(); a finite value discards longer paths even
        /// when one was found.
        /// </summary>
        public float maxRange = float.PositiveInfinity;

        public Collider ignoreCollider = null;

        private Pathfinder.Pathfind pathfind;

        public TaskGetPathToBlock(Coordinate start, Coordinate[] target, Collider ignoreCollider)
        {
            this.name = "Pathing";

            if (VSDebug.vsdebug)
                name += " (to block)";
            this.start = start;
            this.target = target;
            this.ignoreCollider = ignoreCollider;
        }

        public override IEnumerable<ATask> task()
        {
            yield return null;

            if (useOnlyRoads)
            {
                // The ignore collider goes in as a one-element array, which holds null when none
                // was given.
                pathfind = new Pathfinder.Pathfind(start, target, new Collider[] { ignoreCollider }, WalkableBlockRoads);
            }
            else
            {
                pathfind = new Pathfinder.Pathfind(start, target, new Collider[] { ignoreCollider }, WalkableBlock);
            }

            Pathfinder.Enqueue(pathfind);

            // Requests are processed by the Pathfinder queue; this task only checks isDone once
            // per frame until it turns true.
            while (!pathfind.isDone)
                yield return null;

            path = pathfind.path;

            float pathLength = 0;

            // Sums the magnitude of every entry in path.path; if that sum exceeds maxRange the
            // coroutine ends before completedSuccessfully or targetIndex is assigned here.
            foreach (var v in path.path)
            {
                pathLength += v.magnitude;
            }

            if (pathLength > maxRange)
            {
                yield break;
            }

            completedSuccessfully = path.pathFound;

            if (completedSuccessfully)
            {
                // Pathfind may reach any of the targets, so the array is scanned for the one
                // matching path.target; with duplicate coordinates the lowest index wins.
                for (int i = 0; i < target.Length; i++)
                {
                    if (target[i] == path.target)
                    {
                        targetIndex = i;
                        break;
                    }
                }
            }
            else
            {
                targetIndex = null;
            }
        }

        public override void cleanup()
        {
            base.cleanup();
            // Only an unfinished request is marked canceled; a finished one has nothing left to
            // stop.
            if (pathfind != null && !pathfind.isDone)
                pathfind.isCanceled = true;
        }

        public override PathFinderPath getPath()
        {
            return path;
        }

        public int? getTargetIndex()
        {
            return targetIndex;
        }

        /// <summary>
        /// Accepts a move only when WalkableBlock allows it and ChunkManager reports a road for it.
        /// The road check shifts the chunk position on y by the height change minus one: a level
        /// move (0) checks one chunk lower, a step up (1) the same chunk, a step down (-1) two
        /// chunks lower.
        /// </summary>
        private int? WalkableBlockRoads(Coordinate coordinate, Vector3i direction)
        {
            int? a = WalkableBlock(coordinate, direction);
            return a == null || !AManager<ChunkManager>.getInstance().CheckForRoadBlock(coordinate.chunk + new Vector3i(0, (int)a - 1, 0), coordinate.block, direction) ? null : a;
        }

        /// <summary>
        /// Walkability callback for Pathfind: returns null when the move from coordinate by
        /// direction is refused, otherwise the change in height, 0 for level ground, 1 for a step
        /// up and -1 for a step down, with water moves counted as 1. The destination cell and the
        /// one above it must be open, and a third cell is checked for headroom when climbing.
        /// </summary>
        private int? WalkableBlock(Coordinate coordinate, Vector3i direction)
        {
            ChunkManager manager = AManager<ChunkManager>.getInstance();

            Coordinate refPos = coordinate + direction;
            if (!manager.isCoordInMap(coordinate + direction))
            {
                return null;
            }

            // Refuses moves that BlockBeingWorked flags, checked for the coordinate's chunk and
            // for the chunk below it.
            if (manager.BlockBeingWorked(coordinate.chunk, coordinate.block, direction)
              || manager.BlockBeingWorked(coordinate.chunk + Vector3.down, coordinate.block, direction))
            {
                return null;
            }

            // Missing properties are replaced by BlockTechnical98 in every lookup, so the walk
            // checks never see null. blockA is the destination cell, B and C are one and two cells
            // above it, and the two below serve as ground for level and downward moves.
            BlockProperties blockA = manager.GetBlock(coordinate + direction).properties ?? BlockProperties.BlockTechnical98;
            BlockProperties blockB = manager.GetBlock(coordinate + direction + Vector3i.up).properties ?? BlockProperties.BlockTechnical98;
            BlockProperties blockC = manager.GetBlock(coordinate + direction + Vector3i.up * 2).properties ?? BlockProperties.BlockTechnical98;
            BlockProperties blockBelow = manager.GetBlock(coordinate + direction + Vector3i.down).properties ?? BlockProperties.BlockTechnical98;
            BlockProperties blockBelow2 = manager.GetBlock(coordinate + direction + Vector3i.down * 2).properties ?? BlockProperties.BlockTechnical98;

            // Swimming: the water cell needs two passable or water cells above it, and only
            // axis-aligned moves, one step on x or on z, are allowed; a diagonal into water
            // returns null.
            if (blockA is BlockWater)
            {
                if ((blockB.canUnitWalkThrough() || blockB is BlockWater) && (blockC.canUnitWalkThrough() || blockC is BlockWater))
                {
                    if ((Math.Abs(direction.x) == 1 && Math.Abs(direction.z) == 0) || (Math.Abs(direction.x) == 0 && Math.Abs(direction.z) == 1)) //facing either east or north directly?
                        return 1;
                }

                return null;
            }

            //flat tile on ground
            if (blockBelow.canUnitWalkOn() && blockA.canUnitWalkThrough() && blockB.canUnitWalkThrough())
            {
                //diagonal
                if (Mathf.Abs(direction.x) == 1 && Mathf.Abs(direction.z) == 1)
                {
                    // Blocks corner-cutting on diagonals: for direction (1,0,1) the cells one step
                    // back along x and one step back along z from the destination, at foot and
                    // head height, must all be passable.
                    if (!((manager.GetBlock(refPos + (direction.x > 0 ? Vector3i.left : Vector3i.right)).properties ?? BlockProperties.BlockTechnical98).canUnitWalkThrough() &&
                        (manager.GetBlock(refPos + (direction.z > 0 ? Vector3i.backward : Vector3i.forward)).properties ?? BlockProperties.BlockTechnical98).canUnitWalkThrough() &&
                        (manager.GetBlock(refPos + Vector3i.up + (direction.x > 0 ? Vector3i.left : Vector3i.right)).properties ?? BlockProperties.BlockTechnical98).canUnitWalkThrough() &&
                        (manager.GetBlock(refPos + Vector3i.up + (direction.z > 0 ? Vector3i.backward : Vector3i.forward)).properties ?? BlockProperties.BlockTechnical98).canUnitWalkThrough()))
                    {
                        return null;
                    }
                }

                return 0;
            }
            else if (blockA.canUnitWalkOn() && blockB.canUnitWalkThrough() && blockC.canUnitWalkThrough()) //step
            {
                // No stepping up while the ground under the current cell is water.
                if (manager.GetBlock(coordinate + Vector3i.down).properties is BlockWater)
                    return null;

                //diagonal
                if (Mathf.Abs(direction.x) == 1 && Mathf.Abs(direction.z) == 1)
                {
                    // Same corner check as the level case, raised one cell because the unit ends
                    // up one block higher.
                    if (!((manager.GetBlock(refPos + Vector3i.up + (direction.x > 0 ? Vector3i.left : Vector3i.right)).properties ?? BlockProperties.BlockTechnical98).canUnitWalkThrough() &&
                        (manager.GetBlock(refPos + Vector3i.up + (direction.z > 0 ? Vector3i.backward : Vector3i.forward)).properties ?? BlockProperties.BlockTechnical98).canUnitWalkThrough() &&
                        (manager.GetBlock(refPos + Vector3i.up * 2 + (direction.x > 0 ? Vector3i.left : Vector3i.right)).properties ?? BlockProperties.BlockTechnical98).canUnitWalkThrough() &&
                        (manager.GetBlock(refPos + Vector3i.up * 2 + (direction.z > 0 ? Vector3i.backward : Vector3i.forward)).properties ?? BlockProperties.BlockTechnical98).canUnitWalkThrough()))
                    {
                        return null;
                    }
                }

                return 1;
            }
            else if (blockBelow2.canUnitWalkOn() && blockBelow.canUnitWalkThrough() && blockA.canUnitWalkThrough())
            {
                //diagonal
                if (Mathf.Abs(direction.x) == 1 && Mathf.Abs(direction.z) == 1)
                {
                    if (!((manager.GetBlock(refPos + (direction.x > 0 ? Vector3i.left : Vector3i.right)).properties ?? BlockProperties.BlockTechnical98).canUnitWalkThrough() &&
                        (manager.GetBlock(refPos + (direction.z > 0 ? Vector3i.backward : Vector3i.forward)).properties ?? BlockProperties.BlockTechnical98).canUnitWalkThrough() &&
                        (manager.GetBlock(refPos + Vector3i.up + (direction.x > 0 ? Vector3i.left : Vector3i.right)).properties ?? BlockProperties.BlockTechnical98).canUnitWalkThrough() &&
                        (manager.GetBlock(refPos + Vector3i.up + (direction.z > 0 ? Vector3i.backward : Vector3i.forward)).properties ?? BlockProperties.BlockTechnical98).canUnitWalkThrough()))
                    {
                        return null;
                    }
                }

                // Step down: the destination and the cell under it are open and the block two
                // below can be walked on.
                return -1;
            }
            else
            {
                return null;
            }
        }
    }
}

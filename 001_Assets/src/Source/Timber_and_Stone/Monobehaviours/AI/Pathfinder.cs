/*
 * Runs A* path searches on three background threads fed by two queues. Enqueue puts each request
 * on the first queue, where two workers search with a limit of 5000 closed cells. Any request that
 * first pass leaves without a path moves to the second queue, where one worker retries with a
 * limit of 100000. Each worker owns its open and closed sets and clears them after every request,
 * so searches share no state. A request's isDone flag is set once it is finished, and its
 * isCanceled flag, checked on every search step, ends a search early.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using UnityEngine;
using Timber_and_Stone.Collections;

namespace Timber_and_Stone
{
    class Pathfinder
    {
        /// <summary>
        /// The eight horizontal neighbour steps, four straight and then four diagonal; any vertical
        /// change comes from the walkability delegate.
        /// </summary>
        private static Vector3i[] offsets;
        /// <summary>
        /// Requests start on the first queue; only those left without a path by a short search
        /// reach the second.
        /// </summary>
        private static BlockingQueue<Pathfind> pathfinderQueueFirst;
        private static BlockingQueue<Pathfind> pathfinderQueueSecond;
        private static Pathfinder[] pathfinders;

        private int counter;
        private Thread pfThread;
        private System.Diagnostics.Stopwatch sw = new System.Diagnostics.Stopwatch();
        private System.Diagnostics.Stopwatch sw2 = new System.Diagnostics.Stopwatch();
        /// <summary>
        /// Per-worker search state. openNodes is ordered through Node.CompareTo, which compares
        /// fValue. closedNodes holds every cell already queued plus cells occupied by units.
        /// </summary>
        private SortedUnrolledLinkedList<Node> openNodes = new SortedUnrolledLinkedList<Node>(32);
        private HashSet<Vector3i> closedNodes = new HashSet<Vector3i>();

        /// <summary>
        /// Private, so the only instances are the three workers built in the static constructor.
        /// </summary>
        private Pathfinder()
        {
        }

        /// <summary>
        /// Runs once, before the type is first used (for example at the first Enqueue), so the
        /// worker threads start then.
        /// </summary>
        static Pathfinder()
        {
            offsets = new Vector3i[]
            {
                Vector3i.forward,
                Vector3i.left,
                Vector3i.backward,
                Vector3i.right,
                Vector3i.forward + Vector3i.left,
                Vector3i.forward + Vector3i.right,
                Vector3i.backward + Vector3i.left,
                Vector3i.backward + Vector3i.right
            };
            pathfinderQueueFirst = new BlockingQueue<Pathfind>();
            pathfinderQueueSecond = new BlockingQueue<Pathfind>();
            // Workers 0 and 1 both drain the first queue; worker 2 alone serves the retry queue.
            pathfinders = new Pathfinder[3];
            for (int i = 0; i < pathfinders.Length; ++i)
                pathfinders[i] = new Pathfinder();
            pathfinders[0].Start(new ThreadStart(pathfinders[0].pfMainLoopShort));
            pathfinders[1].Start(new ThreadStart(pathfinders[1].pfMainLoopShort));
            pathfinders[2].Start(new ThreadStart(pathfinders[2].pfMainLoopLong));
        }

        public static void Enqueue(Pathfind pathfind)
        {
            // Rejected here because a null request would otherwise only show up as an exception
            // message from a worker.
            if (pathfind == null)
                throw new ArgumentNullException("Pathfind");
            pathfinderQueueFirst.Enqueue(pathfind);
        }

        private void Start(ThreadStart threadStart)
        {
            pfThread = new Thread(threadStart);
            // Background threads do not keep the process alive, so the endless worker loops need
            // no shutdown.
            pfThread.IsBackground = true;
            pfThread.Start();
        }

        private void pfMainLoopShort()
        {
            while (true)
            {
                Pathfind pathfind = null;
                try
                {
                    pathfind = pathfinderQueueFirst.Dequeue();
                    sw.Reset();
                    sw.Start();
                    PathfinderAStar(pathfind, 5000);
                    // A request still without a path after 5000 closed cells, or with no usable
                    // target at all, gets a second and larger search instead of being marked done.
                    if (pathfind.path.pathFound)
                        pathfind.isDone = true;
                    else
                        pathfinderQueueSecond.Enqueue(pathfind);
                    // Cleared after each request because the same sets are reused for the next
                    // one.
                    openNodes.Clear();
                    closedNodes.Clear();
                    sw.Stop();
                }
                catch (Exception ex)
                {
                    // On any exception the request is still marked done, so it is never left
                    // unfinished; the error text goes to the GUI log.
                    openNodes.Clear();
                    closedNodes.Clear();
                    if (pathfind != null)
                        pathfind.isDone = true;
                    AManager<GUIManager>.getInstance().AddTextLine("EX: " + ex.Message);
                }
            }
        }

        private void pfMainLoopLong()
        {
            while (true)
            {
                Pathfind pathfind = null;
                try
                {
                    pathfind = pathfinderQueueSecond.Dequeue();
                    sw.Reset();
                    sw.Start();
                    PathfinderAStar(pathfind, 100000);
                    // The second pass is final: the request is marked done whether or not a path
                    // was found.
                    pathfind.isDone = true;
                    openNodes.Clear();
                    closedNodes.Clear();
                    sw.Stop();
                }
                catch (Exception ex)
                {
                    openNodes.Clear();
                    closedNodes.Clear();
                    if (pathfind != null)
                        pathfind.isDone = true;
                    AManager<GUIManager>.getInstance().AddTextLine("EX: " + ex.Message);
                }
            }
        }

        private void PathfinderAStar(Pathfind p, int limit)
        {
            ChunkManager chunkManager = AManager<ChunkManager>.getInstance();
            // Cells occupied by other units start closed, so the search never steps into them.
            closedNodes.UnionWith(p.colliders);
            // A fresh result replaces any path left by the first pass, so a retried request starts
            // clean.
            p.path = new PathFinderPath(p.start, (Coordinate)null);
            if (p.targets.Length < 1)
                return;

            List<Vector3i> targetPositions = new List<Vector3i>(p.targets.Length);
            foreach (Coordinate target in p.targets)
            {
                // When the start already is a target, the search succeeds at once with no steps
                // added.
                if (p.start == target)
                {
                    p.path.target = target;
                    p.path.pathFound = true;
                    return;
                }
                // A target is dropped if the walkability check with a zero offset rejects it or if
                // its raised cell is occupied. The unraised position is kept for the heuristic.
                int? height = p.isBlockWalkable(target, Vector3i.zero);
                if (!height.HasValue)
                    continue;
                if (closedNodes.Contains(target.absolute + Vector3i.up * height.Value))
                    continue;
                targetPositions.Add(target.absolute);
                VSDebug.Line(target.absolute, target.absolute + Vector3i.up);
            }
            if (targetPositions.Count == 0)
                return;

            Node current = new Node();
            current.position = p.start.absolute;
            current.parent = null;
            // An infinite hValue keeps the start from counting as a goal; its gValue stays at the
            // default 0.
            current.hValue = float.PositiveInfinity;
            openNodes.Add(current);

            // Stops when the request is canceled, the open list runs out, or closedNodes reaches
            // the limit. That limit counts generated and blocked cells, not only expanded ones.
            while (!p.isCanceled && openNodes.Dequeue(out current) && closedNodes.Count < limit)
            {
                if (current.parent != null)
                    VSDebug.Line(current.position, current.parent.position);

                // A node within one unit of its nearest target is taken as the goal.
                if (current.hValue < 1f)
                {
                    // Walks parent links back to the start and records each step as child minus
                    // parent, so the list runs from the last step to the first. Start (0,0,0),
                    // then (1,0,0), then goal (1,1,1) gives [(0,1,1), (1,0,0)].
                    Node node = current;
                    while (node.parent != null)
                    {
                        Node child = node;
                        node = child.parent;
                        p.path.path.Add((Vector3)(child.position - node.position));
                    }
                    // The cell actually reached is stored as the target, not the entry from the
                    // targets array.
                    p.path.target = Coordinate.FromBlock(current.position);
                    p.path.pathFound = true;
                    return;
                }

                foreach (Vector3i offset in offsets)
                {
                    Node neighbour = new Node();
                    neighbour.position = current.position + offset;
                    sw2.Start();
                    counter++;
                    // The delegate gets the current cell and the horizontal step and returns the
                    // height change for that step, or null if the step cannot be walked.
                    int? height = p.isBlockWalkable(Coordinate.FromBlock(current.position), neighbour.position - current.position);
                    sw2.Stop();
                    if (!height.HasValue)
                        continue;
                    neighbour.position += Vector3i.up * height.Value;
                    // Add fails for a cell already queued or occupied, so each cell enters the
                    // open list at most once and keeps the first parent that reached it.
                    if (!closedNodes.Add(neighbour.position))
                        continue;

                    neighbour.parent = current;
                    neighbour.hValue = float.PositiveInfinity;
                    // Heuristic: the straight-line distance to the nearest usable target.
                    foreach (Vector3i targetPosition in targetPositions)
                    {
                        Vector3 targetVector = (Vector3)targetPosition;
                        neighbour.hValue = Mathf.Min(neighbour.hValue, Vector3.Distance(targetVector, (Vector3)neighbour.position));
                    }

                    // Step cost is the step length × 1.25 × (climb + 1), so a descent costs the
                    // same as a flat step. A flat straight step costs 1.25, and a diagonal step up
                    // one block costs about 1.732 × 2.5 ≈ 4.33. A passing road check divides the
                    // cost by 3, and a water block there multiplies it by 2.25.
                    float cost = Vector3.Distance((Vector3)current.position, (Vector3)neighbour.position);
                    cost *= (Mathf.Max(neighbour.position.y - current.position.y, 0) + 1) * 1.25f;
                    if (chunkManager.CheckForRoadBlock(Vector3.down, (Vector3)neighbour.position, Vector3.zero))
                        cost /= 3f;
                    if (chunkManager.GetBlock(Coordinate.FromChunkBlock(Vector3.down, (Vector3)neighbour.position)).properties is Timber_and_Stone.Blocks.BlockWater)
                        cost *= 2.25f;

                    neighbour.gValue = current.gValue + cost;
                    // The heuristic counts twice, which favours nodes near a target over the
                    // strictly cheapest path.
                    neighbour.fValue = neighbour.gValue + neighbour.hValue * 2f;
                    openNodes.Add(neighbour);
                }
            }
        }

        /// <summary>
        /// Ordered by fValue for the open list but equal by position, so two nodes at one cell are
        /// equal in hashing whatever their costs.
        /// </summary>
        public class Node : IComparable<Node>
        {
            public Vector3i position;
            public float hValue;
            public float gValue;
            public float fValue;
            public Node parent;

            public int CompareTo(Node otherNode)
            {
                if (otherNode == null)
                    return 1;
                return fValue.CompareTo(otherNode.fValue);
            }

            public override bool Equals(object obj)
            {
                return obj is Node && ((Node)obj).position == position;
            }

            public override int GetHashCode()
            {
                return position.GetHashCode();
            }
        }

        /// <summary>
        /// One path request: its inputs are fixed at construction, and its result is left in path.
        /// </summary>
        public class Pathfind
        {
            public readonly Coordinate start;
            public readonly Coordinate[] targets;
            public DWalkableBlock isBlockWalkable;
            /// <summary>
            /// Both flags are shared between a worker thread and the rest of the game; volatile
            /// makes each write visible to the other side.
            /// </summary>
            public volatile bool isDone;
            public volatile bool isCanceled;
            public PathFinderPath path;
            public HashSet<Vector3i> colliders = new HashSet<Vector3i>();

            public Pathfind(Coordinate start, Coordinate[] targets, Collider[] ignoreColliders, DWalkableBlock isBlockWalkable)
            {
                this.start = start;
                this.targets = targets;
                this.isBlockWalkable = isBlockWalkable;
                isDone = false;
                isCanceled = false;
                // Units become obstacles only when ignoreColliders is given. Each alive unit not
                // in that array blocks its own cell and the one above; with null, no unit blocks
                // the search.
                if (ignoreColliders != null)
                {
                    foreach (Transform unit in AManager<UnitManager>.getInstance().allAliveUnits)
                    {
                        if (ignoreColliders.Contains(unit.collider))
                            continue;
                        Vector3i position = Coordinate.FromWorld(unit.position).absolute;
                        colliders.Add(position);
                        colliders.Add(position + Vector3i.up);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the height change for stepping from coordinate by direction, or null when that
        /// step is not walkable; a zero direction is used to test a target cell itself.
        /// </summary>
        public delegate int? DWalkableBlock(Coordinate coordinate, Vector3i direction);
    }
}

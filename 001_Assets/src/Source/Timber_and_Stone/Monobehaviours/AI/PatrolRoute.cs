/*
 * Holds an ordered list of patrol points, a pool of patrol work slots, and the route lines drawn
 * between points. Adding or removing a point recomputes every point's path to its successor and
 * redraws its line, and so can a caller after changing the loop mode. maxWorkers is the size of
 * the work pool: raising it appends unassigned slots, while lowering it drops slots from the end
 * and interrupts their units.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using Timber_and_Stone.Tasks;

namespace Timber_and_Stone
{
    public class PatrolRoute
    {
        public List<PatrolPoint> patrolPoints { get; private set; }
        public List<Tasks.WorkPatrolRoute> work { get; private set; }
        public bool allowInfantry;
        public bool allowArchers;
        public bool loop;

        public int maxWorkers
        {
            get { return work.Count; }
            // Negative values clamp to 0. Going from 3 to 1, for example, removes the last two
            // slots and interrupts each slot's unit first.
            set
            {
                if (value < 0)
                    value = 0;
                while (value > work.Count)
                    work.Add(new WorkPatrolRoute(null, this));
                while (work.Count > value)
                {
                    var w = work[work.Count - 1];
                    if (w.unit != null)
                        w.unit.interruptTask();
                    work.RemoveAt(work.Count - 1);
                }
            }
        }

        public PatrolRoute()
        {
            patrolPoints = new List<PatrolPoint>();
            work = new List<WorkPatrolRoute>();
            // Set through the setter, so one unassigned work slot exists from the start.
            maxWorkers = 1;
            allowInfantry = true;
            allowArchers = true;
            loop = true;
        }

        public bool AddPatrolPoint(Transform pointObject)
        {
            PatrolPoint pp = new PatrolPoint();
            pp.markerObj = pointObject;
            pp.coordinate = pointObject.GetComponent<PatrolSelector>().position;
            patrolPoints.Add(pp);
            pointObject.GetComponent<PatrolSelector>().route = this;
            // index is 1-based: the first point added gets 1, matching the on-screen numbering.
            pointObject.GetComponent<PatrolSelector>().index = patrolPoints.Count;
            UpdatePaths();
            return true;
        }

        /// <summary>
        /// Expects the route to have at least one point.
        /// </summary>
        public void RemoveLastPoint()
        {
            GameObject.Destroy(patrolPoints[patrolPoints.Count - 1].markerObj.gameObject);
            patrolPoints.RemoveAt(patrolPoints.Count - 1);
            UpdatePaths();
        }

        public void RemoveRoute()
        {
            // Walks backward so RemoveAt never shifts a point not yet visited.
            for (int i = patrolPoints.Count - 1; i >= 0; --i)
            {
                GameObject.Destroy(patrolPoints[i].markerObj.gameObject);
                patrolPoints.RemoveAt(i);
            }
            AManager<DesignManager>.getInstance().patrolRoutes.Remove(this);
        }

        public void UpdatePaths()
        {
            for (int i = 0; i < patrolPoints.Count; ++i)
            {
                PatrolPoint patrolPointObj = patrolPoints[i];
                PatrolPoint nextPatrolPointObj;
                // The successor is the next point; after the last point it is the first when
                // looping, and otherwise the point itself.
                if (patrolPoints.Count > (i + 1))
                    nextPatrolPointObj = patrolPoints[i + 1];
                else if (loop)
                    nextPatrolPointObj = patrolPoints[0];
                else
                    nextPatrolPointObj = patrolPoints[i];

                Timber_and_Stone.PathFinderPath path = AManager<ChunkManager>.getInstance().PathFinding(patrolPointObj.coordinate.chunk, patrolPointObj.coordinate.block, nextPatrolPointObj.coordinate.chunk, nextPatrolPointObj.coordinate.block, false, false, false);
                // A route with a single point never gets a line, and a failed path clears the
                // line.
                if (path.pathFound && patrolPoints.Count > 1)
                {
                    patrolPointObj.pathToNext = path;
                    Vector3 pos = new Vector3(0f, 0.1f, 0f);
                    // Builds the points from the end. The last entry is (0, 0.1, 0), and each
                    // earlier entry adds path[j] × 0.2, so entry j is the scaled sum of steps j to
                    // the end. Steps [(1,0,0), (0,0,1)] give (0.2,0.1,0.2), (0,0.1,0.2),
                    // (0,0.1,0).
                    Vector3[] vectorList = new Vector3[path.path.Count + 1];
                    vectorList[vectorList.Length - 1] = pos;
                    for (int j = path.path.Count - 1; j >= 0; --j)
                    {
                        pos += path.path[j] * 0.2f;
                        vectorList[j] = pos;
                    }
                    patrolPointObj.markerObj.GetComponent<PatrolSelector>().line.GetComponent<FlatLineRenderer>().UpdateLine(vectorList);
                }
                else
                {
                    patrolPointObj.markerObj.GetComponent<PatrolSelector>().line.GetComponent<FlatLineRenderer>().UpdateLine(new Vector3[0]);
                }
            }
        }
    }
}

/*
 * Walks a unit by road to the map edge, then removes it from the UnitManager's visitors and
 * destroys its game object. The targets are DesignManager's edgeRoads, each shifted by
 * Vector3i.up, and TaskSmartWalk gets a delegate that builds a road-only path search from a given
 * start.
 */
using System.Collections.Generic;
using System.Linq;

namespace Timber_and_Stone.Tasks
{
    class TaskExitMapViaRoads : ATask
    {
        private APlayableEntity unit;

        public TaskExitMapViaRoads(APlayableEntity unit)
        {
            this.unit = unit;
            this.name = "Leaving";
        }

        public override IEnumerable<ATask> task()
        {
            Coordinate[] target = AManager<DesignManager>.getInstance().edgeRoads.Select(c => c + Vector3i.up).ToArray();
            TaskSmartWalk path = new TaskSmartWalk(unit, delegate (Coordinate start)
            {
                return new TaskGetPathToBlock(start, target, unit.collider) { useOnlyRoads = true };
            });

            yield return path;

            // On failure the unit stays on the map and is still a visitor.
            if (!path.completedSuccessfully)
                yield break;

            completedSuccessfully = true;
            AManager<UnitManager>.getInstance().visitors.Remove(unit.transform);
            UnityEngine.Object.Destroy(unit.gameObject);
        }
    }
}

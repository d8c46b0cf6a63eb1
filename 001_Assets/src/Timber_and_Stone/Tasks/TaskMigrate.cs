/*
 * Walks an arriving migrant onto the roads and along them to the hall, then hands the unit to
 * GUIManager.migrant; after four failed hall attempts it flags the unit as leaving instead.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Timber_and_Stone.Utility;

namespace Timber_and_Stone.Tasks
{
    class TaskMigrate : ATask
    {
        private APlayableEntity unit;

        public TaskMigrate(APlayableEntity unit)
        {
            this.unit = unit;
            this.name = "Migrate";
        }

        public override IEnumerable<ATask> task()
        {
            if (!AManager<DesignManager>.getInstance().roadCoords.Contains(unit.coordinate + Vector3i.down))
            {
                // The unit's position is captured now; the ten road coordinates nearest to it are
                // each raised one block so the target is the cell on top of the road.
                UnityEngine.Vector3 unitCoord = unit.coordinate.absolute;
                TaskSmartWalk path = new TaskSmartWalk(unit, delegate (Coordinate start)
                {
                    var validBlocks = AManager<DesignManager>.getInstance().roadCoords;
                    Coordinate[] target = validBlocks.OrderBy(c => UnityEngine.Vector3.Distance(c.absolute, unitCoord)).Take(10).ToArray();
                    for (int i = 0; i < target.Length; i++)
                        target[i] += Vector3i.up;

                    return new TaskGetPathToBlock(start, target);
                });

                yield return path;
            }

            int attempts = 0;

            while (true)
            {
                TaskMoveToHall task = new TaskMoveToHall(unit);
                task.useOnlyRoads = true;

                yield return task;

                if (task.completedSuccessfully)
                {
                    break;
                }

                // Waits three seconds between attempts; the label carries the attempt count and
                // the faction's type.
                yield return new TaskWait(3, "attempts: " + attempts + " & " + unit.faction.GetType().ToString());

                attempts++;

                if (attempts >= 4)
                {
                    unit.preferences["migrant.leaving"] = true;
                    yield break;
                }
            }

            yield return new TaskWait(3);

            // Set only after a successful arrival and a further three-second pause.
            AManager<GUIManager>.getInstance().migrant = unit;
            yield return null;
        }

        public override void cleanup()
        {
            base.cleanup();
        }
    }
}

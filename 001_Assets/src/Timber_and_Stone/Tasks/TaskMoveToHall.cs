/*
 * Walks a unit into the hall zone by trying the hall's random locations in batches as pathfinding
 * targets. The batches double in size (4, then 8, 16 and so on). Each batch goes to a smart walk,
 * and after each walk the task checks whether the block below the unit lies in the hall. Once
 * every location has been tried without reaching the hall, a message is shown and the task ends
 * unsuccessfully.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Timber_and_Stone.Tasks
{
	internal class TaskMoveToHall : ATask
	{
		APlayableEntity unit;
		public bool useOnlyRoads;

		public TaskMoveToHall (APlayableEntity unit)
		{
			this.unit = unit;
			this.name = "Waiting in hall";
		}

		public override IEnumerable<ATask> task ()
		{
			// If the block looked up here is flagged as hall, the unit counts as already there and
			// no walking happens.
			if (AManager<ChunkManager>.getInstance ().chunkArray [unit.coordinate.chunk.x, unit.coordinate.chunk.y - 1, unit.coordinate.chunk.z].blocks [unit.coordinate.block.x, unit.coordinate.block.y, unit.coordinate.block.z].isHall) {
				completedSuccessfully = true;
				yield break;
			}
			if (AManager<DesignManager>.getInstance ().hallZone == null) {
				yield break;
			}
			ChunkManager CM = AManager<ChunkManager>.getInstance ();
			HallDesignation hall = AManager<DesignManager>.getInstance ().hallZone.GetComponent<HallDesignation> ();
			Coordinate[] locations = hall.RandomLocations ().ToArray ();
			int arrStart = 0;
			int arrCount = 4; //We'll take 4 locations first, then 8, and so on
			while (true) {
				// The last batch is clamped to what is left. With 10 locations the batches are 4
				// and then 6, and the next pass finds 0 left and gives up.
				if (arrStart + arrCount > locations.Length) {
					arrCount = locations.Length - arrStart;
					if (arrCount == 0) {
						AManager<GUIManager>.getInstance ().AddTextLine (unit.unitName + " could not move to your hall. There is no path or room!", unit.transform, true);
						yield break;
					}
				}
				Coordinate[] target = new Coordinate[arrCount];
				System.Array.Copy (locations, arrStart, target, 0, target.Length);
				arrStart += arrCount;
				arrCount *= 2;
				TaskSmartWalk path = new TaskSmartWalk (unit, delegate(Coordinate start) {
					// Each pathfinder gets its own batch array and this task's road setting.
					return new TaskGetPathToBlock (start, target, unit.collider){useOnlyRoads = this.useOnlyRoads};
				});
				yield return path;
				if (hall.Contains (unit.coordinate + Vector3i.down)) {
					completedSuccessfully = true;
					yield break;
				}
			}
		}
	}
}

/*
 * Picks a destination for an idle unit, walks it there as a subtask, then pauses briefly. Playable
 * units with the wait-in-hall preference go to a spot in the hall zone when one exists. Other
 * units sample random points around themselves.
 */
using System.Collections.Generic;
using System.Linq;
using Timber_and_Stone.Blocks;
using UnityEngine;

namespace Timber_and_Stone.Tasks
{
	class TaskWander : ATask
	{
		public TaskWander(ALivingEntity unit, float maxDistance)
		{
			this.unit = unit;

			this.distance = maxDistance;

			name = "Wandering";
		}

		public float distance { get; private set; }
		public ALivingEntity unit { get; private set; }

		public override IEnumerable<ATask> task()
		{
			Vector3 center = unit.coordinate.world;

			HallDesignation hall = null;
			Transform thall = DesignManager.getInstance().hallZone;
			if (thall != null)
			{
				hall = thall.GetComponent<HallDesignation>();
			}

			Coordinate target;
			if (unit is APlayableEntity && ((APlayableEntity)unit).preferences["preference.waitinhallwhileidle"] && hall != null)
			{
				IEnumerable<Coordinate> rand = hall.RandomLocations();

				target = rand.First();
			}
			else
			{
				Vector3[] pickArray = null;
				for (int tries = 0; tries < 10; ++tries)
				{
					// Each try casts a ray straight down from a random point within ±distance on X
					// and Z. A hit is accepted only if it is in line of sight of the unit and
					// walkable. After ten failed tries the task ends without walking.
					pickArray = ChunkManager.getInstance().Pick(center + new Vector3(Random.Range(-distance, distance), unit.transform.position.y + 0.5f, Random.Range(-distance, distance)),
					                                            Vector3.down);

					if (pickArray != null &&
					    ChunkManager.getInstance().CheckLOS(unit.coordinate.chunk, unit.coordinate.block, pickArray[0] + Vector3.up, pickArray[1]) &&
					    ChunkManager.getInstance().WalkableBlock(pickArray[0], pickArray[1]) >= 0)
					{
						break;
					}
					pickArray = null;
				}

				if (pickArray == null)
				{
					yield break;
				}

				target = Coordinate.FromChunkBlock(pickArray[0] + Vector3.up, pickArray[1]);
			}

			TaskSmartWalk path = new TaskSmartWalk(unit, startCoord => new TaskGetPathToBlock(startCoord, target, unit.collider));

			yield return path;

			// Success mirrors the walk, and the random 0.25–1.25 second pause follows either way.
			completedSuccessfully = path.completedSuccessfully;

			yield return new TaskWait(Random.Range(0.25f, 1.25f));
		}

		public override void cleanup()
		{
			base.cleanup();
		}
	}
}

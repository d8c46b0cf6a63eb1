/*
 * Walks an entity to a target by alternating pathfinding and walking. A delegate builds a fresh
 * pathfinder from the entity's current coordinate, the path it finds is walked, and if the walk
 * stops early the cycle repeats from wherever the entity stopped. A failed search shows a speech
 * bubble and ends the task unsuccessfully. The non-generic class fixes the pathfinder type to the
 * base type.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Timber_and_Stone.Tasks
{
	public class TaskSmartWalk : TaskSmartWalk<ATaskPathfinder>
	{
		public TaskSmartWalk (ALivingEntity entity, DTaskPathfinder pathFinder)
			: base (entity, pathFinder)
		{
		}

		public TaskSmartWalk (ALivingEntity entity, DTaskPathfinder pathFinder, string animation, string animationWater)
			: base (entity, pathFinder, animation, animationWater)
		{
		}
	}

	public class TaskSmartWalk<T> : ATask where T : ATaskPathfinder
	{
		/// <summary>
		/// Called once per cycle with the current start, so a retry plans from the entity's new
		/// position.
		/// </summary>
		public delegate T DTaskPathfinder (Coordinate unitStart);

		ALivingEntity unit;
		DTaskPathfinder pathFinder;
		/// <summary>
		/// Return true if the unit should stop walking.
		/// </summary>
		public TaskWalk.DOnMoveBlock onMoveBlock;

		public TaskSmartWalk (ALivingEntity entity, DTaskPathfinder pathFinder) : this (entity, pathFinder, "walk", "watermove")
		{
		}

		public TaskSmartWalk (ALivingEntity entity, DTaskPathfinder pathFinder, string animation, string animationWater)
		{
			this.unit = entity;
			this.pathFinder = pathFinder;
			this.animation = animation;
			this.animationWater = animationWater;
			if (VSDebug.vsdebug)
				name = "Walking (Smart)";
			else
				name = null;
		}

		public T taskPathFinder{ get; private set; }

		public TaskWalk taskWalk{ get; private set; }

		public string animation { get; private set; }

		public string animationWater { get; private set; }

		public override IEnumerable<ATask> task ()
		{
			while (true) {
				yield return null;
				taskPathFinder = pathFinder.Invoke (unit.coordinate);
				yield return taskPathFinder;
				// Only a failed search ends the loop; a walk that stops early triggers another
				// search.
				if (!taskPathFinder.completedSuccessfully) {
					unit.setBubble ("I could not walk to my desired target!");
					yield break;
				}
				taskWalk = new TaskWalk (unit, taskPathFinder.getPath (), animation, animationWater);
				// The stop callback is passed down to the walk. When it returns true the walk
				// counts as completed, so this task succeeds too.
				taskWalk.onMoveBlock = onMoveBlock;
				yield return taskWalk;
				if (taskWalk.completedSuccessfully) {
					completedSuccessfully = true;
					yield break;
				}
			}
		}
	}
}

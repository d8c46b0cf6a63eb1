/*
 * Chases a transform that may move. Each cycle it finds a path to a neighbour of the target's
 * current block, walks it, and plans again if the target moved. The walk's per-block callback
 * stops early when the target drifts more than 0.4 from the planned position, comes within radius,
 * or an outside callback asks to stop. The task ends unsuccessfully when the target is gone, is a
 * dead enemy, or cannot be reached.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Timber_and_Stone.Tasks
{
	internal class TaskSmartWalkMovingTarget : ATask
	{
		public ALivingEntity unit{ get; private set; }

		public Transform target{ get; private set; }

		public float radius{ get; private set; }

		public TaskWalk.DOnMoveBlock onMoveBlock;
		bool breakSmartwalk;
		Coordinate position;
		int heightLimit, reachLimit;

		public TaskSmartWalkMovingTarget (ALivingEntity unit, Transform target, float radius, int heightLimit, int reachLimit)
		{
			this.unit = unit;
			this.target = target;
			// The radius has a floor of 1.75, so the short constructor's 1.0 becomes 1.75.
			this.radius = Mathf.Max (radius, 1.75f);
			if (VSDebug.vsdebug)
				this.name = "Walking to moving target";
			this.heightLimit = heightLimit;
			this.reachLimit = reachLimit;
		}

		public TaskSmartWalkMovingTarget (ALivingEntity unit, Transform target) : this (unit, target, 1.0f, 1, 3)
		{
		}

		public override IEnumerable<ATask> task ()
		{
			while (true) {
				yield return null;
				if (target == null || (target.GetComponent<Enemy> () && target.GetComponent<Enemy> ().health <= 0)) {
					yield break;
				}
				position = Coordinate.FromWorld (target.position);
				// A target already within 0.3 of the unit's block counts as reached without
				// walking.
				if (Vector3.Distance (unit.coordinate.world, position.world) <= 0.3)
				{
					completedSuccessfully = true;
					yield break;
				}
				ATaskPathfinder taskPathFinder = new TaskGetPathClosestNeighbor (unit.coordinate, position, unit.collider, heightLimit, reachLimit);
				yield return taskPathFinder;
				if (!taskPathFinder.completedSuccessfully) {
					yield break;
				}
				TaskWalk taskWalk = new TaskWalk (unit, taskPathFinder.getPath (), "walk", "watermove");
				if (target == null) {
					yield break;
				}
				taskWalk.onMoveBlock += onWalkBlock;
				yield return taskWalk;
				if (target == null) {
					yield break;
				}
				// Success needs a completed walk plus either an outside stop or the target within
				// radius. A walk cut short because the target drifted loops to plan again.
				if (taskWalk.completedSuccessfully && 
				    (breakSmartwalk || Vector3.Distance (unit.coordinate.absolute, Coordinate.FromWorld (target.position).absolute) <= radius)) {
					completedSuccessfully = true;
					yield break;
				}
			}
		}

		public override void cleanup ()
		{
			base.cleanup ();
		}

		bool onWalkBlock ()
		{
			if (target == null || Vector3.Distance (position.world, target.position) > 0.4f) {
				return true;
			}
			if (Vector3.Distance (unit.coordinate.absolute, Coordinate.FromWorld (target.position).absolute) <= radius) {
				return true;
			}
			if (onMoveBlock != null) {
				var onMoves = onMoveBlock.GetInvocationList ();
				foreach (TaskWalk.DOnMoveBlock onMove in onMoves) {
					if (onMove ()) {
						// An outside stop is recorded so the task counts as arrived even when the
						// target is not within radius.
						breakSmartwalk = true;
						return true;
					}
				}
			}
			return false;
		}
	}
}

/*
 * Moves a unit along a found path block by block, interpolating its position each frame. The path
 * holds step directions stored last-first, so the index counts down. At each block reached, the
 * walk raises walk-block events, asks the stop callback, checks that the next step is still
 * walkable and picks the animation. It also stops when the block being entered becomes obstructed.
 * cleanup resets fatigue and idles the unit.
 */
using System.Collections.Generic;
using UnityEngine;
using Timber_and_Stone.Blocks;

namespace Timber_and_Stone.Tasks
{
	public class TaskWalk : ATask
	{
		public delegate bool DOnMoveBlock ();

		/// <summary>
		/// Return true if the unit should stop walking.
		/// </summary>
		public DOnMoveBlock onMoveBlock;

		public TaskWalk (ALivingEntity unit, PathFinderPath path)
		{
			name = "Walking";
			this.unit = unit;
			this.path = path;
			this.animation = "walk";
			this.animationWater = "watermove";
		}

		public TaskWalk (ALivingEntity unit, PathFinderPath path, string animation, string animationWater)
		{
			name = "Walking";
			this.unit = unit;
			this.path = path;
			this.animation = animation;
			this.animationWater = animationWater;
		}

		public ALivingEntity unit { get; private set; }

		public PathFinderPath path { get; private set; }

		public int pathIndex { get; private set; }

		public string animation { get; private set; }

		public string animationWater { get; private set; }

		public override IEnumerable<ATask> task ()
		{
			// An empty found path gives index -1 and succeeds at once.
			pathIndex = path.path.Count - 1; // The last node is the starting position of the path
			if (!path.pathFound) {
				yield break;
			}
			if (pathIndex == -1) {
				completedSuccessfully = true;
				yield break;
			}
			unit.setUsingOccupiable (null);
			// Carried weight adds fatigue while walking: a weight of 32 gives 0.5.
			unit.fatigueRate = unit.GetInventoryWeight () / 64.0f;
			if (AManager<ChunkManager>.getInstance ().GetBlock (unit.coordinate + Vector3i.down).properties is BlockWater) {
				unit.getModel ().animation.CrossFade (animationWater, 0.01f);
			} else if (path.path [pathIndex] == Vector3.down) {
				unit.getModel ().animation.CrossFade ("climbdown", 0.1f);
			} else if (path.path [pathIndex] == Vector3.up) {
				unit.getModel ().animation.CrossFade ("climbup", 0.1f);
			} else {
				unit.getModel ().animation.CrossFade (animation, 0.1f);
			}
			Vector3 startPosition = unit.transform.position;
			// The first segment starts from the unit's actual position, which corrects an
			// off-centre start. Later segments are plain steps of direction times 0.2.
			Vector3 vectorToNext = unit.coordinate.world + path.path [pathIndex] * 0.2f - unit.transform.position;
			// Time is distance over speed; climbing up uses 0.4 and down 0.5, so a 0.2 climb up
			// takes 0.5 s.
			float totalMoveTime = vectorToNext.magnitude / getWalkSpeed (path.path [pathIndex]);
			float remainingMoveTime = totalMoveTime;
			unit.LookAtIgnoreHeight (startPosition + vectorToNext);
			while (true) {
				float remainingTime = Time.deltaTime;
				// A long frame can finish several steps; the time left over carries into the next
				// segment.
				while (remainingTime >= remainingMoveTime) {
					remainingTime -= remainingMoveTime;
					Coordinate coord = Coordinate.FromWorld (startPosition + vectorToNext);
					// The unit snaps to the block's exact position so rounding errors do not build
					// up.
					unit.transform.position = coord.world;
					API.Event.AEvent evt = new API.Event.Task.EventWalkBlock (unit, coord);
					Event.EventManager.getInstance ().InvokePre (evt);
					Event.EventManager.getInstance ().InvokePost (evt);
					if (onMoveBlock != null) {
						var onMoves = onMoveBlock.GetInvocationList ();
						foreach (DOnMoveBlock d in onMoves) {
							if (d ()) {
								completedSuccessfully = true;
								yield break;
							}
						}
					}
					pathIndex--;
					if (pathIndex == -1) {
						completedSuccessfully = true;
						yield break;
					}
					// A nonzero result means the next step is no longer walkable. The walk ends
					// unsuccessfully, so a smart walk plans again.
					if (AManager<ChunkManager>.getInstance ().WalkableBlock (unit.coordinate.chunk, unit.coordinate.block, path.path [pathIndex], false, false, false, false) != 0) {
						yield break;
					}
					if (AManager<ChunkManager>.getInstance ().GetBlock (unit.coordinate + Vector3i.down).properties is BlockWater) {
						unit.getModel ().animation.CrossFade (animationWater, 0.01f);
					} else if (path.path [pathIndex] == Vector3.down) {
						unit.getModel ().animation.CrossFade ("climbdown", 0.1f);
					} else if (path.path [pathIndex] == Vector3.up) {
						unit.getModel ().animation.CrossFade ("climbup", 0.1f);
					} else {
						unit.getModel ().animation.CrossFade (animation, 0.1f);
					}
					vectorToNext = path.path [pathIndex] * 0.2f;
					totalMoveTime = vectorToNext.magnitude / getWalkSpeed (path.path [pathIndex]);
					remainingMoveTime = totalMoveTime;
					startPosition = unit.transform.position;
					unit.LookAtIgnoreHeight (startPosition + vectorToNext);
				}
				remainingMoveTime -= remainingTime;
				// The fraction of the segment done is 1 - remaining / total: 0.25 left of 0.5 puts
				// the unit halfway.
				unit.transform.position = startPosition + (1 - remainingMoveTime / totalMoveTime) * vectorToNext;
				//Check if the block we're walking to has become obstructed
				if (AManager<ChunkManager>.getInstance ().BlockObstructed (Coordinate.FromWorld (startPosition + vectorToNext), new List<Collider>(){unit.collider})) {
					yield break;
				}
				yield return null;
			}
		}

		public override void cleanup ()
		{
			unit.fatigueRate = 0;
			unit.PlayAnimation (ALivingEntity.Animations.Idle);
			base.cleanup ();
		}

		float getWalkSpeed (Vector3 direction)
		{
			if (direction == Vector3.up) {
				return 0.4f;
			} else if (direction == Vector3.down) {
				return 0.5f;
			} else {
				return unit.getWalkSpeed ();
			}
		}
	}
}

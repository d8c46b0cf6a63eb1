/*
 * Moves the first-person unit one short step at a time. Each step reads the player's rounded input
 * direction and asks the chunk manager whether the move is level, up, down or blocked. It then
 * interpolates from the start position to the target over distance divided by speed. The task ends
 * as soon as a step produces no movement.
 */
using System.Collections.Generic;
using Timber_and_Stone.Blocks;
using UnityEngine;

namespace Timber_and_Stone.Tasks {
    internal class TaskAdventureWalk : ATask {
		private APlayableEntity unit;
		
		private Vector3 vectorToNext;
		private Vector3 startPosition;
		private float totalMoveTime;
		private float remainingMoveTime;
		
		public TaskAdventureWalk(APlayableEntity unit) {
			this.unit = unit;
			name = "First Person Walk";
		}
		
		public override IEnumerable<ATask> task() {
			unit.setUsingOccupiable(null);

			// Water under the unit selects the swimming animation, and any other block selects
			// walking.
			if (AManager<ChunkManager>.getInstance().GetBlock(unit.coordinate + Vector3i.down).properties is Timber_and_Stone.Blocks.BlockWater) {
				unit.getModel().animation.CrossFade("watermove", 0.01f);
			} else {
				unit.getModel().animation.CrossFade("walk", 0.1f);
			}
			
			getNextPath();

			// With no input and the unit already centred, the task succeeds at once.
			if (vectorToNext == Vector3.zero) {
				completedSuccessfully = true;
				yield break;
			}
			
			while (true) {
				float remainingTime = Time.deltaTime;
				// Spends the frame's time across steps. While a step's remaining time fits in the
				// frame, the unit snaps to that step's end and the next step is chosen; the
				// leftover time then advances the current step.
				while (remainingTime >= remainingMoveTime) {
					remainingTime -= remainingMoveTime;
					unit.transform.position = Coordinate.FromWorld(startPosition + vectorToNext).world;
					if (AManager<ChunkManager>.getInstance().GetBlock(unit.coordinate + Vector3i.down).properties is Timber_and_Stone.Blocks.BlockWater) {
						unit.getModel().animation.CrossFade("watermove", 0.01f);
					} else {
						unit.getModel().animation.CrossFade("walk", 0.1f);
					}
					getNextPath();
					if (vectorToNext == Vector3.zero) {
						completedSuccessfully = true;
						yield break;
					}
				}
				remainingMoveTime -= remainingTime;
				// Linear interpolation. With a total of 0.2 and 0.05 remaining, the unit is 75% of
				// the way along.
				unit.transform.position = startPosition + (1 - remainingMoveTime / totalMoveTime) * vectorToNext;
				yield return null;
			}
		}
		
		public override void cleanup() {
			unit.PlayAnimation(ALivingEntity.Animations.Idle);
			base.cleanup();
		}
		
		private float getWalkSpeed() {
			// The unit moves 5% faster than its own walk speed.
			return unit.getWalkSpeed() * 1.05f;
		}
		
		private void getNextPath() {
			Vector3 dir = Vector3.zero;
			ControlPlayer cplayer = unit.faction as ControlPlayer;
			// Input is read only when this unit is its faction's first-person unit; otherwise the
			// direction stays zero.
			if (cplayer != null && cplayer.firstPersonUnit == unit) {
				Vector3 v = cplayer.FirstPersonControlsGetDirectionVector();
				dir = new Vector3(Mathf.Round(v.x), 0, Mathf.Round(v.z));
			}

			startPosition = unit.transform.position;
			// A result of 2 steps down, 1 steps up, and -1 stops the walk with a zero vector.
			int belowTest = AManager<ChunkManager>.getInstance().WalkableBlock(unit.coordinate.chunk, unit.coordinate.block, dir);
			if (belowTest == 2)
				dir.y = -1;
			if (belowTest == 1)
				dir.y = 1;
			
			// The target is the current cell's world position plus 0.2 along the direction. With
			// no input this still pulls the unit back to the cell centre, so the vector is zero
			// only once the unit is centred.
			vectorToNext = unit.coordinate.world + dir * 0.2f - unit.transform.position;
			
			totalMoveTime = vectorToNext.magnitude / getWalkSpeed();
			if (belowTest == -1) {
				vectorToNext = Vector3.zero;
				totalMoveTime = 0.1f;
			}
			remainingMoveTime = totalMoveTime;
		}
	}
}

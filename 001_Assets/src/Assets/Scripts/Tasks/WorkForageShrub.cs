/*
 * Gathers berries from a shrub. The task flags the shrub as being gathered, walks beside it and
 * accumulates progress to 1, then calls Gather, sometimes removes the bush and adds 2 to 4 food.
 * There is also a small chance of a seedling. cleanup copies the unit's progress back into
 * workCompleted and task() starts from that value, and cleanup also clears the shrub's flag.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Timber_and_Stone;

// Task used to harvest berries from a shrub (seedling included sometimes)
namespace Timber_and_Stone.Tasks {
	class WorkForageShrub : AWorkTask {
		private Transform shrubObj;
		private Shrub shrub;
		private Coordinate shrubPos;
		private float? workCompleted = 0.0f;

		public WorkForageShrub(iPool workpool, Shrub shrub) : base(workpool) {
			name = "Foraging Bush";
			this.shrubObj = shrub.transform;
			this.shrub = shrub;
			this.shrubPos = Coordinate.FromWorld(shrubObj.position);
			workCompleted = 0.0f;
		}
		
		public override float getPriority(ALivingEntity entity) {
			Coordinate loc = entity.coordinate;
			if(!Resource.FromID((int)(Resource.Materials.Food)).isStorageAvailable()) return float.PositiveInfinity;
			float distance = Vector3.Distance(loc.absolute, shrubPos.absolute);
			return distance + getPriorityOffset();
		}
		
		public Shrub getShrub() {
			return this.shrub;
		}
		
		public override IEnumerable<ATask> task() {
			// Reserving this bush from being gathered from
			this.shrub.beingGathered = true;
			Coordinate target = Coordinate.FromChunkBlock(shrub.chunkPos + Vector3.up, shrub.blockPos);
			TaskSmartWalk path = new TaskSmartWalk(unit, start => new TaskGetPathClosestNeighbor(start, target, unit.collider));
			yield return path;
			if(!path.completedSuccessfully) yield break;
			
			
			unit.getModel().animation.CrossFade("gather", 0.1f);
			unit.LookAtIgnoreHeight(shrubPos);
			unit.workPercent = workCompleted;
			unit.fatigueRate = 1;
			do {
				// The rate per second is (0.022+0.01·level)·(fatigue+0.75), multiplied by 1.25
				// under the preference key. At level 5 with fatigue 1 the rate is 0.126, so
				// gathering takes about 7.9 s.
				if(unit.preferences["trait.HardWorker"])
					workCompleted += (0.022f + 0.01f * unit.getProfession().getLevel()) * Time.deltaTime * (unit.fatigue + 0.75f) * 1.25f;
				else
					workCompleted += (0.022f + 0.01f * unit.getProfession().getLevel()) * Time.deltaTime * (unit.fatigue + 0.75f);
				unit.workPercent = workCompleted;
				yield return null;
			} while (workCompleted < 1.0f);
			// Progress is cleared here, so cleanup keeps the finished value instead of copying a
			// partial one.
			unit.workPercent = null;
			unit.fatigueRate = 0;
			
			this.shrub.Gather();
			// Random.Range(0, 8) returns 0 to 7, so values 3 to 7 remove the bush: a 5-in-8
			// (62.5%) chance.
			if(Random.Range(0, 8) > 2) AManager<TerrainObjectManager>.getInstance().DeBush(unit.transform, shrub);
			// The integer Range excludes its upper bound, so this yields 2, 3 or 4 food.
			int numBerries = Random.Range(2, 5);
			unit.inventory.Add((int)Resource.Materials.Food, numBerries);

			if(unit.preferences["notification.collect"]) {
				AManager<GUIManager>.getInstance().AddTextLine(unit.unitName + " gathers " + numBerries + " Food (Berries).", unit.transform, false);
			}


			// There is a 4% chance of a seedling, and only while seedling storage is available.
			if(Random.value < 0.04f && Resource.FromID((int)(Resource.Materials.Seedling)).isStorageAvailable()) {
				unit.inventory.Add((int)Resource.Materials.Seedling, 1);
				if(unit.preferences["notification.collect"]) {
					AManager<GUIManager>.getInstance().AddTextLine(unit.unitName + " gathers 1 Seedling.", unit.transform, false);
				}
			}
			
			
			unit.getProfession().AddExperience(10);
			
			
			completedSuccessfully = true;
			
			yield break;
		}
		
		public override void cleanup() {
			unit.fatigueRate = 0;
			// Saves any partial progress from an interrupted run; after a full run, workPercent is
			// already null and workCompleted keeps its value.
			workCompleted = unit.workPercent ?? workCompleted;
			unit.workPercent = null;
			this.shrub.beingGathered = false;
			
			unit.PlayAnimation(ALivingEntity.Animations.Idle);
			
			base.cleanup();
		}
	}
}

/*
 * Fills a trough structure with wheat. The unit fetches one required wheat plus optional wheat for
 * each 0.05 of fuel level below 0.95, then walks to the structure's working position. It pours in
 * as much as fits, in 0.05 steps, grants experience and switches the trough model from empty to
 * full. Priority is plain distance minus 32, with no storage check.
 */
using System.Collections.Generic;
using UnityEngine;
using Timber_and_Stone.Blocks;
using Timber_and_Stone.Utility;

namespace Timber_and_Stone.Tasks {
	class WorkFillTrough : AWorkTask {
		public BuildStructure structure {get; private set;}
		
		public WorkFillTrough(iPool pool, BuildStructure structure) : base(pool) {
			this.structure = structure;
			this.name = "Filling trough";
		}
		
		public override float getPriority(ALivingEntity entity) {
			Coordinate loc = entity.coordinate;
			float distance = Vector3.Distance(loc.absolute,  Coordinate.FromWorld(structure.transform.position).absolute) - 32;
			return distance;
		}
		
		public override IEnumerable<ATask> task() {
			ItemList items = new ItemList(ItemList.Mode.All);
			items.choices.Add((int)Resource.Materials.Wheat);
			float fill = structure.fuelLevel;
			// Each optional wheat stands for one 0.05 step of missing fill.
			while(fill < 0.95f) {
				items.choices.Add(ItemList.Optional((int)Resource.Materials.Wheat));
				fill += 0.05f;
			}
			
			var task = new TaskGetItems(unit, items);
			yield return task;
			if(!task.completedSuccessfully) {
				unit.setBubble("I need wheat to fill the trough!");
				skipFailCounter = true;
				yield break;
			}


			TaskSmartWalk path = new TaskSmartWalk(unit, start => {
				// When the structure returns no working positions, an empty target list is handed
				// to the path search.
				Vector3[] positions = structure.GetWorkingPositions(unit);
				if(positions == null)
					return new TaskGetPathToBlock(start, new Coordinate[0], unit.collider);
				else
					return new TaskGetPathToBlock(start, Coordinate.FromChunkBlock(positions[0], positions[1]), unit.collider);
			});
			yield return path;

			if(!path.completedSuccessfully) yield break;

			unit.LookAtIgnoreHeight(Coordinate.FromWorld(structure.transform.position));
			

			// Only wheat that fits is used. At fuel level 0.5 with 15 wheat carried,
			// floor(0.5/0.05) gives 10, so 10 wheat are removed, the level rises to 1.0 and
			// ceil(80/20) gives 4 experience.
			int quantity = Mathf.Min(unit.inventory.Quantity((int)Resource.Materials.Wheat), Mathf.FloorToInt((1 - structure.fuelLevel) / 0.05f));
			unit.inventory.Remove((int)Resource.Materials.Wheat, quantity);
			structure.fuelLevel += 0.05f * quantity;
			unit.getProfession().AddExperience(Mathf.CeilToInt(8 * quantity / 20f));


			completedSuccessfully = true;
			structure.transform.FindChild("StoneTroughFull").renderer.enabled = true;
			structure.transform.FindChild("StoneTroughEmpty").renderer.enabled = false;
		}
		public override void cleanup() {
			unit.PlayAnimation(ALivingEntity.Animations.Idle);
			
			base.cleanup();
		}
	}
}

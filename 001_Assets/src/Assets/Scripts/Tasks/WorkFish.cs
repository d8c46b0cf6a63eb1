/*
 * Runs a fishing job at a shore coordinate. The unit fetches a fishing pole, walks near the spot
 * and plays the cast, wait and reel animations while workPercent climbs to 1. It then re-parses
 * the shore, adds a random amount of food, grants experience and may break the pole. Equals and
 * GetHashCode compare only fishLocation, so two tasks for the same spot are treated as equal.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Timber_and_Stone;
using Timber_and_Stone.Blocks;
using Timber_and_Stone.Utility;

// Task used to fish at a shore location
namespace Timber_and_Stone.Tasks {
	class WorkFish : AWorkTask {
		private Coordinate fishLocation;
		/// <summary>
		/// Drives doStage: 0 casts, 1 waits and 2 reels in.
		/// </summary>
		private int stage = 0;
		private float workCompleted = 0.0f;

		public WorkFish(iPool workpool, Coordinate fishLocation) : base(workpool) {
			this.fishLocation = fishLocation;
			name = "Fishing";
		}

		public override float getPriority(ALivingEntity entity) {
			Coordinate loc = entity.coordinate;
			// Fishing is refused while food has no storage available.
			if(!Resource.FromID((int)(Resource.Materials.Food)).isStorageAvailable())return float.PositiveInfinity;
			float distance = Vector3.Distance(loc.absolute, fishLocation.absolute);
			return distance + getPriorityOffset();
		}
		public override IEnumerable<ATask> task() {
			// The iron pole is listed first, so the equip loop prefers it when the unit carries
			// both poles.
			int[] tools = new int[] {(int)Resource.Tools.IronFishingPole, (int)Resource.Tools.WoodenFishingPole};
			var checkTool = new TaskGetItems(unit, ItemList.Any(tools));
			yield return checkTool;
			if(!checkTool.completedSuccessfully) {
				unit.setBubble("How do you expect me to fish when I ain't got a fishing pole?");
				skipFailCounter =true;
				yield break;
			}
			foreach(int i in tools) {
				if(unit.EquipHandR(Resource.FromID(i))) {
					break;
				}
			}
			Coordinate target = Coordinate.FromChunkBlock(fishLocation.chunk, fishLocation.block);
			TaskSmartWalk path = new TaskSmartWalk(unit, start => new TaskGetPathClosestNeighbor(start, target, unit.collider, 5));
			yield return path;
			if(!path.completedSuccessfully) {
				yield break;
			}

			unit.LookAtIgnoreHeight(AManager<ChunkManager>.getInstance().GetWorldPosition(fishLocation.chunk, fishLocation.block));

		
			stage = 0;
			// This call starts the cast animation before the first progress step.
			doStage();
			unit.workPercent = workCompleted;
			unit.fatigueRate = 1;
			do {
				// The pace does not depend on profession level. With fatigue 1 it is 0.035 per
				// second, so fishing takes about 28.6 s, or about 22.9 s for a hard worker.
				float workPace = 0.02f * (unit.fatigue + 0.75f) * Time.deltaTime;
				if(unit.preferences["trait.hardworker"]) {
					workPace *= 1.25f;
				}
				doStage();
				unit.workPercent += workPace;
				yield return null;
			} while(unit.workPercent < 1);
			
			// To make sure fish doesnt get stuck into permanent limbo
			AManager<WaterManager>.getInstance().ParseShore(fishLocation.chunk, fishLocation.block);
			
			// Restore animation to idle
			unit.PlayAnimation(ALivingEntity.Animations.Idle);
			
			
			unit.workPercent = 0;
			stage = 0;
			
			// Base food is 1, plus three independent rolls with chances 2·level/20, level/20 and
			// level/40. At level 5 these are 50%, 25% and 12.5%; from level 10 on, the first roll
			// always succeeds. A critical hit then scales the total by 1.5, rounded up, so 4
			// becomes 6.
			int randFood = 1;
			if(UnityEngine.Random.Range(0, 20) < unit.getProfession().getLevel() * 2) randFood++;
			if(UnityEngine.Random.Range(0, 20) < unit.getProfession().getLevel()) randFood++;
			if(UnityEngine.Random.Range(0, 20) < unit.getProfession().getLevel() * .5) randFood++;
			if(AManager<ResourceManager>.getInstance().CheckForCrit(unit.weaponR)) randFood = Mathf.CeilToInt(((float)randFood)* 1.5f);
			unit.audio.clip = AManager<AssetManager>.getInstance().fishingSFX.RandomElement();
			unit.audio.volume = AManager<Options>.getInstance().soundfxVolume;
			unit.audio.Play();
			unit.inventory.Add((int)Resource.Materials.Food, randFood);

			if(unit.preferences["notification.collect"]) {
				AManager<GUIManager>.getInstance().AddTextLine(unit.unitName + " gathers " + randFood + " Food (Fish).", unit.transform, false);
			}
			
			unit.getProfession().AddExperience(8);
			
			// Chance of breaking tool
			if(AManager<ResourceManager>.getInstance().CheckForBreakage(unit.weaponR, unit.preferences["trait.clumsy"])) {
				if(unit.preferences["notification.brokentool"]) {
					AManager<GUIManager>.getInstance().AddTextLine(unit.unitName + "'s " + unit.weaponR.name + " has broken.", unit.transform, false);
				}
				unit.SetHandR(null);
			}
			
			// The task is marked complete before the one-second pause, so the catch stands even if
			// the wait is cut short.
			completedSuccessfully = true;
			yield return new TaskWait(1.0f);
		}
		
		public override void cleanup() {
			unit.fatigueRate = 0;
			unit.workPercent = null;
			unit.PlayAnimation(ALivingEntity.Animations.Idle);
			
			base.cleanup();
		}
		
		/// <summary>
		/// Stays in the cast stage until the castline clip passes 95%. It then stays in the wait
		/// stage until workPercent exceeds 0.9, after which it reels in.
		/// </summary>
		private void doStage() {
			switch(stage) {
				case 0:
					unit.getModel().animation.CrossFade("castline", 0.1f);
					if(unit.getModel().animation["castline"].normalizedTime > 0.95f) stage = 1;
					break;
				case 1:
					unit.getModel().animation.CrossFade("fish", 0.1f);
					if(unit.workPercent > 0.90f) {
						stage = 2;
					}
					break;
				case 2:
					unit.getModel().animation.CrossFade("reelin", 0.1f);
					break;
			}
		}
		public override bool Equals(object obj) {
			return obj is WorkFish && ((WorkFish)obj).fishLocation == this.fishLocation;
		}	
		public override int GetHashCode() {
			unchecked { int hash = fishLocation.GetHashCode(); return hash;}
		}
	}
}

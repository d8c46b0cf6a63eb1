/*
 * Runs a unit through sowing, hoeing or harvesting one block of a farm designation. The pool ranks
 * units with getPriority, then task() runs as a coroutine that is resumed once per frame. It
 * fetches a hoe (and seeds when sowing), walks beside the block and plays the farm animation until
 * workPercent reaches 1. Then it lets the designation process the block, grants experience, rolls
 * harvest yields and checks whether the tool breaks. cleanup undoes the working state that task()
 * set on the unit.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Linq;
using Timber_and_Stone;
using Timber_and_Stone.Utility;

// Task used to handle farming a block of a crop
namespace Timber_and_Stone.Tasks {
	public class WorkFarmBlock : AWorkTask {
		public FarmDesignation designation { get; private set; }
		public Coordinate coordinate { get; private set; }
		/// <summary>
		/// Every assignment also rebuilds the task's display name from the crop. Without a
		/// designation, the name falls back to the generic "Farming (state)" form.
		/// </summary>
		public FarmState state {
			get {
				return _state;
			}
			set {
				_state = value;
				if(designation != null) {
					switch(value) {
						case FarmState.Sow:
							name = "Sowing " + designation.GetCropString() + " seeds";
							break;
						case FarmState.Hoe:
							name = "Hoeing " + designation.GetCropString();
							break;
						case FarmState.Harvest:
							name = "Harvesting " + designation.GetCropString();
							break;
						default:
							name = "Farming (" + state + ")";
							break;
					}
				} else {
					name = "Farming (" + state + ")";
				}
			}
		}
		private FarmState _state;

		public enum FarmState {
			Sow,
			Hoe,
			Harvest
		}

		/// <summary>
		/// Designation is assigned before state because the state setter reads designation to build
		/// the name; swapping these lines would always produce the generic name.
		/// </summary>
		public WorkFarmBlock(iPool pool, Coordinate coordinate, FarmDesignation designation, FarmState state) : base(pool) {
			this.designation = designation;
			this.coordinate = coordinate;
			this.state = state;
		}

		public override float getPriority(ALivingEntity entity) {
			Coordinate loc = entity.coordinate;
			// Harvest is refused with infinite priority when its main output has nowhere to go.
			// With 20 or more seeds stockpiled, crop storage must be available; below 20, seed
			// storage must be. The same 20-seed split decides yields in task().
			if(state == FarmState.Harvest && (AManager<ResourceManager>.getInstance().materials[designation.GetSeedResource().index] >= 20 && !designation.GetCropResource().isStorageAvailable() || AManager<ResourceManager>.getInstance().materials[designation.GetSeedResource().index] < 20 && !designation.GetSeedResource().isStorageAvailable())) return float.PositiveInfinity;
			// Sowing is refused only when the stockpile holds no seeds and the unit carries none
			// either.
			if(state == FarmState.Sow && AManager<ResourceManager>.getInstance().materials[designation.GetSeedResource().index] <= 0 && !entity.inventory.Contains(designation.GetSeedResource().index)) return float.PositiveInfinity;
			// Harvest subtracts 20 and hoe adds 20, so with a block 30 units away the scores are
			// 10 for harvest, 30 for sow and 50 for hoe. Since unavailable work returns infinity,
			// smaller scores rank first.
			float distance = Vector3.Distance(coordinate.absolute, loc.absolute) - (state == FarmState.Harvest ? 20 : 0) + (state == FarmState.Hoe ? 20 : 0);
			return distance + getPriorityOffset();
		}
		
		public override IEnumerable<ATask> task() {
			// The same reversed hoe order is reused when equipping below, so the first hoe in this
			// order that the unit can equip is the one used.
			int[] toolList = AManager<ResourceManager>.getInstance().listIndexHoe.ToReverseArray();
			ItemList items = new ItemList(ItemList.Mode.All);
			// A hoe is required in every state, including harvest.
			items.choices.Add(ItemList.Any(toolList));
			var tempSeed = designation.GetSeedResource().index;
			// A sower who carries no seed must fetch one and may take up to seven more, eight in
			// total. A sower who already carries seed fetches only the hoe.
			if(state == FarmState.Sow) {
				var numFood = 8;
				if(!unit.inventory.Contains(tempSeed)) {
					items.choices.Add(new Item(tempSeed));
					for(var i = 1; i < numFood; ++i) {
						items.choices.Add(ItemList.Optional(tempSeed));
					}
				}
			}
			TaskGetItems getTask = new TaskGetItems(unit, items);
			yield return getTask;
			// The "no hoe" remark appears only when seeds are in stock, because otherwise a
			// missing seed could be the cause of the failure.
			if(!getTask.completedSuccessfully) {
				if(AManager<ResourceManager>.getInstance().materials[tempSeed] > 0) {
					unit.setBubble("One does not simply farm without a hoe.");
				}
				skipFailCounter = true;
				yield break;
			}
			// Equipping stops at the first hoe that EquipHandR accepts.
			foreach(int i in toolList) {
				if(unit.EquipHandR(Resource.FromID(i))) {
					break;
				}
			}
			
			Coordinate target = coordinate;
			// The path factory targets the closest neighbour of the block, so the unit stands
			// beside the block rather than on it.
			TaskSmartWalk path = new TaskSmartWalk(unit, start => new TaskGetPathClosestNeighbor(start, target, unit.collider));
			yield return path;
			if(!path.completedSuccessfully) yield break;
			unit.LookAtIgnoreHeight(target);
			unit.getModel().animation.CrossFade("farm", 0.1f);
			// Progress starts from zero on every run, and fatigue accrues while working; cleanup
			// resets both values.
			unit.workPercent = 0;
			unit.fatigueRate = 1;
			do {
				// One sound plays per animation loop. It plays only when the fractional part of
				// the clip time lies between 0.15 and 0.2, no clip is playing and the game is not
				// paused.
				if(unit.getModel().animation["farm"].normalizedTime % 1 > 0.15 && unit.getModel().animation["farm"].normalizedTime % 1 < .2 && !unit.audio.isPlaying && Time.timeScale != 0) {
					unit.audio.clip = AManager<AssetManager>.getInstance().farmingSFX.RandomElement();
					unit.audio.volume = AManager<Options>.getInstance().soundfxVolume;
					unit.audio.Play();
				}
				if(unit.preferences["trait.hardworker"]) {
					// The progress rate per second is (1/6)·(0.3+0.04·level)·(fatigue+0.75),
					// multiplied by 1.25 for hard workers. At level 5 with fatigue 1 this is
					// 0.1458, so the work takes about 6.9 s, or 5.5 s for a hard worker.
					unit.workPercent += (1f / 6f) * ((0.3f + 0.04f * unit.getProfession().getLevel()) * Time.deltaTime * (unit.fatigue + 0.75f)) * 1.25f;
				} else {
					unit.workPercent += (1f / 6f) * ((0.3f + 0.04f * unit.getProfession().getLevel()) * Time.deltaTime * (unit.fatigue + 0.75f));
				}
				yield return null;
			} while(unit.workPercent < 1);
			// The block changes only after the work bar fills; an interrupted task leaves the
			// block as it was.
			designation.ProcessBlock(coordinate);
			switch(state) {
				case FarmState.Sow:
					unit.getProfession().AddExperience(5);
					int seed = designation.GetSeedResource().index;
					// Sowing consumes one seed from the unit's inventory.
					unit.inventory.Remove(seed, 1);
					break;
				case FarmState.Hoe:
					unit.getProfession().AddExperience(3);
					break;
				case FarmState.Harvest:
					unit.getProfession().AddExperience(5);
					GUIManager guiManager = AManager<GUIManager>.getInstance();
					int randSeed = 0;
					int randCrop = 0;
					// The seed count includes the stockpile plus the unit's own seeds, with a null
					// inventory counting as 0. Below 20 seeds the harvest yields 2 seeds, plus 1
					// on a 1-in-6 roll, plus 1 with probability level/20 (25% at level 5), and no
					// crop except the shared bonus. At 20 or more, there is an 85% chance of 1
					// seed and a crop of 2, plus 1 with probability level/20.
					if(AManager<ResourceManager>.getInstance().materials[designation.GetSeedResource().index] + (unit.inventory == null ? 0 : unit.inventory.Quantity(designation.GetSeedResource().index)) < 20) {
						randSeed = 2;
						if(UnityEngine.Random.Range(0, 6) == 1) {
							randSeed++;
						}
						if(UnityEngine.Random.Range(0, 20) < unit.getProfession().getLevel()) randSeed++;
					} else {
						if(UnityEngine.Random.value < 0.85f) {
							randSeed = 1;
						}
						randCrop += 2;
						if(UnityEngine.Random.Range(0, 20) < unit.getProfession().getLevel()) randCrop++;
					}
					// Both branches get the same 1-in-6 chance of one extra crop.
					if(UnityEngine.Random.Range(0, 6) == 1) {
						randCrop++;
					}
					// A critical hit multiplies both yields by 1.5, rounded up: 3 seeds become 5,
					// 1 crop becomes 2, and 0 stays 0.
					if(AManager<ResourceManager>.getInstance().CheckForCrit(unit.weaponR)) {
						randCrop = Mathf.CeilToInt((float)randCrop * 1.5f);
						randSeed = Mathf.CeilToInt((float)randSeed * 1.5f);
					}
					unit.inventory.Add(designation.GetSeedResource(), randSeed);
					unit.inventory.Add(designation.GetCropResource(), randCrop);
					// The seed line is printed even when zero seeds are collected, while the crop
					// line needs at least one crop. Crops not listed here produce no message.
					if(unit.preferences["notification.collect"]) {
						switch(designation.crop) {
							case (int)FarmingCrop.Carrot:
								guiManager.AddTextLine(unit.unitName + " collects " + randSeed + " Carrot Seed.", unit.transform, false);
								if(randCrop > 0) {
									guiManager.AddTextLine(unit.unitName + " harvests " + randCrop + " Food (Carrot).", unit.transform, false);
								}
								break;
							case (int)FarmingCrop.Corn:
								guiManager.AddTextLine(unit.unitName + " collects " + randSeed + " Corn Seed.", unit.transform, false);
								if(randCrop > 0) {
									guiManager.AddTextLine(unit.unitName + " harvests " + randCrop + " Food (Corn).", unit.transform, false);
								}
								break;
							case (int)FarmingCrop.Cotton:
								guiManager.AddTextLine(unit.unitName + " collects " + randSeed + " Cotton Seed.", unit.transform, false);
								if(randCrop > 0) {
									guiManager.AddTextLine(unit.unitName + " harvests " + randCrop + " Cotton.", unit.transform, false);
								}
								break;
							case (int)FarmingCrop.Flax:
								guiManager.AddTextLine(unit.unitName + " collects " + randSeed + " Flax Seed.", unit.transform, false);
								if(randCrop > 0) {
									guiManager.AddTextLine(unit.unitName + " harvests " + randCrop + " Flax Fiber.", unit.transform, false);
								}
								break;
							case (int)FarmingCrop.Potato:
								guiManager.AddTextLine(unit.unitName + " collects " + randSeed + " Potato Seed.", unit.transform, false);
								if(randCrop > 0) {
									guiManager.AddTextLine(unit.unitName + " harvests " + randCrop + " Food (Potato).", unit.transform, false);
								}
								break;
							case (int)FarmingCrop.Pumpkin:
								guiManager.AddTextLine(unit.unitName + " collects " + randSeed + " Pumpkin Seed.", unit.transform, false);
								if(randCrop > 0) {
									guiManager.AddTextLine(unit.unitName + " harvests " + randCrop + " Food (Pumpkin).", unit.transform, false);
								}
								break;
							case (int)FarmingCrop.Turnip:
								guiManager.AddTextLine(unit.unitName + " collects " + randSeed + " Turnip Seed.", unit.transform, false);
								if(randCrop > 0) {
									guiManager.AddTextLine(unit.unitName + " harvests " + randCrop + " Food (Turnip).", unit.transform, false);
								}
								break;
							case (int)FarmingCrop.Wheat:
								guiManager.AddTextLine(unit.unitName + " collects " + randSeed + " Wheat Seed.", unit.transform, false);
								if(randCrop > 0) {
									guiManager.AddTextLine(unit.unitName + " harvests " + randCrop + " Wheat.", unit.transform, false);
								}
								break;
						}
					}
					break;
			}

			// Chance of breaking tool
			if(AManager<ResourceManager>.getInstance().CheckForBreakage(unit.weaponR, unit.preferences["trait.clumsy"])) {
				// The message is written before SetHandR clears the hand because it reads the
				// tool's name from weaponR.
				if(unit.preferences["notification.brokentool"]) {
					AManager<GUIManager>.getInstance().AddTextLine(unit.unitName + "'s " + unit.weaponR.name + " has broken.", unit.transform, false);
				}
				unit.SetHandR(null);
			}
			// This is reached only after every step; each early yield break leaves the flag false.
			completedSuccessfully = true;
		}

		/// <summary>
		/// Clears the fatigue rate and the progress value set during the work, and returns the
		/// model to idle.
		/// </summary>
		public override void cleanup() {
			unit.fatigueRate = 0;
			unit.workPercent = null;
			
			
			unit.PlayAnimation(ALivingEntity.Animations.Idle);

			base.cleanup();
		}
	}
}

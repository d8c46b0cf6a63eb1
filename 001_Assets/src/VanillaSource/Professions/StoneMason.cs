/*
 * Stone mason profession for human units. It returns the stone mason model and avatar by the
 * female flag and finds the next task through the faction work pool. The five regular pools come
 * first. If they are empty and the unit both prefers training and is below level 3, vanilla.train
 * is searched. Null results from both searches, or a missing faction, give null.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Timber_and_Stone;
using Timber_and_Stone.API.Event;
using Timber_and_Stone.Tasks;
using Timber_and_Stone.API;
using Timber_and_Stone.Utility;
using Timber_and_Stone.Blocks;

namespace Timber_and_Stone.Profession.Human {
	class StoneMason : AProfessionCrafter<HumanEntity> {
		public static List<string> workPools = new List<string> { "default.faction", "vanilla.build.structure", "vanilla.upgrade.storage", "vanilla.craft.resource", "vanilla.craft.resource.keep" };

		public StoneMason(HumanEntity unit, int exp) : base(unit, exp) {
		}

		public override Transform getModel(bool female) {
			return female ? AManager<AssetManager>.getInstance().humanStoneMasonModel_F : AManager<AssetManager>.getInstance().humanStoneMasonModel_M;
		}

		public override Texture2D getAvatar(bool female) {
			return female ? AManager<AssetManager>.getInstance().imageStoneMason_F : AManager<AssetManager>.getInstance().imageStoneMason_M;
		}

		public override string getProfessionName() {
			return "Stone Mason";
		}

		public override ItemList GetDefaultItems() {
			return null;
		}

		public override List<string> getWorkPools() {
			return new List<string>();
		}

		public override ATask getProfessionTask() {
			if (unit.faction != null) {
				AWorkTask task = unit.faction.getWorkPool().getWork(unit, workPools.ToArray());

				if (task != null) {
					task.unit = this.unit;
					return task;
				}

				// Reached only after regular work failed. Training stops once getLevel reaches 3.
				if (unit.preferences["preference.train"] && getLevel() < 3) {
					AWorkTask blacksmithTask = unit.faction.getWorkPool().getWork(unit, "vanilla.train");

					if (blacksmithTask != null) {
						blacksmithTask.unit = this.unit;
						return blacksmithTask;
					}
				}

			}
			return null;
		}
	}
}

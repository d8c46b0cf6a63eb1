/*
 * Wood chopper profession for human units. It selects the model and avatar by the female flag and
 * finds work in two stages. The main pools, including tree chopping and bush clearing, are
 * searched first. If they give nothing and the unit prefers chopping the closest tree, the
 * independent chopping pool is tried. It returns null when both are empty or there is no faction.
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
	class WoodChopper : AProfession<HumanEntity> {
		public static List<string> workPools = new List<string> { "default.faction", "vanilla.choptree", "vanilla.build.structure", "vanilla.upgrade.storage", "vanilla.debush" };

		/// <summary>
		/// Declared with the new modifier, so code naming independentWorkPools through WoodChopper
		/// sees this list and not any inherited member of that name.
		/// </summary>
		public static new List<string> independentWorkPools = new List<string> { "vanilla.independentlychoptree" };

		public WoodChopper(HumanEntity unit, int exp) : base(unit, exp) {
		}

		public override Transform getModel(bool female) {
			return female ? AManager<AssetManager>.getInstance().humanWoodChopperModel_F : AManager<AssetManager>.getInstance().humanWoodChopperModel_M;
		}

		public override Texture2D getAvatar(bool female) {
			return female ? AManager<AssetManager>.getInstance().imageWoodChopper_F : AManager<AssetManager>.getInstance().imageWoodChopper_M;
		}

		public override string getProfessionName() {
			return "Wood Chopper";
		}

		public override ItemList GetDefaultItems() {
			return null;
		}

		/// <summary>
		/// Returns the shared static list itself, so changes a caller makes to it affect every wood
		/// chopper.
		/// </summary>
		public override List<string> getWorkPools() {
			return workPools;
		}

		public override ATask getProfessionTask() {
			if (unit.faction != null) {
				AWorkTask task = unit.faction.getWorkPool().getWork(unit, workPools.ToArray());

				if (task != null) {
					task.unit = this.unit;
					return task;
				}

				// The task variable is reused. It is null here, and is overwritten only when the
				// preference is set.
				if (unit.preferences["preference.chopclosesttree"]) {
					task = unit.faction.getWorkPool().getWork(unit, independentWorkPools.ToArray());


					if (task != null) {
						task.unit = this.unit;
						return task;
					}
				}
			}
			return null;
		}
	}
}

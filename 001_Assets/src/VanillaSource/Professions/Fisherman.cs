/*
 * Fisherman profession for human units. It returns the fisherman model and avatar chosen by the
 * female flag, and requests work from the faction's pool covering default, structure-building,
 * storage-upgrade and fishing tasks.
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
	public class Fisherman : AProfession<HumanEntity> {
		public static List<string> workPools = new List<string> { "default.faction", "vanilla.build.structure", "vanilla.upgrade.storage", "vanilla.fish" };

		public Fisherman(HumanEntity unit, int exp) : base(unit, exp) {
		}

		public override Transform getModel(bool female) {
			return female ? AManager<AssetManager>.getInstance().humanFishermanModel_F : AManager<AssetManager>.getInstance().humanFishermanModel_M;
		}

		public override Texture2D getAvatar(bool female) {
			return female ? AManager<AssetManager>.getInstance().imageFisherman_F : AManager<AssetManager>.getInstance().imageFisherman_M;
		}

		public override string getProfessionName() {
			return "Fisherman";
		}

		public override ItemList GetDefaultItems() {
			return null;
		}

		public override List<string> getWorkPools() {
			return new List<string>();
		}

		public override ATask getProfessionTask() {
			if (unit.faction != null) {
				// A non-null task is assigned to this unit and returned. Otherwise, or when the
				// unit has no faction, the result is null.
				AWorkTask task = unit.faction.getWorkPool().getWork(unit, workPools.ToArray());

				if (task != null) {
					task.unit = this.unit;
					return task;
				}
			}
			return null;
		}
	}
}

/*
 * Forager profession for human units. It chooses the forager model and avatar by the female flag
 * and builds a per-call pool list for the faction work pool. That list starts from the four base
 * pools and grows with one pool for each foraging, hunting or looting preference the unit has
 * enabled. A single getWork call then searches them all, returning null if nothing is found or the
 * unit has no faction.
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
	class Forager : AProfession<HumanEntity> {
		public static List<string> workPools = new List<string> { "default.faction", "vanilla.build.structure", "vanilla.upgrade.storage", "vanilla.gatherenemy" };

		public Forager(HumanEntity unit, int exp) : base(unit, exp) {
		}

		public override Transform getModel(bool female) {
			return female ? AManager<AssetManager>.getInstance().humanForagerModel_F : AManager<AssetManager>.getInstance().humanForagerModel_M;
		}

		public override Texture2D getAvatar(bool female) {
			return female ? AManager<AssetManager>.getInstance().imageForager_F : AManager<AssetManager>.getInstance().imageForager_M;
		}

		public override string getProfessionName() {
			return "Forager";
		}

		public override ItemList GetDefaultItems() {
			return null;
		}

		public override List<string> getWorkPools() {
			return new List<string>();
		}

		public override ATask getProfessionTask() {
			if (unit.faction != null) {
				// Copied into a new list so the preference pools added below do not accumulate in
				// the shared static workPools across calls and units.
				List<string> pools = new List<string>(workPools);

				// Each enabled preference adds one pool. With berries and boar on, the search
				// covers the four base pools plus vanilla.forageshrub and vanilla.hunt.boar.
				if (unit.preferences["preference.hunt.berries"]) {
					pools.Add("vanilla.forageshrub");
				}
				if (unit.preferences["preference.hunt.chicken"]) {
					pools.Add("vanilla.hunt.chicken");
				}
				if (unit.preferences["preference.hunt.sheep"]) {
					pools.Add("vanilla.hunt.sheep");
				}
				if (unit.preferences["preference.hunt.boar"]) {
					pools.Add("vanilla.hunt.boar");
				}
				if (unit.preferences["preference.hunt.grass"]) {
					pools.Add("vanilla.foragegrass");
				}
				if (unit.preferences["preference.loot"]) {
					pools.Add("vanilla.loot");
				}

				AWorkTask task = unit.faction.getWorkPool().getWork(unit, pools.ToArray());

				if (task != null) {
					task.unit = this.unit;
					return task;
				}
			}
			return null;
		}
	}
}

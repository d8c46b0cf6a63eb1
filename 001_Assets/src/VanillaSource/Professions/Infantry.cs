/*
 * Infantry profession for human units. It selects the infantry model and avatar by the female
 * flag. It assembles a pool list from the default faction pool plus the patrol, guard and siege
 * pools the unit's preferences enable. When the faction offers nothing, it falls back to a
 * TaskInfantry, so it never returns null.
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
	class Infantry : AProfession<HumanEntity> {
		public static List<string> workPools = new List<string> { "default.faction" };

		public Infantry(HumanEntity unit, int exp) : base(unit, exp) {
		}

		public override Transform getModel(bool female) {
			return female ? AManager<AssetManager>.getInstance().humanInfantryModel_F : AManager<AssetManager>.getInstance().humanInfantryModel_M;
		}

		public override Texture2D getAvatar(bool female) {
			return female ? AManager<AssetManager>.getInstance().imageInfantry_F : AManager<AssetManager>.getInstance().imageInfantry_M;
		}

		public override string getProfessionName() {
			return "Infantry";
		}

		public override ItemList GetDefaultItems() {
			return null;
		}

		public override List<string> getWorkPools() {
			return new List<string>();
		}

		public override ATask getProfessionTask() {
			if(unit.faction != null) { 
				// A fresh copy keeps the added military pools out of the shared static workPools
				// list.
				List<string> pools = new List<string>(workPools);

				if (unit.preferences["preference.patrol"]) {
					pools.Add("vanilla.military.patrol");
				}
				if (unit.preferences["preference.guard"]) {
					pools.Add("vanilla.military.guard");
				}
				if (unit.preferences["preference.operatesiege"]) {
					pools.Add("vanilla.military.ballista");
				}

				AWorkTask task = unit.faction.getWorkPool().getWork(unit, pools.ToArray());

				if (task != null) {
					task.unit = this.unit;

					return task;
				}
			}
			// Reached when there is no faction or no pool offered work.
			return new TaskInfantry(unit);
		}
	}
}

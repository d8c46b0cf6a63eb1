/*
 * Merchant profession for human units. It uses one model whatever the female flag, has no avatar,
 * and ignores factions and work pools entirely.
 */
using System.Collections.Generic;
using UnityEngine;
using Timber_and_Stone;
using Timber_and_Stone.API.Event;
using Timber_and_Stone.Tasks;
using Timber_and_Stone.API;
using Timber_and_Stone.Utility;
using Timber_and_Stone.Blocks;

namespace Timber_and_Stone.Profession.Human {
	class Merchant : AProfession<HumanEntity> {
		public static List<string> workPools = new List<string> { "default.faction" };

		public Merchant(HumanEntity unit, int exp) : base(unit, exp) {
		}

		public override Transform getModel(bool female) {
			return AManager<AssetManager>.getInstance().humanMerchantModel;
		}

		public override Texture2D getAvatar(bool female) {
			return null;
		}

		public override string getProfessionName() {
			return "Merchant";
		}

		public override ItemList GetDefaultItems() {
			return null;
		}

		public override List<string> getWorkPools() {
			return new List<string>();
		}

		/// <summary>
		/// There is no faction check, so a unit with a null faction still gets a new TaskMerchant
		/// on every call.
		/// </summary>
		public override ATask getProfessionTask() {
			return new TaskMerchant(unit);
		}
    }
}

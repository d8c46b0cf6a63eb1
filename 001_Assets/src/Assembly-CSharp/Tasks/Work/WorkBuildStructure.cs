/*
 * Has a worker complete a placed structure. It claims the structure through
 * BuildStructure.beingBuilt, gathers materials (and a hammer when required), walks to a working
 * position, waits for canBuild, then feeds progress into Build each frame. On completion it
 * consumes the materials, raises an EventBuildStructure and calls OnCreate. cleanup releases the
 * claim and destroys a finished tree structure.
 */
using System.Collections.Generic;
using System.Linq;
using Timber_and_Stone.API.Event;
using Timber_and_Stone.Utility;
using UnityEngine;

namespace Timber_and_Stone.Tasks
{
	class WorkBuildStructure : AWorkTask
	{
		public WorkBuildStructure(iPool workpool, Transform structure) : base(workpool)
		{
			this.structure = structure;

			// The position is cached once from the structure's transform for use in priority
			// checks.
			structPos = Coordinate.FromWorld(structure.position);

			name = "Building object";
			BuildStructure temp;
			if (structure.OutComponent(out temp))
			{
				name = "Building " + temp.structureName;
			}
		}

		public Transform structure { get; private set; }

		private Coordinate structPos;

		public override float getPriority(ALivingEntity entity)
		{
			Coordinate entcoord = entity.coordinate;

			// The score is distance plus the pool's priority offset, less 50. For example, 20 away
			// with an offset of 0 gives -30.
			return Vector3.Distance(entcoord.absolute, structPos.absolute) + getPriorityOffset() - 50;
		}

		public override IEnumerable<ATask> task()
		{
			int[] toolIDs = { 69 /* wooden hammer */, 68 /* stone hammer */, 67 /* iron hammer */};

			BuildStructure bs = structure.GetComponent<BuildStructure>();

			// If another worker already holds the claim, this task ends at once.
			if (bs.beingBuilt)
			{
				yield break;
			}
			bs.beingBuilt = true;

			ItemList buildItems = Utility.ItemList.All();
			if (bs.requiresHammer)
			{
				buildItems.Add(Utility.ItemList.Any(toolIDs));
			}

			Dictionary<int, int> matCount = new Dictionary<int, int>();
			List<int> rsrcList = new List<int>();
			// resourceTypes and resourceAmounts are parallel arrays. The flat list repeats each
			// type by its amount, so a type with amount 2 appears twice.
			for (int i = 0; i < bs.resourceTypes.Length; ++i)
			{
				matCount.Add(bs.resourceTypes[i], bs.resourceAmounts[i]);
				for (int j = 0; j < bs.resourceAmounts[i]; ++j)
				{
					rsrcList.Add(bs.resourceTypes[i]);
				}
			}

			buildItems.Add(rsrcList.ToArray());

			TaskGetItems getItems = new TaskGetItems(unit, buildItems);

			yield return getItems;

			if (!getItems.completedSuccessfully)
			{
				// Failure is blamed on a missing hammer only when the structure needs one and none
				// is carried or stocked. Otherwise it is blamed on materials.
				bool HammerExists = false;
				foreach (int i in toolIDs)
				{
					if (unit.inventory.Contains(i))
					{
						HammerExists = true;
						break;
					}
					if (ResourceManager.getInstance().materials[i] > 0)
					{
						HammerExists = true;
						break;
					}
				}

				if (!HammerExists && bs.requiresHammer)
				{
					//no hammer or it's not in the manager.
					unit.setBubble("I need a hammer to build the " + bs.structureName.ToLower() + ".");
				}
				else
				{
					unit.setBubble("We don't have the materials to craft the " + bs.structureName.ToLower() + ".");
				}

				yield break;
			}

			foreach (int i in toolIDs)
			{
				if (unit.EquipHandR(Resource.FromID(i)))
				{
					//should hit the first thing we pick up.
					break;
				}
			}

			// Working positions come from the structure itself, and an empty set means the unit
			// can't reach it.
			Coordinate[] possibleCoords = bs.GetAllWorkingPositions(unit);

			if (possibleCoords.Length <= 0)
			{
				unit.setBubble("I can't get to the " + bs.structureName.ToLower() + ".");
				yield break;
			}

			TaskSmartWalk pathTask;
			yield return pathTask = new TaskSmartWalk(unit, delegate(Coordinate start)
						{
							return new TaskGetPathToBlock(start, possibleCoords, unit.collider);
						});

			if (!pathTask.completedSuccessfully)
			{
				yield break;
			}

			// Polls canBuild every half second before work starts.
			while (true)
			{
				if (!bs.canBuild)
				{
					yield return new TaskWait(0.5f);
					continue;
				}
				break;
			}

			unit.LookAtIgnoreHeight(structure.position);

			if (bs.requiresHammer)
			{
				unit.getModel().animation.CrossFade("hammer", 0.1f);
			}
			else
			{
				unit.getModel().animation.CrossFade("gather", 0.1f);
			}

			unit.fatigueRate = 1;
			bs.crafter = unit;
			while (true)
			{
				if (bs.requiresHammer)
				{
					if (unit.getModel().animation["hammer"].normalizedTime % 1 > 0.2f && unit.getModel().animation["hammer"].normalizedTime % 1 < 0.25f)
					{
						if (!unit.audio.isPlaying && Time.timeScale != 0.0f)
						{
							unit.audio.clip = AManager<AssetManager>.getInstance().hammeringSFX.RandomElement();
							unit.audio.volume = AManager<Options>.getInstance().soundfxVolume;
							unit.audio.Play();
						}
					}
				}

				// Progress per frame is (0.25 + 0.05 × level) × deltaTime × (fatigue + 0.75). For
				// example, level 2, fatigue 0.25 and deltaTime 0.02 give 0.35 × 0.02 × 1 = 0.007.
				// The value Build returns becomes the unit's work percent.
				float progress = (0.25f + unit.getProfession().getLevel() * 0.05f) * Time.deltaTime * (unit.fatigue + 0.75f);

				unit.workPercent = bs.Build(progress);

				yield return null;

				// The structure counts as finished when Build returns null or a value of at least
				// 1.
				if (!unit.workPercent.HasValue || unit.workPercent >= 1)
				{
					foreach (KeyValuePair<int, int> item in matCount)
					{
						// When the carried count is short, any equipped item of that type is
						// unequipped before the removal.
						if (!unit.inventory.Contains(item.Key, item.Value))
						{
							if (unit.weaponR != null && unit.weaponR.index == item.Key)
							{
								unit.EquipHandR(null);
							}
							if (unit.weaponL != null && unit.weaponL.index == item.Key)
							{
								unit.EquipHandL(null);
							}
							if (unit.armorHelm != null && unit.armorHelm.index == item.Key)
							{
								unit.EquipHelm(null);
							}
							if (unit.armorChest != null && unit.armorChest.index == item.Key)
							{
								unit.EquipChest(null);
							}
							if (unit.armorBoots != null && unit.armorBoots.index == item.Key)
							{
								unit.EquipBoots(null);
							}
						}
						unit.inventory.Remove(item.Key, item.Value);
					}

					EventBuildStructure ebs = new EventBuildStructure(unit, bs, bs.expAwarded);

					// Experience is read back from the event after both invocations, so handlers
					// can change the award.
					Event.EventManager.getInstance().InvokePre(ebs);
					Event.EventManager.getInstance().InvokePost(ebs);

					unit.getProfession().AddExperience(ebs.experience);

					if (ResourceManager.getInstance().CheckForBreakage(unit.weaponR, unit.preferences["trait.clumsy"]))
					{
						if (unit.preferences["notification.brokentool"])
						{
							AManager<GUIManager>.getInstance().AddTextLine(unit.unitName + "'s " + unit.weaponR.name + " has broken.", unit.transform);
						}
						unit.SetHandR(null);
					}

					completedSuccessfully = true;
					structure.GetComponent<BuildStructure>().OnCreate();

					yield break;
				}
			}
		}

		public override void cleanup()
		{
			unit.workPercent = null;

			structure.GetComponent<BuildStructure>().beingBuilt = false;
			unit.PlayAnimation(ALivingEntity.Animations.Idle);

			base.cleanup();

			// The destroy runs after base.cleanup, and only for a completed tree structure.
			if (completedSuccessfully && structure.GetComponent<BuildStructure>().tag == "Tree Structure")
			{
				GameObject.Destroy(structure.gameObject);
			}
		}
	}
}

/*
 * Has a worker construct one block. getPriority rates the job for a given entity. task() gathers
 * materials and a hammer, walks beside the target, and hammers until progress reaches 1; it then
 * consumes the materials and places the block. Missing items are fetched through the nested
 * TaskBuildBlockGetResources, which runs a TaskGetItems and walks back to the site. task() marks
 * the target block with the Work flag, and cleanup clears it and resets the unit's animation, work
 * percent and fatigue rate.
 */
using System.Collections.Generic;
using System.Linq;
using Timber_and_Stone.API.Event;
using Timber_and_Stone.Utility;
using Timber_and_Stone.Blocks;
using Timber_and_Stone.Event;
using UnityEngine;
using Timber_and_Stone.API;

namespace Timber_and_Stone.Tasks
{
	class WorkBuildBlock : AWorkTask
	{
		public WorkBuildBlock(iPool pool, Coordinate coordinate, BlockProperties newBlock) : this(pool, coordinate, newBlock, null)
		{
		}

		public WorkBuildBlock(iPool pool, Coordinate coordinate, BlockProperties newBlock, IBlockData[] newBlockData)
			: base(pool)
		{
			this.coordinate = coordinate;
			this.newBlock = newBlock;
			this.newBlockData = newBlockData;
			// When the block has no constructing resource, materialResource stays null and task()
			// finishes at once as a success.
			if (newBlock.getConstructingResource() != null)
			{
				materialResource = newBlock.getConstructingResource();
			}

			name = "Building " + newBlock.getName();
		}

		public Coordinate coordinate { get; private set; }

		public BlockProperties newBlock { get; private set; }

		public IBlockData[] newBlockData { get; private set; }

		public Dictionary<Resource, ushort> materialResource { get; private set; }

		/// <summary>
		/// Lower values mean more attractive work, and PositiveInfinity rules the job out for this
		/// entity.
		/// </summary>
		public override float getPriority(ALivingEntity entity)
		{
			Coordinate entcoord = entity.coordinate;

			bool hasResources = true;

			ResourceManager rsrcMgr = ResourceManager.getInstance();

			// Only the first material the unit does not carry is examined. If the global stock is
			// below the required amount, the job is ruled out; otherwise the loop stops there and
			// the carried-resources bonus is lost.
			if (entity.inventory != null && materialResource != null)
			{
				foreach (KeyValuePair<Resource, ushort> item in materialResource)
				{
					if (!entity.inventory.Contains(item.Key.index))
					{
						if (rsrcMgr.materials[item.Key.index] < item.Value)
						{
							return float.PositiveInfinity;
						}
						else
						{
							hasResources = false;
							break;
						}
					}
				}
			}

			//return float.PositiveInfinity if any of these coords are in the buildingPool
			Coordinate[] coords = new Coordinate[] { coordinate + Vector3i.down + Vector3i.forward + Vector3i.left,
													 coordinate + Vector3i.down + Vector3i.forward,
													 coordinate + Vector3i.down + Vector3i.forward + Vector3i.right,
													 coordinate + Vector3i.down + Vector3i.left,
													 coordinate + Vector3i.down,
													 coordinate + Vector3i.down + Vector3i.right,
													 coordinate + Vector3i.down + Vector3i.backward + Vector3i.left,
													 coordinate + Vector3i.down + Vector3i.backward,
													 coordinate + Vector3i.down + Vector3i.backward + Vector3i.right
			};

			DesignManager designManager = DesignManager.getInstance();

			foreach (Coordinate c in coords)
			{
				if (designManager.buildingPoolContains(c))
				{
					return float.PositiveInfinity;
				}
			}

			// A block with no neighbour positions has nowhere to stand while working, so it is
			// ruled out.
			Coordinate[] pos = ChunkManager.getInstance().GetAllNeighborPositions(coordinate);

			if (pos.Length <= 0)
			{
				return float.PositiveInfinity;
			}

			// The score is distance plus 2.5 per unit of height, minus 15 when the unit carries
			// the materials. For example, 10 away at height 4 with materials gives 10 + 10 - 15 =
			// 5, so low blocks near the worker come first.
			return Vector3.Distance(entcoord.absolute, coordinate.absolute) + (coordinate.absolute.y * 2.5f) - (hasResources ? 15 : 0);
		}

		public override IEnumerable<ATask> task()
		{
			int[] toolIDs = { 69 /* wooden hammer */, 68 /* stone hammer */, 67 /* iron hammer */};
			if (materialResource == null)
			{
				completedSuccessfully = true;
				yield break;
			}

			//create an ordered list of items _unit needs to find
			ItemList rscItemIDs = Utility.ItemList.All(Utility.ItemList.Any(toolIDs));
			//create an ordered list of items which need to be in global inventory, but do not need to be on _unit personally
			ItemList gblItemIDs = Utility.ItemList.All();

			bool enoughMaterials = true;

			//loop through all of this tasks material requirements
			//add them to the item list
			foreach (KeyValuePair<Resource, ushort> item in materialResource)
			{
				// Any material the unit doesn't carry in full marks the build as short. The task
				// only gives up when the global stock of that material is also zero.
				if (!unit.inventory.Contains(item.Key.index, item.Value))
				{
					enoughMaterials = false;
				}
				if (!unit.inventory.Contains(item.Key.index, item.Value) && ResourceManager.getInstance().materials[item.Key.index] <= 0)
				{
					yield break;
				}
				// One Fill entry is added per unit required, so an amount of 3 adds three entries.
				for (int I = 0; I < item.Value; ++I)
				{
					gblItemIDs.Add(Utility.ItemList.Fill(item.Key.index));
				}
			}

			// The final request is a hammer of any kind, followed by every material unit.
			rscItemIDs.Add(gblItemIDs);

			//if _unit or any worker does not have enough resources to balnace the recipe's cost,
			//spawn a new task to find the resources
			if (!enoughMaterials)
			{
				bool HammerExists = false;
				foreach (int i in toolIDs)
				{
					if (unit.inventory.Contains(i) || (unit.weaponR != null && unit.weaponR.index == i))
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

				if (!HammerExists)
				{
					//no hammer or it's not in the manager.
					unit.setBubble("I need a hammer for construction.");
				}

				// Hands the unit a gather-and-return task through interruptTask, then yields a
				// zero-second wait before continuing.
				ATask getItemTask = new TaskBuildBlockGetResources(unit, coordinate, new TaskGetItems(unit, rscItemIDs));
				unit.interruptTask(getItemTask);
				yield return new TaskWait(0.0f);
			}

			// A non-hammer in the right hand is cleared so a hammer can take its place. Hammers
			// are then tried in toolIDs order, and the first EquipHandR that succeeds wins.
			if (unit.weaponR != null && !toolIDs.Contains(unit.weaponR.index))
			{
				//_unit's item does not contain a tool
				//unequip it
				unit.EquipHandR(null);
			}
			if (unit.weaponR == null)
			{
				foreach (int i in toolIDs)
				{
					if (unit.EquipHandR(Resource.FromID(i)))
					{
						break;
					}
				}

				if (unit.weaponR == null)
				{
					//not in inventory, and not in manager
					//assign task to get a hammer
					ATask getHammer;

					// The fallback fetch reuses the full item list, and the build stops if that
					// fetch fails.
					yield return getHammer = new TaskBuildBlockGetResources(unit, coordinate, new TaskGetItems(unit, rscItemIDs));

					if (!getHammer.completedSuccessfully)
					{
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
				}
			}
			TaskSmartWalk pathTask;
			yield return pathTask = new TaskSmartWalk(unit, delegate(Coordinate startCoord)
						{
							return new TaskGetPathClosestNeighbor(startCoord, coordinate, unit.collider);
						});

			if (!pathTask.completedSuccessfully)
			{
				yield break;
			}

			ChunkManager manager = ChunkManager.getInstance();
			// The Work flag stays on the target block until cleanup clears it.
			manager.chunkArray[coordinate.chunk.x, coordinate.chunk.y, coordinate.chunk.z].blocks[coordinate.block.x, coordinate.block.y, coordinate.block.z].setFlags(ChunkData.BlockFlag.Work);

			// Waits in one-second steps while the block is obstructed, and gives up after about
			// eleven waits.
			for (int tries = 0; manager.BlockObstructed(coordinate); ++tries)
			{
				if (tries > 10)
				{
					yield break;
				}
				yield return new TaskWait(1.0f);
			}

			unit.LookAtIgnoreHeight(coordinate.world);

			unit.getModel().animation.CrossFade("hammer", 0.1f);

			float percent = 0.0f;

			unit.fatigueRate = 1;
			while (true)
			{
				// The hammering sound starts only in the 0.2–0.25 slice of each animation cycle.
				// It does not start while a clip is still playing or while the game is paused.
				if (unit.getModel().animation["hammer"].normalizedTime % 1 > 0.2f && unit.getModel().animation["hammer"].normalizedTime % 1 < 0.25f)
				{
					if (!unit.audio.isPlaying && Time.timeScale != 0.0f)
					{
						unit.audio.clip = AManager<AssetManager>.getInstance().hammeringSFX.RandomElement();
						unit.audio.volume = AManager<Options>.getInstance().soundfxVolume;
						unit.audio.Play();
					}
				}

				float previousPercent = percent;
				if (unit.preferences["trait.hardworker"])
				{
					// Per-frame progress is (0.075 + 0.0125 × level) × deltaTime × (fatigue +
					// 0.75), and hard workers get 1.25 times that. For example, level 2, fatigue
					// 0.25 and deltaTime 0.02 give 0.1 × 0.02 × 1 = 0.002 per frame, about 500
					// frames to finish.
					percent += (0.075f + 0.0125f * unit.getProfession().getLevel()) * Time.deltaTime * (unit.fatigue + 0.75f) * 1.25f;
				}
				else
				{
					percent += (0.075f + 0.0125f * unit.getProfession().getLevel()) * Time.deltaTime * (unit.fatigue + 0.75f);
				}

				if (newBlock == BlockProperties.BlockScaffoldingTop)
				{
					// Adding this frame's gain a second time doubles the build rate for
					// scaffolding tops.
					percent += percent - previousPercent;
				}

				unit.workPercent = percent;

				// The frame is yielded before the completion check, so unit.workPercent holds its
				// last value for one frame before the block is placed.
				yield return null;

				if (percent >= 1)
				{
					unit.getProfession().AddExperience(7);

					// The tool may break on completion, with the clumsy trait passed to the check.
					// A broken tool is removed from the right hand.
					if (ResourceManager.getInstance().CheckForBreakage(unit.weaponR, unit.preferences["trait.clumsy"]))
					{
						if (unit.preferences["notification.brokentool"])
						{
							AManager<GUIManager>.getInstance().AddTextLine(unit.unitName + "'s " + unit.weaponR.name + " has broken.", unit.transform);
						}
						unit.SetHandR(null);
					}

					if (materialResource != null)
					{
						foreach (KeyValuePair<Resource, ushort> item in materialResource)
						{
							unit.inventory.Remove(item.Key.index, item.Value);
						}
					}

					// For these two block IDs, the new block is written one position below the
					// target coordinate.
					if (newBlock.getID() == 75 || newBlock.getID() == 76)
					{
						manager.SetBlock(coordinate + Vector3i.down, newBlock, newBlockData);
					}
					else
					{
						manager.SetBlock(coordinate, newBlock, newBlockData);
					}

					completedSuccessfully = true;
					yield break;
				}
			}
		}

		public override void cleanup()
		{
			unit.PlayAnimation(ALivingEntity.Animations.Idle);
			ChunkManager manager = ChunkManager.getInstance();
			manager.chunkArray[coordinate.chunk.x, coordinate.chunk.y, coordinate.chunk.z].blocks[coordinate.block.x,
																								  coordinate.block.y,
																								  coordinate.block.z].clrFlags(ChunkData.BlockFlag.Work);

			unit.workPercent = null;
			unit.fatigueRate = 0;

			base.cleanup();
		}

		/// <summary>
		/// Runs the given item fetch, then walks back to a neighbour of the build site. It succeeds
		/// only when both steps succeed, and it takes a name only once the return walk begins.
		/// </summary>
		private class TaskBuildBlockGetResources : ATask
		{
			private APlayableEntity unit;
			private Coordinate c;
			private TaskGetItems t;

			public TaskBuildBlockGetResources(APlayableEntity unit, Coordinate c, TaskGetItems t)
			{
				this.unit = unit;
				this.c = c;
				this.t = t;
				this.name = null; //name is handled by terminal tasks
			}

			public override IEnumerable<ATask> task()
			{
				yield return t;

				if (!t.completedSuccessfully)
				{
					yield break;
				}

				name = "Returning to building location";

				TaskSmartWalk pathTask = new TaskSmartWalk(unit, delegate(Coordinate startCoord)
				{
					return new TaskGetPathClosestNeighbor(startCoord, this.c, unit.collider);
				});

				yield return pathTask;

				if (!pathTask.completedSuccessfully)
				{
					yield break;
				}

				completedSuccessfully = true;
			}

			public override void cleanup()
			{
				base.cleanup();
			}
		}
	}
}

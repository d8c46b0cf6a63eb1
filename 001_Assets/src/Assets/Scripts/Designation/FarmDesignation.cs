/*
 * Runs a farm zone's per-block cycle. Each coordinate has a state in farmState, index-aligned with
 * coordinates, that moves through hoe, sow, growing and harvest. getWork offers a WorkFarmBlock
 * for the best hoe, sow or harvest block that is not already being worked, and ProcessBlock
 * advances the block once that work is done. Update grows sown crops until they turn into the ripe
 * block. Load relies on base.Load calling AddCoordinate, which sizes farmState before the saved
 * states are read into it.
 */
using UnityEngine;
using System.IO;
using System.Collections.Generic;
using Timber_and_Stone;
using Timber_and_Stone.Blocks;
using Timber_and_Stone.BlockData;
using Timber_and_Stone.Tasks;
using Timber_and_Stone.Utility;

public class FarmDesignation : ADesignation {
	// farm states: 0 (or less) hoe, 1 sow, 2 growing, 3 harvest
	public List<int> farmState = new List<int>();
	public int crop;

	static readonly string[] cropNames = { "Carrot", "Corn", "Cotton", "Flax", "Potato", "Pumpkin", "Turnip", "Wheat" };
	/// <summary>
	/// Block index of each crop's growing block, by crop; Update uses the next index up as the ripe
	/// block.
	/// </summary>
	static readonly int[] cropBlocks = { 51, 53, 55, 49, 43, 47, 45, 41 };
	static readonly int[] cropResources = { 4, 4, 15, 14, 4, 4, 4, 13 };
	/// <summary>
	/// Growth added per second of scaled game time; with ripeness at 1.5, that is 1.5 / 0.0004 =
	/// 3750 seconds from sowing.
	/// </summary>
	const float growthPerSecond = 0.0004f;

	/// <summary>
	/// Latest task handed out per coordinate, so getWork can skip blocks a unit is still working on
	/// and RemoveFarm can interrupt them.
	/// </summary>
	private Dictionary<Coordinate, WorkFarmBlock> work = new Dictionary<Coordinate, WorkFarmBlock>();

	/// <summary>
	/// Paints every coordinate in the farm colour, but only when the design manager lists this
	/// zone's transform.
	/// </summary>
	void Start() {
		if (AManager<DesignManager>.getInstance().farmZones.Contains(transform)) {
			foreach (Coordinate coord in coordinates) {
				AManager<DesignationManager>.getInstance().Set(coord, DesignationManager.FarmColor);
			}
		}
	}

	void Update() {
		ChunkManager cm = AManager<ChunkManager>.getInstance();
		for (int j = 0; j < coordinates.Count; j++) {
			if (farmState[j] != 2) continue;
			BlockDataFarm data = cm.GetBlock(coordinates[j]).getMeta<BlockDataFarm>();
			// A growing block with no farm metadata falls back to needing sowing.
			if (data == null) {
				farmState[j] = 1;
				continue;
			}
			// Growth stage before this frame's increment, in steps of 0.3; the block is redrawn
			// only when the stage changes, e.g. growth going from 0.2999 to 0.3001 moves stage 0
			// to 1.
			int stage = (int)(data.growth / 0.3f);
			data.growth += growthPerSecond * Time.deltaTime;
			// At 1.5 the block becomes the ripe block, keeping the same metadata, and waits for
			// harvest.
			if (data.growth >= 1.5f) {
				cm.SetBlock(coordinates[j], BlockProperties.blocks[cropBlocks[crop] + 1], data);
				farmState[j] = 3;
			} else if (stage != (int)(data.growth / 0.3f)) {
				cm.UpdateBlock(coordinates[j]);
			}
		}
	}

	/// <summary>
	/// Each new coordinate starts in state 0 (hoe), keeping farmState the same length and order as
	/// coordinates.
	/// </summary>
	public override void AddCoordinate(Coordinate coord) {
		base.AddCoordinate(coord);
		farmState.Add(0);
	}

	public Resource GetSeedResource() {
		// Seed resource IDs run upward from 30 in crop order.
		return Resource.FromID(30 + crop);
	}

	public Resource GetCropResource() {
		return Resource.FromID(cropResources[crop]);
	}

	public string GetCropString() {
		return cropNames[crop];
	}

	/// <summary>
	/// Lowers metric to the best priority found and returns that task, or null when no block beats
	/// the metric passed in; lower values win. Each task that beats the current metric is recorded
	/// in work as it is found.
	/// </summary>
	public AWorkTask getWork(ALivingEntity entity, ref float metric) {
		AWorkTask result = null;
		for (int j = 0; j < coordinates.Count; j++) {
			WorkFarmBlock.FarmState state;
			// State 2 (growing) has no work, so the block is skipped.
			if (farmState[j] <= 0) state = WorkFarmBlock.FarmState.Hoe;
			else if (farmState[j] == 1) state = WorkFarmBlock.FarmState.Sow;
			else if (farmState[j] == 3) state = WorkFarmBlock.FarmState.Harvest;
			else continue;
			WorkFarmBlock task;
			// Skips a block whose recorded task is still on its unit's task stack.
			if (work.TryGetValue(coordinates[j], out task) && task.unit != null && task.unit.taskStackContains(task)) continue;
			// Created with no unit; here it is only asked for its priority for this entity.
			task = new WorkFarmBlock(null, coordinates[j], this, state);
			float priority = task.getPriority(entity);
			if (priority < metric) {
				metric = priority;
				result = task;
				work[coordinates[j]] = task;
			}
		}
		return result;
	}

	/// <summary>
	/// A sown block (state 1) gets the crop's growing block with growth 0 and moves to state 2. A
	/// hoe or harvest step leaves tilled farmland and state 1, ready to sow again. The coordinate
	/// must be in coordinates, since IndexOf returns -1 otherwise.
	/// </summary>
	public void ProcessBlock(Coordinate coord) {
		int j = coordinates.IndexOf(coord);
		ChunkManager cm = AManager<ChunkManager>.getInstance();
		if (farmState[j] == 1) {
			BlockDataFarm data = new BlockDataFarm();
			data.growth = 0;
			cm.SetBlock(coord, BlockProperties.blocks[cropBlocks[crop]], data);
			farmState[j] = 2;
		} else {
			cm.SetBlock(coord, BlockProperties.BlockFarm);
			farmState[j] = 1;
		}
		// Frees the block so getWork may offer it again.
		work.Remove(coord);
	}

	/// <summary>
	/// Clears each block's farm flag and designation colour only if the design manager still listed
	/// this zone. It then interrupts any unit still carrying a task from this farm before
	/// destroying the object.
	/// </summary>
	public void RemoveFarm() {
		if (AManager<DesignManager>.getInstance().farmZones.Remove(transform)) {
			foreach (Coordinate coord in coordinates) {
				AManager<ChunkManager>.getInstance().chunkArray[coord.chunk.x, coord.chunk.y, coord.chunk.z].blocks[coord.block.x, coord.block.y, coord.block.z].isFarm = false;
				AManager<DesignationManager>.getInstance().Unset(coord);
			}
		}
		foreach (WorkFarmBlock task in work.Values) {
			if (task.unit != null && task.unit.taskStackContains(task)) task.unit.interruptTask();
		}
		Destroy(gameObject);
	}

	/// <summary>
	/// After the base data, writes the crop, then one Int32 state per coordinate in coordinate
	/// order.
	/// </summary>
	public override void Save(Stream stream) {
		base.Save(stream);
		SaveHelper.WriteBytes(stream, SaveHelper.GetBytes(crop));
		foreach (int state in farmState) {
			SaveHelper.WriteBytes(stream, SaveHelper.GetBytes(state));
		}
	}

	public override void Load(Stream stream) {
		base.Load(stream);
		crop = SaveHelper.GetInt32(stream);
		// These slots were filled with zeros by AddCoordinate during base.Load and are overwritten
		// here in saved order.
		for (int j = 0; j < farmState.Count; j++) {
			farmState[j] = SaveHelper.GetInt32(stream);
		}
	}
}

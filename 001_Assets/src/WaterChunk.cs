using UnityEngine;
using System.Collections.Generic;

using Timber_and_Stone;
using Timber_and_Stone.Blocks;

public class WaterBlock {

	public Vector3 chunk;
	public Vector3 position;
	public float fillLevel;
	public bool onShore;
	public bool fish;
}

/// <summary>
/// This class stores all of the water in a single chunk. The chunkPosition is where on the (x,z) grid 
/// the water chunk is, but waterBlocks contains chunk vectors.
/// </summary>
public class WaterChunk : MonoBehaviour {

	public Vector2 chunkPosition;

	public List<WaterBlock> waterBlocks;

	//Mesh Data
	public List<Vector3> newVertices;
	public List<int> newTriangles;
	
	//Block size
	public float voxelSize;

	public float increment;

	public bool hasPartial;

	void Start () {

	}

	/// <summary>
	/// The Update calls IncrementWater if waterBlocks has a value less than 1.
	/// </summary>
	void Update () {
	
		if(hasPartial){
			increment += 1 * Time.deltaTime;
			// Update adds up deltaTime and calls IncrementWater about every 0.25 s while
			// hasPartial is set. Each call adds 0.05, so a block added at 0.5 is full after 10
			// calls, about 2.5 s.
			if(increment > 0.25f){
				IncrementWater();
				increment = 0; 
			}
		}

	}

	/// <summary>
	/// Looks through each of the waterBlocks, if the fill level is less than 1 it adds 0.05 (5%) water.
	/// </summary>
	public void IncrementWater(){
		// The flag is cleared first and set again only if some block was below 1 before this step.
		// The pass after the last block fills finds none, and that stops the ticking in Update.
		hasPartial = false;
		for(int i = 0; i < waterBlocks.Count; i++){
			if(waterBlocks[i].fillLevel < 1){
				hasPartial = true;
				waterBlocks[i].fillLevel += 0.05f;
				if(waterBlocks[i].fillLevel > 1)
					waterBlocks[i].fillLevel = 1;
			}
		}

	}

	/// <summary>
	/// Adds a blockposition to the waterBlocks list.
	/// </summary>
	/// <param name="block">Block Position.</param>
	/// <param name="full">If set to <c>true</c> full.</param>
	public void AddWaterBlock(Vector3 block, bool full){
		waterBlocks.Add(new WaterBlock());
		waterBlocks[waterBlocks.Count-1].position = block;
		waterBlocks[waterBlocks.Count-1].chunk = new Vector3(chunkPosition.x, block.y, chunkPosition.y);


		if(full){
			waterBlocks[waterBlocks.Count-1].fillLevel = 1;
		}
		else{
			waterBlocks[waterBlocks.Count-1].fillLevel = 0.5f;
			hasPartial = true;
		}

		// Only partial blocks trigger a shore reparse here. Full blocks are left unparsed until
		// ParseShoreLine or ParseAllShores is called.
		if(!full)
			ParseShoreLine();
	}

	/// <summary>
	/// Goes through all of the WaterBlocks and marks those touching land as shore, randomly placing fish there.
	/// </summary>
	public void ParseShoreLine(){

		for(int i = 0; i < waterBlocks.Count; i++){
			// A block with water directly above it (chunk y + 1) is never shore. The continue
			// skips the fish roll, so its fish flag keeps whatever value it had.
			if(ChunkManager.getInstance().GetBlock(Coordinate.FromChunkBlock(waterBlocks[i].chunk+Vector3.up, new Vector3(waterBlocks[i].position.x, 0, waterBlocks[i].position.z))).properties is BlockWater)
			{
				waterBlocks[i].onShore = false;
				continue;
			}
		
			waterBlocks[i].onShore = ChunkManager.getInstance().BlockTouchingLand(Coordinate.FromChunkBlock(waterBlocks[i].chunk, new Vector3(waterBlocks[i].position.x, 0, waterBlocks[i].position.z)));
			// Random.Range with ints excludes the upper bound, so a shore block gets fish with a 1
			// in 5 chance. Every reparse rolls the fish on all shore blocks again.
			if(waterBlocks[i].onShore && Random.Range(0, 5) == 1)
				waterBlocks[i].fish = true;
			else
				waterBlocks[i].fish = false;
		}
	}

	/// <summary>
	/// Removes a Water block, used to make the physics so that things will fall.
	/// </summary>
	/// <param name="block">Block.</param>
	public void RemoveWaterBlock(Vector3 block){
		for(int i = 0; i < waterBlocks.Count; i++){
			// Exact Vector3 equality is used, and only the first match is removed.
			if(waterBlocks[i].position == block){
				waterBlocks.RemoveAt(i);
				ParseShoreLine();
				return;
			}
		}
	}

	[System.Obsolete("CreateWaterMesh is a dead function.")]
	public void CreateWaterMesh(){

	
	}



	/// <summary>
	/// Finds the closest fish based on a units position.
	/// </summary>
	/// <returns>The closest fish.</returns>
	/// <param name="unit">Unit.</param>
	public WaterBlock FindClosestFish(Transform unit){
		if(waterBlocks.Count == 0)
			return null;
		
		int closest = -1;
		
		// Fish 1000 units or more away are never chosen. The method returns null when no nearer
		// fish has a walkable neighbour.
		float closestDist = 1000;
		
		for(int i = 0; i < waterBlocks.Count; i++){
			if(waterBlocks[i].fish){
				float dist = Vector3.Distance(unit.position, ChunkManager.getInstance().GetWorldPosition(waterBlocks[i].chunk, waterBlocks[i].position));
				if(dist < closestDist){
					if(ChunkManager.getInstance().WalkableNeighbor(waterBlocks[i].chunk, new Vector3(waterBlocks[i].position.x, 0, waterBlocks[i].position.z), false, false, false, false)){
						closest = i;
						closestDist = dist;
					}
				}
			}
		}
		if (closest > -1)
			return waterBlocks[closest];

		return null;
		
	}
}

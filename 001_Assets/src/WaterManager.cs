using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using Timber_and_Stone;
using Timber_and_Stone.Blocks;

using Timber_and_Stone.Tasks;

/// <summary>
/// This class handles all of the water in the world. It manages the chunks into big meshes and handles global changes.
/// </summary>
public class WaterManager : AManager<WaterManager> {
	
	public Transform waterChunkObj;
	
	public Transform[,] waterChunks;
	public List<Vector4> waterBlocks;
	public int chunkSizeX;
	public int chunkSizeZ;
	
	public int worldSizeX;
	public int worldSizeZ;
	
	public float voxelSize;

	public Transform waterFillUpObj;
	public Transform waterFillSideObj;
    public Transform waterFillDiagObj;

	Material waterMaterial;

	public float offset1;
	public float offset2;

	/// <summary>
	/// Determines where the water should be looking.
	/// </summary>
	Vector2 uvOffset = Vector2.zero;
	public Vector2 uvAnimationRate = new Vector2(1f, 0f);

	/// <summary>
	/// Sets the iPool for the FishWorkPool.
	/// </summary>
	void Start() {
		AFactionController source = WorldManager.getInstance().controllerObj.GetComponent<AFactionController>();
		source.getWorkPool().RegisterPool("vanilla.fish", fishWorkPool);
	}
	

	/// <summary>
	/// Uses the sin and the cos over time scaled by the given offsets and then sets it up to be rendered with 
	/// the waterMaterial.
	/// </summary>
	private void LateUpdate() {
		if(waterMaterial == null){
			// The material is looked up once, on the first LateUpdate. Changing it here changes
			// the shared material, so everything using materials[1] animates.
			waterMaterial = ChunkManager.getInstance().materials[1];
		}
		
		uvOffset += (uvAnimationRate * Time.deltaTime);
		
		// The offset stays within ±offset1 and ±offset2. With the default rate (1, 0) only x
		// advances, so y stays at cos(0) * offset2.
		waterMaterial.SetTextureOffset("_MainTex", new Vector2(Mathf.Sin(uvOffset.x) * offset1, Mathf.Cos(uvOffset.y) * offset2));
	}

	/// <summary>
	/// Creates all of the chunks in the waterChunks array, these are the chunks where the water will be.
	/// </summary>
	/// <param name="wx">Wx.</param>
	/// <param name="wz">Wz.</param>
	/// <param name="cx">Cx.</param>
	/// <param name="cz">Cz.</param>
	/// <param name="vs">Vs.</param>
	public void InitWater(int wx, int wz, int cx, int cz, float vs){
		worldSizeX = wx;
		worldSizeZ = wz;

		chunkSizeX = cx;
		chunkSizeZ = cz;

		voxelSize = vs;
		
		waterChunks = new Transform[worldSizeX, worldSizeZ];
		
		for(int x=0; x<worldSizeX; x++) {
			for(int z=0; z<worldSizeZ; z++) {
				
				//Calculate Chunk Position
				Vector3 chunkPosition = new Vector3(-((worldSizeX/2)*voxelSize*chunkSizeX) + (x*chunkSizeX*voxelSize), -4.85f, -((worldSizeZ/2)*voxelSize*chunkSizeZ) + (z*chunkSizeZ*voxelSize));
				//Create chunk and store in array
				waterChunks[x,z] = Instantiate(waterChunkObj, chunkPosition, Quaternion.identity) as Transform;
				
				//Send things to the chunk.
				waterChunks[x,z].GetComponent<WaterChunk>().chunkPosition = new Vector2(x, z);
				waterChunks[x,z].GetComponent<WaterChunk>().voxelSize = voxelSize;

				// Every WaterChunk method reads this list, so each chunk gets a fresh one here.
				waterChunks[x,z].GetComponent<WaterChunk>().waterBlocks = new List<WaterBlock>();

			}
		}
	}
	
	[System.Obsolete("CreateWaterMeshes only references a dead function.")]
	public void CreateWaterMeshes(){
	}

	/// <summary>
	/// Goes through every chunk and calls ParseShoreLine, which just goes through all of the water blocks and sees if 
	/// they are touching land.
	/// </summary>
	public void ParseAllShores(){
		for(int x=0; x<worldSizeX; x++) 
			for(int z=0; z<worldSizeZ; z++)
				waterChunks[x,z].GetComponent<WaterChunk>().ParseShoreLine();
	}

	/// <summary>
	/// Goes through and deletes the waterBlock mesh and then destroys the object.
	/// </summary>
	public void DeleteWater(){

		waterBlocks.Clear();
		for(int x=0; x<worldSizeX; x++) 
			for(int z=0; z<worldSizeZ; z++){

				// Reading MeshFilter.mesh gives a per-object instance, which is destroyed
				// explicitly because destroying the GameObject does not free it.
				Destroy(waterChunks[x,z].GetComponent<MeshFilter>().mesh);
				Destroy(waterChunks[x,z].gameObject);
				waterChunks[x,z] = null;
				
		}
	}
	//------------------------------
	//All of this deals with the physics and would be used only if the player were to destroy a water block.

	public void RemoveWaterBlock(Vector3 chunk, Vector3 block){
		// This moves a block one step past a chunk edge into the neighbour chunk. Only one chunk
		// width is corrected, so block x must lie in [-chunkSizeX, 2*chunkSizeX-1], and likewise
		// for z. The neighbour chunk must exist in waterChunks, or the index throws.
		if(block.x > chunkSizeX-1){
			block.x -= chunkSizeX;
			chunk.x += 1;
		}
		else if(block.x < 0){ 
			block.x += chunkSizeX;
			chunk.x -= 1;
		}	
		if(block.z > chunkSizeZ-1){
			block.z -= chunkSizeZ;
			chunk.z += 1;
		}
		else if(block.z < 0){
			block.z += chunkSizeZ;
			chunk.z -= 1;
		}
		
		waterChunks[(int)chunk.x, (int)chunk.z].GetComponent<WaterChunk>().RemoveWaterBlock(new Vector3(block.x, chunk.y, block.z));
		
	}
	
	public void ParseShore(Vector3 chunk, Vector3 block){
		waterChunks[(int)chunk.x, (int)chunk.z].GetComponent<WaterChunk>().ParseShoreLine();
	}

	//--------------------------

	/// <summary>
	/// Checks to see if the chunk is at the edge and need to be moved over, then adds the WaterBlock 
	/// to the waterChunks at the given location through AddWaterBlock.
	/// </summary>
	/// <param name="chunk">Chunk.</param>
	/// <param name="block">Block.</param>
	/// <param name="physics">If set to <c>true</c> physics.</param>
	/// <param name="fullBlock">If set to <c>true</c> full block.</param>
	public void AddWaterBlock(Vector3 chunk, Vector3 block, bool physics, bool fullBlock){

		//See if the chunk needs to be moved over.
		if(block.x > chunkSizeX-1){
			block.x -= chunkSizeX;
			chunk.x += 1;
		}
		else if(block.x < 0){ 
			block.x += chunkSizeX;
			chunk.x -= 1;
		}
		
		if(block.z > chunkSizeZ-1){
			block.z -= chunkSizeZ;
			chunk.z += 1;
		}
		else if(block.z < 0){
			block.z += chunkSizeZ;
			chunk.z -= 1;
		}
		
		// The entry stores (chunk x, chunk z, block x, block z) with no y. FishWorkPool only reads
		// Count, as an "any water" check. RemoveWaterBlock never removes entries.
		waterBlocks.Add(new Vector4(chunk.x, chunk.z, block.x, block.z));


		//Add the water block to waterChunks
		waterChunks[(int)chunk.x, (int)chunk.z].GetComponent<WaterChunk>().AddWaterBlock(new Vector3(block.x, chunk.y, block.z), fullBlock);

		if(physics)
			WaterPhysics(chunk, block);

	}
	
	/// <summary>
	/// Checks all of the directions to see if the neighbors of an existing waterBlock are empty, and if they are calls for the
	/// same chunk/block after a random time is done.
	/// </summary>
	/// <param name="chunk">Chunk.</param>
	/// <param name="block">Block.</param>
	public void WaterPhysics(Vector3 chunk, Vector3 block){
		if(ChunkManager.getInstance().CheckEmpty(chunk, block, Vector3.right, false, true))
			StartCoroutine(AddNewWater(chunk, new Vector3(block.x+1, block.y, block.z)));
		
		if(ChunkManager.getInstance().CheckEmpty(chunk, block, Vector3.left, false, true))
			StartCoroutine(AddNewWater(chunk, new Vector3(block.x-1, block.y, block.z)));
		
		if(ChunkManager.getInstance().CheckEmpty(chunk, block, Vector3.back, false, true))
			StartCoroutine(AddNewWater(chunk, new Vector3(block.x, block.y, block.z-1)));
		
		if(ChunkManager.getInstance().CheckEmpty(chunk, block, Vector3.forward, false, true))
			StartCoroutine(AddNewWater(chunk, new Vector3(block.x, block.y, block.z+1)));
		
		if(ChunkManager.getInstance().CheckEmpty(chunk, block, Vector3.down, false, true))
			StartCoroutine(AddNewWater(new Vector3(chunk.x, chunk.y-1, chunk.z), block));
	}
	
	/// <summary>
	/// Routine where it waits for a random amount of time.
	/// </summary>
	/// <returns>The new water.</returns>
	/// <param name="chunk">Chunk.</param>
	/// <param name="block">Block.</param>
	private IEnumerator AddNewWater(Vector3 chunk, Vector3 block){
		
		
		// The cell is marked flowing before the wait. After 0.25 s plus 0 to 4 frames, water is
		// added only if the cell is still flowing, so a cell changed in the meantime gets none.
		// The random delay staggers the spread.
		Coordinate coord = Coordinate.FromChunkBlock(chunk, block);
		ChunkManager.getInstance().GetBlock(coord).properties = BlockProperties.BlockWaterFlowing;
		
		
		yield return new WaitForSeconds(0.25f);
		int ticks = Random.Range(0, 5);
		while(ticks > 0){
			yield return new WaitForEndOfFrame();
			ticks -= 1;
		}
		
		if(ChunkManager.getInstance().GetBlock(coord).properties == BlockProperties.BlockWaterFlowing){
			ChunkManager.getInstance().GetBlock(coord).properties = BlockProperties.BlockWater;
			// Passing physics = true makes the spread recursive, and it runs until no neighbour is
			// empty.
			AddWaterBlock(chunk, block, true, false);
		}
		
	}



	
	private FishWorkPool fishWorkPool = new FishWorkPool();




	private class FishWorkPool : iPool {
		/// <summary>
		/// Finds a worktask, which is the chunk and block that we want to start at
		/// </summary>
		/// <returns>The work.</returns>
		/// <param name="entity">Entity.</param>
		/// <param name="metric">Metric.</param>
		public AWorkTask getWork(ALivingEntity entity, ref float metric) {
			Coordinate position = entity.coordinate;

			AWorkTask task = null;
			
			if(WaterManager.getInstance().waterBlocks.Count == 0)
				return null;
			
			// The loop bounds come from ChunkManager.worldSize, not worldSizeX/Z. They must not
			// exceed the size of waterChunks, or the index throws.
			int xSize = ChunkManager.getInstance().worldSize.x;
			int zSize = ChunkManager.getInstance().worldSize.z;

			Transform[,] chunks = WaterManager.getInstance().waterChunks;
			
			for(int x = 0; x < xSize; x++)
				for(int z = 0; z < zSize; z++){
					
					//CHECK THIS WATERCHUNK FOR A SHORELINE
					List<WaterBlock> c = chunks[x,z].GetComponent<WaterChunk>().waterBlocks;
					
					foreach(WaterBlock wb in c){
						if(wb.fish){
							float dist = Vector3.Distance(position.world, ChunkManager.getInstance().GetWorldPosition(wb.chunk, wb.position));
							// metric is in and out. A fish must beat the caller's current best
							// distance, and each accepted task lowers it. The result is the
							// nearest fish this entity can work, with metric holding its distance,
							// or null if none beats the incoming value.
							if(dist < metric){
								if(ChunkManager.getInstance().WalkableNeighbor(wb.chunk, new Vector3(wb.position.x, 0, wb.position.z), false, false, false, false)){
									// The task targets y 0 in the fish block's chunk layer, the
									// same cell that WalkableNeighbor checked.
									Vector3 blockBelow = wb.position;
									blockBelow.y = 0;
									AWorkTask someFish = new WorkFish(this, Coordinate.FromChunkBlock(wb.chunk, blockBelow));
									if(entity.canPerformWork(someFish)){
										task = someFish;
										metric = dist;
									}
								}
							}
						}
						
					}
				}
				
				
				
				return task;
			
		}
		/// <summary>
		/// Called when a fishing task completes.
		/// </summary>
		/// <param name="t">T.</param>
		public void onComplete(AWorkTask t){
			if(t.completedSuccessfully){
				WorkFish fish = t as WorkFish;
				if(fish != null){
				}
			}
		}
	}
}

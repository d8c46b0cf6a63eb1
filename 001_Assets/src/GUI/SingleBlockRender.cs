/*
 * Builds a preview of a small block grid on a given object. Each block type supplies render
 * triangles and optionally a model, and the triangles are merged into the object's mesh, scaled to
 * about one unit. SetBlock fills a 4×4×4 grid with one block and hands it to SetBlocks, which
 * copies the arrays, destroys the previous call's models and rebuilds the mesh. The nested Block
 * answers a renderer's position, neighbour and metadata queries from those copied arrays.
 */
using UnityEngine;
using System.Collections.Generic;
using Timber_and_Stone;
using Timber_and_Stone.Blocks;
using Timber_and_Stone.Utility;
using Timber_and_Stone.GUI;

namespace Timber_and_Stone.GUI {
	public class SingleBlockRender {
		class Block : Timber_and_Stone.API.IBlock {
			Blocks.BlockProperties blockProperties;
			SingleBlockRender parent;
			Vector3i vec;
			public Block (SingleBlockRender parent, Vector3i pos, Blocks.BlockProperties blockProperties) {
				this.parent = parent;
				this.vec = pos;
				this.blockProperties = blockProperties;
			}
			
			
			public Blocks.BlockProperties properties {
				get {
					return blockProperties;
				}
				set {
				}
			}
			
			public Coordinate coordinate {
				get {
					return Coordinate.FromBlock(vec);
				}
			}
			
			public bool inWorld {
				get {
					return true;
				}
			}
			
			public float HP {
				get {
					return vec == Vector3i.zero ? (parent.block.getDurability()) : 0;
				}
				set {
				}
			}
			
			
			public API.IBlock relative (int x, int y, int z) {
				return parent.getBlock(vec + new Vector3i(x, y, z));
			}
			
			public T getMeta<T> () where T : API.IBlockData {
				return parent.getBlockData<T>(vec);
			}
			
			public bool setMeta (API.IBlockData meta, bool overwrite) {
				return parent.setBlockData(meta, overwrite);
			}
			
			public void removeMeta<T> () where T : API.IBlockData {
			}
		}
		
		static Vector3i[] blockList;
		List<Transform> models = new List<Transform>();
		/// <summary>
		/// Largest valid index on each axis, one less than the array lengths, so bounds checks
		/// compare with &gt;.
		/// </summary>
		Vector3i arraySize;
		public Blocks.BlockProperties block {
			get;
			private set;
		}
		public GameObject rootObj {
			get;
			private set;
		}
		Blocks.BlockProperties[,,] blocks = new Blocks.BlockProperties[0, 0, 0];
		API.IBlockData[,,][] datas = new API.IBlockData[0, 0, 0][];
		static SingleBlockRender () {
			blockList = new Vector3i[64];
			int i = 0;
			for (int x = 0; x < 4; x++) {
				for (int y = 0; y < 4; y++) {
					for (int z = 0; z < 4; z++) {
						blockList[i++] = new Vector3i(x, y, z);
					}
				}
			}
		}
		
		public SingleBlockRender (GameObject rootObj) {
			this.rootObj = rootObj;
		}
		API.IBlock getBlock (Vector3i vec) {
			// Out-of-range positions and null cells read as air, so edge blocks see air beside
			// them; in a 4-wide grid an x of -1 or 4 gives air.
			if (vec.x < 0 || vec.x > arraySize.x)
				return new Block(this, vec, Blocks.BlockProperties.BlockAir);
			if (vec.z < 0 || vec.z > arraySize.z)
				return new Block(this, vec, Blocks.BlockProperties.BlockAir);
			if (vec.y < 0 || vec.y > arraySize.y)
				return new Block(this, vec, Blocks.BlockProperties.BlockAir);
			return new Block(this, vec, blocks[vec.x, vec.y, vec.z] ?? Blocks.BlockProperties.BlockAir);
		}
		
		/// <summary>
		/// Returns the first item in the cell's data array that is a T, or default when the
		/// position is outside the grid or nothing matches.
		/// </summary>
		T getBlockData<T> (Vector3i vec) where T : API.IBlockData {
			if (datas == null)
				return default(T);
			if (vec.x >= 0 && vec.x <= arraySize.x && vec.z >= 0 && vec.z <= arraySize.z && vec.y >= 0 && vec.y <= arraySize.y) {
				API.IBlockData[] blockDatas = datas[vec.x, vec.y, vec.z];
				if (blockDatas != null) {
					foreach (var data in blockDatas) {
						if (data is T)
							return (T)data;
					}
				}
			}
			return default(T);
		}
		
		bool setBlockData (API.IBlockData data, bool overwrite) {
			return false;
		}
		
		public void SetBlock (BlockProperties block, API.IBlockData[] data) {
			var blockList = new Blocks.BlockProperties[4, 4, 4];
			var dataList = new API.IBlockData[4, 4, 4][];
			for (int x = 0; x < 4; x++) {
				for (int z = 0; z < 4; z++) {
					for (int y = 0; y < 4; y++) {
						blockList[x, y, z] = block;
						// Every cell shares the same data array reference.
						dataList[x, y, z] = data;
					}
				}
			}
			SetBlocks(blockList, dataList);
		}
		public void SetBlocks (Blocks.BlockProperties[,,] blocks, API.IBlockData[,,][] datas) {
			rootObj.transform.localScale = Vector3.one;//We need to do this to get correct rendering, reset at end of function.
			
			for (int i = 0; i < models.Count; i++) {
				if (models[i] != null)
					UnityEngine.Object.Destroy(models[i].gameObject);
			}
			models.Clear();
			arraySize = new Vector3i(blocks.GetLength(0) - 1, blocks.GetLength(1) - 1, blocks.GetLength(2) - 1);
			this.blocks = (Blocks.BlockProperties[,,])blocks.TClone();
			// The data array is sized from blocks, and cells beyond the given data array's bounds
			// stay null.
			this.datas = new API.IBlockData[arraySize.x + 1, arraySize.y + 1, arraySize.z + 1][];
			if (datas != null) {
				foreach (var pos in Vector3i.zero.EnumerateTo(arraySize)) {
					if (pos.x < datas.GetLength(0) && pos.y < datas.GetLength(1) && pos.z < datas.GetLength(2))
						this.datas[pos.x, pos.y, pos.z] = datas[pos.x, pos.y, pos.z];
				}
			}
			
			// Without a mesh the arrays are still replaced, but no geometry or models are built.
			Mesh renderMesh = rootObj.GetComponent<MeshFilter>().mesh;
			if (renderMesh == null)
				return;
			
			// A 4×4×4 grid gives center (2,2,2) and scale 0.25, so its 4 cells span one unit; a
			// single cell has center 0.5, and the floor of 1 keeps scale at 0.5.
			var center = new Vector3(arraySize.x + 1, arraySize.y + 1, arraySize.z + 1) / 2;
			var scale = 0.5f / Mathf.Max(center.x, center.y, center.z, 1);
			var triangles = new List<BlockRenderCords.Triangle>();
			foreach (var pos in Vector3i.zero.EnumerateTo(arraySize)) {
				var block = this.blocks[pos.x, pos.y, pos.z] ?? Blocks.BlockProperties.BlockAir;
				Transform model = null;
				var cords = block.getBlockRenderCords(getBlock(pos), ref model);
				if (model != null) {
					models.Add(model);
					model.parent = rootObj.transform;
					
					// Models sit at the cell's middle in x and z and at its bottom in y, relative
					// to the grid center; their scale grows by scale×4, which is 1 for a 4-wide
					// grid.
					model.localPosition = ((Vector3)pos - new Vector3(center.x - .5f, center.y, center.z - .5f)) * scale;
					model.localScale *= scale * 4;
				}
				if (cords == null)
					continue;
				
				// Vertices are shifted by the cell's offset from center and then scaled, the same
				// mapping as the models but without the half-cell shift.
				var offset = (Vector3)pos - center;
				foreach (var triangle in cords.triangles) {
					var tmp = triangle;
					tmp.v0.position = (tmp.v0.position + offset) * scale;
					tmp.v1.position = (tmp.v1.position + offset) * scale;
					tmp.v2.position = (tmp.v2.position + offset) * scale;
					
					triangles.Add(tmp);
				}
			}
			
			BlockRenderCords.GenerateMesh(renderMesh, triangles);
			renderMesh.Optimize();
			renderMesh.RecalculateBounds();
			rootObj.transform.localScale = Vector3.one * 1f;
		}
	}
}

/*
 * Stores and edits the voxel world as a grid of ChunkData slabs, indexed [x, y, z], where each
 * slab is 32 by 32 cells and exactly one cell tall, so a chunk's y index is the cell's height. It
 * builds that grid from noise maps or from a save stream, and keeps each slab's mesh in step
 * through slabUpdateQueue, which LateUpdate drains a few chunks per frame. Per-cell metadata lives
 * apart from the grid, in blockData, keyed by absolute coordinate. Block-type IDs, the
 * fullAir/fullStone shortcuts and the closedNode flags are shared between world edits, ray picks,
 * walkability tests and the A*-style PathFinding. PathFinding clears those closedNode flags again
 * in a finally block when it returns.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Timber_and_Stone;
using Timber_and_Stone.Event;
using Timber_and_Stone.API;
using Timber_and_Stone.API.Event;
using Timber_and_Stone.Blocks;
using Timber_and_Stone.BlockData;
using Timber_and_Stone.Utility;

[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1812:AvoidUninstantiatedInternalClasses", Justification = "Unity")]
public partial class ChunkManager : AManager<ChunkManager> {
	/// <summary>
	/// Lightweight view of one cell, created fresh by GetBlock. Every read goes back to the live
	/// chunkArray and blockData, so a Block never holds cell contents of its own. Equality and the
	/// operators below compare only the coordinate.
	/// </summary>
	[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Size=1)]
	private struct Block: IBlock {
		/// <summary>
		/// inWorld is worked out once here, so a Block made before the world is resized or rebuilt
		/// keeps its old answer.
		/// </summary>
		public Block(Coordinate coordinate) : this() {
			this.coordinate = coordinate;
			this.inWorld = AManager<ChunkManager>.getInstance().isCoordInMap(this.coordinate);
		}

		public Coordinate coordinate { get; private set; }
		public bool inWorld { get; private set; }

		public override bool Equals(object obj) {
			return ((obj is IBlock) && (this.coordinate == (obj as IBlock).coordinate));
		}
		public override int GetHashCode() {
			return this.coordinate.GetHashCode();
		}

		/// <summary>
		/// A chunk's fullAir or fullStone flag takes priority over the stored cell types. A cell in
		/// a full-stone chunk therefore reads as stone even when its array entry says otherwise. A
		/// coordinate outside the map reads as air.
		/// </summary>
		public BlockProperties properties {
			get {
				if(!this.inWorld) return BlockProperties.BlockAir;
				ChunkManager cm = AManager<ChunkManager>.getInstance();
				ChunkData      cd =  cm.chunkArray[this.coordinate.chunk.x, this.coordinate.chunk.y, this.coordinate.chunk.z];
				if(cd.fullAir) return BlockProperties.BlockAir;
				if(cd.fullStone) return BlockProperties.BlockStone;
				int id = cd.blocks[this.coordinate.block.x, this.coordinate.block.y, this.coordinate.block.z].blockType;
				// Stored IDs can be negative or larger than the property table; either case gives
				// null rather than an exception, so callers of properties must be ready for null.
				if(id < 0 || id >= BlockProperties.blocks.Length) return null;
				return BlockProperties.blocks[id];
			}
			// Writes go through ChunkManager.SetBlock, which fires the block events and queues
			// mesh rebuilds. Assigning null is ignored, because SetBlock returns false for a null
			// block.
			set {
				if(!this.inWorld) throw new InvalidOperationException("Block is not in the world");
				AManager<ChunkManager>.getInstance().SetBlock(this.coordinate, value);
			}
		}
		/// <summary>
		/// The offset is applied to the absolute coordinate, so the neighbour may sit in another
		/// chunk or outside the map; in the second case it reads as air with inWorld false.
		/// </summary>
		public IBlock relative(int x, int y, int z) {
			return AManager<ChunkManager>.getInstance().GetBlock(this.coordinate + new Vector3i(x, y, z));
		}

		/// <summary>
		/// Returns the first entry that is a T, subclasses included. Off-map cells and cells with
		/// no entry give default(T), which is null for reference types.
		/// </summary>
		public T getMeta<T>() where T : IBlockData {
			if(!inWorld) return default(T);
			ChunkManager cm = AManager<ChunkManager>.getInstance();
			List<IBlockData> list;
			if(cm.blockData.TryGetValue(this.coordinate.absolute, out list)) {
				foreach(IBlockData i in list) {
					if(i is T) return (T) i;
				}
			}
			return default(T);
		}
		/// <summary>
		/// Walks backwards so RemoveAt does not shift entries that have not been checked yet. Every
		/// entry assignable to T is removed, not just the first one.
		/// </summary>
		public void removeMeta<T>() where T : IBlockData {
			if(!inWorld) return;
			ChunkManager cm = AManager<ChunkManager>.getInstance();
			List<IBlockData> list;
			if(cm.blockData.TryGetValue(this.coordinate.absolute, out list)) {
				for(int i=list.Count-1; i>=0; i--) {
					if(list[i] is T) list.RemoveAt(i);
				}
				// An emptied list is removed from the dictionary. Other code can then treat "no
				// key" and "no metadata" as the same thing.
				if(list.Count < 1) cm.blockData.Remove(this.coordinate.absolute);
			}
		}
		/// <summary>
		/// The duplicate test uses the exact runtime type, unlike getMeta's "is" test. A subclass
		/// instance is therefore added next to a base-class entry instead of replacing it. Returns
		/// false only when that exact type is already there and overwrite is false.
		/// </summary>
		public bool setMeta(IBlockData o, bool overwrite) {
			if(!this.inWorld) throw new InvalidOperationException("Block is not in the world");
			ChunkManager cm = AManager<ChunkManager>.getInstance();
			List<IBlockData> list;
			Type type = o.GetType();
			if(!cm.blockData.TryGetValue(this.coordinate.absolute, out list)) {
				list = new List<IBlockData>();
				cm.blockData[this.coordinate.absolute] = list;
			}
			for(int i=0; i<list.Count; i++) {
				// The comparison is exact-type, so at most one entry per concrete type is kept by
				// this method.
				if(list[i].GetType() == type) {
					if(overwrite) {
						list[i] = o;
						return true;
					} else {
						return false;
					}
				}
			}
			list.Add(o);
			return true;
		}

		/// <summary>
		/// Health comes from a BlockDataHealth entry when there is one, and otherwise from the
		/// block type's full durability. The setter always stores a new BlockDataHealth,
		/// overwriting the old one, and does not touch the chunk's blockHP field.
		/// </summary>
		public float HP {
			get {
				BlockDataHealth bdh = this.getMeta<BlockDataHealth>();
				if(bdh != null) return bdh.HitPoints;
				return this.properties.getDurability();
			}
			set {
				this.setMeta(new BlockDataHealth(value), true);
			}
		}

		/// <summary>
		/// Both argument orders are declared so a Block compares with any IBlock on either side by
		/// coordinate alone.
		/// </summary>
		public static bool operator ==(Block lhs, IBlock rhs) { return lhs.coordinate == rhs.coordinate; }
		public static bool operator ==(IBlock  lhs, Block  rhs) { return lhs.coordinate == rhs.coordinate; }
		public static bool operator !=(Block lhs, IBlock rhs) { return lhs.coordinate != rhs.coordinate; }
		public static bool operator !=(IBlock  lhs, Block  rhs) { return lhs.coordinate != rhs.coordinate; }
	}

	/// <summary>
	/// Save section for the cell types. It writes a column summary per chunk column (top chunk and
	/// thickness) and then only the cells between the top and the solid-stone base. Load rebuilds
	/// the air above and the stone below from that summary.
	/// </summary>
	private class ChunkDataSave: ISaveSection {
		private ChunkManager cm;
		public ChunkDataSave(ChunkManager chunkManager) { this.cm = chunkManager; }

		/// <summary>
		/// Copies of the manager's voxel and chunk sizes, used by Load and InitChunk where the
		/// manager's readonly fields are not read. They must stay equal to those fields.
		/// </summary>
		static float voxelSize = 0.2f;
		static uint  chunkSize = 32u;

		public float priority { get { return -70f; } }

		/// <summary>
		/// Reads the variable-length number written by WriteUInt. Values under 128 take one byte.
		/// Otherwise the low four bits of the first byte are the high bits of the value and bits
		/// 4–6 give the count of bytes that follow, less one. Example: bytes 129, 44 → i = 129
		/// &amp; 15 = 1, one more byte, i = (1 &lt;&lt; 8) | 44 = 300.
		/// </summary>
		private uint ReadUInt(Stream stream) {
			byte a = (byte) stream.ReadByte();
			if(a < 128) {
				return a;
			} else {
				uint i = a & 15u;
				byte[] b = new byte[((a >> 4) & 7) + 2];
				// ((a >> 4) & 7) + 1: a first byte of 128 gives 1 extra byte, 144 gives 2, 160
				// gives 3 and 176 gives 4. This matches the four multi-byte forms in WriteUInt.
				int j = ((a >> 4) & 7) + 1;
				while(j > 0) {
					i = (i << 8) | (byte) stream.ReadByte();
					j--;
				}
				return i;
			}
		}
		/// <summary>
		/// Picks the shortest of five forms by value range: 1 byte below 128, then 2, 3, 4 or 5
		/// bytes. Example: 300 is under 4096, so it is written as 128 | (300 &gt;&gt; 8) = 129,
		/// then 300 &amp; 255 = 44.
		/// </summary>
		private void WriteUInt(Stream stream, uint i) {
			if(i < 128u) {
				stream.WriteByte((byte) i);
			} else if(             i < 4096u  ) {
				stream.WriteByte((byte) (128 |    (i >> 8)));
				stream.WriteByte((byte) (i &   255));
			} else if(             i < 1048576u  ) {
				stream.WriteByte((byte) (144 |    (i >> 16)));
				stream.WriteByte((byte)  ( (i >> 8) & 255));
				stream.WriteByte((byte)  ( i        & 255));
			} else if(             i < 268435456u  ) {
				stream.WriteByte((byte) (160 |    (i >> 24)));
				stream.WriteByte((byte)  ((i >> 16) & 255));
				stream.WriteByte((byte)  ((i >> 8 ) & 255));
				stream.WriteByte((byte)  (i & 255));
			} else {
				// The five-byte form carries no value bits in its first byte; all 32 bits follow
				// in the next four bytes, most significant first.
				stream.WriteByte((byte) 176);
				stream.WriteByte((byte)  (i >> 24));
				stream.WriteByte((byte) ((i >> 16 ) & 255));
				stream.WriteByte((byte) ((i >> 8  ) & 255));
				stream.WriteByte((byte)  (i         & 255));
			}
		}

		/// <summary>
		/// The layout is the world width byte, then a (top, thickness) pair per column in cx-major
		/// order, then the cells of each column from its top chunk downwards, then a three-byte
		/// trailer. Load must read in exactly this order.
		/// </summary>
		public void Save(Stream stream, out ushort version) {
			version = (ushort) 1;
			// Only the x size is stored, as one byte. Load rebuilds z equal to it and height as
			// 48, so a round trip keeps only square worlds of width 0–255 that are 48 layers tall.
			byte worldSize = (byte) cm.worldSize.x;
			stream.WriteByte(worldSize);
			short[,] top    = new short[worldSize, worldSize];
			ushort[,] thick = new ushort[worldSize, worldSize];
			for(int cx=0; cx<worldSize; cx++) {
				for(int cz=0; cz<worldSize; cz++) {
					// Scans down from the top layer to the first chunk that is not fullAir. A
					// column that is all air ends with topChunk = -1.
					int topChunk = cm.worldSize.y-1;
					for(; topChunk>=0; topChunk--) {
						if(!cm.chunkArray[cx,topChunk,cz].fullAir) break;
					}
					// Scans up from layer 0 to the first chunk that is not fullStone; the
					// full-stone chunks below it are not written.
					int bottomChunk = 0;
					for(; bottomChunk<cm.worldSize.y; bottomChunk++) {
						if(!cm.chunkArray[cx,bottomChunk,cz].fullStone) break;
					}
					top[cx, cz] = (short) topChunk;
					// Thickness counts the layers from bottomChunk to topChunk inclusive. Example:
					// stone in layers 0–9 and air from 21 up gives top 20, bottom 10 and thickness
					// 11.
					thick[cx, cz] = (ushort) ((topChunk-bottomChunk)+1);
					WriteUInt(stream, (uint) topChunk);
					WriteUInt(stream, (uint) ((topChunk-bottomChunk)+1));
				}
			}
			uint totalChunks = 0u;
			Stream larger = stream;
			// Second pass: for each column, writes 32×32 cell IDs per chunk, from the top layer
			// down through thickness layers. Chunks in that range are written cell by cell
			// whatever their fullAir/fullStone flags.
			for(int cx=0; cx<worldSize; cx++) {
				for(int cz=0; cz<worldSize; cz++) {
					int t = top[cx, cz];
					// b is the first layer that is not written. Example: top 20, thickness 11 → b
					// = 9, so layers 20 down to 10 are written.
					int b = t - thick[cx, cz];
					for(int cy=t; cy>b; cy--) {
						for(int bx=0; bx < cm.chunkSize.x; bx++) {
							for(int bz=0; bz < cm.chunkSize.z; bz++) {
								// Only layer 0 of a chunk exists, since chunks are one cell tall.
								// The ID is cast to ushort, so a negative stored ID is written as
								// a large unsigned value.
								ushort blockID = (ushort) cm.chunkArray[cx, cy, cz].blocks[bx,0,bz].blockType;
								WriteUInt(larger, blockID);
							}
						}
						totalChunks++;
					}
				}
			}
			// Three 0x0A bytes end the section; Load does not read them.
			stream.WriteByte(0x0A);
			stream.WriteByte(0x0A);
			stream.WriteByte(0x0A);
		}

		/// <summary>
		/// Rebuilds chunkArray from a Save stream and replaces the manager's world size, water
		/// state and array. The version argument is not checked here.
		/// </summary>
		public void Load(Stream stream, ushort version) {
			GUIManager gm = AManager<GUIManager>.getInstance();
			// A missing section leaves the current world untouched.
			if(stream == null) {
				return;
			}
			int worldSize = (int) stream.ReadByte();
			short[,] top    = new short[worldSize, worldSize];
			ushort[,] thick = new ushort[worldSize, worldSize];
			// Height is fixed at 48 layers, matching the 48-layer array built below; a saved top
			// value above 47 would not fit.
			cm.worldSize = new Vector3i(worldSize, 48, worldSize);
			// Water must be initialised before the loop below calls AddWaterBlock for saved water
			// cells.
			AManager<WaterManager>.getInstance().InitWater(cm.worldSize.x, cm.worldSize.z, cm.chunkSize.x, cm.chunkSize.z, voxelSize);
			for(int cx=0; cx<worldSize; cx++) {
				for(int cz=0; cz<worldSize; cz++) {
					top[cx, cz]    = (short)  ReadUInt(stream);
					thick[cx, cz] = (ushort) ReadUInt(stream);
				}
			}
			// The size label is set from the width alone; any width other than 8, 12 or 16 is
			// labelled "Other".
			switch((int) worldSize) {
				case 8: {
					AManager<WorldManager>.getInstance().mapSize = "Small";
				} break;
				case 12: {
					AManager<WorldManager>.getInstance().mapSize = "Medium";
				} break;
				case 16: {
					AManager<WorldManager>.getInstance().mapSize = "Large";
				} break;
				default: {
					AManager<WorldManager>.getInstance().mapSize = "Other";
				} break;
			}
			// Every layer of every column is filled by the three loops below: air above t, read
			// data from t down to b+1, and stone from b down to 0.
			ChunkData[,,] array = new ChunkData[worldSize, 48, worldSize];
			Stream larger = stream;
			for(int cx=0; cx<worldSize; cx++) {
				for(int cz=0; cz<worldSize; cz++) {
					int t = top[cx, cz];
					int b = t - thick[cx, cz];
					// Layers above the column's top are created as empty chunks flagged fullAir,
					// with no cell data read.
					for(int cy=47; cy>t; cy--) {
						ChunkData cd = InitChunk(cx,cy,cz,worldSize,48);
						array[cx, cy, cz] = cd;
						cd.fullAir = true;
					}
					// The layers between the top and b are read cell by cell, in the same cx, cz,
					// cy, bx, bz order that Save wrote them.
					for(int cy=t; cy>b; cy--) {
						ChunkData cd = InitChunk(cx,cy,cz,worldSize,48);
						array[cx, cy, cz] = cd;
						for(int bx=0; bx < cm.chunkSize.x; bx++) {
							for(int bz=0; bz < cm.chunkSize.z; bz++) {
								ushort block = (ushort) ReadUInt(larger);
								// IDs above 92 are replaced with 0, and flowing water is also
								// stored as 0. Every other ID is kept; water and wild grass are
								// also registered with their managers.
								if(block > 92) {
									block = 0;
								} else if(block == BlockProperties.BlockWater.getID()) {
									// Each saved water cell is handed to WaterManager, which was
									// initialised above for this world size.
									AManager<WaterManager>.getInstance().AddWaterBlock(new UnityEngine.Vector3(cx,cy,cz), new UnityEngine.Vector3(bx,0,bz), false, true);
								} else if(block == BlockProperties.BlockWildGrass.getID()) {
									AManager<TerrainObjectManager>.getInstance().AddWildGrass(Coordinate.FromChunkBlock(new UnityEngine.Vector3(cx,cy,cz), new UnityEngine.Vector3(bx,0,bz)));
								} else if(block == BlockProperties.BlockWaterFlowing.getID()) {
									block = 0;
								}
								cd.blocks[bx,0,bz].blockType = block;
								// Cell health is reset to the type's full durability, so damage
								// done before saving is not restored.
								cd.blocks[bx,0,bz].blockHP = BlockProperties.blocks[block].getDurability();
							}
						}
					}
					// Layers from b down to 0 are rebuilt as fullStone chunks whose cells all hold
					// stone, so breaking one later shows real stone.
					for(int cy=b; cy>=0; cy--) {
						ChunkData cd = InitChunk(cx,cy,cz,worldSize,48);
						array[cx, cy, cz] = cd;
						cd.fullStone = true;
						for(int bx=0; bx < chunkSize; bx++) {
							for(int bz=0; bz < chunkSize; bz++) {
								cd.blocks[bx,0,bz].blockType = BlockProperties.BlockStone.getID();
								cd.blocks[bx,0,bz].blockHP = BlockProperties.BlockStone.getDurability();
							}
						}
					}
				}
			}
			// The new array replaces the old one only after every chunk has been built. Block
			// reads during the load therefore still see the previous world.
			cm.chunkArray = array;

			// Final pass: any layer left unfilled is reported to the GUI with a running count.
			// Mixed chunks are queued for meshing, and full-stone chunks get the shared stone mesh
			// with their renderer turned off. Full-air chunks need no mesh.
			int CD = 0;
			for(int cy=0; cy<48; cy++) {
				for(int cx=0; cx<worldSize; cx++) {
					for(int cz=0; cz<worldSize; cz++) {
						if(array[cx,cy,cz] == null) {
							gm.AddTextLine("Err: " + (CD += 1) + " " + cx + " " + cy + " " + cz);
						} else if( !(array[cx,cy,cz].fullAir || array[cx,cy,cz].fullStone)) {
							cm.slabUpdateQueue.Enqueue(new Vector3i(cx, cy, cz));
						} else if(array[cx,cy,cz].fullStone) {
							// Full-stone chunks share one mesh, the flat cap from
							// MakeFullStoneSlab. The renderer stays off until a z-level view or
							// BreakFullStone turns it on.
							array[cx,cy,cz].chunkObj.GetComponent<UnityEngine.MeshFilter>().sharedMesh  = cm.fullStoneMesh;
							array[cx,cy,cz].chunkObj.renderer.enabled = false;
						}
					}
				}
			}
			// Shores are parsed once, after all water cells have been registered.
			AManager<WaterManager>.getInstance().ParseAllShores();
		}

		/// <summary>
		/// Creates a chunk's game object from the template and places it so the world is centred on
		/// the origin. Example: width 12 and voxel 0.2 → chunk x 0 sits at 0.2·32·(0−6) = −38.4.
		/// chunksWide/2 is integer division, so odd widths are rounded down.
		/// </summary>
		private ChunkData InitChunk(int cx, int cy, int cz, int chunksWide, int chunksTall) {
			ChunkData cd = new ChunkData();
			cd.chunkObj = UnityEngine.Object.Instantiate(cm.chunkObject, UnityEngine.Vector3.zero, UnityEngine.Quaternion.identity) as UnityEngine.Transform;
			cd.chunkObj.GetComponent<UnityEngine.MeshRenderer>().sharedMaterials = cm.materials;
			cd.chunkObj.GetComponent<UnityEngine.Transform>().position = new UnityEngine.Vector3(voxelSize*chunkSize*(cx-chunksWide/2),
			                                                                                     voxelSize*(cy-chunksTall/2),
			                                                                                     voxelSize*chunkSize*(cz-chunksWide/2));
			return cd;
		}
	}

	/// <summary>
	/// Save section for the per-cell metadata in blockData. Objects are grouped by instance, so one
	/// object shared by many cells is written once with a list of positions. Load restores that
	/// sharing.
	/// </summary>
	private class ChunkMetaSave: ISaveSection {
		private ChunkManager cm;
		public ChunkMetaSave(ChunkManager chunkManager) { this.cm = chunkManager; }

		public float priority { get { return -70f; } }

		/// <summary>
		/// The format is the palette size, the entry count, the palette of type names, then entries
		/// of (type index, save version, data length, data, position count, positions).
		/// </summary>
		public void Load(Stream stream, ushort version) {
			// The map is cleared before the null and version checks. A missing or unknown-version
			// section therefore leaves no metadata behind.
			this.cm.blockData.Clear();
			if(stream == null) {
				return;
			}
			// Only version 1 is understood; any other version loads nothing.
			if(version != 1) return;
			// Both counts are read before the palette strings, matching the order Save writes
			// them.
			Type[] typePalette = new Type[SaveHelper.GetUInt32(stream)];
			uint chunk_count = SaveHelper.GetUInt32(stream);
			for(int i=0; i<typePalette.Length; i++) {
				try {
					// A name that does not resolve, fails to load, or names an abstract type, an
					// interface, or a type lacking IBlockData or IBlockDataSave leaves its slot
					// null. Entries of that type are then skipped rather than failing the load.
					Type paletteType = System.Type.GetType(SaveHelper.GetString(stream));
					if(paletteType != null && !paletteType.IsAbstract && !paletteType.IsInterface
					   && typeof(IBlockData).IsAssignableFrom(paletteType)
					   && typeof(IBlockDataSave).IsAssignableFrom(paletteType)) {
						typePalette[i] = paletteType;
					}
				} catch(Exception) {
				}
			}
			// Each entry's header and data bytes are read in full before its type is checked, so
			// the stream stays aligned even when the entry is skipped.
			for(int i=0; i<chunk_count; i++) {
				uint id = SaveHelper.GetUInt32(stream);
				ushort saveVersion = SaveHelper.GetUInt16(stream);
				byte[] data = new byte[SaveHelper.GetUInt16(stream)];
				{
					//Stream.Read is allowed to return fewer bytes than length
					//We need all the bytes; see https://msdn.microsoft.com/en-us/library/system.io.stream.read.aspx
					int totalBytesRead = 0;
					while(totalBytesRead < data.Length) {
						int bytesRead = stream.Read(data, totalBytesRead, data.Length - totalBytesRead);
						if(bytesRead == 0) throw new EndOfStreamException();
						totalBytesRead += bytesRead;
					}
				}
				// The positions of an unusable type still have to be consumed, three Int16 values
				// each, so that the next entry starts at the right byte.
				if(typePalette[id] == null) {
					//Unknown type, skip this chunk of positions
					for(int j=SaveHelper.GetUInt16(stream); j > 0; j--) {
						SaveHelper.GetInt16(stream);
						SaveHelper.GetInt16(stream);
						SaveHelper.GetInt16(stream);
					}
				} else {
					//Create this chunk of block data, register it to each position
					IBlockData o = Activator.CreateInstance(typePalette[id], new object[] {data, saveVersion}) as IBlockData;
					//Read block positions from stream
					for(int j=SaveHelper.GetUInt16(stream); j > 0; j--) {
						// Positions are stored in x, z, y order, matching Save.
						Vector3i position = new Vector3i();
						position.x = SaveHelper.GetInt16(stream);
						position.z = SaveHelper.GetInt16(stream);
						position.y = SaveHelper.GetInt16(stream);
						List<IBlockData> value;
						if(!this.cm.blockData.TryGetValue(position, out value)) {
							value = new List<IBlockData>();
							this.cm.blockData[position] = value;
						}
						value.Add(o);
					}
				}
			}
		}

		/// <summary>
		/// Groups every IBlockDataSave object with the cells that hold it and gives each concrete
		/// type a palette index. Entries are first written to a memory stream, because the header
		/// needs the final palette size and entry count.
		/// </summary>
		public void Save(Stream stream, out ushort version) {
			version = 1;
			uint typePaletteCount = 0;
			uint chunk_count = 0;
			MemoryStream blockDataStream = new MemoryStream();
			Dictionary<string, uint> typePalette = new Dictionary<string, uint>();
			// A reference comparer makes two distinct but equal-looking objects separate entries,
			// while one object placed at many cells becomes a single entry.
			Dictionary<IBlockDataSave, List<Vector3i>> chunk_positions = new Dictionary<IBlockDataSave, List<Vector3i>>(new ChunkManager.ChunkMetaSave.ReferenceComparer());
			foreach(KeyValuePair<Vector3i, List<IBlockData>> kvp2 in this.cm.blockData) {
				if(kvp2.Value == null) continue;
				foreach(IBlockData o in kvp2.Value) {
					IBlockDataSave bdc = o as IBlockDataSave;
					// Metadata that does not implement IBlockDataSave is not saved.
					if(bdc == null) continue;
					List<Vector3i> value;
					if(!chunk_positions.TryGetValue(bdc, out value)) {
						value = new List<Vector3i>();
						chunk_positions.Add(bdc, value);
					}
					value.Add(kvp2.Key);
				}
			}
			// Palette indices are handed out in first-seen order, counting from 0.
			foreach(KeyValuePair<IBlockDataSave, List<Vector3i>> kvp in chunk_positions) {
				chunk_count++;
				uint typeID;
				string type = kvp.Key.GetType().FullName;
				if(!typePalette.TryGetValue(type, out typeID)) {
					typeID = typePaletteCount++;
					typePalette.Add(type, typeID);
				}
				byte[] data;
				ushort saveVersion;
				// Each object serialises itself and returns its own version, which Load passes
				// back to its constructor.
				kvp.Key.Save(out data, out saveVersion);
				SaveHelper.WriteBytes(blockDataStream, SaveHelper.GetBytes(typeID));
				SaveHelper.WriteBytes(blockDataStream, SaveHelper.GetBytes(saveVersion));
				// The data length and the position count are written as UInt16, so each object's
				// data must stay under 65536 bytes and under 65536 positions for Load to read back
				// the same sizes.
				SaveHelper.WriteBytes(blockDataStream, SaveHelper.GetBytes((ushort) data.Length));
				SaveHelper.WriteBytes(blockDataStream, data);
				SaveHelper.WriteBytes(blockDataStream, SaveHelper.GetBytes((ushort) kvp.Value.Count));
				foreach(Vector3i vec3 in kvp.Value) {
					// Positions are written in x, z, y order as Int16, from the absolute
					// coordinate keys.
					SaveHelper.WriteBytes(blockDataStream, SaveHelper.GetBytes((short) vec3.x));
					SaveHelper.WriteBytes(blockDataStream, SaveHelper.GetBytes((short) vec3.z));
					SaveHelper.WriteBytes(blockDataStream, SaveHelper.GetBytes((short) vec3.y));
				}
			}
			// The header is the palette size, then the entry count; Load reads them in this order.
			SaveHelper.WriteBytes(stream, SaveHelper.GetBytes((uint) typePalette.Count));
			SaveHelper.WriteBytes(stream, SaveHelper.GetBytes(chunk_count));
			// Load indexes the palette by the position of each name. The key order here must
			// therefore match the indices assigned above.
			foreach(string i in typePalette.Keys) {
				SaveHelper.WriteBytes(stream, SaveHelper.GetBytes(i));
			}
			// Rewinds the buffered entries before copying them after the palette.
			blockDataStream.Seek(0L, SeekOrigin.Begin);
			SaveHelper.CopyStream(blockDataStream, stream);
		}

		/// <summary>
		/// Equality is by reference only, and the hash is the object's own hash code. The
		/// dictionary above therefore keys on identity as long as that hash does not change while
		/// saving.
		/// </summary>
		private class ReferenceComparer: IEqualityComparer<IBlockDataSave> {
			public bool Equals(IBlockDataSave x, IBlockDataSave y) {
				return ReferenceEquals(x, y);
			}
			public int GetHashCode(IBlockDataSave obj) {
				return obj.GetHashCode();
			}
		}
	}

	private ChunkManager.ChunkDataSave chunkDataSave;
	private ChunkManager.ChunkMetaSave chunkMetaSave;

    public System.Collections.Generic.List<UnityEngine.Transform> blockObjects;
    /// <summary>
    /// Shared mesh for every full-stone chunk, filled once by MakeFullStoneSlab in Start.
    /// </summary>
    public UnityEngine.Mesh fullStoneMesh;
    public UnityEngine.Transform chunkObject;
	/// <summary>
	/// Per-cell metadata keyed by absolute coordinate. A list may hold several objects, at most one
	/// per exact type when written through setMeta, and one object may be shared by many keys after
	/// a load. Empty lists are removed.
	/// </summary>
	private Dictionary<Vector3i, List<IBlockData>> blockData = new Dictionary<Vector3i, List<IBlockData>>();
    /// <summary>
    /// Indexed [chunk x, layer, chunk z]. Since a chunk is one cell tall, the middle index is the
    /// cell height. It is null after DeleteChunkData until a generate or load call.
    /// </summary>
    public ChunkData [,,] chunkArray;
	/// <summary>
	/// Size in chunks; y is the number of one-cell layers. It is set by CreateChunkData or by the
	/// save loader.
	/// </summary>
	public Vector3i worldSize;
    public UnityEngine.Texture2D heightmap;
    public UnityEngine.Texture2D sandMap;
    public UnityEngine.Texture2D treeMap;
    public UnityEngine.Texture2D dirtMap;
    public UnityEngine.Texture2D wheatMap;
    public UnityEngine.Texture2D stoneMap;
    public UnityEngine.Texture2D riverMap;
	/// <summary>
	/// Cells per chunk along x and z. Several methods use 32, &gt;&gt; 5 and &amp; 31 directly, so
	/// these values must stay at 32.
	/// </summary>
	public readonly Vector2i chunkSize = new Vector2i(32, 32);
	/// <summary>
	/// World units per cell. GetDistance, the save section and the path debug drawing use 0.2
	/// directly, so they depend on this value.
	/// </summary>
	public readonly float voxelSize = 0.2f;
    /// <summary>
    /// Count of visible layers: layers below this index are shown. ZLevelDown and ZLevelUp move it
    /// between 0 and worldSize.y.
    /// </summary>
    public int shownZLevel;

	/// <summary>
	/// Chunks waiting for a mesh rebuild, filled by UpdateBlock, RebuildAllChunks and the loader,
	/// and drained by LateUpdate.
	/// </summary>
	private UniqueQueue<Vector3i> slabUpdateQueue = new UniqueQueue<Vector3i>();

    /// <summary>
    /// Three materials, one per submesh: terrain, water and cutout. Every chunk renderer shares
    /// this array, so Start must run before any chunk is created.
    /// </summary>
    public UnityEngine.Material[] materials {get; private set;}

    // Use this for initialization
    void Start() {
        // The full-stone mesh gets three submeshes, matching the three materials every chunk
        // renderer uses.
        this.fullStoneMesh.subMeshCount = 3;
		this.materials = new UnityEngine.Material[3];
		this.materials[0] = new UnityEngine.Material(AManager<AssetManager>.getInstance().terrainShader);
		this.materials[1] = new UnityEngine.Material(this.chunkObject.GetComponent<UnityEngine.MeshRenderer>().sharedMaterials[1]);
		this.materials[0].SetTexture("_MainTex", AManager<TextureManager>.getInstance().mainTexture);
		this.materials[0].SetTextureScale("_MainTex", new UnityEngine.Vector2(1, 1));
		this.materials[0].SetTextureOffset("_MainTex", new UnityEngine.Vector2(0, 0));
		this.materials[0].SetTexture("_ShdeTex", AManager<TextureManager>.getInstance().mainTexture);
		this.materials[0].SetTextureScale("_ShdeTex", new UnityEngine.Vector2(1, 1));
		this.materials[0].SetTextureOffset("_ShdeTex", new UnityEngine.Vector2(0, 0));
		// The water texture is read from the tile folder. If the file cannot be read, the failure
		// is shown in the GUI and the empty texture created here is used instead.
		UnityEngine.Texture2D waterTexture = new UnityEngine.Texture2D(0,0);
		try {
			waterTexture.LoadImage(System.IO.File.ReadAllBytes(TextureManager.path + "/vanilla/water/water.png"));
		} catch(Exception) {
			AManager<GUIManager>.getInstance().AddTextLine("Could not load water at tiles/vanilla/water/water.png");
		}
		waterTexture.filterMode = UnityEngine.FilterMode.Point;
		this.materials[1].SetTexture("_MainTex", waterTexture);
		// The scale 16/width by 16/height makes one tiling step cover a 16×16 region of the
		// texture.
		this.materials[1].SetTextureScale("_MainTex", new UnityEngine.Vector2(16f/waterTexture.width, 16f/waterTexture.height));
		this.materials[1].SetTextureOffset("_MainTex", new UnityEngine.Vector2(0, 0));
		this.materials[2] = new UnityEngine.Material(AManager<AssetManager>.getInstance().cutoutShader);
		this.materials[2].SetTexture("_MainTex", AManager<TextureManager>.getInstance().mainTexture);
		this.materials[2].SetTextureScale("_MainTex", new UnityEngine.Vector2(1, 1));
		this.materials[2].SetTextureOffset("_MainTex", new UnityEngine.Vector2(0, 0));

		// The slab mesh is built after the terrain material exists, since it uses texture
		// coordinates from TextureManager.
		this.MakeFullStoneSlab(this.fullStoneMesh);

		this.chunkDataSave = new ChunkDataSave(this);
		this.chunkMetaSave = new ChunkMetaSave(this);
		// Both sections are registered under fixed keys. Start should run once, since adding an
		// existing key to the sections dictionary would normally throw.
		GameSave.sections.Add("vanilla.chunkdata", this.chunkDataSave);
		GameSave.sections.Add("vanilla.blockmeta", this.chunkMetaSave);
    }

    // Update is called once per frame
    void Update() {
    }

	/// <summary>
	/// Rebuilds the fourth root of the queue length in chunks per frame, rounded down. Examples:
	/// 1–15 queued → 1 per frame, 16 → 2, 81 → 3, 10000 → 10. Large backlogs therefore drain slowly
	/// but without long frames.
	/// </summary>
	void LateUpdate() {
		int updateCount = (int) UnityEngine.Mathf.Pow(this.slabUpdateQueue.Count, 1.0f/4.0f);
		for(int loop=0; loop<updateCount ; loop++) {
			if(this.slabUpdateQueue.Count > 0) {
				Vector3i slab = this.slabUpdateQueue.Dequeue();
				this.CreateMeshBlocks(true, slab.x, slab.y, slab.z);
			} else {
				break;
			}
		}
	}

	/// <summary>
	/// Rebuilds one chunk: each cell's type supplies triangles and may supply a model object. The
	/// triangles are moved into the chunk's local space and merged into one mesh. Spawned tree and
	/// shrub objects are created only when update is false.
	/// </summary>
	private void CreateMeshBlocks(bool update, int cx, int cy, int cz) {
		ChunkData chunk = this.chunkArray[cx, cy, cz];
		// The child list is created on first build; later builds reuse it.
		if(chunk.childObjects == null) chunk.childObjects = new List<UnityEngine.Transform>();
		List<BlockRenderCords.Triangle> triangles = new List<BlockRenderCords.Triangle>();
		for(int bx = 0; bx < this.chunkSize.x; bx++) {
			for(int bz = 0; bz < this.chunkSize.z; bz++) {
				IBlock block = this.GetBlock(Coordinate.FromChunkBlock(cx, cy, cz, bx, 0, bz));
				UnityEngine.Vector3 local = new UnityEngine.Vector3(bx + 0.5f, 0, bz + 0.5f) * this.voxelSize;
				// The existing model at this cell is taken off the list and handed to
				// getBlockRenderCords by reference. The type can keep it, replace it or set it to
				// null, and only a non-null result is added back.
				UnityEngine.Transform model = this.GetObjAtPosition(new UnityEngine.Vector3(cx, cy, cz), new UnityEngine.Vector3(bx, 0, bz), UnityEngine.Vector3.zero);
				chunk.childObjects.Remove(model);
				BlockRenderCords cords = block.properties.getBlockRenderCords(block, ref model);
				if(model != null) {
					model.parent = chunk.chunkObj;
					model.localPosition = local;
					chunk.childObjects.Add(model);
				}
				if(cords != null) {
					foreach(BlockRenderCords.Triangle t in cords.triangles) {
						// Vertex positions come in cell units; adding the cell index and scaling
						// by voxelSize gives chunk-local world units. Example: a vertex at (1,0,0)
						// in cell (3,0,5) → (4,0,5)·0.2 = (0.8,0,1).
						t.v0.position = (t.v0.position + new UnityEngine.Vector3(bx, 0, bz)) * this.voxelSize;
						t.v1.position = (t.v1.position + new UnityEngine.Vector3(bx, 0, bz)) * this.voxelSize;
						t.v2.position = (t.v2.position + new UnityEngine.Vector3(bx, 0, bz)) * this.voxelSize;
						triangles.Add(t);
					}
				}
				// Trees and shrubs are spawned only on the first build during generation. A
				// rebuild through LateUpdate passes true and spawns nothing.
				if(!update && block.properties == BlockProperties.BlockTreeBase) {
					UnityEngine.Transform tree = UnityEngine.Object.Instantiate(AManager<TerrainObjectManager>.getInstance().treeObject, UnityEngine.Vector3.zero, UnityEngine.Quaternion.identity) as UnityEngine.Transform;
					tree.parent = chunk.chunkObj;
					tree.localPosition = local + new UnityEngine.Vector3(0, this.voxelSize, 0);
					tree.GetComponent<TreeFlora>().chunkPos = new UnityEngine.Vector3(cx, cy, cz);
					tree.GetComponent<TreeFlora>().blockPos = new UnityEngine.Vector3(bx, 0, bz);
					AManager<TerrainObjectManager>.getInstance().AddTree(tree.GetComponent<TreeFlora>());
					tree.GetComponent<TreeFlora>().Init();
				} else if(!update && block.properties == BlockProperties.BlockShrubBase) {
					UnityEngine.Transform shrub = UnityEngine.Object.Instantiate(AManager<TerrainObjectManager>.getInstance().shrubObject, UnityEngine.Vector3.zero, UnityEngine.Quaternion.identity) as UnityEngine.Transform;
					shrub.parent = chunk.chunkObj;
					shrub.localPosition = local + new UnityEngine.Vector3(0, this.voxelSize, 0);
					shrub.GetComponent<Shrub>().chunkPos = new UnityEngine.Vector3(cx, cy, cz);
					shrub.GetComponent<Shrub>().blockPos = new UnityEngine.Vector3(bx, 0, bz);
					AManager<TerrainObjectManager>.getInstance().AddShrub(shrub.GetComponent<Shrub>());
					shrub.GetComponent<Shrub>().Init(false);
				}
			}
		}
		// The mesh is regenerated in place on the chunk's own MeshFilter, and its bounds are
		// refreshed for culling.
		BlockRenderCords.GenerateMesh(chunk.chunkObj.GetComponent<UnityEngine.MeshFilter>().mesh, triangles);
		chunk.chunkObj.GetComponent<UnityEngine.MeshFilter>().mesh.RecalculateBounds();
	}

    /// <summary>
    /// Builds the cap used by every full-stone chunk: 32×32 upward-facing quads at height one
    /// voxel, two triangles each (2048 in all), textured with the "unknown" tile.
    /// </summary>
    private void MakeFullStoneSlab(UnityEngine.Mesh mesh) {
        STVector vecTexture = AManager<TextureManager>.getInstance().GetTexture("unknown");
        BlockRenderCords s = new BlockRenderCords();
		// 32 is used here directly and matches chunkSize.
		for(int x=0; x<32; x++) {
	        for(int z=0; z<32; z++) {
	            BlockRenderCords.Vertex[] vertices = new BlockRenderCords.Vertex[4];
	            vertices[0] = new BlockRenderCords.Vertex {
	                position = new UnityEngine.Vector3(0 + x, 1, 0 + z) * this.voxelSize,
	                normal = new UnityEngine.Vector3(0, 1, 0),
	                color = new UnityEngine.Vector4(vecTexture.BR.x, vecTexture.BR.y)
	            };
	            vertices[1] = new BlockRenderCords.Vertex {
	                position = new UnityEngine.Vector3(0 + x, 1, 1 + z) * this.voxelSize,
	                normal = new UnityEngine.Vector3(0, 1, 0),
	                color = new UnityEngine.Vector4(vecTexture.TR.x, vecTexture.TR.y)
	            };
	            vertices[2] = new BlockRenderCords.Vertex {
	                position = new UnityEngine.Vector3(1 + x,    1, 1 + z) * this.voxelSize,
	                normal = new UnityEngine.Vector3(0, 1, 0),
	                color = new UnityEngine.Vector4(vecTexture.TL.x, vecTexture.TL.y)
	            };
	            vertices[3] = new BlockRenderCords.Vertex {
	                position = new UnityEngine.Vector3(1 + x,    1, 0 + z) * this.voxelSize,
	                normal = new UnityEngine.Vector3(0, 1, 0),
	                color = new UnityEngine.Vector4(vecTexture.BL.x, vecTexture.BL.y)
	            };
	            // Each quad is split along its 1–3 diagonal into triangles (0,1,3) and (1,2,3).
	            s.triangles.Add(new BlockRenderCords.Triangle { v0 = vertices[0], v1 = vertices[1], v2 = vertices[3] });
	            s.triangles.Add(new BlockRenderCords.Triangle { v0 = vertices[1], v1 = vertices[2], v2 = vertices[3] });
	        }
	    }
        BlockRenderCords.GenerateMesh(mesh, s.triangles);
        mesh.Optimize();
        mesh.RecalculateBounds();
    }

	/// <summary>
	/// Creates a new view on every call; the coordinate need not be in the map, and such views
	/// report inWorld false.
	/// </summary>
	public IBlock GetBlock(Coordinate coordinate) {
		return new Block(coordinate);
	}
	/// <summary>
	/// If the start cell is air, walks down to the first non-air cell, or to the lowest in-world
	/// cell if none is found. Otherwise walks up through non-air cells and returns the highest one
	/// below air or the world top. A null type counts as non-air.
	/// </summary>
	public IBlock GetBlockOnTop(Coordinate coordinate) {
		IBlock block = this.GetBlock(coordinate);
		if(block.properties == BlockProperties.BlockAir) {
			for(;;) {
				IBlock belowBlock = block.relative(0, -1, 0);
				if(!belowBlock.inWorld) break;
				if(belowBlock.properties != BlockProperties.BlockAir) {
					block = belowBlock;
					break;
				}
				block = belowBlock;
			}
		} else {
			for(;;) {
				IBlock aboveBlock = block.relative(0, +1, 0);
				if(!aboveBlock.inWorld) break;
				if(aboveBlock.properties == BlockProperties.BlockAir) break;
				block = aboveBlock;
			}
		}
		return block;
	}

	/// <summary>
	/// Same rules as Block.setMeta, but taking a coordinate; CreateChunkData uses it to attach
	/// slope variants.
	/// </summary>
	private bool setBlockMeta(Coordinate coordinate, IBlockData o, bool overwrite) {
		if(!this.isCoordInMap(coordinate)) {
			throw new InvalidOperationException("Block is not in the world");
		}
		ChunkManager cm = AManager<ChunkManager>.getInstance();
		List<IBlockData> list;
		Type type = o.GetType();
		if(!cm.blockData.TryGetValue(coordinate.absolute, out list)) {
			list = new List<IBlockData>();
			cm.blockData[coordinate.absolute] = list;
		}
		for(int i=0; i<list.Count; i++) {
			if(list[i].GetType() == type) {
				if(overwrite) {
					list[i] = o;
					return true;
				} else {
					return false;
				}
			}
		}
		list.Add(o);
		return true;
	}

    /// <summary>
    /// Converts a world position into chunk and cell indices. Returns {chunk, cell}, or null when
    /// the position falls outside the grid; the cell y is always 0.
    /// </summary>
    public UnityEngine.Vector3[] Pick(UnityEngine.Vector3 pos) {
        UnityEngine.Vector3[] targets = new UnityEngine.Vector3[2];

        // Chunk x = floor(x / (32·0.2) + width/2). Example: pos.x 0 in a 12-wide world → floor(0 +
        // 6) = chunk 6. For y each layer is one voxel: pos.y 1.0 in 48 layers → floor(5 + 24) =
        // layer 29.
        int newx = (int)(UnityEngine.Mathf.Floor (pos.x / (this.chunkSize.x * this.voxelSize) + this.worldSize.x * 0.5f));
        int newy = 0;
        int newz = (int)(UnityEngine.Mathf.Floor (pos.z / (this.chunkSize.z * this.voxelSize) + this.worldSize.z * 0.5f));
        newy = (int)(UnityEngine.Mathf.Floor (pos.y / (1.0f * this.voxelSize) + this.worldSize.y * 0.5f));
        
        if(BrokenPosition(new UnityEngine.Vector3(newx, newy, newz), UnityEngine.Vector3.zero)) {
            return null;
        }
        
        // Cell x and z are measured from the chunk object's origin, in voxels.
        float x = (int)UnityEngine.Mathf.Floor(((pos.x - this.chunkArray[newx, newy, newz].chunkObj.position.x) / this.voxelSize));
        float y = 0;
        float z = (int)UnityEngine.Mathf.Floor(((pos.z - this.chunkArray[newx, newy, newz].chunkObj.position.z) / this.voxelSize));
        
        targets[0] = new UnityEngine.Vector3(newx, newy, newz);
        targets[1] = new UnityEngine.Vector3(x, y, z);
        return targets;
    }
    
    /// <summary>
    /// Marches a ray in steps of 0.02 units until it enters a cell that counts as a hit, then backs
    /// off to find the neighbouring cell the ray came from. Returns {hit chunk, hit cell, offset of
    /// that neighbour}, or null on a miss.
    /// </summary>
    public UnityEngine.Vector3[] Pick(UnityEngine.Vector3 pos, UnityEngine.Vector3 dir, bool mousePick = false) {
        dir.Normalize();
        // The start point is lowered by 0.1 before marching.
        pos -= new UnityEngine.Vector3(0, 0.1f, 0);
        float edgePos = AManager<WorldManager>.getInstance().GetEdgePosition();
        // A start point more than 0.1 beyond the world edge on x or z is rejected at once.
        if(pos.x < -edgePos-0.1f || pos.x > edgePos+0.1f || pos.z > edgePos+0.1f || pos.z < -edgePos-0.1f) {
            return null;
        }
        int iterations = 0;
        IBlock targetCoord;
        while(true) {
            iterations++;
            // 1000 steps of 0.02 units limit the ray to 20 world units.
            if(iterations > 1000) {
                return null;
            }
            
            pos += dir * this.voxelSize * 0.1f;
            targetCoord = this.GetBlock(Coordinate.FromWorld(pos));
            // Off-map cells, null types and IDs 97 and 0 do not stop the ray. For mouse picks,
            // cells in chunks whose renderer is off and ID 80 are also passed through.
            if(!targetCoord.inWorld) continue;
            if(targetCoord.properties == null) continue;
			int id = targetCoord.properties.getID();
            if(id == 97) continue;
            if(id == 0)  continue;
            if(mousePick) {
                if(!(this.chunkArray[targetCoord.coordinate.chunk.x, targetCoord.coordinate.chunk.y, targetCoord.coordinate.chunk.z].chunkObj.renderer.enabled)) {
                    continue;
                }
            }
            if(mousePick && id == 80) {
                continue;
            }
            break;
        }
        
        // Backing off 0.8 voxel from the hit point lands in the cell the ray entered from.
        pos -= dir * this.voxelSize * 0.8f;
        Coordinate coord = Coordinate.FromWorld(pos);

        if(!isCoordInMap(coord)) {
            return null;
        }
        // The offset is measured in cells across chunk borders; y uses a factor of 1 because a
        // chunk is one layer. Example: hit cell 0 of chunk 4 and back-off cell 31 of chunk 3 → 31
        // − 0 + 32·(−1) = −1.
        float x = coord.block.x - targetCoord.coordinate.block.x + this.chunkSize.x * (coord.chunk.x - targetCoord.coordinate.chunk.x);
        float y = coord.block.y - targetCoord.coordinate.block.y + 1                * (coord.chunk.y - targetCoord.coordinate.chunk.y);
        float z = coord.block.z - targetCoord.coordinate.block.z + this.chunkSize.z * (coord.chunk.z - targetCoord.coordinate.chunk.z);
        
        // When the offset is diagonal between y and x or z, and the side cell at the hit's own
        // level is empty, y is dropped so the offset points sideways.
        if((UnityEngine.Mathf.Abs(x)==1.0f && UnityEngine.Mathf.Abs(y)==1.0f) ||
           (UnityEngine.Mathf.Abs(y)==1.0f && UnityEngine.Mathf.Abs(z)==1.0f)) {
            if(CheckEmpty((UnityEngine.Vector3) targetCoord.coordinate.chunk, (UnityEngine.Vector3) targetCoord.coordinate.block, new UnityEngine.Vector3(x,0,z), false, false)) {
                y = 0;
            }
        }
        
        // A three-element array is returned here, while the other Pick overload returns two.
        UnityEngine.Vector3[] targets = new UnityEngine.Vector3[3];
        targets[0] = (UnityEngine.Vector3) targetCoord.coordinate.chunk;
        targets[1] = (UnityEngine.Vector3) targetCoord.coordinate.block;
        targets[2] = new UnityEngine.Vector3(x, y, z);
        
        return targets;
    }

    /// <summary>
    /// Wraps x and z into neighbouring chunks 32 at a time and adds y to the layer. Returns the raw
    /// stored ID, ignoring fullAir/fullStone flags, or -1 when outside the world. Example: chunk_x
    /// 2 with x −1 → chunk 1, x 31.
    /// </summary>
    [Obsolete("GetBlockAt us deprecated, use GetBlock instead")]
    public int GetBlockAt(int chunk_x, int chunk_y, int chunk_z, int x, int y, int z) {
        while(x>=32) {
            x -= 32;chunk_x++;
        }
        while(x<0) {
            x += 32;chunk_x--;
        }
        if(chunk_x<0 || chunk_x>=this.worldSize.x) return -1;
        while(z>=32) {
            z -= 32;chunk_z++;
        }
        while(z<0) {
            z += 32;chunk_z--;
        }
        if(chunk_z<0 ||  chunk_z>=this.worldSize.z) return -1;
        // y is folded into the chunk's layer index because chunks are one cell tall.
        chunk_y += y;
        y = 0;
        if(chunk_y<0 || chunk_y>=this.worldSize.y) return -1;
        return this.chunkArray[chunk_x,chunk_y,chunk_z].blocks[x,y,z].blockType;
    }

    /// <summary>
    /// Returns 8 for off-map cells and full-stone chunks and 0 for full-air chunks; otherwise the
    /// stored ID.
    /// </summary>
    [Obsolete("GetBlockAt us deprecated, use GetBlock instead")]
    public int GetBlockAt(Coordinate coord) {
        if(!isCoordInMap(coord)) return 8;
        ChunkData chunk = this.chunkArray[coord.chunk.x, coord.chunk.y, coord.chunk.z];
        if(chunk.fullAir) return 0;
        if(chunk.fullStone) return 8;
        return chunk.blocks[coord.block.x,coord.block.y,coord.block.z].blockType;
    }
	/// <summary>
	/// Because GetBlockAt(Coordinate) returns 8 for an off-map coordinate, this returns blocks[8]
	/// there rather than null.
	/// </summary>
	[Obsolete("GetBlockPropertiesAt is deprecated, use GetBlock instead")]
	public BlockProperties GetBlockPropertiesAt(Coordinate c) {
		int blockId = this.GetBlockAt(c);
		if(blockId < 0 || blockId >= BlockProperties.blocks.Length) return null;
		return BlockProperties.blocks[blockId];
	}

    /// <summary>
    /// Moves bPos by check, crossing into the next chunk at most once per axis, and reports whether
    /// that cell is passable. A move past the world edge counts as empty. check.y should be −1, 0
    /// or 1, since any vertical move shifts exactly one layer.
    /// </summary>
    public bool CheckEmpty(UnityEngine.Vector3 cPos, UnityEngine.Vector3 bPos, UnityEngine.Vector3 check, bool occlusion, bool water) {
        UnityEngine.Vector3 newChunk = cPos;
        UnityEngine.Vector3 newBlock = bPos + check;

        // Crossing an x border moves one chunk and places the cell at the far side. Example: cell
        // x 0 with check −1 in chunk 5 → chunk 4, x 31.
        if(UnityEngine.Mathf.RoundToInt(newBlock.x) < 0) {
            if((int)newChunk.x == 0)
                return true;
            else {
                newChunk.x--;
                newBlock.x = this.chunkSize.x - 1;
            }
        } else if(UnityEngine.Mathf.RoundToInt(newBlock.x) > this.chunkSize.x - 1) {
            if((int)newChunk.x == this.worldSize.x - 1)
                return true;
            else {
                newChunk.x++;
                newBlock.x = 0;
            }
        }
        
        // Any negative or positive vertical offset moves one layer down or up with the cell y
        // reset to 0.
        if(UnityEngine.Mathf.RoundToInt(newBlock.y) < 0) {
            if((int)newChunk.y == 0)
                return true;
            else {
                newChunk.y--;
                newBlock.y = 0;
            }
        } else if(UnityEngine.Mathf.RoundToInt(newBlock.y) > 0) {
            if((int)newChunk.y == this.worldSize.y - 1)
                return true;
            else {
                newChunk.y++;
                newBlock.y = 0;
            }
        }
        
        if(UnityEngine.Mathf.RoundToInt(newBlock.z) < 0) {
            if((int)newChunk.z == 0)
                return true;
            else {
                newChunk.z--;
                newBlock.z = this.chunkSize.z - 1;
            }
        } else if(UnityEngine.Mathf.RoundToInt(newBlock.z) > this.chunkSize.z - 1) {
            if((int)newChunk.z == this.worldSize.z - 1)
                return true;
            else {
                newChunk.z++;
                newBlock.z = 0;
            }
        }
        
        // With occlusion on, a type of 63 or 64 in the cell beneath the target makes the result
        // false before the target itself is checked.
        if(occlusion) {
            if(UnityEngine.Mathf.RoundToInt(newBlock.y) > 0) {
                if((this.chunkArray[(int)newChunk.x, (int)newChunk.y, (int)newChunk.z].blocks[UnityEngine.Mathf.RoundToInt(newBlock.x), UnityEngine.Mathf.RoundToInt(newBlock.y-1), UnityEngine.Mathf.RoundToInt(newBlock.z)].blockType == 64) ||
                   (this.chunkArray[(int)newChunk.x, (int)newChunk.y, (int)newChunk.z].blocks[UnityEngine.Mathf.RoundToInt(newBlock.x), UnityEngine.Mathf.RoundToInt(newBlock.y-1), UnityEngine.Mathf.RoundToInt(newBlock.z)].blockType == 63)) {
                    return false;
                }
            } else {
                if((this.chunkArray[(int)newChunk.x, (int)newChunk.y-1, (int)newChunk.z].blocks[UnityEngine.Mathf.RoundToInt(newBlock.x), 0, UnityEngine.Mathf.RoundToInt(newBlock.z)].blockType == 64) ||
				   (this.chunkArray[(int)newChunk.x, (int)newChunk.y-1, (int)newChunk.z].blocks[UnityEngine.Mathf.RoundToInt(newBlock.x), 0, UnityEngine.Mathf.RoundToInt(newBlock.z)].blockType == 63)) {
                    return false;
                }
            }
        }
        
        // Empty means air, Technical97, Technical98, or either water type when water is false.
        // Water therefore counts as filled only when water is true.
        int selectedBlock = this.chunkArray[(int)newChunk.x, (int)newChunk.y, (int)newChunk.z].blocks[UnityEngine.Mathf.RoundToInt(newBlock.x), UnityEngine.Mathf.RoundToInt(newBlock.y), UnityEngine.Mathf.RoundToInt(newBlock.z)].blockType;
        if((selectedBlock == BlockProperties.BlockAir.getID()) ||
           ((selectedBlock == BlockProperties.BlockWater.getID() || selectedBlock == BlockProperties.BlockWaterFlowing.getID()) && !water) ||
           (selectedBlock == BlockProperties.BlockTechnical98.getID() || selectedBlock == BlockProperties.BlockTechnical97.getID()))
        {
            return true;
        }
        return false;
    }

	/// <summary>
	/// Clears water, metadata and terrain objects, destroys every chunk's mesh and game object, and
	/// leaves chunkArray null. Any later access needs CreateChunkData or a load first.
	/// </summary>
	public void DeleteChunkData() {
		AManager<WaterManager>.getInstance().DeleteWater();
		this.blockData.Clear();
        for(int x=0; x<this.worldSize.x; x++) {
            for(int z=0; z<this.worldSize.z; z++) {
                for(int y=this.worldSize.y-1; y>=0; y--) {
                    AManager<TerrainObjectManager>.getInstance().ClearAll();
                    UnityEngine.Object.Destroy(this.chunkArray[x, y, z].chunkObj.GetComponent<UnityEngine.MeshFilter>().mesh);
                    UnityEngine.Object.Destroy(this.chunkArray[x, y, z].chunkObj.gameObject);
                    this.chunkArray[x, y, z] = null;
                }
            }
        }
        this.chunkArray = null;
        // A full garbage collection runs right after the large array is released.
        System.GC.Collect();
    }

	/// <summary>
	/// Generates a new world in four passes. Cells are first chosen per column from height, stone,
	/// sand, wheat, dirt and tree maps. Then enclosed gaps are filled, slopes are placed on the
	/// edges of steps, and finally every mixed chunk is meshed. The materials from Start must
	/// already exist.
	/// </summary>
	public void CreateChunkData(Vector3i ws) {
		this.worldSize = ws;
		AManager<WaterManager>.getInstance().InitWater(this.worldSize.x, this.worldSize.z, this.chunkSize.x, this.chunkSize.z, this.voxelSize);
		this.chunkArray = new ChunkData[this.worldSize.x, this.worldSize.y, this.worldSize.z];
		// Solidity per ID: a type counts as solid when it exists and is not transparent. The hole
		// filling and slope passes use this table.
		bool[] solidity = new bool[BlockProperties.blocks.Length];
		for(int i=0; i<solidity.Length; i++) {
			BlockProperties bp = BlockProperties.blocks[i];
			solidity[i] = bp != null && !bp.isTransparent();
		}
		ushort iA = BlockProperties.BlockAir.getID();
		ushort iG = BlockProperties.BlockGrass.getID();
		ushort iW = BlockProperties.BlockWildGrass.getID();
		ushort iS = BlockProperties.BlockStone.getID();
		ushort iSa = BlockProperties.BlockSand.getID();
		ushort iD = BlockProperties.BlockDirt.getID();
		ushort iWa = BlockProperties.BlockWater.getID();
		ushort iT = BlockProperties.BlockTreeBase.getID();
		ushort iSh = BlockProperties.BlockShrubBase.getID();
		ushort iIO = BlockProperties.BlockIronOre.getID();
		ushort iTO = BlockProperties.BlockTinOre.getID();
		ushort iCO = BlockProperties.BlockCopperOre.getID();
		ushort iCoO = BlockProperties.BlockCoalOre.getID();
		ushort iMO = BlockProperties.BlockMithrilOre.getID();

		// The height and feature maps come from the Noise component on WorldManager's object; each
		// pixel covers one cell column.
		Noise heightMap = AManager<WorldManager>.getInstance().gameObject.transform.GetComponent<Noise>();
		this.heightmap = heightMap.texture;

		this.sandMap  = heightMap.riverSand;
        
        this.treeMap  = heightMap.treeMap;
        this.wheatMap = heightMap.wheatMap;
        this.dirtMap  = heightMap.dirtMap;
        this.stoneMap = heightMap.stoneMap;
        this.riverMap = heightMap.rivers;


		// Layers are generated from the top down so that the checks below can read the
		// already-filled layer above (cy + 1).
		for(int cx = 0; cx < this.worldSize.x; cx++) { //chunk x
			for(int cz = 0; cz < this.worldSize.z; cz++) { //chunk z
				for(int cy = this.worldSize.y-1;cy >= 0; cy--) { //chunk y
					this.chunkArray[cx,cy,cz] = new ChunkData();
					// Chunk objects are hidden from the hierarchy and share the materials array
					// built in Start.
					this.chunkArray[cx,cy,cz].chunkObj = UnityEngine.Object.Instantiate(this.chunkObject, UnityEngine.Vector3.zero, UnityEngine.Quaternion.identity) as UnityEngine.Transform;
					this.chunkArray[cx,cy,cz].chunkObj.hideFlags = UnityEngine.HideFlags.HideInHierarchy;
					this.chunkArray[cx,cy,cz].chunkObj.GetComponent<UnityEngine.MeshRenderer>().sharedMaterials = this.materials;

					// Places each chunk so the world centre sits at the origin. Each layer is one
					// voxel higher than the one below it.
					this.chunkArray[cx,cy,cz].chunkObj.GetComponent<UnityEngine.Transform>().position = new UnityEngine.Vector3(this.voxelSize*this.chunkSize.x * cx - this.voxelSize*this.chunkSize.x * this.worldSize.x/2,
					                                                                                                           this.voxelSize*1 * cy - this.voxelSize*1 * this.worldSize.y/2,
					                                                                                                           this.voxelSize*this.chunkSize.z * cz - this.voxelSize*this.chunkSize.z * this.worldSize.z/2);


				    // A chunk stays fullAir only if no cell became water or land. It stays
				    // fullStone only if every cell has something non-empty above it and is not
				    // water.
				    bool emptyChunkBool = true;
				    bool fullChunkBool = true;

					for(int bx = 0; bx < this.chunkSize.x; bx++) { //block x
						for(int bz = 0; bz < this.chunkSize.z; bz++) { //block z
							for(int by = 0; by < 1; by++) { //block y
								int block = iA;
                                // Terrain height is the grayscale value in 0–1 of the height map
                                // pixel for this column.
                                float terrain = this.heightmap.GetPixel(bx+(cx*this.chunkSize.x), bz+(cz*this.chunkSize.z)).grayscale;
								float yTotal = 1;
								// A layer's height is cy / (layers − 10). With 48 layers, a
								// terrain value of 0.5 makes layers 0–19 solid (19/38 = 0.5 is not
								// above it) and layers 20 and up air. Since the top layer gives
								// 47/38 > 1, it is always air.
								float yInc = 1.0f / ((yTotal)*(this.worldSize.y-10));
								float totalHeight = by + cy*yTotal*yInc;
                                // On coast or river maps, cells below 0.15 (layers 0–5 with 48
                                // layers) start as water. Water stays only where the cell is above
                                // the terrain; below it the land types replace it.
                                if(AManager<WorldManager>.getInstance().coast || AManager<WorldManager>.getInstance().river) {
                                    if(totalHeight < 0.15f) block = iWa;
                                    if(block == iWa) emptyChunkBool = false;
                                }
                                
                                if(totalHeight > terrain) {
                                    if(block != iWa) block = iA;
                                } else {
                                    emptyChunkBool = false;
                                    // Land type priority: stone, then sand, then wild grass, then
                                    // dirt, then grass. The sand test only applies on coast or
                                    // river maps near water level (below 0.152).
                                    if(this.stoneMap.GetPixel(bx+(cx*this.chunkSize.x), bz+(cz*this.chunkSize.z)).grayscale > 0.5f) {
                                        block = iS;
                                    } else if((AManager<WorldManager>.getInstance().coast || AManager<WorldManager>.getInstance().river)
                                              && this.sandMap.GetPixel(bx+(cx*this.chunkSize.x), bz+(cz*this.chunkSize.z)).grayscale > 0.03f && totalHeight < 0.152f) {
                                        block = iSa;
                                    } else if(this.wheatMap.GetPixel(bx+(cx*this.chunkSize.x), bz+(cz*this.chunkSize.z)).grayscale > 0.5f && UnityEngine.Random.value < 0.5f) {
                                        block = iW;
                                        // The layer above was generated in an earlier iteration
                                        // because layers run top-down. The top layer never reaches
                                        // this line, since it is always air.
                                        if(this.chunkArray[cx, cy+1, cz].blocks[bx, by, bz].blockType == iWa) {
                                            block = iSa;
                                        }
                                    } else if(this.dirtMap.GetPixel(bx+(cx*this.chunkSize.x), bz+(cz*this.chunkSize.z)).grayscale > 0.35f) {
                                        block = iD;
                                        if(this.chunkArray[cx, cy+1, cz].blocks[bx, by, bz].blockType == iWa) {
                                            block = iSa;
                                        }
                                    } else {
                                        block = iG;
                                        // Grass gets a 10-in-500 (2%) chance of a tree roll, which
                                        // succeeds when a second roll of 0–100 falls below treeMap
                                        // · trees · 100. A roll of exactly 10 (1 in 500) places a
                                        // shrub.
                                        int chanceTemp = UnityEngine.Random.Range(0, 500);
                                        if(chanceTemp < 10) {
                                            int treeDenseness = (int)(this.treeMap.GetPixel(bx+(cx*this.chunkSize.x), bz+(cz*this.chunkSize.z)).grayscale * AManager<WorldManager>.getInstance().trees * 100);
                                            int chanceTemp2 = UnityEngine.Random.Range(0, 101);
                                            if(chanceTemp2 < treeDenseness) {
                                                block = iT;
                                            }
                                        } else if(chanceTemp == 10) {
                                            block = iSh;
                                        }
                                    }
                                }
                                // Health is set from the type chosen at this point, before the
                                // replacements further down change the stored type.
                                this.chunkArray[cx,cy,cz].blocks[bx,0,bz].blockType = block;
                                BlockProperties bl = BlockProperties.blocks[block];
                                if(bl!=null) {
								    this.chunkArray[cx,cy,cz].blocks[bx,0,bz].blockHP = bl.getDurability();
                                }

								// Grass, tree bases and shrubs lying directly under water are
								// stored as ID 6 instead.
								if(block == iG || block == iT || block == iSh) {
									if(cy != this.worldSize.y && this.chunkArray[cx,cy+1,cz].blocks[bx,by,bz].blockType == iWa) {
										this.chunkArray[cx,cy,cz].blocks[bx,by,bz].blockType = 6;
									}
								} else if(block == iWa) {
									// Water cells are registered as they are created; WaterManager
									// was initialised at the top for this world size.
									AManager<WaterManager>.getInstance().AddWaterBlock(new UnityEngine.Vector3(cx, cy, cz), new UnityEngine.Vector3(bx, by, bz), false, true);
								}

								// When the cell above is not empty, a grass, dirt, sand, tree,
								// shrub or wild-grass cell is buried and becomes stone. Any water
								// cell, or any cell with empty space above it, marks the chunk as
								// not full.
								if(!this.CheckEmpty(new UnityEngine.Vector3(cx, cy, cz), new UnityEngine.Vector3(bx, by, bz), UnityEngine.Vector3.up, false, false) && block != iWa) {
                                    if(block == iG || block == iD || block == iSa || block == iT || block == iSh || block == iW) {
                                        block = iS;
                                        this.chunkArray[cx,cy,cz].blocks[bx,by,bz].blockType = block;
                                    }
                                } else {
                                    fullChunkBool = false;
                                }
                                // Wild grass is registered with its coordinate; the slope pass
                                // below may remove it again.
                                if(block == iW) {
                                    AManager<TerrainObjectManager>.getInstance().AddWildGrass(Coordinate.FromChunkBlock(new UnityEngine.Vector3(cx, cy, cz), new UnityEngine.Vector3(bx, 0, bz)));
                                }
								// Each stone cell gets independent ore rolls in order: mithril
								// (layers 0–4, 0.1%), then iron and tin at mineral/200, then
								// copper and coal at mineral/150. A later success overwrites an
								// earlier one.
								if(block == iS) {
									if(cy <= 4 && UnityEngine.Random.value <= 0.001) { // Place mithril ore below Y=4 (Stone Mid)
										this.chunkArray[cx,cy,cz].blocks[bx,0,bz].blockType = iMO;
									}
                                    
                                    int chance = UnityEngine.Random.Range(0, 200);
                                    if(chance < AManager<WorldManager>.getInstance().mineralIron) {
                                        this.chunkArray[cx,cy,cz].blocks[bx,0,bz].blockType = iIO;
                                    }
                                    
                                    chance = UnityEngine.Random.Range(0, 200);
                                    if(chance < AManager<WorldManager>.getInstance().mineralTin) {
                                        this.chunkArray[cx,cy,cz].blocks[bx,0,bz].blockType = iTO;
                                    }
                                    
                                    chance = UnityEngine.Random.Range(0, 150);
                                    if(chance < AManager<WorldManager>.getInstance().mineralCopper) {
                                        this.chunkArray[cx,cy,cz].blocks[bx,0,bz].blockType = iCO;
                                    }
                                    
                                    chance = UnityEngine.Random.Range(0, 150);
                                    if(chance < AManager<WorldManager>.getInstance().mineralCoal) {
                                        this.chunkArray[cx,cy,cz].blocks[bx,0,bz].blockType = iCoO;
                                    }
                                }
							}
						}
					}

					// A chunk can end with neither flag set, which makes it a mixed chunk that
					// gets meshed.
					if(emptyChunkBool) {
						this.chunkArray[cx,cy,cz].fullAir = true;
					}
					if(fullChunkBool) {
						this.chunkArray[cx,cy,cz].fullStone = true;
					}

				}
			}
		}

		// Hole filling runs before slopes, so gaps are closed before the slope pass counts solid
		// neighbours.
		this.MapGenFillHoles(solidity);

		// Slope pass: an air cell with air or the map edge above and a solid cell or the map edge
		// below gets a BlockDataVariant from its solid neighbours. The cell then becomes a slope
		// of the type beneath it.
		for(int cx = 0; cx < this.worldSize.x; cx++) { //chunk x
			for(int cz = 0; cz < this.worldSize.z; cz++) { //chunk z
				for(int cy = 0;cy < this.worldSize.y; cy++) { //chunk y
			        // Full-stone chunks have no air to slope. A chunk sitting on a full-air chunk
			        // has nothing solid below any of its cells.
			        if(this.chunkArray[cx,cy,cz].fullStone) continue;
			        if(cy > 0 && this.chunkArray[cx,cy-1,cz].fullAir) continue;

			        for(int bx = 0; bx < this.chunkSize.x; bx++) { //block x
			            for(int bz = 0; bz < this.chunkSize.z; bz++) { //block z
			                for(int by = 0; by < 1; by++) { //block y
								Coordinate p = Coordinate.FromChunkBlock(cx, cy, cz, bx, by, bz);

			                    if(this.chunkArray[cx,cy,cz].blocks[bx,by,bz].blockType != iA)
			                        continue; // Only Air can have slopes

								uint neighbors = 0; // count this
								Coordinate p2;

								//Check if air above
								p2 = p + Vector3i.up;
								// A neighbour outside the map does not block the slope; only an
								// in-map non-air cell above does.
								if(this.isCoordInMap(p2)) {
									if(this.chunkArray[p2.chunk.x, p2.chunk.y, p2.chunk.z].blocks[p2.block.x, p2.block.y, p2.block.z].blockType != iA) continue;
								}
								//Check if solid below
								p2 = p + Vector3i.down;
								if(this.isCoordInMap(p2)) {
									if(!solidity[this.chunkArray[p2.chunk.x, p2.chunk.y, p2.chunk.z].blocks[p2.block.x, p2.block.y, p2.block.z].blockType]) continue;
								}
								//Check for solid blocks:
								p2 = p + Vector3i.forward + Vector3i.left;
								if(this.isCoordInMap(p2)) {
									if(solidity[this.chunkArray[p2.chunk.x, p2.chunk.y, p2.chunk.z].blocks[p2.block.x, p2.block.y, p2.block.z].blockType]) neighbors     +=   1u;
								}
								p2 = p + Vector3i.forward;
								if(this.isCoordInMap(p2)) {
									if(solidity[this.chunkArray[p2.chunk.x, p2.chunk.y, p2.chunk.z].blocks[p2.block.x, p2.block.y, p2.block.z].blockType]) neighbors     +=   2u;
								}
								p2 = p + Vector3i.forward + Vector3i.right;
								if(this.isCoordInMap(p2)) {
									if(solidity[this.chunkArray[p2.chunk.x, p2.chunk.y, p2.chunk.z].blocks[p2.block.x, p2.block.y, p2.block.z].blockType]) neighbors     +=   4u;
								}
								p2 = p + Vector3i.right;
								if(this.isCoordInMap(p2)) {
									if(solidity[this.chunkArray[p2.chunk.x, p2.chunk.y, p2.chunk.z].blocks[p2.block.x, p2.block.y, p2.block.z].blockType]) neighbors     +=   8u;
								}
								p2 = p + Vector3i.backward + Vector3i.right;
								if(this.isCoordInMap(p2)) {
									if(solidity[this.chunkArray[p2.chunk.x, p2.chunk.y, p2.chunk.z].blocks[p2.block.x, p2.block.y, p2.block.z].blockType]) neighbors     +=  16u;
								}
								p2 = p + Vector3i.backward;
								if(this.isCoordInMap(p2)) {
									if(solidity[this.chunkArray[p2.chunk.x, p2.chunk.y, p2.chunk.z].blocks[p2.block.x, p2.block.y, p2.block.z].blockType]) neighbors     +=  32u;
								}
								p2 = p + Vector3i.backward + Vector3i.left;
								if(this.isCoordInMap(p2)) {
									if(solidity[this.chunkArray[p2.chunk.x, p2.chunk.y, p2.chunk.z].blocks[p2.block.x, p2.block.y, p2.block.z].blockType]) neighbors     +=  64u;
								}
								p2 = p + Vector3i.left;
								if(this.isCoordInMap(p2)) {
									if(solidity[this.chunkArray[p2.chunk.x, p2.chunk.y, p2.chunk.z].blocks[p2.block.x, p2.block.y, p2.block.z].blockType]) neighbors     += 128u;
								}
								IBlockData meta = null;
								// Only the listed masks give a variant; any other mask leaves the
								// cell as plain air. Example: solid forward (2) and right (8) →
								// mask 10 → variant 14. Solid backward-left alone (64) → variant
								// 1.
								switch(neighbors) {
									case   2:
									case   3:
									case   6:
									case   7: meta = new BlockDataVariant(6u); break;
									case   4: meta = new BlockDataVariant(4u); break;
									case  10:
									case  11:
									case  14:
									case  15:
									case  26:
									case  27:
									case  30:
									case  31: meta = new BlockDataVariant(14u); break;
									case   8:
									case  12:
									case  24:
									case  28: meta = new BlockDataVariant(12u); break;
									case  16: meta = new BlockDataVariant(8u); break;
									case  40:
									case  44:
									case 120:
									case 124:
									case  56:
									case  60:
									case 104:
									case 108: meta = new BlockDataVariant(13u); break;
									case  32:
									case  48:
									case  96:
									case 112: meta = new BlockDataVariant(9u); break;
									case  64: meta = new BlockDataVariant(1u); break;
									case 160:
									case 161:
									case 176:
									case 177:
									case 224:
									case 225:
									case 240:
									case 241: meta = new BlockDataVariant(11u); break;
									case 128:
									case 129:
									case 192:
									case 193: meta = new BlockDataVariant(3u); break;
									case   1: meta = new BlockDataVariant(2u); break;
									case 130:
									case 131:
									case 134:
									case 135:
									case 194:
									case 195:
									case 198:
									case 199: meta = new BlockDataVariant(7u); break;
								}
								if(meta != null) {
									// The variant is written with overwrite, so a rerun on the
									// same cell replaces the old variant rather than adding a
									// second one.
									this.setBlockMeta(p, meta, true);

									//Add slope material
									int b = iS;
									p2 = p + Vector3i.down;
									if(this.isCoordInMap(p2)) {
										b = this.chunkArray[p2.chunk.x, p2.chunk.y, p2.chunk.z].blocks[p2.block.x, p2.block.y, p2.block.z].blockType;
									}
									if(b == iG) {
										this.chunkArray[cx,cy,cz].blocks[bx,by,bz].blockType = BlockProperties.SlopeGrass.getID();
										// Placing a slope puts a cell in this chunk, so it must
										// stop counting as fullAir or it would never be meshed.
										this.chunkArray[cx,cy,cz].fullAir = false;
									}
									else if(b == iT) {
										// A tree base or wild grass beneath a slope is turned into
										// plain grass, so the slope rests on grass.
										this.chunkArray[cx,cy-1,cz].blocks[bx,by,bz].blockType = iG;
										this.chunkArray[cx,cy,cz].blocks[bx,by,bz].blockType = BlockProperties.SlopeGrass.getID();
										this.chunkArray[cx,cy,cz].fullAir = false;
									}
									else if(b == iW) {
										this.chunkArray[cx,cy-1,cz].blocks[bx,by,bz].blockType = iG;
										this.chunkArray[cx,cy,cz].blocks[bx,by,bz].blockType = BlockProperties.SlopeGrass.getID();
										// The wild-grass removal is given this slope cell's
										// coordinate.
										AManager<TerrainObjectManager>.getInstance().RemoveWildGrass(Coordinate.FromChunkBlock(new UnityEngine.Vector3(cx, cy, cz), new UnityEngine.Vector3(bx, by, bz)));
										this.chunkArray[cx,cy,cz].fullAir = false;
									}
									else if(b == iD) {
										this.chunkArray[cx,cy,cz].blocks[bx,by,bz].blockType = BlockProperties.SlopeDirt.getID();
										this.chunkArray[cx,cy,cz].fullAir = false;
									}
									else if(b == iSa) {
										this.chunkArray[cx,cy,cz].blocks[bx,by,bz].blockType = BlockProperties.SlopeSand.getID();
										this.chunkArray[cx,cy,cz].fullAir = false;
									}
									else {
										this.chunkArray[cx,cy,cz].blocks[bx,by,bz].blockType = BlockProperties.SlopeStone.getID();
										this.chunkArray[cx,cy,cz].fullAir = false;
									}
								}
							}
						}
					}
				}
			}
		}

		// Final pass: mixed chunks are meshed with update false, which spawns trees and shrubs,
		// and then shown. Full-stone chunks get the shared cap mesh with their renderer off;
		// full-air chunks are left without a mesh.
		for(int cx = 0; cx < this.worldSize.x; cx++) { //chunk x
			for(int cz = 0; cz < this.worldSize.z; cz++) { //chunk z
				for(int cy = 0;cy < this.worldSize.y; cy++) { //chunk y
					if(!this.chunkArray[cx,cy,cz].fullAir && !this.chunkArray[cx,cy,cz].fullStone) {
						this.CreateMeshBlocks(false, cx, cy, cz);
						this.chunkArray[cx,cy,cz].Show();
					} else if(this.chunkArray[cx,cy,cz].fullStone) {
						this.chunkArray[cx,cy,cz].chunkObj.GetComponent<UnityEngine.MeshFilter>().mesh  = this.fullStoneMesh;
						this.chunkArray[cx,cy,cz].chunkObj.renderer.enabled = false;
					}
				}
			}
		}
		// Shores are parsed once, after every water cell has been registered.
		AManager<WaterManager>.getInstance().ParseAllShores();
	}

    /// <summary>
    /// Runs the fill check from every cell of every mixed chunk; full-air and full-stone chunks are
    /// skipped as starting points.
    /// </summary>
    private void MapGenFillHoles(bool[] solid) {
    	for(int cx=0; cx < this.worldSize.x; cx++) {
    		for(int cz=0; cz < this.worldSize.z; cz++) {
    			for(int cy=0; cy<this.worldSize.y; cy++) {
    				if(this.chunkArray[cx,cy,cz].fullAir  ) continue;
			        if(this.chunkArray[cx,cy,cz].fullStone) continue;
					for(int bx=0; bx < this.chunkSize.x; bx++) {
						for(int bz=0; bz < this.chunkSize.z; bz++) {
							this.MapGenFillHolesRecursive(solid, Coordinate.FromChunkBlock(cx, cy, cz, bx, 0, bz));
						}
					}
				}
			}
		}
	}
	/// <summary>
	/// Fills an air cell whose horizontal neighbours enclose it, then retries its four neighbours
	/// so that gaps closed off by the fill are filled as well. Only air cells are changed, and
	/// off-map neighbours count as not solid.
	/// </summary>
	private void MapGenFillHolesRecursive(bool[] solid, Coordinate c) {
		uint solidNeighbors = 0;
		if(!this.isCoordInMap(c)) return;
		if(this.chunkArray[c.chunk.x, c.chunk.y, c.chunk.z].blocks[c.block.x, c.block.y, c.block.z].blockType != BlockProperties.BlockAir.getID()) return;
		Coordinate n;
		n = c + Vector3i.forward;
		if(this.isCoordInMap(n)) {
			if(solid[this.chunkArray[n.chunk.x, n.chunk.y, n.chunk.z].blocks[n.block.x, n.block.y, n.block.z].blockType])
				solidNeighbors +=  1u;
		}
		n = c + Vector3i.right;
		if(this.isCoordInMap(n)) {
			if(solid[this.chunkArray[n.chunk.x, n.chunk.y, n.chunk.z].blocks[n.block.x, n.block.y, n.block.z].blockType])
				solidNeighbors +=  2u;
		}
		n = c + Vector3i.backward;
		if(this.isCoordInMap(n)) {
			if(solid[this.chunkArray[n.chunk.x, n.chunk.y, n.chunk.z].blocks[n.block.x, n.block.y, n.block.z].blockType])
				solidNeighbors +=  4u;
		}
		n = c + Vector3i.left;
		if(this.isCoordInMap(n)) {
			if(solid[this.chunkArray[n.chunk.x, n.chunk.y, n.chunk.z].blocks[n.block.x, n.block.y, n.block.z].blockType])
				solidNeighbors +=  8u;
		}

		// Neighbours set bits 1 forward, 2 right, 4 backward and 8 left. A cell is filled when
		// three or four are solid, or when two opposite ones are (5 = forward+backward, 10 =
		// right+left). Example: solid left and right → 10 → filled. Solid forward and right only →
		// 3 → not filled.
		if(solidNeighbors.CountBits() >= 3 || solidNeighbors == 5u || solidNeighbors == 10u) {
			//fill hole:
			int blockType = 8;
			// The fill copies the solid type directly beneath; with no solid cell below, ID 8 is
			// used.
			n = c + Vector3i.down;
			if(this.isCoordInMap(n)) {
				int blockHere = this.chunkArray[n.chunk.x, n.chunk.y, n.chunk.z].blocks[n.block.x, n.block.y, n.block.z].blockType;
				if(solid[blockHere]) {
					blockType = blockHere;
				}
			}
			this.chunkArray[c.chunk.x, c.chunk.y, c.chunk.z].blocks[c.block.x, c.block.y, c.block.z].blockType = blockType;
			// Recursion has no depth limit; each filled cell can start four more calls, which stop
			// at non-air or off-map cells.
			this.MapGenFillHolesRecursive(solid, c + Vector3i.forward);
			this.MapGenFillHolesRecursive(solid, c + Vector3i.backward);
			this.MapGenFillHolesRecursive(solid, c + Vector3i.left);
			this.MapGenFillHolesRecursive(solid, c + Vector3i.right);
		}
	}

	/// <summary>
	/// Wrapper for chunk/cell vectors; see the Coordinate overload.
	/// </summary>
	[Obsolete]
	public bool BlockTouchingWater(UnityEngine.Vector3 chunk, UnityEngine.Vector3 block) {
		return this.BlockTouchingWater(Coordinate.FromChunkBlock(chunk, block));
	}
	/// <summary>
	/// Checks the cell above and the four horizontal neighbours, not the one below. Off-map
	/// neighbours read as air, so they never count as water.
	/// </summary>
	public bool BlockTouchingWater(Coordinate coordinate) {
		if(this.GetBlock(coordinate + Vector3i.up   ).properties is BlockWater) return true;
		if(this.GetBlock(coordinate + Vector3i.left ).properties is BlockWater) return true;
		if(this.GetBlock(coordinate + Vector3i.right).properties is BlockWater) return true;
		if(this.GetBlock(coordinate + Vector3i.forward).properties is BlockWater) return true;
		if(this.GetBlock(coordinate + Vector3i.backward).properties is BlockWater) return true;
		return false;
	}
	/// <summary>
	/// Wrapper for chunk/cell vectors; see the Coordinate overload.
	/// </summary>
	[Obsolete]
	public bool BlockTouchingLand(UnityEngine.Vector3 chunk, UnityEngine.Vector3 block) {
		return this.BlockTouchingLand(Coordinate.FromChunkBlock(chunk, block));
	}
	/// <summary>
	/// Gives false unless the cell above is air. Then any horizontal neighbour that is not water,
	/// including an off-map neighbour that reads as air, makes it true.
	/// </summary>
	public bool BlockTouchingLand(Coordinate coordinate) {
		if(!(this.GetBlock(coordinate + Vector3i.up   ).properties is BlockAir  )) return false;
		//Note: The 'up' block must always be checked
		if(!(this.GetBlock(coordinate + Vector3i.left   ).properties is BlockWater)) return true;
		if(!(this.GetBlock(coordinate + Vector3i.right   ).properties is BlockWater)) return true;
		if(!(this.GetBlock(coordinate + Vector3i.forward).properties is BlockWater)) return true;
		if(!(this.GetBlock(coordinate + Vector3i.backward).properties is BlockWater)) return true;
		return false;
	}

	/// <summary>
	/// Returns the chunk object's world height plus y voxels.
	/// </summary>
	[Obsolete]
	public float GetBlockHeight(int chunk_x, int chunk_y, int chunk_z, int y) {
		UnityEngine.Vector3 chunkpos  = this.chunkArray[chunk_x, chunk_y, chunk_z].chunkObj.transform.position;
		UnityEngine.Vector3 blockpos  = new UnityEngine.Vector3(0, y*this.voxelSize, 0);
		float b = chunkpos.y + blockpos.y;
        return b;
    }

    /// <summary>
    /// Queues every mixed chunk for a rebuild and re-attaches the shared cap mesh to full-stone
    /// chunks. Renderer states are left as they are.
    /// </summary>
    public void RebuildAllChunks() {
        for(int cx = 0; cx < this.worldSize.x; cx++) {
            for(int cz = 0; cz < this.worldSize.z; cz++) {
                for(int cy = 0; cy < this.worldSize.y; cy++) {
                    if(!this.chunkArray[cx,cy,cz].fullStone && !this.chunkArray[cx,cy,cz].fullAir) {
                        this.slabUpdateQueue.Enqueue(new Vector3i(cx, cy, cz));
                    } else if(this.chunkArray[cx,cy,cz].fullStone) {
                        this.chunkArray[cx,cy,cz].chunkObj.GetComponent<UnityEngine.MeshFilter>().mesh  = this.fullStoneMesh;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Defaults: one cell of headroom to climb and three cells to drop.
    /// </summary>
    public Coordinate [] GetAllNeighborPositions(Coordinate coord) {
        return GetAllNeighborPositions(coord, 1, 3);
    }
    public Coordinate [] GetAllNeighborPositions(Coordinate coord, int aboveLimit) {
        return GetAllNeighborPositions(coord, aboveLimit, 3);
    }
    /// <summary>
    /// Returns the standing cells a unit at coord could move to in the surrounding 3×3 columns. A
    /// candidate must be walk-on, not water, and have two walk-through cells above it. The returned
    /// coordinate is the cell above the floor.
    /// </summary>
    public Coordinate [] GetAllNeighborPositions(Coordinate coord, int aboveLimit, int belowLimit) {
		List<Coordinate> realDestinations = new List<Coordinate>();
		IBlock start = this.GetBlock(coord);
		int WATER_AIR_ID = BlockProperties.BlockAir.getID()
		                  ,WATER_ID      = BlockProperties.BlockWater.getID()
		                  ,WATER_FLOW_ID = BlockProperties.BlockWaterFlowing.getID();
		IBlock rel = start.relative(0, 0, 0);
		// aboveLimit is cut to the clear headroom above the start. Example: with the cell at +1
		// blocked, aboveLimit becomes 0, so only floors below the start's level are checked.
		for(int y=1; y<=aboveLimit; y++) {
			if(!rel.relative(0, y, 0).properties.canUnitWalkThrough()) {
				aboveLimit = y-1;
				break;
			}
		}
        for(int x=-1; x<=+1; x++) {
            for(int z=-1; z<=+1; z++) {
                // Floors are searched from −belowLimit up to aboveLimit − 1. With the defaults and
                // clear headroom, that is −3 to 0.
                for(int y=-belowLimit; y<aboveLimit; y++) {
                    // In the unit's own column only floors three or more cells down are
                    // considered.
                    if(x==0 && y>=-2 && z==0) continue;
					IBlock unitPosition = start.relative(x, y, z);
                    int blockID = unitPosition.properties.getID();
                    if(blockID == WATER_ID || blockID == WATER_FLOW_ID) continue;
                    if(!unitPosition.properties.canUnitWalkOn()) continue;
                    if(   !unitPosition.relative(0, 1, 0).properties.canUnitWalkThrough()
                       || !unitPosition.relative(0, 2, 0).properties.canUnitWalkThrough()
					) continue;
                    realDestinations.Add(unitPosition.coordinate + Vector3i.up);
                }
            }
        }
        return realDestinations.ToArray();
    }

    /// <summary>
    /// Searches along direction for a cell with a floor below and air above, moving the offset up
    /// or down as it meets walls and drops. It returns that offset, or the zero vector when blocked
    /// or out of range.
    /// </summary>
    public UnityEngine.Vector3 GetEmptyNeighborPosition(UnityEngine.Vector3 cPos, UnityEngine.Vector3 bPos, UnityEngine.Vector3 direction, bool noWater) {
		Coordinate p = Coordinate.FromChunkBlock(cPos, bPos);
    	for(;;) {
        	int dest   = this.GetBlock(p + (Vector3i) direction                    ).properties.getID();
        	int destU  = this.GetBlock(p + (Vector3i) direction + Vector3i.up      ).properties.getID();
        	int destD  = this.GetBlock(p + (Vector3i) direction + Vector3i.down    ).properties.getID();
        	int destD2 = this.GetBlock(p + (Vector3i) direction + Vector3i.down * 2).properties.getID();
            // ID −98 in the target cell or under it stops the search.
            if(dest==-98 || destD==-98) return UnityEngine.Vector3.zero;
            // When noWater is set and the target is ID 80, the offset climbs up to six cells and
            // stops at the first non-zero ID. If the sixth is still zero, the search fails.
            if(noWater && dest == 80) { //80 == water
                for(int target0 = 0; target0 < 6; target0++) {
                    direction += UnityEngine.Vector3.up;
                    dest  = this.GetBlock(p + (Vector3i) direction                    ).properties.getID();
                    destU = this.GetBlock(p + (Vector3i) direction + Vector3i.up      ).properties.getID();
                    destD = this.GetBlock(p + (Vector3i) direction + Vector3i.down    ).properties.getID();

                    if(dest != 0) {
                        break;
                    }
                    if(target0 == 5) return UnityEngine.Vector3.zero;
                }
            }
            
            // A non-zero target drops the offset by two when both cells beneath it are zero, and
            // otherwise raises it by one.
            if (dest != 0) {
                if(destD == 0 && destD2 == 0) {
                    direction += UnityEngine.Vector3.down*2.0f;
                } else {
                    direction += UnityEngine.Vector3.up;
                }
            } else if (dest == 0) {
                if(destD == 0) {
                    direction += UnityEngine.Vector3.down;
                } else {
                    // Success: floor below and zero above. A floor of ID 80 only counts when
                    // noWater is false.
                    if(destD != 0 && destU == 0) {
                        if(destD != 80 || (noWater == false)) {
                            return direction;
                        }
					}
                    // destD is non-zero in this branch, so this condition always holds and any
                    // case not returned above gives zero.
                    if(destD != 0 && destU != 0 || (destD != 0 || destD == 80 && noWater)) {
                        return UnityEngine.Vector3.zero;
                    }
                }
            }
            
            // The offset may not reach layer 0 or the top layer, which also ends the loop.
            if(cPos.y + direction.y < 1 || cPos.y + direction.y > this.worldSize.y-2 ) {
                return UnityEngine.Vector3.zero;
            }
        }
    }
    
    /// <summary>
    /// Tries the eight horizontal neighbours, straight ones first, and stops at the first one
    /// WalkableBlock does not reject.
    /// </summary>
    public bool WalkableNeighbor(UnityEngine.Vector3 cPos, UnityEngine.Vector3 bPos, bool climbWalls, bool excludeWater, bool workCheck, bool underWater) {
        if(this.WalkableBlock(cPos, bPos, UnityEngine.Vector3.left   , climbWalls, excludeWater, workCheck, underWater) != -1) return true;
        if(this.WalkableBlock(cPos, bPos, UnityEngine.Vector3.right  , climbWalls, excludeWater, workCheck, underWater) != -1) return true;
        if(this.WalkableBlock(cPos, bPos, UnityEngine.Vector3.forward, climbWalls, excludeWater, workCheck, underWater) != -1) return true;
        if(this.WalkableBlock(cPos, bPos, UnityEngine.Vector3.back   , climbWalls, excludeWater, workCheck, underWater) != -1) return true;
        if(this.WalkableBlock(cPos, bPos, UnityEngine.Vector3.back + UnityEngine.Vector3.left  , climbWalls, excludeWater, workCheck, underWater) != -1) return true;
        if(this.WalkableBlock(cPos, bPos, UnityEngine.Vector3.back + UnityEngine.Vector3.right , climbWalls, excludeWater, workCheck, underWater) != -1) return true;
        if(this.WalkableBlock(cPos, bPos, UnityEngine.Vector3.forward + UnityEngine.Vector3.left , climbWalls, excludeWater, workCheck, underWater) != -1) return true;
        if(this.WalkableBlock(cPos, bPos, UnityEngine.Vector3.forward + UnityEngine.Vector3.right, climbWalls, excludeWater, workCheck, underWater) != -1) return true;
        return false;
    }

    /// <summary>
    /// Reads the farm flag of the cell at bPos + checkPos. Off-map cells give false, as in the
    /// road, livestock and being-worked checks below.
    /// </summary>
    public bool CheckForFarmBlock(UnityEngine.Vector3 cPos, UnityEngine.Vector3 bPos, UnityEngine.Vector3 checkPos) {
        int wchunk, hchunk, lchunk, wblock, hblock, lblock;
        if(!normalizeCoordinates(cPos, bPos + checkPos, out wchunk, out hchunk, out lchunk, out wblock, out hblock, out lblock)) {
            return false;
        }
        return this.chunkArray[wchunk, hchunk, lchunk].blocks[wblock, hblock, lblock].isFarm;
    }

    public bool CheckForRoadBlock(UnityEngine.Vector3 cPos, UnityEngine.Vector3 bPos, UnityEngine.Vector3 checkPos) {
    	int wchunk, hchunk, lchunk, wblock, hblock, lblock;
        if(!normalizeCoordinates(cPos, bPos + checkPos, out wchunk, out hchunk, out lchunk, out wblock, out hblock, out lblock)) {
            return false;
        }
        return this.chunkArray[wchunk, hchunk, lchunk].blocks[wblock, hblock, lblock].isRoad;
    }

    public bool CheckForLivestockBlock(UnityEngine.Vector3 cPos, UnityEngine.Vector3 bPos, UnityEngine.Vector3 checkPos) {
    	int wchunk, hchunk, lchunk, wblock, hblock, lblock;
        if(!normalizeCoordinates(cPos, bPos + checkPos, out wchunk, out hchunk, out lchunk, out wblock, out hblock, out lblock)) {
            return false;
        }
        return this.chunkArray[wchunk, hchunk, lchunk].blocks[wblock, hblock, lblock].isLivestock;
    }

    public bool BlockBeingWorked(UnityEngine.Vector3 cPos, UnityEngine.Vector3 bPos, UnityEngine.Vector3 checkPos) {
		int wchunk, hchunk, lchunk, wblock, hblock, lblock;
        if(!normalizeCoordinates(cPos, bPos + checkPos, out wchunk, out hchunk, out lchunk, out wblock, out hblock, out lblock)) {
            return false;
        }
        return this.chunkArray[wchunk, hchunk, lchunk].blocks[wblock, hblock, lblock].beingWorked;
    }

    /// <summary>
    /// Stores the flag in the cell's closedNode field. PathFinding sets it to true for every node
    /// it opens or closes and back to false when it finishes.
    /// </summary>
    public void NodeList(UnityEngine.Vector3 cPos, UnityEngine.Vector3 bPos, bool open) {
    	int wchunk, hchunk, lchunk, wblock, hblock, lblock;
        if(!normalizeCoordinates(cPos, bPos, out wchunk, out hchunk, out lchunk, out wblock, out hblock, out lblock)) {
            return;
        }
        this.chunkArray[wchunk, hchunk, lchunk].blocks[wblock, hblock, lblock].closedNode = open;
    }
    
    /// <summary>
    /// Off-map cells report true, so WalkableBlock treats them as already visited and rejects them.
    /// </summary>
    public bool NodeOnList(UnityEngine.Vector3 cPos, UnityEngine.Vector3 bPos, UnityEngine.Vector3 checkPos) {
    	int wchunk, hchunk, lchunk, wblock, hblock, lblock;
        if(!normalizeCoordinates(cPos, bPos + checkPos, out wchunk, out hchunk, out lchunk, out wblock, out hblock, out lblock)) {
            return true;
        }
        return this.chunkArray[wchunk, hchunk, lchunk].blocks[wblock, hblock, lblock].closedNode;
    }

    /// <summary>
    /// Looks for colliders in a 0.05 radius just above the cell, ignoring layers 8–11 (mask 0xF00).
    /// Colliders in unitColliders, such as the moving unit's own, do not count.
    /// </summary>
    public bool BlockObstructed(Coordinate coord, System.Collections.Generic.List<UnityEngine.Collider> unitColliders) {
        UnityEngine.LayerMask ignoreLayerMask = 0xF00;
        UnityEngine.Collider[] foundColliders = UnityEngine.Physics.OverlapSphere(coord.world+new UnityEngine.Vector3(0, 0.1f, 0), 0.05f, ~ignoreLayerMask);
        if(foundColliders.Length == 0) {
            return false;
        }
        foreach(UnityEngine.Collider c in foundColliders) {
            if(!unitColliders.Contains(c)) {
                return true;
            }
        }
        return false;
    }
    /// <summary>
    /// Same probe as above, but any collider found counts as obstructing.
    /// </summary>
    public bool BlockObstructed(Coordinate coord) {
        UnityEngine.LayerMask ignoreLayerMask = 0xF00;
        UnityEngine.Collider[] foundColliders = UnityEngine.Physics.OverlapSphere(coord.world+new UnityEngine.Vector3(0, 0.1f, 0), 0.05f, ~ignoreLayerMask);
        return foundColliders.Length > 0;
    }

    /// <summary>
    /// Convenience overload that ignores no colliders.
    /// </summary>
    public int WalkableBlock(UnityEngine.Vector3 cPos, UnityEngine.Vector3 bPos, UnityEngine.Vector3 check = default(UnityEngine.Vector3), bool climbWalls = false, bool cantWalkonWater = false, bool workCheck = false, bool underWater = false) {
        return this.WalkableBlock(cPos, bPos, check, climbWalls, cantWalkonWater, workCheck, underWater, new System.Collections.Generic.List<UnityEngine.Collider>());
    }
    
    public int WalkableBlock(UnityEngine.Vector3 cPos, UnityEngine.Vector3 bPos, UnityEngine.Vector3 check, bool climbWalls, bool cantWalkonWater, bool workCheck, bool underWater, UnityEngine.Collider ignoreCollider) {
        System.Collections.Generic.List<UnityEngine.Collider> ignoreColliders = new System.Collections.Generic.List<UnityEngine.Collider>();
        ignoreColliders.Add(ignoreCollider);
        return this.WalkableBlock(cPos, bPos, check, climbWalls, cantWalkonWater, workCheck, underWater, ignoreColliders);
    }
    
    /// <summary>
    /// Tests a step from cell bPos by check. Results: −1 blocked, 0 level step, 1 up one, 2 down
    /// one. With climbWalls, 100+n climbs n cells and −100−n drops onto a floor n cells down.
    /// PathFinding turns these codes into vertical moves.
    /// </summary>
    public int WalkableBlock(UnityEngine.Vector3 cPos, UnityEngine.Vector3 bPos, UnityEngine.Vector3 check, bool climbWalls, bool cantWalkonWater, bool workCheck, bool underWater, System.Collections.Generic.List<UnityEngine.Collider> ignoreColliders) {
        // bPos may lie outside 0–31 (PathFinding passes positions relative to its start chunk), so
        // it is shifted into range one chunk at a time. Example: x 40 → chunk +1, x 8.
        while(bPos.x < 0) {
            cPos.x--;
            bPos.x = this.chunkSize.x + bPos.x;
        }
        while(bPos.x > this.chunkSize.x-1) {
            cPos.x++;
            bPos.x = bPos.x - this.chunkSize.x;
        }
        while(bPos.z < 0) {
            cPos.z--;
            bPos.z = this.chunkSize.z + bPos.z;
        }
        while(bPos.z > this.chunkSize.z-1) {
            cPos.z++;
            bPos.z = bPos.z - this.chunkSize.z;
        }

        // A step that would leave the world on x or z is rejected.
        if(cPos.x == 0 && bPos.x + check.x < 0           ) { return -1; }
        if(cPos.x == this.worldSize.x-1) {
            if(bPos.x + check.x > this.chunkSize.x - 1 ) { return -1; }
        }
        if(cPos.z == 0 && bPos.z + check.z < 0          ) { return -1; }
        if(cPos.z == this.worldSize.z-1) {
            if(bPos.z + check.z > this.chunkSize.z - 1) { return -1; }
        }
        // A cell already opened or closed by the current search is not offered again.
        if(this.NodeOnList(cPos, bPos, check)) return -1;

		Coordinate c = Coordinate.FromChunkBlock(cPos, bPos);
    	// The IDs read: the cell below the start, and the target column from two below to two
    	// above.
    	int blockBelow2 = this.GetBlock(c                                       + Vector3i.down).properties.getID();
		int destination = this.GetBlock(c + (Vector3i) check                                   ).properties.getID();
		int destBelow   = this.GetBlock(c + (Vector3i) check + Vector3i.down                   ).properties.getID();
		int destBelow2  = this.GetBlock(c + (Vector3i) check + Vector3i.down    + Vector3i.down).properties.getID();
		int destAbove     = this.GetBlock(c + (Vector3i) check + Vector3i.up                     ).properties.getID();
		int destAbove2  = this.GetBlock(c + (Vector3i) check + Vector3i.up      + Vector3i.up  ).properties.getID();

		// Under water, ID 80 is read as 0 in all six cells.
		if(underWater) {
			if(blockBelow2 == 80) {
				blockBelow2 = 0;
			}
			if(destination == 80) {
				destination = 0;
			}
			if(destBelow   == 80) {
				destBelow = 0;
			}
			if(destBelow2  == 80) {
				destBelow2 = 0;
			}
			if(destAbove     == 80) {
				destAbove = 0;
			}
			if(destAbove2  == 80) {
				destAbove2 = 0;
			}
		}

        // Unless underwater or workCheck is set, a target of ID 80, or a zero target over ID 80,
        // is rejected.
        if(cantWalkonWater) {
			if(!underWater && !workCheck) {
				if (destination == 80 || (destination == 0 && destBelow == 80) ) { // 80 == water
					return -1;
				}
			}
		}

		// IDs 97 and 61 are read as 0 in the target column.
		if(destination == 97 || destination == 61) { destination = 0; }
		if(destBelow   == 97 || destBelow   == 61) { destBelow    = 0; }
		if(destBelow2  == 97 || destBelow2  == 61) { destBelow2   = 0; }
		if(destAbove     == 97 || destAbove     == 61) { destAbove      = 0; }
		if(destAbove2  == 97 || destAbove2  == 61) { destAbove2   = 0; }

        // Colliders are checked at the target's own level, before any vertical adjustment.
        if(this.BlockObstructed(Coordinate.FromChunkBlock(cPos, bPos + check), ignoreColliders)) {
            return -1;
        }

        // A cell being worked, at the target or one layer lower, blocks the step.
        if(this.BlockBeingWorked(cPos                   , bPos, check) ||
                 this.BlockBeingWorked(cPos + UnityEngine.Vector3.down, bPos, check)    ) return -1;

        if(destination == 98 || destBelow == 98) { return -1; }
        // A zero target boxed in by non-zero cells above and below has no room to stand.
        if(destAbove != 0 && destBelow != 0 && destination == 0) return -1;
        if((destination <= 65 && destination >= 62) || (destAbove <= 65 && destAbove >= 62) || (destBelow <= 65 && destBelow >= 62)) {
            return -1;
        }
        
        //test diagonals
        bool diagonalTest = false;
        // Diagonal steps check the two cells that share an edge with both start and target, so a
        // unit cannot cut a corner. Example: check (1,0,1) tests start+(0,0,1) and start+(1,0,0),
        // and each must be 0 or 97.
        if(UnityEngine.Mathf.Abs(check.x)==1.0f && UnityEngine.Mathf.Abs(check.z)==1.0f) {
            diagonalTest = true;
            if(check.x > 0) {
                if(check.z > 0) {
                    int chek1 = this.GetBlock(c + (Vector3i) check + Vector3i.left    ).properties.getID();
                    int chek2 = this.GetBlock(c + (Vector3i) check + Vector3i.backward).properties.getID();
                    if((chek1 != 0 && chek1 != 97) || (chek2 != 0 && chek2 != 97)) {
                        return -1;
                    }
                } else {
                    int chek1 = this.GetBlock(c + (Vector3i) check + Vector3i.left   ).properties.getID();
                    int chek2 = this.GetBlock(c + (Vector3i) check + Vector3i.forward).properties.getID();
                    if((chek1 != 0 && chek1 != 97) || (chek2 != 0 && chek2 != 97)) {
                        return -1;
                    }
                }
            } else {
                if(check.z > 0) {
                    int chek1 = this.GetBlock(c + (Vector3i) check + Vector3i.right   ).properties.getID();
                    int chek2 = this.GetBlock(c + (Vector3i) check + Vector3i.backward).properties.getID();
                    if((chek1 != 0 && chek1 != 97) || (chek2 != 0 && chek2 != 97)) {
                        return -1;
                    }
                } else {
                    int chek1 = this.GetBlock(c + (Vector3i) check + Vector3i.right  ).properties.getID();
                    int chek2 = this.GetBlock(c + (Vector3i) check + Vector3i.forward).properties.getID();
                    if((chek1 != 0 && chek1 != 97) || (chek2 != 0 && chek2 != 97)) {
                        return -1;
                    }
                }
            }
        }
        
        // A non-zero target needs a climb: with climbWalls the wall is scaled, without it only a
        // one-cell step up is allowed.
        if(destination != 0) { // Adjacent block is solid
            if(climbWalls) {
                int offset = 0;
                // Rises until the target column is empty, and needs the start column clear at each
                // height. Example: target solid at 0 and +1 and empty at +2 → returns 102, and
                // PathFinding moves the node up 2.
                while(destination != 0) { // Test blocks above until you hit an air block
                    offset++;
                    destination = this.GetBlock(c + (Vector3i) check + Vector3i.up * offset).properties.getID();
                    if(this.GetBlock(c + Vector3i.up * offset).properties.getID() != 0) {
                        return -1; //Must have air above the block you are trying to climb up
                    }
                }
                return 100 + offset;
            } else {
            	// Without climbing, the cell over the target and the one over that must both be
            	// zero, and the raised position must not already be visited.
            	if(destAbove != 0) {
            		return -1; //Must have air above the block you are trying to climb up
            	}
                if(destAbove2 == 0 && !NodeOnList(cPos + UnityEngine.Vector3.up, bPos, check)) { //Destination is +1 tall and we have room for 2 blocks above us
            		// The step up is refused when the cell under the start is ID 80, unless
            		// workCheck is set.
            		if(workCheck || blockBelow2 != 80) { // 80 == water
                    	return 1; // Destination is +1 tall
                    }
                }
                return -1;
            }
        } else {
            // A zero target over a zero cell is a drop: one cell down gives 2, deeper drops need
            // climbWalls or workCheck.
            if(destBelow == 0) { //Air block below the destination
                if(destBelow2 == -99) { return -1; }
                if(destBelow2 == 0) {   //2 Blocks below the destination is air as well
                    // For work checks, a two-cell drop is accepted when the cell three below is
                    // non-zero.
                    if(workCheck) { // This takes care of farming
                        int b = this.GetBlock(c + (Vector3i) check + Vector3i.down*3).properties.getID();
                        if(b == 0) {
                            return -1;
                        }
                        return 1;
                    }
                    // Counts down from the target until a non-zero cell is found. Example: floor
                    // three cells down → offset 3 → −103, and PathFinding moves the node down
                    // −(−103+101) = 2, onto that floor.
                    if(climbWalls) { // Find floor below air (stairs down)
                        int offset = 0;
                        while(destination == 0) {
                            check += UnityEngine.Vector3.down;
                            offset++;
                            destination = this.GetBlock(c + (Vector3i) check).properties.getID();
                        }
                        return -100 - offset;
                    }
                    return -1;
                } else { //One air block below and beyond that it is not air
                    // The cell two below is the floor of a one-step drop. IDs 62–65 or 80 there,
                    // or an already visited lower position, refuse it.
                    if((destBelow2 <= 65 && destBelow2 >= 62) || (destBelow2 == 80 || NodeOnList(cPos + UnityEngine.Vector3.down, bPos, check))) { // Cannot swim upwards to cross 1 lane of water
                        return -1;
                    }
                    // Diagonal drops also need the two corner cells at the lower level to be zero.
                    if(diagonalTest) {
                        if(check.x > 0) {
                            if(check.z > 0) {
                                if(this.GetBlock(c + (Vector3i) check + Vector3i.down + Vector3i.left    ).properties.getID() != 0
                                  || this.GetBlock(c + (Vector3i) check + Vector3i.down + Vector3i.backward).properties.getID() != 0) {
                                    return -1;
                                }
                            } else {
                                if(this.GetBlock(c + (Vector3i) check + Vector3i.down + Vector3i.left   ).properties.getID() != 0
                                  || this.GetBlock(c + (Vector3i) check + Vector3i.down + Vector3i.forward).properties.getID() != 0) {
                                    return -1;
                                }
                            }
                        } else {
                            if(check.z > 0) {
                                if(this.GetBlock(c + (Vector3i) check + Vector3i.down + Vector3i.right   ).properties.getID() != 0
                                  || this.GetBlock(c + (Vector3i) check + Vector3i.down + Vector3i.backward).properties.getID() != 0) {
                                    return -1;
                                }
                            } else {
                                if(this.GetBlock(c + (Vector3i) check + Vector3i.down + Vector3i.right  ).properties.getID() != 0
                                  || this.GetBlock(c + (Vector3i) check + Vector3i.down + Vector3i.forward).properties.getID() != 0) {
                                    return -1;
                                }
                            }
                        }
                    }
                    return 2; //Destination is -1 tall
                }
            }
            // Zero target with something under it: a level step.
            return 0;
        }
    }

    /// <summary>
    /// Finds the chunk's child object at the cell's centre position, which is where
    /// CreateMeshBlocks places models. The match uses exact vector equality.
    /// </summary>
    public UnityEngine.Transform GetObjAtPosition(UnityEngine.Vector3 cPos, UnityEngine.Vector3 bPos, UnityEngine.Vector3 checkPos) {
		int wchunk, hchunk, lchunk, wblock, hblock, lblock;
    	if(!normalizeCoordinates(cPos, bPos + checkPos, out wchunk, out hchunk, out lchunk, out wblock, out hblock, out lblock)) {
            return null;
        }

        UnityEngine.Vector3 targetBlockPos = new UnityEngine.Vector3((wblock+0.5f)*this.voxelSize, hblock*this.voxelSize, (lblock+0.5f)*this.voxelSize);

        foreach(UnityEngine.Transform i in this.chunkArray[wchunk, hchunk, lchunk].childObjects) {
            if(i.localPosition == targetBlockPos) {
                return i;
            }
        }
        return null;
    }

    /// <summary>
    /// Destroys child objects at the cell's local centre when val is one of the listed negative
    /// IDs. When fire is set, a farm cell also has its farm state changed to −99.
    /// </summary>
    public void RemoveObj(int chunk_x, int chunk_y, int chunk_z, int x, int y, int z, int val, bool fire) {
        UnityEngine.Vector3 objPos = new UnityEngine.Vector3(x*this.voxelSize, y*this.voxelSize, z*this.voxelSize);
        objPos.x += this.voxelSize/2.0f;
        objPos.z += this.voxelSize/2.0f;
        
        if((val < -40 && val > -57) || 
              val == -19 || 
              val == -75 || 
              val == -76 || 
              val == -60) {
                  
            for(int i=0; i < this.chunkArray[chunk_x, chunk_y, chunk_z].childObjects.Count; i++) {
                  
                if(this.chunkArray[chunk_x, chunk_y, chunk_z].childObjects[i].localPosition == objPos) {
                    UnityEngine.Object.Destroy(this.chunkArray[chunk_x, chunk_y, chunk_z].childObjects[i].gameObject);
                    this.chunkArray[chunk_x, chunk_y, chunk_z].childObjects.RemoveAt(i);
                }
            }
        }

        if(fire && this.CheckForFarmBlock(new UnityEngine.Vector3(chunk_x, chunk_y, chunk_z), new UnityEngine.Vector3(x, y, z), UnityEngine.Vector3.zero)) {
            AManager<DesignManager>.getInstance().ChangeFarmState(new UnityEngine.Vector3(chunk_x, chunk_y, chunk_z), new UnityEngine.Vector3(x, y, z), -99);
        }
    }

    /// <summary>
    /// Turns a full-stone chunk into an ordinary one. Each cell keeps its stored type (stone after
    /// a load) and gets a new set of ore rolls, each overwriting the last. The cap renderer is
    /// turned back on; remeshing is left to the callers' queueing.
    /// </summary>
    public void BreakFullStone(UnityEngine.Vector3 cPos) {
        for(int x = 0; x < this.chunkSize.x; x++) {
            for(int z = 0; z < this.chunkSize.z; z++) {
                if(cPos.y <= 4 && UnityEngine.Random.value <= 0.001) { // Place mithril ore below Y=4 (Stone Mid)
                    this.chunkArray[(int)cPos.x,(int) cPos.y, (int)cPos.z].blocks[x,0,z].blockType = BlockProperties.BlockMithrilOre.getID();
                }
                int chance = UnityEngine.Random.Range(0, 500);
                if(chance < 1 && cPos.y < 8) { // Place diamond ore below Y=8 (Stone Mid)
                    this.chunkArray[(int)cPos.x, (int)cPos.y, (int)cPos.z].blocks[x,0,z].blockType = 71;
                }
                
                chance = UnityEngine.Random.Range(0, 500);
                if(chance < 3 && cPos.y < 24) { // Place gold ore below Y=24 (Stone Upper)
                    this.chunkArray[(int)cPos.x, (int)cPos.y, (int)cPos.z].blocks[x,0,z].blockType = 70;
                }
                
                chance = UnityEngine.Random.Range(0, 100);
                if(chance < AManager<WorldManager>.getInstance().mineralIron) {
                    this.chunkArray[(int)cPos.x, (int)cPos.y, (int)cPos.z].blocks[x,0,z].blockType = 69;
                }
                
                chance = UnityEngine.Random.Range(0, 100);
                if(chance < AManager<WorldManager>.getInstance().mineralTin) {
                    this.chunkArray[(int)cPos.x, (int)cPos.y, (int)cPos.z].blocks[x,0,z].blockType = 68;
                }
                
                chance = UnityEngine.Random.Range(0, 100);
                if(chance < AManager<WorldManager>.getInstance().mineralCopper) {
                    this.chunkArray[(int)cPos.x, (int)cPos.y, (int)cPos.z].blocks[x,0,z].blockType = 67;
                }
                
                chance = UnityEngine.Random.Range(0, 100);
                if(chance < AManager<WorldManager>.getInstance().mineralCoal) {
                    this.chunkArray[(int)cPos.x, (int)cPos.y, (int)cPos.z].blocks[x,0,z].blockType = 66;
                }
            }
        }
        // Once the flag is cleared, Block.properties reads the stored cell types of this chunk
        // instead of reporting stone for every cell.
        this.chunkArray[(int)cPos.x, (int)cPos.y, (int)cPos.z].fullStone = false;
        this.chunkArray[(int)cPos.x, (int)cPos.y, (int)cPos.z].chunkObj.renderer.enabled = true;
    }

    /// <summary>
    /// Subtracts damage from the cell's stored health. Example: health 5 and damage 2 → hp 3 is
    /// stored and null returned. Damage 7 → hp 0, the cell becomes water or air, and the old type
    /// is returned.
    /// </summary>
    public BlockProperties DamageBlock(Coordinate cood, float damage, out float hp) {
    	ChunkData c = this.chunkArray[cood.chunk.x, cood.chunk.y, cood.chunk.z];
    	hp = c.blocks[cood.block.x, cood.block.y, cood.block.z].blockHP - damage;
    	if(hp > 0) {
    		c.blocks[cood.block.x, cood.block.y, cood.block.z].blockHP = hp;
    		return null;
    	} else {
    		// The removed cell becomes water when any neighbour is water, registered with
    		// WaterManager, and air otherwise.
    		hp = 0;
    		BlockProperties result = BlockProperties.blocks[c.blocks[cood.block.x, cood.block.y, cood.block.z].blockType];
			if(this.BlockTouchingWater(cood)) {
				UnityEngine.Debug.Log("Block touching Water");
				AManager<WaterManager>.getInstance().AddWaterBlock((UnityEngine.Vector3) cood.chunk, (UnityEngine.Vector3) cood.block, true, false);
				this.SetBlock(cood, BlockProperties.BlockWater);
			} else {
				this.SetBlock(cood, BlockProperties.BlockAir);
			}
			return result;
		}
    }
    /// <summary>
    /// Same water-or-air replacement as DamageBlock, without any health check.
    /// </summary>
    public void DestroyBlock(Coordinate coord) {
		if(this.BlockTouchingWater(coord)) {
			UnityEngine.Debug.Log("Block touching Water");
			AManager<WaterManager>.getInstance().AddWaterBlock((UnityEngine.Vector3) coord.chunk, (UnityEngine.Vector3) coord.block, true, false);
			this.SetBlock(coord, BlockProperties.BlockWater);
		} else {
			SetBlock(coord, BlockProperties.BlockAir);
		}
	}
    /// <summary>
    /// Damages the cell at bPos + targetPos and returns an item value. 0 means off-map or not
    /// destroyed, −1 means the cell was ID 0, and any other value comes from the destroyed ID.
    /// </summary>
    public int DamageBlock(UnityEngine.Vector3 cPos, UnityEngine.Vector3 bPos, UnityEngine.Vector3 targetPos, float damage) {
        // -1 = nothing happened, otherwise the item given by the destroyed block (0 = none or not destroyed)
        int chunk_x, chunk_y, chunk_z, cx, cy, cz;

        #region chunkBlockNormalization
        if(!normalizeCoordinates(cPos, bPos + targetPos, out chunk_x, out chunk_y, out chunk_z, out cx, out cy, out cz)) {
            return 0;
        }
        #endregion

        int giveBlock = 0;
        
        // A full-stone chunk is broken first, so the cell's own stored type and health are the
        // ones damaged.
        if(this.chunkArray[chunk_x, chunk_y, chunk_z].fullStone) {
            this.BreakFullStone(new UnityEngine.Vector3(chunk_x, chunk_y, chunk_z));
        }
        
        int targetBlock = this.chunkArray[chunk_x, chunk_y, chunk_z].blocks[cx, cy, cz].blockType;
        if(targetBlock != 0) {
            this.chunkArray[chunk_x, chunk_y, chunk_z].blocks[cx, cy, cz].blockHP -= damage; // Take damage
            
            if(this.chunkArray[chunk_x, chunk_y, chunk_z].blocks[cx, cy, cz].blockHP <= 0) {
                if(targetBlock < 0) { // Remove objs
                    // Negative IDs have model objects to remove. Damage of exactly 9999 is passed
                    // on as the fire flag.
                    this.RemoveObj(chunk_x, chunk_y, chunk_z, cx, cy, cz, targetBlock, damage == 9999);
                }
                // Maps the destroyed ID to the value returned. The default branch covers ranges:
                // −56 to −41 give 1, IDs 66–71 give themselves, −75 and −76 give 127, and −60
                // gives 133. Unlisted IDs give 0.
                switch(targetBlock) {
                    case 1: giveBlock = 1; break;//grass
                    case 2: giveBlock = 1; break;//stone
                    case 3: giveBlock = 1; break;//sand
                    case 4: giveBlock = 1; break;//dirt
                    case 5: giveBlock = 1; break;//water
                    case 6: giveBlock = 4; break;//tree
                    case 7: giveBlock = 1; break;//shrub
                    case 8: giveBlock = 8; break;//Sulfurore
                    case 9: giveBlock = 8; break;//Bauxiteore
                    case 11: giveBlock = 1; break; //wetsand
                    case 12: giveBlock = 1; break; //wildgrass
                    case 13: giveBlock = 45; break; //slopew
                    case 14: giveBlock = 46; break; //slopeh
                    case 15: giveBlock = 47; break; //slopei
                    case 16: giveBlock = 48; break; //slopes
                    case 17: giveBlock = 49; break; //slopee
                    case 18: giveBlock = 44; break; //slopeg
                    case 19: giveBlock = 5; break; //slopeg
                    case 20: giveBlock = 2; break; // true stone
                    case 21: giveBlock = 26; break; // cliffn
                    case 22: giveBlock = 26; break; // cliffs (cliffn)
                    case 23: giveBlock = 27; break; //Low Wall (cliffe)
                    case 24: giveBlock = 24; break; // wall
                    case 25: giveBlock = 25; break; //Low Walln
                    case 26: giveBlock = 30; break; //Low Walle
                    case 27: giveBlock = 27; break; //Low Walle (cliffe)
                    case 28: giveBlock = 50; break; // Sandstone
                    case 29: giveBlock = 51; break; // Sandstonecut
                    case 30: giveBlock = 52; break; // Sandstonestairs
                    case 31: giveBlock = 53; break; // Sandstonepole
                    case 40: giveBlock = 1; break; // Grass + Shrub!
                    case 60: giveBlock = 133; break; //compost
                    case 75: case 76: giveBlock = 127; break;
                    default:
                        if(targetBlock < -40 && targetBlock > -57) {
                            giveBlock = 1;
                        } else if(targetBlock > 65 && targetBlock < 72) {
                            giveBlock = targetBlock;
                        } else if(targetBlock == -75 || targetBlock == -76) {
                            giveBlock = 127;
                        } else if(targetBlock == -60) {
                            giveBlock = 133;
                        }
                        break;
                }
                
                // The destroyed cell becomes water when touching water and air otherwise. SetBlock
                // fires the events and queues the rebuilds.
                BlockProperties setBlock = BlockProperties.BlockAir;
                if(this.BlockTouchingWater(Coordinate.FromChunkBlock(new Vector3i(chunk_x, chunk_y, chunk_z), new Vector3i(cx, cy, cz)))) {
                    UnityEngine.Debug.Log("Block touching Water");
                    setBlock = BlockProperties.BlockWater;
                    AManager<WaterManager>.getInstance().AddWaterBlock(new UnityEngine.Vector3(chunk_x, chunk_y, chunk_z), new UnityEngine.Vector3(cx, cy, cz), true, false);
                }
				this.SetBlock(Coordinate.FromChunkBlock(chunk_x, chunk_y, chunk_z, cx, cy, cz), setBlock);
			} else {
                giveBlock = 0;
            }
        } else {
            giveBlock = -1;
        }
        return giveBlock;
    }

	/// <summary>
	/// No new metadata; see the array overload.
	/// </summary>
	public bool SetBlock(Coordinate coordinate, BlockProperties newBlock) {
		return this.SetBlock(coordinate, newBlock, new IBlockData[0]);
	}
	public bool SetBlock(Coordinate coordinate, BlockProperties newBlock, IBlockData blockData) {
		return this.SetBlock(coordinate, newBlock, new IBlockData[] {blockData});
	}
	/// <summary>
	/// Replaces a cell's type and metadata, firing pre and post events, and queues the chunk and
	/// its neighbours for rebuilding. Returns false when nothing would change or newBlock is null.
	/// </summary>
	public bool SetBlock(Coordinate coordinate, BlockProperties newBlock, IBlockData[] newBlockData) {
		if(newBlock == null) { return false; }
		int chunk_x = coordinate.chunk.x;
		int chunk_y = coordinate.chunk.y;
		int chunk_z = coordinate.chunk.z;
		int block_x = coordinate.block.x;
		int block_y = coordinate.block.y;
		int block_z = coordinate.block.z;
		ChunkData chunk = this.chunkArray[chunk_x, chunk_y, chunk_z];
		BlockProperties oldBlock = null;
		// Negative stored IDs have no table entry, so oldBlock stays null for them.
		if(chunk.blocks[block_x, block_y, block_z].blockType >= 0) {
			oldBlock     = BlockProperties.blocks[chunk.blocks[block_x, block_y, block_z].blockType];
		}
		List<IBlockData> oldBlockData;
		this.blockData.TryGetValue(coordinate.absolute, out oldBlockData);
		// Same type with no old and no new metadata, or with identical metadata, is a no-op.
		// Example: same type with old metadata and an empty new array goes ahead, which drops the
		// old non-persistent metadata.
		if(newBlock == oldBlock) {
			if(oldBlockData == null || oldBlockData.Count == 0) {
				if(newBlockData == null || newBlockData.Length == 0) {
					return false;
				}
			}
			if(oldBlockData != null && newBlockData != null) {
				if(oldBlockData.SequenceEqual(newBlockData)) {
					return false;
				}
			}
		}
		// Pre-event listeners may swap the block; the replacement from the event is what gets
		// stored.
		EventBlockSet ebs = new EventBlockSet(coordinate, oldBlock, newBlock);
		EventManager.getInstance().InvokePre(ebs);
		newBlock   = ebs.newBlock;
		//Remove removable data
		if(oldBlockData != null) {
			// Only IBlockDataPersistent entries survive a type change. A copy is iterated so that
			// removing entries is safe.
			foreach(var i in oldBlockData.ToArray()) {
				if(!(i is IBlockDataPersistent)) {
					oldBlockData.Remove(i);
				}
			}
		}
		if(newBlockData != null && newBlockData.Length > 0) {
			if(oldBlockData == null) {
				oldBlockData = new List<IBlockData>();
				this.blockData[coordinate.absolute] = oldBlockData;
			}
			oldBlockData.AddRange(newBlockData);
		}
		// An emptied list is dropped, keeping the rule that blockData has no empty lists.
		if(oldBlockData != null && oldBlockData.Count == 0) {
			this.blockData.Remove(coordinate.absolute);
		}
		// A water cell being replaced is taken out of the water simulation.
		if(oldBlock == BlockProperties.BlockWater) {
			AManager<WaterManager>.getInstance().RemoveWaterBlock(new UnityEngine.Vector3(chunk_x, chunk_y, chunk_z), new UnityEngine.Vector3(block_x, block_y, block_z));
		}
		// The chunk can no longer be fullAir. fullStone is not changed here, so a full-stone chunk
		// keeps reading as stone until BreakFullStone clears the flag, as DamageBlock does
		// beforehand.
		chunk.fullAir = false;
		chunk.blocks[block_x, block_y, block_z].blockType = newBlock.getID();
		// Health resets to the new type's full durability.
		chunk.blocks[block_x, block_y, block_z].blockHP   = newBlock.getDurability();
		EventManager.getInstance().InvokePost(ebs);

		this.UpdateBlock(coordinate);
		return true;
    }

	/// <summary>
	/// Updates the block and all touching chunks, "breaking" full stone chunks when neccessary
	/// </summary>
	public void UpdateBlock(Coordinate coordinate) {
		// The edited chunk is always queued; the neighbour checks below add chunks whose faces
		// touch the edited cell.
		this.slabUpdateQueue.Enqueue(coordinate.chunk);

        int block_x = coordinate.block.x;
        int block_y = coordinate.block.y;
        int block_z = coordinate.block.z;
        int chunk_x = coordinate.chunk.x;
        int chunk_y = coordinate.chunk.y;
        int chunk_z = coordinate.chunk.z;
        // Only a transparent new block breaks neighbouring full-stone chunks, because only then
        // can their hidden faces be seen.
        bool transparent = this.GetBlock(coordinate).properties.isTransparent();
        // A cell on the low x edge also queues the chunk across that edge and the chunks above and
        // below it. Example: cell x 0 in chunk (3,20,5) queues (2,20,5), (2,19,5) and (2,21,5),
        // plus (3,19,5) and (3,21,5) at the end.
        if(block_x == 0 && chunk_x > 0) {
        	Vector3i p = new Vector3i(chunk_x-1, chunk_y, chunk_z);
            if(this.chunkArray[p.x, p.y, p.z].fullStone && transparent) {
                this.BreakFullStone((UnityEngine.Vector3) p);
            }
            this.slabUpdateQueue.Enqueue(p);
            if(chunk_y > 0) {
            	Vector3i p1 = new Vector3i(chunk_x-1, chunk_y-1, chunk_z);
                if(this.chunkArray[p1.x, p1.y, p1.z].fullStone && transparent) {
                    this.BreakFullStone((UnityEngine.Vector3) p1);
                }
                this.slabUpdateQueue.Enqueue(p1);
            }
            if(chunk_y < this.worldSize.y-1) {
            	Vector3i p2 = new Vector3i(chunk_x-1, chunk_y+1, chunk_z);
                if(this.chunkArray[p2.x, p2.y, p2.z].fullStone && transparent) {
                    this.BreakFullStone((UnityEngine.Vector3) p2);
                }
                this.slabUpdateQueue.Enqueue(p2);
            }
        }
        if(block_x == this.chunkSize.x-1 && chunk_x < this.worldSize.x-1) {
        	Vector3i p = new Vector3i(chunk_x+1, chunk_y, chunk_z);
            if(this.chunkArray[p.x, p.y, p.z].fullStone && transparent) {
                this.BreakFullStone((UnityEngine.Vector3) p);
            }
            this.slabUpdateQueue.Enqueue(p);
            if(chunk_y > 0) {
            	Vector3i p1 = new Vector3i(chunk_x+1, chunk_y-1, chunk_z);
                if(this.chunkArray[p1.x, p1.y, p1.z].fullStone && transparent) {
                    this.BreakFullStone((UnityEngine.Vector3) p1);
                }
                this.slabUpdateQueue.Enqueue(p1);
            }
            if(chunk_y < this.worldSize.y-1) {
            	Vector3i p2 = new Vector3i(chunk_x+1, chunk_y+1, chunk_z);
                if(this.chunkArray[p2.x, p2.y, p2.z].fullStone && transparent) {
                    this.BreakFullStone((UnityEngine.Vector3) p2);
                }
                this.slabUpdateQueue.Enqueue(p2);
            }
        }
        if(block_z == 0 && chunk_z > 0) {
        	Vector3i p = new Vector3i(chunk_x, chunk_y, chunk_z-1);
            if(this.chunkArray[p.x, p.y, p.z].fullStone && transparent) {
                this.BreakFullStone((UnityEngine.Vector3) p);
            }
            this.slabUpdateQueue.Enqueue(p);
            if(chunk_y > 0) {
            	Vector3i p1 = new Vector3i(chunk_x, chunk_y-1, chunk_z-1);
                if(this.chunkArray[p1.x, p1.y, p1.z].fullStone && transparent) {
                    this.BreakFullStone((UnityEngine.Vector3) p1);
                }
                this.slabUpdateQueue.Enqueue(p1);
            }
            if(chunk_y < this.worldSize.y-1) {
            	Vector3i p2 = new Vector3i(chunk_x, chunk_y+1, chunk_z-1);
                if(this.chunkArray[p2.x, p2.y, p2.z].fullStone && transparent) {
                    this.BreakFullStone((UnityEngine.Vector3) p2);
                }
                this.slabUpdateQueue.Enqueue(p2);
            }
        }
        if(block_z == this.chunkSize.z-1 && chunk_z < this.worldSize.z-1) {
        	Vector3i p = new Vector3i(chunk_x, chunk_y, chunk_z+1);
            if(this.chunkArray[p.x, p.y, p.z].fullStone && transparent) {
                this.BreakFullStone((UnityEngine.Vector3) p);
            }
            this.slabUpdateQueue.Enqueue(p);
            if(chunk_y > 0) {
            	Vector3i p1 = new Vector3i(chunk_x, chunk_y-1, chunk_z+1);
                if(this.chunkArray[p1.x, p1.y, p1.z].fullStone && transparent) {
                    this.BreakFullStone((UnityEngine.Vector3) p1);
                }
                this.slabUpdateQueue.Enqueue(p1);
            }
            if(chunk_y < this.worldSize.y-1) {
            	Vector3i p2 = new Vector3i(chunk_x, chunk_y+1, chunk_z+1);
                if(this.chunkArray[p2.x, p2.y, p2.z].fullStone && transparent) {
                    this.BreakFullStone((UnityEngine.Vector3) p2);
                }
                this.slabUpdateQueue.Enqueue(p2);
            }
        }
        // The layers directly below and above are always queued, and are broken when full stone
        // and the new block is transparent.
        if(chunk_y > 0) {
            Vector3i p = new Vector3i(chunk_x, chunk_y-1, chunk_z);
            if(this.chunkArray[p.x, p.y, p.z].fullStone && transparent) {
                this.BreakFullStone((UnityEngine.Vector3) p);
            }
            this.slabUpdateQueue.Enqueue(p);
        }
        if(chunk_y < this.worldSize.y-1) {
            Vector3i p = new Vector3i(chunk_x, chunk_y+1, chunk_z);
            if(this.chunkArray[p.x, p.y, p.z].fullStone && transparent) {
                this.BreakFullStone((UnityEngine.Vector3) p);
            }
	        this.slabUpdateQueue.Enqueue(p);
        }
    }

    /// <summary>
    /// Straight-line distance between two cell centres in world units; the voxel size 0.2 is used
    /// directly here.
    /// </summary>
    public float GetDistance(UnityEngine.Vector3 chunk1, UnityEngine.Vector3 block1, UnityEngine.Vector3 chunk2, UnityEngine.Vector3 block2) {
        UnityEngine.Vector3 worldPos1 = this.chunkArray[(int)chunk1.x, (int)chunk1.y, (int)chunk1.z].chunkObj.position;
        worldPos1 += new UnityEngine.Vector3(block1.x*0.2f+0.5f*0.2f, block1.y*0.2f+0.5f*0.2f, block1.z*0.2f+0.5f*0.2f);

        UnityEngine.Vector3 worldPos2 = this.chunkArray[(int)chunk2.x, (int)chunk2.y, (int)chunk2.z].chunkObj.position;
        worldPos2 += new UnityEngine.Vector3(block2.x*0.2f+0.5f*0.2f, block2.y*0.2f+0.5f*0.2f, block2.z*0.2f+0.5f*0.2f);
        return UnityEngine.Vector3.Distance(worldPos1, worldPos2);
    }

    /// <summary>
    /// Cell centre in world space: the chunk object's origin plus half a voxel past the cell's
    /// corner on every axis.
    /// </summary>
    public UnityEngine.Vector3 GetWorldPosition(UnityEngine.Vector3 chunkPos, UnityEngine.Vector3 blockPos) {
        UnityEngine.Vector3 worldPos;
        worldPos.x = this.chunkArray[(int)chunkPos.x, (int)chunkPos.y, (int)chunkPos.z].chunkObj.position.x + blockPos.x * this.voxelSize + this.voxelSize/2.0f;
        worldPos.y = this.chunkArray[(int)chunkPos.x, (int)chunkPos.y, (int)chunkPos.z].chunkObj.position.y + blockPos.y * this.voxelSize + this.voxelSize/2.0f;
        worldPos.z = this.chunkArray[(int)chunkPos.x, (int)chunkPos.y, (int)chunkPos.z].chunkObj.position.z + blockPos.z * this.voxelSize + this.voxelSize/2.0f;
        return worldPos;
    }

    /// <summary>
    /// Marches from my cell's centre towards the target in steps of 0.1 units. It returns true on
    /// reaching within 0.3 of the target cell, and false on leaving the world, on blocking cells,
    /// or after about 1000 steps. Each outcome draws a colour-coded debug line.
    /// </summary>
    public bool CheckLOS(UnityEngine.Vector3 myChunk, UnityEngine.Vector3 myBlock, UnityEngine.Vector3 targetChunk, UnityEngine.Vector3 targetBlock, bool heightCheck = false, UnityEngine.Vector3 walkingDirection = default(UnityEngine.Vector3), bool structureBlock = false, bool unitBlock = false) {
        // With heightCheck, targets more than one layer above or below are refused without
        // marching.
        if(UnityEngine.Mathf.Abs(myChunk.y - targetChunk.y) > 1 && heightCheck) {
            UnityEngine.Debug.DrawLine(this.GetWorldPosition(myChunk, myBlock), this.GetWorldPosition(targetChunk, targetBlock), UnityEngine.Color.magenta, 3);
            return false;
        }
        
        // The target is shifted by walkingDirection and wrapped into the neighbouring chunk on x
        // or z when needed; only one chunk of wrap is handled.
        targetBlock += walkingDirection;
        if(targetBlock.x < 0) {
            targetBlock.x += this.chunkSize.x;
            targetChunk.x -= 1;
        } else if(targetBlock.x > this.chunkSize.x - 1) {
            targetBlock.x -= this.chunkSize.x;
            targetChunk.x += 1;
        }
        if(targetBlock.z < 0) {
            targetBlock.z += this.chunkSize.z;
            targetChunk.z -= 1;
        } else if(targetBlock.z > this.chunkSize.z - 1) {
            targetBlock.z -= this.chunkSize.z;
            targetChunk.z += 1;
        }
        
        UnityEngine.Vector3 newWorldPos = this.GetWorldPosition(myChunk, myBlock);
        UnityEngine.Vector3 dir = this.GetWorldPosition(targetChunk, targetBlock) - newWorldPos;
      
        dir.Normalize();

		int i = 0;
		Coordinate start = Coordinate.FromChunkBlock(myChunk, myBlock);
		Coordinate end   = Coordinate.FromChunkBlock(targetChunk, targetBlock);

        while(true) {
            // Steps of 0.1 are half a voxel, so every cell along the way is sampled at least once.
            newWorldPos += dir * 0.1f;
			Coordinate blockPosition = Coordinate.FromWorld(newWorldPos);
			UnityEngine.Vector3 chunk = (UnityEngine.Vector3) blockPosition.chunk;
			UnityEngine.Vector3 block = (UnityEngine.Vector3) blockPosition.block;
            if(this.BrokenPosition(chunk, block)) {
                return false;
            }
            // Null block types are read as air.
            int liveBlock    = (this.GetBlock(blockPosition                        ).properties ?? BlockProperties.BlockAir).getID();
            int standingBlock= (this.GetBlock(blockPosition + Vector3i.down).properties ?? BlockProperties.BlockAir).getID();
            // A cell of ID 62, 63 or 64 under the current point blocks the line.
            if(standingBlock == 62 || standingBlock == 64 || standingBlock == 63) {
                UnityEngine.Debug.DrawLine(this.GetWorldPosition(myChunk, myBlock), newWorldPos, UnityEngine.Color.red, 3); // stand on blocker
                return false;
            }
            bool los_isObstructed = false;
            if(structureBlock && UnityEngine.Mathf.Abs(liveBlock) == 98) los_isObstructed = true;
            if(los_isObstructed) {
                UnityEngine.Debug.DrawLine(this.GetWorldPosition(myChunk, myBlock), newWorldPos, UnityEngine.Color.red, 3);
                return false;
            }
                
            // Any non-zero ID with magnitude below 90 blocks the line; IDs of 90 and above only
            // block through the structureBlock test above.
            if(liveBlock != 0 && UnityEngine.Mathf.Abs(liveBlock) < 90) {
                UnityEngine.Debug.DrawLine(this.GetWorldPosition(myChunk, myBlock), newWorldPos, UnityEngine.Color.black, 3);
                return false;
            }

            if(UnityEngine.Vector3.Distance(blockPosition.world, end.world) <= 0.3f) {
                UnityEngine.Debug.DrawLine(this.GetWorldPosition(myChunk, myBlock), newWorldPos, UnityEngine.Color.green, 3);
                return true;
            }
            
            if(i > 1000) {
                UnityEngine.Debug.DrawLine(this.GetWorldPosition(myChunk, myBlock), newWorldPos, UnityEngine.Color.blue, 3);
                return false;
            }
            i++;
        }
    }

    /// <summary>
    /// Hides the top visible layer and lowers the count. Full-stone chunks in the layer below have
    /// their cap renderer turned on, so the cut surface looks solid. Example: 30 → 29: layer 29
    /// hidden, full-stone chunks in layer 28 shown.
    /// </summary>
    public void ZLevelDown() {
        if (this.shownZLevel < 1) return;
        
        this.shownZLevel--;

        for(int cx = 0; cx < this.worldSize.x; cx++) {
            for(int cz = 0; cz < this.worldSize.z; cz++) {
                // Show below chunk mesh if stone mesh is visible because we are showing the full stone slab
                if(this.shownZLevel >= 1) {
                    if(this.chunkArray[cx,this.shownZLevel-1,cz].fullStone) {
                        this.chunkArray[cx,this.shownZLevel-1,cz].chunkObj.transform.renderer.enabled = true;
                    }
                }
                // Hide is called on every chunk in the layer, including full-air ones.
                this.chunkArray[cx,this.shownZLevel,cz].Hide();
            }
        }
    }
    
    /// <summary>
    /// With showAll, shows every layer from shownZLevel up and sets the count to the full height.
    /// Otherwise it shows the next layer, turns off the caps under it and raises the count by one.
    /// </summary>
    public void ZLevelUp(bool showAll) {
        if (this.shownZLevel > this.worldSize.y-1 ) return;

        // Full-stone chunks are shown but keep their renderer state; only other chunks are forced
        // visible.
        if(showAll) { // Shows chunks on shownZLevel and under shownZLevel
            for(int cx = 0; cx < this.worldSize.x; cx++) {
                for(int cz = 0; cz < this.worldSize.z; cz++) {
                    for(int cy = this.shownZLevel; cy < this.worldSize.y; cy++) {
                        if(!this.chunkArray[cx,cy,cz].fullStone) {
                            this.chunkArray[cx,cy,cz].chunkObj.transform.renderer.enabled = true;
                        }
                        this.chunkArray[cx,cy,cz].Show();
                    }
                }
            }
        } else { // Shows chunks on shownZLevel only
            for(int cx = 0; cx < this.worldSize.x; cx++) {
                for(int cz = 0; cz < this.worldSize.z; cz++) {
                    // Once the next layer is visible, the caps of the full-stone chunks below it
                    // are no longer needed and are turned off.
                    if(this.shownZLevel >= 1) {
                        if(this.chunkArray[cx,this.shownZLevel-1,cz].fullStone) {
                            this.chunkArray[cx,this.shownZLevel-1,cz].chunkObj.transform.renderer.enabled = false;
                        }
                    }
                    this.chunkArray[cx,this.shownZLevel,cz].Show();
                }
            }
        }

        // The count is clamped to worldSize.y, so repeated calls stop at the full height.
        this.shownZLevel++;

        if(showAll || this.shownZLevel > this.worldSize.y) {
            this.shownZLevel = this.worldSize.y;
        }
    }
    
    /// <summary>
    /// True when the chunk index is outside the grid or the cell's x or z is outside 0–31; the
    /// cell's y is not checked.
    /// </summary>
    public bool BrokenPosition(UnityEngine.Vector3 chunkPos, UnityEngine.Vector3 block) {
        if(chunkPos.y < 0 || chunkPos.y >= this.worldSize.y) {
            return true;
        }
        if(chunkPos.x < 0 || chunkPos.z < 0 || chunkPos.x >= this.worldSize.x || chunkPos.z >= this.worldSize.z) {
            return true;
        }
        if(block.x < 0 || block.z < 0 || block.x >= this.chunkSize.x || block.z >= this.chunkSize.z) {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Orders nodes by cost so far, lowest first.
    /// </summary>
    private static int CompareByGValue(Node a, Node b) {
		return a.gValue.CompareTo(b.gValue);
    }
    
    /// <summary>
    /// Single-target form, with no collider ignored.
    /// </summary>
    public PathFinderPath PathFinding(UnityEngine.Vector3 startChunk, UnityEngine.Vector3 startBlock, UnityEngine.Vector3 targetChunk, UnityEngine.Vector3 targetBlock, bool useclimbWalls, bool usePartial, bool stickToRoads) {
        return this.PathFinding(startChunk, startBlock, new UnityEngine.Vector3[1]{targetChunk}, new UnityEngine.Vector3[1]{targetBlock}, useclimbWalls, usePartial, stickToRoads, null);
    }

    /// <summary>
    /// Best-first search over cells, with positions relative to the start chunk in cell units. It
    /// returns the step offsets and the reached (or best partial) target. Visited cells are flagged
    /// in the grid itself through NodeList, and the finally block clears those flags.
    /// </summary>
    public PathFinderPath PathFinding(UnityEngine.Vector3 startChunk, UnityEngine.Vector3 startBlock, UnityEngine.Vector3[] targetChunks, UnityEngine.Vector3[] targetBlocks, bool useclimbWalls, bool usePartial, bool stickToRoads, UnityEngine.Collider ignoreCollider) {
        var path  = new System.Collections.Generic.List<UnityEngine.Vector3>();
        PathFinderPath returnPath = new PathFinderPath(startChunk, startBlock, new UnityEngine.Vector3(), new UnityEngine.Vector3(), path);

        // Empty or mismatched target arrays give an empty result with no path found.
        if(targetChunks.Length == 0 || targetChunks.Length != targetBlocks.Length) {
            return returnPath;
        }

        //last chunk y merges with block y
        if(startBlock.y != 0) {
            // Any cell y is folded into the layer index, since chunks are one cell tall.
            startChunk.y += startBlock.y;
            startBlock.y = 0;
        }

        // Despite its name, this local holds the cell-units-per-chunk scale (32, 1, 32), used to
        // turn chunk differences into cell offsets.
        UnityEngine.Vector3 worldSize = new UnityEngine.Vector3(this.chunkSize.x, 1, this.chunkSize.z);
        System.Collections.Generic.List<UnityEngine.Vector3> targets = new System.Collections.Generic.List<UnityEngine.Vector3>(targetChunks.Length);
        for(int i=0; i<targetChunks.Length; i++) {
            UnityEngine.Vector3 ithTargetChunk = new UnityEngine.Vector3(targetChunks[i].x, targetChunks[i].y+targetBlocks[i].y, targetChunks[i].z);
            UnityEngine.Vector3 ithTargetBlock = new UnityEngine.Vector3(targetBlocks [i].x, 0, targetBlocks [i].z);
            // A target equal to the start returns at once as found, with an empty step list.
            if(ithTargetChunk == startChunk && ithTargetBlock == startBlock) { // Already there!
                returnPath.target = Coordinate.FromChunkBlock(ithTargetChunk, ithTargetBlock);
                returnPath.pathFound = true;
                return returnPath;
            }
            // Targets where a unit cannot stand are dropped; if none remain, the search returns
            // not found.
            if(this.WalkableBlock(ithTargetChunk, ithTargetBlock, UnityEngine.Vector3.zero, false, false, false, false, ignoreCollider) == -1) {
                continue;
            }
            // Target in start-relative cells. Example: start chunk (2,20,3), target chunk (3,21,3)
            // cell (4,0,10) → (4+32, 1, 10) = (36,1,10).
            targets.Add(ithTargetBlock + UnityEngine.Vector3.Scale(ithTargetChunk-startChunk, worldSize));
        }
		if(targets.Count == 0) {
			return returnPath;
		}

		// Nodes are never re-opened: once a cell is flagged, WalkableBlock rejects it, so each
		// cell is expanded at most once.
		List<Node> openList  = new List<Node>();
		List<Node> closedList= new List<Node>();
		System.Diagnostics.Stopwatch stopwatch = new System.Diagnostics.Stopwatch();
		stopwatch.Start();

        try {
            Node startNode = new Node();
            startNode.position = startBlock;
            startNode.parent = null;
            // An infinite h keeps the start node from counting as reached.
            startNode.hValue = UnityEngine.Mathf.Infinity;
            openList.Add(startNode);
            stopwatch.Start();

            int failsafe = 0;

            while(openList.Count > 0) {
                // The first node is expanded; AddSort below decides the list order.
                Node currentNode = openList[0]; openList.RemoveAt(0); //remove first node in list

                closedList.Add(currentNode); NodeList(startChunk, currentNode.position, true);
                
    			// Positions are whole numbers, so an h below 1 means the node lies on a target
    			// cell.
    			if(currentNode.hValue < 1) { // already reached target!
    				Node toNode = currentNode;
    				while(toNode.parent != null) {
    					Node fromNode = toNode;
    					toNode = fromNode.parent;
    					// Steps are collected from the goal back to the start, so the list ends
    					// with the first step. Each entry is a child's position minus its
    					// parent's.
    					path.Add(fromNode.position - toNode.position);
    				}

    				stopwatch.Stop();
    				// Elapsed time in microseconds: ticks · 10⁶ / ticks per second.
    				returnPath.microtime = 1e6 * stopwatch.ElapsedTicks / System.Diagnostics.Stopwatch.Frequency;
    				// Holding F5 logs the timing and node count and draws the open (blue) and
    				// closed (red) nodes for 15 seconds.
    				if(UnityEngine.Input.GetKey(UnityEngine.KeyCode.F5)) {
    					AManager<GUIManager>.getInstance().AddTextLine("[Dev Log] => Path found in " + returnPath.microtime + " us.  " + (openList.Count + closedList.Count) + " nodes checked.", (UnityEngine.Transform) null, false);
    					foreach(Node n in openList) {
    						UnityEngine.Vector3 nodePosition = this.transform.position + n.position * 0.2f;
    						UnityEngine.Debug.DrawLine(nodePosition + new UnityEngine.Vector3(-0.09f, UnityEngine.Random.Range(0f, 0.051f), -0.09f), nodePosition + new UnityEngine.Vector3(0.09f, 0f, 0.09f), UnityEngine.Color.blue, 15f);
    						UnityEngine.Debug.DrawLine(nodePosition + new UnityEngine.Vector3(-0.09f, UnityEngine.Random.Range(0f, 0.051f), 0.09f), nodePosition + new UnityEngine.Vector3(0.09f, 0f, -0.09f), UnityEngine.Color.blue, 15f);
    					}
    					foreach(Node n in closedList) {
    						UnityEngine.Vector3 nodePosition = this.transform.position + n.position * 0.2f;
    						UnityEngine.Debug.DrawLine(nodePosition + new UnityEngine.Vector3(-0.09f, UnityEngine.Random.Range(0f, 0.051f), -0.09f), nodePosition + new UnityEngine.Vector3(0.09f, 0f, 0.09f), UnityEngine.Color.red, 15f);
    						UnityEngine.Debug.DrawLine(nodePosition + new UnityEngine.Vector3(-0.09f, UnityEngine.Random.Range(0f, 0.051f), 0.09f), nodePosition + new UnityEngine.Vector3(0.09f, 0f, -0.09f), UnityEngine.Color.red, 15f);
    					}
    				}

    				// Converts the start-relative goal back to absolute chunk and cell indices
    				// through normalizeCoordinates with a zero chunk.
    				UnityEngine.Vector3 absolutePosition = currentNode.position + UnityEngine.Vector3.Scale(startChunk, worldSize);
    				int chunkX, chunkY, chunkZ, blockX, blockY, blockZ;
    				this.normalizeCoordinates(UnityEngine.Vector3.zero, absolutePosition, out chunkX, out chunkY, out chunkZ, out blockX, out blockY, out blockZ);
    				returnPath.target = Coordinate.FromChunkBlock(chunkX, chunkY, chunkZ, blockX, blockY, blockZ);
    				returnPath.pathFound = true;
    				return returnPath;
                }

                // Expands the four straight and four diagonal neighbours on the node's level;
                // WalkableBlock then adjusts each vertically.
                for(int direction = 0; direction < 8; direction++) {
                    Node nextNode = new Node();
                    switch(direction) {
                        case  0: nextNode.position = currentNode.position + UnityEngine.Vector3.forward; break;
                        case  1: nextNode.position = currentNode.position + UnityEngine.Vector3.back; break;
                        case  2: nextNode.position = currentNode.position + UnityEngine.Vector3.left; break;
                        case  3: nextNode.position = currentNode.position + UnityEngine.Vector3.right; break;
                        case  4: nextNode.position = currentNode.position + UnityEngine.Vector3.right + UnityEngine.Vector3.forward; break;
                        case  5: nextNode.position = currentNode.position + UnityEngine.Vector3.right + UnityEngine.Vector3.back; break;
                        case  6: nextNode.position = currentNode.position + UnityEngine.Vector3.left + UnityEngine.Vector3.forward; break;
                        case  7: nextNode.position = currentNode.position + UnityEngine.Vector3.left + UnityEngine.Vector3.back; break;
    				}

    				// The check runs from the start chunk with the node's relative cell, which
    				// WalkableBlock wraps into the right chunk.
    				int walkable = this.WalkableBlock(startChunk, currentNode.position, nextNode.position - currentNode.position, useclimbWalls, false, false, false, ignoreCollider);
    				if(walkable == -1) continue;
                    if(walkable == 1) {
                        nextNode.position += UnityEngine.Vector3.up;
                    } else if(walkable == 2) {
                        nextNode.position += UnityEngine.Vector3.down;
                    } else if(walkable < -100) {
                        nextNode.position += UnityEngine.Vector3.down * -(walkable + 101);
                        if(NodeOnList(startChunk, currentNode.position, nextNode.position - currentNode.position)) {
                            continue;
                        }
                    } else if(walkable > 100) {
                        nextNode.position += UnityEngine.Vector3.up * (walkable - 100);
                        if(NodeOnList(startChunk, currentNode.position, nextNode.position - currentNode.position)) {
                            continue;
                        }
                    }

                    // With stickToRoads, only steps with a road in the cell beneath the target are
                    // allowed.
                    if(stickToRoads && !this.CheckForRoadBlock(startChunk, currentNode.position, nextNode.position - currentNode.position + UnityEngine.Vector3.down)) {
                        continue;
                    }

                    nextNode.parent = currentNode;
                    nextNode.hValue = UnityEngine.Mathf.Infinity;
                    // h is the straight-line distance to the nearest remaining target.
                    foreach(UnityEngine.Vector3 j in targets) {
                        nextNode.hValue = UnityEngine.Mathf.Min(nextNode.hValue, UnityEngine.Vector3.Distance(j, nextNode.position));
                    }
                    // Cost adds the step length, 10 per cell climbed, 2 without a road below and 5
                    // over water. Example: a flat diagonal on a road costs √2 ≈ 1.41; off a road
                    // it costs 3.41.
                    nextNode.gValue = currentNode.gValue + UnityEngine.Vector3.Distance(currentNode.position, nextNode.position);

                    nextNode.gValue += UnityEngine.Mathf.Max(nextNode.position.y - currentNode.position.y, 0) * 10.0f; // Climbing cost too much!

                    if(!this.CheckForRoadBlock(startChunk + UnityEngine.Vector3.down, nextNode.position, UnityEngine.Vector3.zero)) { // No road below, must walk slower
                        nextNode.gValue += 2.0f;
                    }
                    if(this.GetBlock(Coordinate.FromChunkBlock(startChunk, nextNode.position) + Vector3i.down).properties is BlockWater) {
                        nextNode.gValue += 5.0f;
                    }

                    // h is weighted six times, favouring nodes near a target over cheap ones.
                    nextNode.fValue = nextNode.gValue+nextNode.hValue*6.0f;
					openList.AddSort(nextNode);
                    // The node is flagged as soon as it is queued, so other parents cannot add it
                    // again.
                    NodeList(startChunk, nextNode.position, true);
                }
                
                failsafe += 1;
                // After 4000 expansions the search stops. Without usePartial it reports not found;
                // with it, the open node of highest cost so far is used as the target.
                if(failsafe > 4000) {
    				stopwatch.Stop();
    				returnPath.microtime = 1e6 * stopwatch.ElapsedTicks / System.Diagnostics.Stopwatch.Frequency;
    				if(UnityEngine.Input.GetKey(UnityEngine.KeyCode.F5)) {
    					AManager<GUIManager>.getInstance().AddTextLine("[Dev Log] => Path found in " + returnPath.microtime + " us.  " + (openList.Count + closedList.Count) + " nodes checked.", (UnityEngine.Transform) null, false);
    					foreach(Node n in openList) {
    						UnityEngine.Vector3 nodePosition = this.transform.position + n.position * 0.2f;
    						UnityEngine.Debug.DrawLine(nodePosition + new UnityEngine.Vector3(-0.09f, UnityEngine.Random.Range(0f, 0.051f), -0.09f), nodePosition + new UnityEngine.Vector3(0.09f, 0f, 0.09f), UnityEngine.Color.blue, 15f);
    						UnityEngine.Debug.DrawLine(nodePosition + new UnityEngine.Vector3(-0.09f, UnityEngine.Random.Range(0f, 0.051f), 0.09f), nodePosition + new UnityEngine.Vector3(0.09f, 0f, -0.09f), UnityEngine.Color.blue, 15f);
    					}
    					foreach(Node n in closedList) {
    						UnityEngine.Vector3 nodePosition = this.transform.position + n.position * 0.2f;
    						UnityEngine.Debug.DrawLine(nodePosition + new UnityEngine.Vector3(-0.09f, UnityEngine.Random.Range(0f, 0.051f), -0.09f), nodePosition + new UnityEngine.Vector3(0.09f, 0f, 0.09f), UnityEngine.Color.red, 15f);
    						UnityEngine.Debug.DrawLine(nodePosition + new UnityEngine.Vector3(-0.09f, UnityEngine.Random.Range(0f, 0.051f), 0.09f), nodePosition + new UnityEngine.Vector3(0.09f, 0f, -0.09f), UnityEngine.Color.red, 15f);
    					}
    				}

    				if(!usePartial) {
    					UnityEngine.Debug.Log("Cannot find path to => " + targetChunks + "  " + targetBlocks + ".");
    					returnPath.pathFound = false;
    					return returnPath;
    				}

    				// Sorting by g ascending puts the node with the largest cost so far last, and
    				// that node is used as the partial target.
    				openList.Sort((lhs, rhs) => lhs.gValue.CompareTo(rhs.gValue));
    				Node partialTarget = openList[openList.Count - 1];
    				Node toNode = partialTarget;
    				while(toNode.parent != null) {
    					Node fromNode = toNode;
    					toNode = fromNode.parent;
    					path.Add(fromNode.position - toNode.position);
    				}
    				UnityEngine.Vector3 absolutePosition = partialTarget.position + UnityEngine.Vector3.Scale(startChunk, worldSize);
    				int chunkX, chunkY, chunkZ, blockX, blockY, blockZ;
    				this.normalizeCoordinates(UnityEngine.Vector3.zero, absolutePosition, out chunkX, out chunkY, out chunkZ, out blockX, out blockY, out blockZ);
    				returnPath.target = Coordinate.FromChunkBlock(chunkX, chunkY, chunkZ, blockX, blockY, blockZ);
    				returnPath.pathFound = true;
    				return returnPath;
                }
            }
            return returnPath;
        } finally {
	        // Always runs, on success, failure or exception, and clears every flag this search set
	        // so the next search starts clean.
	        foreach(Node i in openList) {
	            ChunkManager.getInstance().NodeList(startChunk, i.position, false);
	        }
	        foreach(Node i in closedList) {
	            ChunkManager.getInstance().NodeList(startChunk, i.position, false);
	        }
	    }
    }

    /// <summary>
    /// Folds an unbounded cell offset into chunk and cell indices. x and z use a shift for the
    /// chunk and a mask for the cell, and y adds to the layer. Example: x −1 → chunk −1, cell 31; x
    /// 40 → chunk +1, cell 8. The result is false when outside the grid, though the outputs are
    /// still set.
    /// </summary>
    public bool normalizeCoordinates(UnityEngine.Vector3 chunk, UnityEngine.Vector3 block, out int chunkX, out int chunkY, out int chunkZ, out int blockX, out int blockY, out int blockZ) {
        chunkX = (int)chunk.x + ((int)block.x >> 5);
        chunkY = (int)chunk.y + ((int)block.y     );
        chunkZ = (int)chunk.z + ((int)block.z >> 5);
        blockX = (int)block.x & 31;
        blockY = 0;
        blockZ = (int)block.z & 31;
        if(chunkX < 0 || chunkX >= this.worldSize.x) return false;
        if(chunkZ < 0 || chunkZ >= this.worldSize.z) return false;
        if(chunkY < 0 || chunkY >= this.worldSize.y) return false;
        return true;
    }

    /// <summary>
    /// In-place version of the above for integer vectors; the same folding and bounds rules apply.
    /// </summary>
    public bool normalizeCoordinates(ref Vector3i chunk, ref Vector3i block) {
        chunk.x = chunk.x + (block.x >> 5);
        chunk.y = chunk.y + (block.y     );
        chunk.z = chunk.z + (block.z >> 5);
        block.x = block.x & 31;
        block.y = 0;
        block.z = block.z & 31;
        if(chunk.x < 0 || chunk.x >= this.worldSize.x) return false;
        if(chunk.z < 0 || chunk.z >= this.worldSize.z) return false;
        if(chunk.y < 0 || chunk.y >= this.worldSize.y) return false;
        return true;
    }
	
	/// <summary>
	/// Checks only the chunk indices; cell indices inside a Coordinate are assumed to be in range
	/// already.
	/// </summary>
	public bool isCoordInMap(Coordinate coord) {
		if(coord.chunk.x < 0 || coord.chunk.x >= this.worldSize.x) return false;
		if(coord.chunk.z < 0 || coord.chunk.z >= this.worldSize.z) return false;
		if(coord.chunk.y < 0 || coord.chunk.y >= this.worldSize.y) return false;
		return true;
	}
}

/*
 * Wraps an absolute block index and converts it to a chunk index, a block index inside that chunk,
 * or a world position, reading ChunkManager's sizes on each access. The world is centred on the
 * origin, and FromWorld inverts world. Instances are immutable and compare by their absolute
 * index.
 */
using UnityEngine;

namespace Timber_and_Stone {
	public class Coordinate {
		public readonly Vector3i absolute;

		private Coordinate(Vector3i absolute) {
			this.absolute = absolute;
		}

		public Vector3i chunk {
			get {
				ChunkManager cm = AManager<ChunkManager>.getInstance();
				// Floor division sends negative x and z to the lower chunk: with chunkSize.x 16, x
				// 17 is chunk 1 and x -1 is chunk -1; y is passed through unchanged.
				return new Vector3i(Mathf.FloorToInt((float) this.absolute.x / cm.chunkSize.x), this.absolute.y, Mathf.FloorToInt((float) this.absolute.z / cm.chunkSize.z));
			}
		}
		public Vector3i block {
			get {
				ChunkManager cm = AManager<ChunkManager>.getInstance();
				Vector3i c = this.chunk;
				// The offset inside the chunk stays in 0 to chunkSize - 1 even for negative
				// indices: x -1 gives -1 - (-16) = 15. y is always 0 because chunk keeps the full
				// y, so FromChunkBlock(chunk, block) gives the same absolute index back.
				return new Vector3i(this.absolute.x - c.x * cm.chunkSize.x, 0, this.absolute.z - c.z * cm.chunkSize.z);
			}
		}
		public Vector3 world {
			get {
				ChunkManager cm = AManager<ChunkManager>.getInstance();
				// x and z are at the block's centre and y at its bottom: with voxelSize 0.2,
				// chunkSize.x 16 and worldSize.x 8, x 0 gives 0.1 - 12.8 = -12.7.
				return new Vector3(cm.voxelSize * (this.absolute.x + 0.5f) - cm.voxelSize * cm.chunkSize.x * cm.worldSize.x / 2,
				                   cm.voxelSize * this.absolute.y         - cm.voxelSize * cm.worldSize.y / 2,
				                   cm.voxelSize * (this.absolute.z + 0.5f) - cm.voxelSize * cm.chunkSize.z * cm.worldSize.z / 2);
			}
		}

		public static Coordinate FromBlock(Vector3i absolute) {
			return new Coordinate(absolute);
		}
		public static Coordinate FromChunkBlock(Vector3i chunk, Vector3i block) {
			ChunkManager cm = AManager<ChunkManager>.getInstance();
			return new Coordinate(new Vector3i(chunk.x * cm.chunkSize.x + block.x, chunk.y + block.y, chunk.z * cm.chunkSize.z + block.z));
		}
		public static Coordinate FromChunkBlock(Vector3 chunk, Vector3 block) {
			// Each component is rounded with Mathf.RoundToInt through the explicit Vector3i
			// conversion.
			return FromChunkBlock((Vector3i) chunk, (Vector3i) block);
		}
		public static Coordinate FromChunkBlock(int chunkX, int chunkY, int chunkZ, int blockX, int blockY, int blockZ) {
			return FromChunkBlock(new Vector3i(chunkX, chunkY, chunkZ), new Vector3i(blockX, blockY, blockZ));
		}
		/// <summary>
		/// Inverse of world: x -12.7 with the sizes above gives -63.5 + 64 = 0.5, floored to block
		/// 0.
		/// </summary>
		public static Coordinate FromWorld(Vector3 world) {
			ChunkManager cm = AManager<ChunkManager>.getInstance();
			//the bottom of a block is its world height: a little up keeps float error from dropping it a block
			return new Coordinate(new Vector3i(Mathf.FloorToInt(world.x / cm.voxelSize + cm.chunkSize.x * cm.worldSize.x * 0.5f),
			                                   Mathf.FloorToInt(world.y / cm.voxelSize + cm.worldSize.y * 0.5f + 0.01f),
			                                   Mathf.FloorToInt(world.z / cm.voxelSize + cm.chunkSize.z * cm.worldSize.z * 0.5f)));
		}

		public static Coordinate operator +(Coordinate c, Vector3i v) { return new Coordinate(c.absolute + v); }
		public static Coordinate operator +(Coordinate c, Vector3 v) { return c + (Vector3i) v; }
		public static Coordinate operator -(Coordinate c, Vector3i v) { return new Coordinate(c.absolute - v); }
		public static bool operator ==(Coordinate a, Coordinate b) {
			// Two nulls are equal; a null and a non-null are not.
			return ReferenceEquals(a, b) || (!ReferenceEquals(a, null) && !ReferenceEquals(b, null) && a.absolute == b.absolute);
		}
		public static bool operator !=(Coordinate a, Coordinate b) { return !(a == b); }

		public override bool Equals(object obj) {
			return this == obj as Coordinate;
		}
		public override int GetHashCode() {
			return this.absolute.GetHashCode();
		}
	}
}

/*
 * Mutable pair of int x and z, with only a constructor defined.
 */
namespace Timber_and_Stone {
	public struct Vector2i {
		public int x;
		public int z;

		public Vector2i(int x, int z) {
			this.x = x;
			this.z = z;
		}
	}
}

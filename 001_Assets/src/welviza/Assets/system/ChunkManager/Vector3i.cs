/*
 * Mutable integer 3D vector for block positions, with component-wise arithmetic, value equality, a
 * matching hash and conversions to and from Unity's Vector3.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Timber_and_Stone {
	public struct Vector3i {
		public static readonly Vector3i zero     = new Vector3i( 0,  0,  0);
		public static readonly Vector3i up       = new Vector3i( 0,  1,  0);
		public static readonly Vector3i down     = new Vector3i( 0, -1,  0);
		public static readonly Vector3i left     = new Vector3i(-1,  0,  0);
		public static readonly Vector3i right    = new Vector3i( 1,  0,  0);
		public static readonly Vector3i forward  = new Vector3i( 0,  0,  1);
		public static readonly Vector3i backward = new Vector3i( 0,  0, -1);

		public int x;
		public int y;
		public int z;

		public Vector3i(int x, int y, int z) {
			this.x = x;
			this.y = y;
			this.z = z;
		}

		/// <summary>
		/// Lazily yields every point of the inclusive box from this to to, x outermost and z
		/// innermost: (0,0,0) to (1,0,1) gives (0,0,0), (0,0,1), (1,0,0), (1,0,1). Nothing is
		/// yielded when any component of to is smaller.
		/// </summary>
		public IEnumerable<Vector3i> EnumerateTo(Vector3i to) {
			for(int ix=this.x; ix<=to.x; ix++) {
				for(int iy=this.y; iy<=to.y; iy++) {
					for(int iz=this.z; iz<=to.z; iz++) {
						yield return new Vector3i(ix, iy, iz);
					}
				}
			}
		}

		public static Vector3i operator +(Vector3i a, Vector3i b) { return new Vector3i(a.x + b.x, a.y + b.y, a.z + b.z); }
		public static Vector3i operator -(Vector3i a, Vector3i b) { return new Vector3i(a.x - b.x, a.y - b.y, a.z - b.z); }
		public static Vector3i operator *(Vector3i a, int b) { return new Vector3i(a.x * b, a.y * b, a.z * b); }
		public static bool operator ==(Vector3i a, Vector3i b) { return a.x == b.x && a.y == b.y && a.z == b.z; }
		public static bool operator !=(Vector3i a, Vector3i b) { return !(a == b); }

		public static implicit operator Vector3(Vector3i v) { return new Vector3(v.x, v.y, v.z); }
		/// <summary>
		/// Rounds each component to the nearest int, with halves going to the even one: (1.4, -0.6,
		/// 2.5) becomes (1, -1, 2).
		/// </summary>
		public static explicit operator Vector3i(Vector3 v) { return new Vector3i(Mathf.RoundToInt(v.x), Mathf.RoundToInt(v.y), Mathf.RoundToInt(v.z)); }

		public override bool Equals(object obj) {
			return obj is Vector3i && this == (Vector3i) obj;
		}
		public override int GetHashCode() {
			// Equal vectors give equal hashes; the products may overflow and wrap around.
			return (this.x * 73856093) ^ (this.y * 19349663) ^ (this.z * 83492791);
		}
	}
}

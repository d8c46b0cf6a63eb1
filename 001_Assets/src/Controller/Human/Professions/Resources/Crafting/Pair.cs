/*
 * Mutable value-type pair of two public fields, set by the constructor.
 */
namespace Timber_and_Stone.Utility.Tuple {
	public struct Pair<T1, T2> {
		public T1 item1;
		public T2 item2;

		public Pair(T1 item1, T2 item2) {
			this.item1 = item1;
			this.item2 = item2;
		}
	}
}

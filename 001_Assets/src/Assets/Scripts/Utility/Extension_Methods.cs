/*
 * Small extension helpers for Unity components, lists, queues, bit counts and texture groups.
 */
using System.Collections.Generic;
using System.Linq;
using Timber_and_Stone.Texture;
using UnityEngine;

namespace Timber_and_Stone.Utility
{
	public static class Extension_Methods
	{
		public static bool OutComponent<T>(this Component component, out T result) where T : Component
		{
			result = component.GetComponent<T>();
			return result != null;
		}

		public static List<T> GetComponentList<T>(this List<Transform> list) where T : Component
		{
			// Transforms without the component give null entries, so the result stays aligned with
			// the input list.
			return list.ConvertAll(t => t.GetComponent<T>());
		}

		public static T RandomElement<T>(this IEnumerable<T> collection)
		{
			// The integer Random.Range has an exclusive upper bound, so every index is possible;
			// an empty collection gives index 0 and ElementAt throws.
			return collection.ElementAt(Random.Range(0, collection.Count()));
		}

		public static T[] ToReverseArray<T>(this List<T> list)
		{
			T[] array = list.ToArray();
			System.Array.Reverse(array);
			return array;
		}

		/// <summary>
		/// Dequeues without throwing: an empty queue returns false and default(T).
		/// </summary>
		public static bool Dequeue<T>(this Queue<T> queue, out T item)
		{
			bool any = queue.Count > 0;
			item = any ? queue.Dequeue() : default(T);
			return any;
		}

		/// <summary>
		/// The target index counts after removal; e.g. [a,b,c,d] with Shift(0, 2, 1) gives
		/// [b,c,a,d].
		/// </summary>
		public static void Shift<T>(this List<T> list, int from, int to, int count)
		{
			List<T> items = list.GetRange(from, count);
			list.RemoveRange(from, count);
			list.InsertRange(to, items);
		}

		/// <summary>
		/// On a miss, BinarySearch returns the complement of the insertion point, so ~index
		/// restores it and the list stays sorted; an equal item goes at the found index.
		/// </summary>
		public static void AddSort<T>(this List<T> list, T item)
		{
			int index = list.BinarySearch(item);
			list.Insert(index < 0 ? ~index : index, item);
		}

		/// <summary>
		/// Each pass clears the lowest set bit, so the loop runs once per set bit; e.g. 12 (1100)
		/// becomes 8, then 0, giving 2.
		/// </summary>
		public static int CountBits(this uint value)
		{
			int count = 0;
			for (; value != 0; value &= value - 1)
				count++;
			return count;
		}

		public static T[,,] TClone<T>(this T[,,] array)
		{
			// Array.Clone is shallow, so reference-type elements are shared.
			return (T[,,])array.Clone();
		}

		public static bool TryCast<T>(this ATextureGroup group, out T result)
		{
			bool isT = group is T;
			// The cast goes through object so it compiles for any T.
			result = isT ? (T)(object)group : default(T);
			return isT;
		}
	}
}

/*
 * Keeps items in a List ordered by Comparer<T>.Default, placing each new item with a linear scan,
 * and removes items from the end of the list.
 */
using System.Collections.Generic;

namespace Timber_and_Stone.Collections
{
	public class InsertionSortList<T> {
        public List<T> list = new List<T>(3000);
        public InsertionSortList() { }

        public int Count {
            get { return list.Count; }
        }

        public bool Add(T item) {
            var comp = Comparer<T>.Default;
            var c = list.Count;
            // Add scans from the end and inserts after the last element that is greater than or
            // equal to the item, so the list stays in descending order. For example, adding 4 to
            // [9,5,2] gives [9,5,4,2].
            for (var i = c - 1; i >= 0; i--) {
                if (comp.Compare(item, list[i]) <= 0) {
                    list.Insert(i + 1, item);
                    return true;
                }
            }
            list.Insert(0, item);
            return true;
        }

        public void Add2(T item) {
            var comp = Comparer<T>.Default;
            var c = list.Count;
            // Add2 inserts before the first element that is greater than or equal to the item,
            // which keeps the list in ascending order instead.
            for (var i = 0; i < c; i++) {
                if (comp.Compare(item, list[i]) <= 0) {
                    list.Insert(i, item);
                    return;
                }
            }
            list.Add(item);
        }

        /// <summary>
        /// Takes the last element, which is the smallest one when the list was built with Add.
        /// </summary>
        public bool Dequeue(out T item) {
            if (list.Count > 0) {
                item = list[list.Count - 1];
                list.RemoveAt(list.Count - 1);
                return true;
            }
            item = default(T);
            return false;
        }

        public void Clear() {
            list.Clear();
        }
    }
}

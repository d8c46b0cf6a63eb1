/*
 * First-in, first-out queue that ignores an item already waiting. A hash set mirrors the queue's
 * contents, so Enqueue skips duplicates and Dequeue lets the item be queued again.
 */
using System.Collections.Generic;

namespace Timber_and_Stone.Utility
{
    public class UniqueQueue<T>
    {
        private readonly Queue<T> queue = new Queue<T>();
        private readonly HashSet<T> queued = new HashSet<T>();

        public int Count
        {
            get { return queue.Count; }
        }

        public void Enqueue(T item)
        {
            if (queued.Add(item))
                queue.Enqueue(item);
        }

        public T Dequeue()
        {
            T item = queue.Dequeue();
            queued.Remove(item);
            return item;
        }
    }
}

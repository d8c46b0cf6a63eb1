/*
 * Provides a thread-safe FIFO queue in which Dequeue blocks until an item is available. All access
 * to the inner Queue goes through a Monitor lock on one private object. Enqueue signals that
 * object so that waiting consumers wake up and try again.
 */
using System.Collections.Generic;

namespace Timber_and_Stone.Collections
{
    internal class BlockingQueue<T>
    {
        private object sync;

        private readonly Queue<T> queue;

        public BlockingQueue()
        {
            sync = new object();
            queue = new Queue<T>();
        }

        public void Enqueue(T item)
        {

            System.Threading.Monitor.Enter(sync);
            try
            {
                queue.Enqueue(item);

                // PulseAll wakes every waiter, not just one. Each waiter rechecks Count in its
                // loop, so any that find the queue emptied again by another consumer go back to
                // waiting.
                if (queue.Count == 1)
                {
                    // wake up any blocked Dequeue
                    System.Threading.Monitor.PulseAll(sync);
                }
            }
            finally
            {
                System.Threading.Monitor.Exit(sync);
            }
        }

        public T Dequeue()
        {
            System.Threading.Monitor.Enter(sync);
            try
            {
                // Count takes the same monitor again, which Monitor allows because it is
                // reentrant. Wait releases the lock while blocked and takes it back before the
                // loop rechecks.
                while (Count == 0)
                {
                    System.Threading.Monitor.Wait(sync);
                }

                return queue.Dequeue();
            }
            finally
            {
                System.Threading.Monitor.Exit(sync);
            }
        }

        public int Count
        {
            get
            {
                System.Threading.Monitor.Enter(sync);
                try
                {
                    return queue.Count;
                }
                finally
                {
                    System.Threading.Monitor.Exit(sync);
                }
            }
        }
    }
}

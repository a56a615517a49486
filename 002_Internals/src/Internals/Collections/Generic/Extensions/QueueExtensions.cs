/*
 * Adds an operation that puts an item at the front of a Queue. It drains the queue into a
 * temporary queue, enqueues the item, then moves the drained items back behind it.
 */
using System;
using System.Collections.Generic;

namespace Internals.Collections.Generic.Extensions
{
    internal static class QueueExtensions
    {
        /// <summary>
        /// Empties queue into destination in FIFO order, so the relative order of items is kept.
        /// </summary>
        private static void Move<T>(this Queue<T> queue, Queue<T> destination)
        {
            if (queue == null)
            {
                throw new ArgumentNullException(nameof(queue));
            }

            if (destination == null)
            {
                throw new ArgumentNullException(nameof(destination));
            }

            while (queue.Count > 0)
            {
                destination.Enqueue(queue.Dequeue());
            }
        }

        /// <summary>
        /// Costs two full passes over the queue. For [a, b] and item x, the result is [x, a, b].
        /// </summary>
        public static void EnqueueBegin<T>(this Queue<T> queue, T item)
        {
            if (queue == null)
            {
                throw new ArgumentNullException(nameof(queue));
            }

            var tempQueue = new Queue<T>(queue.Count);

            queue.Move(tempQueue);

            queue.Enqueue(item);

            tempQueue.Move(queue);
        }
    }
}

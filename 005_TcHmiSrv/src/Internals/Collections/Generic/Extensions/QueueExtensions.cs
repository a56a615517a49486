using System.Collections.Generic;

namespace Internals.Collections.Generic.Extensions
{
    internal static class QueueExtensions
    {
        /// <summary>
        /// Moves items from a queue to another queue.
        /// </summary>
        /// <typeparam name="T">Type of the items.</typeparam>
        /// <param name="queue">Queue to move items from.</param>
        /// <param name="destination">Queue to move items to its end.</param>
        private static void Move<T>(this Queue<T> queue, Queue<T> destination)
        {
            queue.ThrowIfNull(nameof(queue));
            destination.ThrowIfNull(nameof(destination));

            while (queue.Count > default(int))
                destination.Enqueue(queue.Dequeue());
        }

        /// <summary>
		/// Adds an item to the beginning of the queue that is the oldest item in the queue.
		/// </summary>
		/// <typeparam name="T">Type of the item.</typeparam>
		/// <param name="queue">The queue to that <paramref name="item" /> is added.</param>
		/// <param name="item">Item to add to the beginning of <paramref name="queue" />.</param>
        public static void EnqueueBegin<T>(this Queue<T> queue, T item)
        {
            queue.ThrowIfNull(nameof(queue));

            var queueBegin = new Queue<T>(queue.Count);

            queue.Move(queueBegin);
            queue.Enqueue(item);
            queueBegin.Move(queue);
        }
    }
}

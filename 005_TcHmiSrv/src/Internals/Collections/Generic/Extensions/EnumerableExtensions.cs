using System;
using System.Collections;
using System.Collections.Generic;

namespace Internals.Collections.Generic.Extensions
{
    internal static class EnumerableExtensions
    {
        /// <summary>
        /// Null counts as empty; only the first element is read.
        /// </summary>
        public static bool IsEmpty(this IEnumerable collection)
        {
            if (collection == null)
                return true;

            foreach (var item in collection)
                return false;

            return true;
        }

        /// <summary>Returns an enumerator that iterates through the collection.</summary>
        /// <returns>A <see cref="T:System.Collections.Generic.IEnumerator`1" /> that can be used to iterate through the collection.</returns>
        /// <param name="collection">The collection to retrieve enumerator for.</param>
        /// <typeparam name="T">The type of objects to enumerate.</typeparam>
        /// <exception cref="T:System.ArgumentNullException"><paramref name="collection" /> is null.</exception>
        public static IEnumerator<T> GetEnumerator<T>(this IEnumerable<T> collection)
        {
            collection.ThrowIfNull(nameof(collection));

            return collection.GetEnumerator();
        }

        /// <summary>
        /// Deferred: because this is an iterator, the null checks run only on first enumeration,
        /// not at the call.
        /// </summary>
        public static IEnumerable<TResult> Convert<T, TResult>(this IEnumerable<T> collection, Converter<T, TResult> converter)
        {
            collection.ThrowIfNull(nameof(collection));
            converter.ThrowIfNull(nameof(converter));

            foreach (var item in collection)
                yield return converter(item);
        }
    }
}

using System;
using System.Collections;
using System.Collections.Generic;

namespace Internals.Collections.Generic.Extensions
{
    internal static class CollectionExtensions
    {
        /// <summary>
        /// Null counts as empty, so callers need no separate null check.
        /// </summary>
        public static bool IsEmptyCollection(this ICollection collection)
        {
            return collection == null || collection.Count == 0;
        }

        public static bool IsEmptyGenericCollection<T>(this ICollection<T> collection)
        {
            return collection == null || collection.Count == 0;
        }

        /// <summary>Determines whether the <see cref="T:System.Collections.Generic.ICollection`1" /> is read-only.</summary>
        /// <returns>true if the <see cref="T:System.Collections.Generic.ICollection`1" /> is read-only; otherwise, false.</returns>
        /// <param name="collection">The collection to check.</param>
        /// <typeparam name="T">The type of elements in the collection.</typeparam>
        /// <exception cref="T:System.ArgumentNullException"><paramref name="collection" /> is null.</exception>
        public static bool IsReadOnly<T>(this ICollection<T> collection)
        {
            collection.ThrowIfNull(nameof(collection));

            return collection.IsReadOnly;
        }

        /// <summary>
        /// Eager: the result is a new List built now, in the same order as the source.
        /// </summary>
        public static ICollection<TResult> Convert<T, TResult>(this ICollection<T> collection, Converter<T, TResult> converter)
        {
            collection.ThrowIfNull(nameof(collection));
            converter.ThrowIfNull(nameof(converter));

            var result = new List<TResult>(collection.Count);

            foreach (var item in collection)
                result.Add(converter(item));

            return result;
        }
    }
}

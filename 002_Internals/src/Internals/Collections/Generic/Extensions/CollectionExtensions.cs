/*
 * Small helpers on collections: emptiness tests that treat null as empty, a null-checked
 * IsReadOnly read, and a Convert that maps each element into a new list.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Internals.Collections.Generic.Extensions
{
    internal static class CollectionExtensions
    {
        #region ICollection

        public static bool IsEmptyCollection(this ICollection collection)
        {
            return collection == null || collection.Count == 0;
        }

        #endregion

        #region ICollection<T>

        /// <summary>
        /// Uses the same rule as the non-generic test: null and a zero Count both count as empty,
        /// so callers need no separate null check.
        /// </summary>
        public static bool IsEmptyGenericCollection<T>(this ICollection<T> collection)
        {
            return collection == null || collection.Count == 0;
        }

        /// <summary>
        /// Unlike the emptiness tests, a null collection throws here instead of producing a value.
        /// </summary>
        public static bool IsReadOnly<T>(this ICollection<T> collection)
        {
            if (collection == null)
            {
                throw new ArgumentNullException(nameof(collection));
            }

            return collection.IsReadOnly;
        }

        /// <summary>
        /// Both arguments are checked before any work. The result is a List sized to the source
        /// count and filled in enumeration order, so converting [1, 2] with x =&gt; x * 10 gives
        /// [10, 20].
        /// </summary>
        public static ICollection<TResult> Convert<T, TResult>(this ICollection<T> collection, Converter<T, TResult> converter)
        {
            if (collection == null)
            {
                throw new ArgumentNullException(nameof(collection));
            }

            if (converter == null)
            {
                throw new ArgumentNullException(nameof(converter));
            }

            var result = new List<TResult>(collection.Count);

            foreach (var item in collection)
            {
                result.Add(converter(item));
            }

            return result;
        }

        #endregion
    }
}

/*
 * Enumerable helpers: an emptiness test that reads at most one element, a null-checked enumerator
 * accessor, and a lazy element-by-element conversion.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Internals.Collections.Generic.Extensions
{
    internal static class EnumerableExtensions
    {
        #region IEnumerable

        /// <summary>
        /// Null counts as empty. Otherwise the loop returns false on its first item, so at most one
        /// element is read from the source.
        /// </summary>
        public static bool IsEmpty(this IEnumerable collection)
        {
            if (collection == null)
            {
                return true;
            }

            foreach (var item in collection)
            {
                return false;
            }

            return true;
        }

        #endregion

        #region IEnumerable<T>

        /// <summary>
        /// The inner call binds to the interface's own GetEnumerator, not back to this extension.
        /// </summary>
        public static IEnumerator<T> GetEnumerator<T>(this IEnumerable<T> collection)
        {
            if (collection == null)
            {
                throw new ArgumentNullException(nameof(collection));
            }

            return collection.GetEnumerator();
        }

        /// <summary>
        /// Because this is an iterator, nothing runs until the first MoveNext, so null arguments
        /// throw then rather than at the call.
        /// </summary>
        public static IEnumerable<TResult> Convert<T, TResult>(this IEnumerable<T> collection, Converter<T, TResult> converter)
        {
            if (collection == null)
            {
                throw new ArgumentNullException(nameof(collection));
            }

            if (converter == null)
            {
                throw new ArgumentNullException(nameof(converter));
            }

            foreach (var item in collection)
            {
                yield return converter(item);
            }
        }

        #endregion
    }
}

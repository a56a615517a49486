/*
 * Dictionary helpers: an equality test that compares entries by key and value, and two conversions
 * that build a new Dictionary from mapped values, or from mapped keys and values. Each method
 * checks its arguments for null before reading any entry.
 */
using System;
using System.Collections.Generic;

namespace Internals.Collections.Generic.Extensions
{
    internal static class DictionaryExtensions
    {
        /// <summary>
        /// Returns true when the counts match and every key of first is found in second with an
        /// equal value; the order of entries plays no part. A null comparer falls back to the
        /// default comparer for TValue. Keys are looked up through second's own TryGetValue, so
        /// second's key comparer decides which keys match. For {a:1, b:2} against {b:2, a:1} the
        /// result is true, and {a:1} against {a:2} fails on the value test.
        /// </summary>
        public static bool SequenceEqual<TKey, TValue>(this IDictionary<TKey, TValue> first, IDictionary<TKey, TValue> second, IEqualityComparer<TValue> comparer)
        {
            if (first == null)
            {
                throw new ArgumentNullException(nameof(first));
            }

            if (second == null)
            {
                throw new ArgumentNullException(nameof(second));
            }

            if (first.Count != second.Count)
            {
                return false;
            }

            if (comparer == null)
            {
                comparer = EqualityComparer<TValue>.Default;
            }

            foreach (var firstEntry in first)
            {
                if (!second.TryGetValue(firstEntry.Key, out TValue secondValue) || !comparer.Equals(firstEntry.Value, secondValue))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// The new dictionary is pre-sized to the source count and uses the default key comparer of
        /// TKey, not the source's. Keys are copied as they are.
        /// </summary>
        public static IDictionary<TKey, TValueResult> ConvertValues<TKey, TValue, TValueResult>(this IDictionary<TKey, TValue> dictionary, Converter<TValue, TValueResult> valueConverter)
        {
            if (dictionary == null)
            {
                throw new ArgumentNullException(nameof(dictionary));
            }

            if (valueConverter == null)
            {
                throw new ArgumentNullException(nameof(valueConverter));
            }

            var result = new Dictionary<TKey, TValueResult>(dictionary.Count);

            foreach (var entry in dictionary)
            {
                result.Add(entry.Key, valueConverter(entry.Value));
            }

            return result;
        }

        /// <summary>
        /// If keyConverter maps two source keys to the same result, Dictionary.Add throws
        /// ArgumentException on the second one, so the key mapping must stay one-to-one.
        /// </summary>
        public static IDictionary<TKeyResult, TValueResult> ConvertKeysAndValues<TKey, TValue, TKeyResult, TValueResult>(this IDictionary<TKey, TValue> dictionary, Converter<TKey, TKeyResult> keyConverter, Converter<TValue, TValueResult> valueConverter)
        {
            if (dictionary == null)
            {
                throw new ArgumentNullException(nameof(dictionary));
            }

            if (keyConverter == null)
            {
                throw new ArgumentNullException(nameof(keyConverter));
            }

            if (valueConverter == null)
            {
                throw new ArgumentNullException(nameof(valueConverter));
            }

            var result = new Dictionary<TKeyResult, TValueResult>(dictionary.Count);

            foreach (var entry in dictionary)
            {
                result.Add(keyConverter(entry.Key), valueConverter(entry.Value));
            }

            return result;
        }
    }
}

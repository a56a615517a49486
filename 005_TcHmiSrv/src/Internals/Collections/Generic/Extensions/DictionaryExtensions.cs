/*
 * Compares dictionaries by content and builds new dictionaries whose keys or values are mapped by
 * converter delegates. Null dictionaries and null converters are rejected before any work, and
 * each converted result is a new Dictionary sized to the source count.
 */
using System;
using System.Collections.Generic;

namespace Internals.Collections.Generic.Extensions
{
    internal static class DictionaryExtensions
    {
        public static bool SequenceEqual<TKey, TValue>(this IDictionary<TKey, TValue> first, IDictionary<TKey, TValue> second, IEqualityComparer<TValue> comparer)
        {
            first.ThrowIfNull(nameof(first));
            second.ThrowIfNull(nameof(second));

            // A count mismatch ends early. Otherwise each entry of first is looked up in second by
            // key and its value is compared, so entry order does not matter.
            if (first.Count != second.Count)
                return false;

            // A null comparer falls back to the default equality for TValue.
            if (comparer == null)
                comparer = EqualityComparer<TValue>.Default;

            foreach (var item in first)
            {
                if (!second.TryGetValue(item.Key, out var value))
                    return false;

                if (!comparer.Equals(item.Value, value))
                    return false;
            }

            return true;
        }

        public static IDictionary<TKey, TValueResult> ConvertValues<TKey, TValue, TValueResult>(this IDictionary<TKey, TValue> dictionary, Converter<TValue, TValueResult> valueConverter)
        {
            dictionary.ThrowIfNull(nameof(dictionary));
            valueConverter.ThrowIfNull(nameof(valueConverter));

            var result = new Dictionary<TKey, TValueResult>(dictionary.Count);

            // Keys are copied unchanged, so they stay distinct, but the result uses the default
            // key comparer rather than the source dictionary's comparer.
            foreach (var item in dictionary)
                result.Add(item.Key, valueConverter(item.Value));

            return result;
        }

        public static IDictionary<TKeyResult, TValueResult> ConvertKeysAndValues<TKey, TValue, TKeyResult, TValueResult>(this IDictionary<TKey, TValue> dictionary, Converter<TKey, TKeyResult> keyConverter, Converter<TValue, TValueResult> valueConverter)
        {
            dictionary.ThrowIfNull(nameof(dictionary));
            keyConverter.ThrowIfNull(nameof(keyConverter));
            valueConverter.ThrowIfNull(nameof(valueConverter));

            var result = new Dictionary<TKeyResult, TValueResult>(dictionary.Count);

            // Two keys that convert to equal results make Dictionary.Add throw an
            // ArgumentException, and so does a null converted key.
            foreach (var item in dictionary)
                result.Add(keyConverter(item.Key), valueConverter(item.Value));

            return result;
        }
    }
}

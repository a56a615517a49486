/*
 * Copies dictionary entries by passing each key and value through a private per-element copier.
 * IDeepCopyable items are deep-copied, strings are duplicated with string.Copy, and anything else
 * is passed on as it is.
 */
using System.Collections.Generic;

namespace TcHmiSrv.Core.Duplication.Extensions
{
    static class DictionaryExtensions
    {
        /// <summary>
        /// The IDeepCopyable&lt;T&gt; check runs before the string check. Values that match neither
        /// come back unchanged, so the copy is shallow for them.
        /// </summary>
        private static T DeepCopy<T>(T value)
        {
            if (value is IDeepCopyable<T> deepCopyable)
            {
                return deepCopyable.DeepCopy();
            }

            if (value is string text)
            {
                return (T)(object)string.Copy(text);
            }

            return value;
        }

        /// <summary>
        /// Entries go into target through Add, so a key already present in target makes the copy
        /// stop partway with an exception.
        /// </summary>
        public static void DeepCopy<TKey, TValue>(this IDictionary<TKey, TValue> source, IDictionary<TKey, TValue> target)
        {
            ArgumentNullExceptionExtensions.ThrowIfNull(source, nameof(source));
            ArgumentNullExceptionExtensions.ThrowIfNull(target, nameof(target));

            foreach (KeyValuePair<TKey, TValue> value in source)
            {
                target.Add(DeepCopy(value.Key), DeepCopy(value.Value));
            }
        }

        /// <summary>
        /// A null source returns null instead of throwing. The new dictionary uses the default key
        /// comparer, not the one source was built with.
        /// </summary>
        public static Dictionary<TKey, TValue> DeepCopy<TKey, TValue>(this IDictionary<TKey, TValue> source)
        {
            if (source == null)
            {
                return null;
            }

            Dictionary<TKey, TValue> tempDictionary = new Dictionary<TKey, TValue>(source.Count);
            foreach (KeyValuePair<TKey, TValue> value in source)
            {
                tempDictionary.Add(DeepCopy(value.Key), DeepCopy(value.Value));
            }
            return tempDictionary;
        }

        /// <summary>
        /// Copies only the entries into a new Dictionary; keys and values are shared with the
        /// original, not duplicated.
        /// </summary>
        public static Dictionary<TKey, TValue> CopyElements<TKey, TValue>(this IDictionary<TKey, TValue> dictionary)
        {
            return new Dictionary<TKey, TValue>(dictionary);
        }
    }
}

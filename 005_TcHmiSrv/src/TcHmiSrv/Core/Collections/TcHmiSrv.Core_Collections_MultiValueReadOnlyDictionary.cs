/*
 * Wraps a read-only dictionary that maps each key to a sequence of values, and exposes it both as
 * that multi-value map and as a single-value map. Single-value lookups (the explicit indexer and
 * the TValue TryGetValue) use the first element of a key's sequence. Flat views (Count, Values,
 * ToCollection and the KeyValuePair enumerator) expand every non-null sequence into one entry per
 * value and skip null sequences. Nothing is cached, so each flat view walks the wrapped dictionary
 * again on every call.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace TcHmiSrv.Core.Collections
{
    public class MultiValueReadOnlyDictionary<TKey, TValue> : IEquatable<MultiValueReadOnlyDictionary<TKey, TValue>>,
        IReadOnlyDictionary<TKey, TValue>,
        IReadOnlyDictionary<TKey, IEnumerable<TValue>>
    {
        /// <summary>
        /// Comparer that never reports two keys as equal, so a Dictionary built with it accepts the
        /// same key many times. Values relies on this to keep one entry per value. Hashing still
        /// follows the key, with null giving 0.
        /// </summary>
        private class AlwaysInequalEqualityComparer : EqualityComparer<TKey>
        {
            private AlwaysInequalEqualityComparer()
            {
            }

            public override bool Equals(TKey x, TKey y)
            {
                return false;
            }

            public override int GetHashCode(TKey obj)
            {
                return (obj != null) ? obj.GetHashCode() : 0;
            }

            public static EqualityComparer<TKey> Default { get; } = new AlwaysInequalEqualityComparer();
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly IReadOnlyDictionary<TKey, IEnumerable<TValue>> _dictionary;

        public MultiValueReadOnlyDictionary(IReadOnlyDictionary<TKey, IEnumerable<TValue>> dictionary)
        {
            _dictionary = dictionary ?? throw new ArgumentNullException(nameof(dictionary));
        }

        /// <summary>
        /// Enumerates other as its KeyValuePair&lt;TKey, IEnumerable&lt;TValue&gt;&gt; pairs, and
        /// both must yield equal pairs in the same order; a null other gives false.
        /// </summary>
        public bool Equals(MultiValueReadOnlyDictionary<TKey, TValue> other)
        {
            return (other != null) && _dictionary.SequenceEqual<KeyValuePair<TKey, IEnumerable<TValue>>>(other);
        }

        public IEnumerable<TValue> GetAllValues(TKey key)
        {
            // Returns the stored sequence as it is, which may be null. GetValue is the lookup that
            // checks for that.
            return _dictionary[key];
        }

        /// <summary>
        /// For a key mapped to [a, b], index 1 gives b and index 2 makes ElementAt throw. A null
        /// sequence throws InvalidOperationException first.
        /// </summary>
        public TValue GetValue(TKey key, int index)
        {
            IEnumerable<TValue> collection = _dictionary[key] ??
                                             throw new InvalidOperationException($"Collection for key '{key}' cannot be null.");
            return collection.ElementAt(index);
        }

        public TValue GetFirstValue(TKey key)
        {
            return GetValue(key, 0);
        }

        /// <summary>
        /// For {k1: [a, b], k2: null, k3: [c]} this yields (k1, a), (k1, b), (k3, c). The capacity
        /// comes from Count, which itself enumerates every sequence once.
        /// </summary>
        public ICollection<KeyValuePair<TKey, TValue>> ToCollection()
        {
            List<KeyValuePair<TKey, TValue>> dictionary = new List<KeyValuePair<TKey, TValue>>(Count);

            foreach (KeyValuePair<TKey, IEnumerable<TValue>> pair in _dictionary)
            {
                IEnumerable<TValue> values = pair.Value;
                if (values != null)
                {
                    TKey key = pair.Key;

                    foreach (TValue value in values)
                    {
                        dictionary.Add(new KeyValuePair<TKey, TValue>(key, value));
                    }
                }
            }

            return dictionary;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as MultiValueReadOnlyDictionary<TKey, TValue>);
        }

        public override int GetHashCode()
        {
            return _dictionary.GetHashCode();
        }

        /// <summary>
        /// The multi-value indexer returns the whole sequence for the key.
        /// </summary>
        IEnumerable<TValue> IReadOnlyDictionary<TKey, IEnumerable<TValue>>.this[TKey key] => GetAllValues(key);

        /// <summary>
        /// The single-value indexer returns the first element, so an empty or null sequence throws.
        /// </summary>
        TValue IReadOnlyDictionary<TKey, TValue>.this[TKey key] => GetFirstValue(key);

        public IEnumerable<TKey> Keys => _dictionary.Keys;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        IEnumerable<IEnumerable<TValue>> IReadOnlyDictionary<TKey, IEnumerable<TValue>>.Values => _dictionary.Values;
        /// <summary>
        /// Because the always-unequal comparer admits repeated keys, Add never hits a duplicate-key
        /// error here. For the ToCollection example the result holds a, b and c.
        /// </summary>
        public IEnumerable<TValue> Values
        {
            get
            {
                Dictionary<TKey, TValue> dictionary = new Dictionary<TKey, TValue>(
                    Count, AlwaysInequalEqualityComparer.Default);

                foreach (KeyValuePair<TKey, IEnumerable<TValue>> pair in _dictionary)
                {
                    IEnumerable<TValue> values = pair.Value;

                    if (values != null)
                    {
                        TKey key = pair.Key;

                        foreach (TValue value in values)
                        {
                            dictionary.Add(key, value);
                        }
                    }
                }

                return dictionary.Values;
            }
        }

        /// <summary>
        /// Sums the element counts of the non-null sequences, so {k1: [a, b, c], k2: null} gives 3
        /// rather than the key count 2.
        /// </summary>
        public int Count
        {
            get
            {
                int count = 0;
                foreach (IEnumerable<TValue> values in _dictionary.Values)
                {
                    if (values != null)
                    {
                        count += values.Count();
                    }
                }

                return count;
            }
        }

        public bool ContainsKey(TKey key)
        {
            return _dictionary.ContainsKey(key);
        }

        public bool TryGetValue(TKey key, out IEnumerable<TValue> value)
        {
            return _dictionary.TryGetValue(key, out value);
        }

        /// <summary>
        /// Yields false and default(TValue) when the key is missing, or when its sequence is null
        /// or empty.
        /// </summary>
        public bool TryGetValue(TKey key, out TValue value)
        {
            if (_dictionary.TryGetValue(key, out IEnumerable<TValue> values) && (values != null) && values.Any())
            {
                value = values.First();
                return true;
            }

            value = default(TValue);
            return false;
        }

        public IEnumerator<KeyValuePair<TKey, IEnumerable<TValue>>> GetEnumerator()
        {
            return _dictionary.GetEnumerator();
        }

        /// <summary>
        /// Goes through ToCollection, so the enumeration runs over a list built before the first
        /// element is returned.
        /// </summary>
        IEnumerator<KeyValuePair<TKey, TValue>> IEnumerable<KeyValuePair<TKey, TValue>>.GetEnumerator()
        {
            ICollection<KeyValuePair<TKey, TValue>> dictionary = ToCollection();
            return dictionary.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}

/*
 * Combines the hash codes of a sequence into one value by weighting each item by its position, so
 * the same items in another order usually hash differently. The start weight and the step are
 * drawn once from a generator seeded through HashCodeHelperSettings, and item hashes come from a
 * provider chosen by the same settings. The settings are read when the types are first
 * initialized, so they must be set before first use. In recursive mode, nested dictionaries and
 * sequences are hashed by the same scheme.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace Internals.Functions
{
    /// <summary>A class that calculates a deterministic hash code.</summary>
    internal class HashCodeHelper
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private static readonly IHashCodeProvider s_hashCodeProvider = HashCode.Provider;

        /// <summary>
        /// These offsets come from the provider's hash of two fixed strings, so they are stable
        /// across runs only with the deterministic provider.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private static readonly int s_hashCodeKeys = s_hashCodeProvider.GetHashCode(StringKeys);

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private static readonly int s_hashCodeValues = s_hashCodeProvider.GetHashCode(StringValues);

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private static readonly int s_collectionHashSeedValue = HashCodeHelperSettings.CollectionHashSeedValue;

        /// <summary>
        /// A zero seed means no seed, so the start value and the step then differ on each run.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private static readonly Random s_collectionRandomNumberGenerator = s_collectionHashSeedValue == default(int)
            ? new Random()
            : new Random(s_collectionHashSeedValue);

        /// <summary>
        /// Zero is excluded for both values, and the step also differs from the start value. These
        /// fields must stay below the generator, because static initializers run in order and Next
        /// would otherwise find the generator null.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private static readonly int s_value = Next(default(int));

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private static readonly int s_interval = Next(s_value, default(int));

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private const string StringKeys = "Keys";

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private const string StringValues = "Values";

        protected HashCodeHelper()
        {
        }

        public static HashCodeHelper Default { get; } = new HashCodeHelper();

        private static int Next(params int[] exclusions)
        {
            if (s_collectionRandomNumberGenerator == null)
                throw new InvalidOperationException($"Collection random number generator cannot be null.");

            int next;
            do
            {
                next = s_collectionRandomNumberGenerator.Next();
            }
            while (exclusions != null && exclusions.Contains(next));

            return next;
        }

        protected virtual int GetHashCode(object item, bool recursive)
        {
            // IDictionary is tested first because a dictionary is also IEnumerable and would
            // otherwise be hashed by entry order. A string is IEnumerable too, so in recursive
            // mode it is hashed character by character.
            if (recursive && item is IDictionary dictionary)
                return Generate(dictionary, recursive);

            if (recursive && item is IEnumerable enumerable)
                return Generate(enumerable, recursive);

            return s_hashCodeProvider.GetHashCode(item);
        }

        public int Generate(IEnumerable collection, bool recursive)
        {
            collection.ThrowIfNull(nameof(collection));

            var hashCode = 0;
            var value = s_value;

            foreach (var item in collection)
            {
                // A null item counts as the step. Example with start 10 and step 5: items hashing
                // to 2 and 3 give 10*2 + 15*3 = 65, the value ends at 20, and 85 is returned. An
                // empty collection returns the start value.
                hashCode += item == null
                    ? value * s_interval
                    : value * GetHashCode(item, recursive);

                // Skipping zero stops a later item from being multiplied away after the value
                // wraps around.
                do
                {
                    value += s_interval;
                }
                while (value == 0);
            }

            return hashCode + value;
        }

        private int Generate(IDictionary dictionary, bool recursive)
        {
            dictionary.ThrowIfNull(nameof(dictionary));

            var hashCode = 0;
            var keys = dictionary.Keys;

            if (keys != null)
                foreach (var key in keys)
                    hashCode += (s_hashCodeKeys + Generate(recursive, key)) * (s_hashCodeValues + Generate(recursive, dictionary[key]));

            return hashCode;
        }

        private int Generate(bool recursive, params object[] collection)
        {
            return Generate(collection, recursive);
        }

        /// <summary>
        /// A single object[] argument is used directly as the sequence rather than being wrapped.
        /// </summary>
        public int GenerateShallow(params object[] collection)
        {
            return Generate(false, collection);
        }

        public int GenerateRecursive(params object[] collection)
        {
            return Generate(true, collection);
        }

        /// <summary>
        /// Denote the interface for hash code providers.
        /// </summary>
        private interface IHashCodeProvider
        {
            int GetHashCode(object obj);
        }

        private static class HashCode
        {
            private static IHashCodeProvider InitProvider()
                => HashCodeHelperSettings.UseDeterministicStringHashAlgorithm
                    ? (IHashCodeProvider)new DeterministicHashCodeProvider()
                    : new RandomizedHashCodeProvider();

            public static IHashCodeProvider Provider { get; } = InitProvider();

            /// <summary>
            /// Hash code provider which return the value of <see cref="Object.GetHashCode" />.
            /// </summary>
            private sealed class RandomizedHashCodeProvider : IHashCodeProvider
            {
                public int GetHashCode(object obj) => obj.GetHashCode();
            }

            /// <summary>
            /// Hash code provider which generates the same result each time it is called.
            /// </summary>
            private sealed class DeterministicHashCodeProvider : IHashCodeProvider
            {
                public int GetHashCode(object obj) => obj is string s ? GetHashCode(s) : obj.GetHashCode();

                /// <summary>
                /// Even-position characters feed hash1 and odd-position characters feed hash2, and
                /// each step multiplies by 33 and XORs the character. For "ab", hash1 = 5381*33 ^
                /// 'a' = 177604 and hash2 = 177607 before the final mix.
                /// </summary>
                private static int GetHashCode(string s)
                {
                    var hash1 = 5381;
                    var hash2 = hash1;
                    int length = s.Length;
                    var i = 0;

                    while (i < length)
                    {
                        hash1 = ((hash1 << 5) + hash1) ^ s[i++];
                        if (i == length)
                            break;

                        hash2 = ((hash2 << 5) + hash2) ^ s[i++];
                    }

                    return hash1 + (hash2 * 1566083941);
                }
            }
        }
    }

    internal class HashCodeHelper<T> : HashCodeHelper
    {
        private HashCodeHelper()
        {
        }

        public static HashCodeHelper Default { get; } = new HashCodeHelper<T>();

        /// <summary>
        /// An item of type T, even a collection, uses its own GetHashCode and is not expanded;
        /// other items follow the base rules.
        /// </summary>
        protected override int GetHashCode(object item, bool recursive)
        {
            return item is T value
                ? value.GetHashCode()
                : base.GetHashCode(item, recursive);
        }
    }
}

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using TcHmiSrv.Core;
using TcHmiSrv.Core.Extensions;

namespace TcHmiSrv.Core.Tools.Queries.Extensions
{
    /// <summary>
    ///     Provides extension methods on <see cref="Value" />.
    /// </summary>
    public static class ValueExtensions
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private const string PropertyNameRandom = "RAND()";

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private const string OrderNameDescending = "DESC";

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private static readonly IComparer<Value> s_valueComparer = ValueComparer.Default;

        /// <summary>
        ///     Filters a collection of values based a filter criteria defined in the <paramref name="filters" /> parameter.
        /// </summary>
        /// <param name="collection">A collection of values to filter.</param>
        /// <param name="filters">A map of filter values and options that are used to filter the collection.</param>
        /// <param name="useCache">
        ///     Determines whether the filter options specified in <paramref name="filters" /> are cached when using
        ///     <see cref="System.Linq.Enumerable.Where{TSource}(System.Collections.Generic.IEnumerable{TSource},
        ///     System.Func{TSource,System.Boolean})" />.
        /// </param>
        /// <returns>A collection of values that match the specified filter criteria.</returns>
        /// <seealso cref="System.Linq.Enumerable.Where{TSource}(System.Collections.Generic.IEnumerable{TSource},
        ///     System.Func{TSource,System.Boolean})" />
        public static IEnumerable<Value> Where(this IEnumerable<Value> collection, Value filters, bool useCache)
        {
            // A null collection yields an empty sequence instead of throwing.
            return collection?.Where(FilterFactory.CreateFromFilters(filters, useCache)) ?? Array.Empty<Value>();
        }

        /// <summary>
        ///     Filters a collection of values based a filter criteria defined in the <paramref name="filters" /> parameter.
        /// </summary>
        /// <param name="collection">A collection of values to filter.</param>
        /// <param name="filters">A map of filter values and options that are used to filter the collection.</param>
        /// <returns>A collection of values that match the specified filter criteria.</returns>
        /// <seealso cref="System.Linq.Enumerable.Where{TSource}(System.Collections.Generic.IEnumerable{TSource},
        ///     System.Func{TSource,System.Boolean})" />
        public static IEnumerable<Value> Where(this IEnumerable<Value> collection, Value filters)
        {
            // This overload builds filters without the cache.
            return collection.Where(filters, false);
        }

        private static bool CheckDescending(string value)
        {
            // Only "DESC", in any casing and with surrounding spaces, means descending; any other
            // second word silently keeps the order ascending.
            return value != null && string.Equals(OrderNameDescending, value.Trim(), StringComparison.OrdinalIgnoreCase);
        }

        private static IEnumerable<OrderByInfo> ParseOrderBy(string orderBy)
        {
            if (string.IsNullOrEmpty(orderBy))
            {
                yield break;
            }

            var orderByList = orderBy.Split(',');
            foreach (var orderByItem in orderByList)
            {
                var trimmed = orderByItem.Trim();
                // Splitting on a single space means two spaces between name and direction produce
                // an empty middle entry and count as too many parts.
                var buffer = trimmed.Split(' ');

                var length = buffer.Length;
                // At most a property name and one direction word are allowed, so names with spaces
                // like "Last Name" are rejected here despite the remarks.
                if (length > 2)
                {
                    throw new ArgumentException($"Parsing argument failed because it contains too many property names: {orderByItem}", nameof(orderBy));
                }

                var name = buffer[0];
                // Empty entries, for example from "a,,b" or a trailing comma, throw here.
                if (string.IsNullOrWhiteSpace(name))
                {
                    throw new ArgumentException($"Parsing argument failed because it does not contain a property name: {orderByItem}", nameof(orderBy));
                }

                yield return new OrderByInfo(name.Trim(), length != 2 || !CheckDescending(buffer[1]));
            }
        }

        private static IOrderedEnumerable<Value> ApplyOrderBy(IEnumerable<Value> collection, OrderByInfo orderByInfo, bool unordered)
        {
            _ = collection.ThrowIfNull(nameof(collection));
            _ = orderByInfo.ThrowIfNull(nameof(orderByInfo));

            var propertyName = orderByInfo.PropertyName;
            // "RAND()" is matched case-sensitively and is never combined with ThenBy; it always
            // restarts ordering from the current source.
            if (string.Equals(propertyName, PropertyNameRandom, StringComparison.Ordinal))
            {
                // Each call creates a new shuffler with its own Random, so every RAND() entry
                // draws fresh keys; OrderBy evaluates each key once per element.
                var shuffler = RandomShuffler.CreateShuffler();
                return collection.OrderBy(shuffler);
            }

            var selector = PropertySelector.CreateSelector(propertyName);
            var ascending = orderByInfo.Ascending;

            // Only later entries chain with ThenBy; the first entry always starts a new OrderBy,
            // even if the input was already ordered.
            if (!unordered && collection is IOrderedEnumerable<Value> ordered)
            {
                return ascending
                           ? ordered.ThenBy(selector, s_valueComparer)
                           : ordered.ThenByDescending(selector, s_valueComparer);
            }

            return ascending
                       ? collection.OrderBy(selector, s_valueComparer)
                       : collection.OrderByDescending(selector, s_valueComparer);
        }

        /// <summary>
        ///     Orders the items of a collection according to the specification defined in a string parameter.
        /// </summary>
        /// <param name="collection">A collection of values to order.</param>
        /// <param name="orderBy">The order by specification.</param>
        /// <returns>
        ///     Collection of values (<see cref="IOrderedEnumerable{TElement}" />) that is ordered according to the order by
        ///     rules.
        /// </returns>
        /// <exception cref="ArgumentException">The name of the property, that is, the order by specification, is invalid.</exception>
        /// <exception cref="ArgumentNullException"><paramref name="collection" /> is <see langword="null" />.</exception>
        /// <exception cref="InvalidOperationException">
        ///     A property of the specified name does not exists.
        ///     <para>-or-</para>
        ///     The property contains invalid data.
        /// </exception>
        /// <remarks>
        ///     The specification may contain the name of a property that shall be used when sorting. For example, <c>"Last
        ///     Name"</c>. To sort items in a descending order, append <c>"DESC"</c> to the property name, for example,
        ///     <c>"Last Name DESC"</c>. Multiple properties can be used to order items. Delimit them using the comma, for example,
        ///     <c>"Last Name DESC,First Name"</c>. To sort items randomly, use the special property name <c>"RAND()"</c>
        /// </remarks>
        public static IOrderedEnumerable<Value> OrderBy(this IEnumerable<Value> collection, string orderBy)
        {
            // An empty or null specification returns null, not the unordered collection.
            IOrderedEnumerable<Value> result = null;
            foreach (var info in ParseOrderBy(orderBy))
            {
                // Only the first parsed entry sorts the original collection; each later one
                // refines the previous result.
                var unordered = result == null;
                var source = unordered ? collection : result;
                result = ApplyOrderBy(source, info, unordered);
            }

            return result;
        }

        private sealed class OrderByInfo
        {
            public OrderByInfo(string propertyName, bool ascending)
            {
                PropertyName = propertyName ?? throw new ArgumentNullException(nameof(propertyName));
                Ascending = ascending;
            }

            public string PropertyName { get; }

            public bool Ascending { get; }
        }

        private sealed class RandomShuffler
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private readonly Random _random = new Random();

            private RandomShuffler()
            {
            }

            /// <summary>
            /// Binding an instance method keeps one Random per delegate, so keys are drawn from a
            /// single sequence.
            /// </summary>
            public static Func<Value, int> CreateShuffler()
            {
                var shuffler = new RandomShuffler();
                return shuffler.Shuffle;
            }

            private int Shuffle(Value _)
            {
                return _random.Next();
            }
        }

        private sealed class PropertySelector
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private readonly string _propertyName;

            private PropertySelector(string propertyName)
            {
                _propertyName = propertyName;
            }

            public static Func<Value, Value> CreateSelector(string propertyName)
            {
                var selector = new PropertySelector(propertyName);
                return selector.Select;
            }

            private Value Select(Value value)
            {
                _ = value.ThrowIfNull(nameof(value));
                // An unresolvable property makes ResolveBy throw during sorting, not when the
                // selector is created.
                return value.ResolveBy(_propertyName);
            }
        }
    }
}

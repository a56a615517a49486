/*
 * Builds a Boolean predicate over a Value from a filter list. Each list entry is either a
 * comparison (comparator text, value, optional path) or a logic entry that joins the comparisons
 * on either side of it. CreateFromFilters reads the list left to right and wraps each new
 * comparison, together with the expression built so far, in a CombinationExpression. Evaluation is
 * therefore left-associative with no precedence. Comparators are stateless singletons looked up by
 * their text in a shared read-only table. The caching overload keeps one predicate per distinct
 * filter Value. CreateFilter only forwards to the factory.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Globalization;
using TcHmiSrv.Core.Extensions;

namespace TcHmiSrv.Core.Tools.Queries
{
    /// <summary>
    /// The error flag on Obsolete makes every call site a compile error, so this type only forwards
    /// to FilterFactory.
    /// </summary>
    [Obsolete("CreateFilter is obsolete. Use ValueExtensions instead.", true)]
    public static class CreateFilter
    {
        /// <summary>
        /// Creates a filter function based on the given filters.
        /// </summary>
        /// <param name="filters">The filters.</param>
        /// <returns>A filter function.</returns>
        [Obsolete("CreateFilter.CreateFromFilter is obsolete. Use ValueExtensions.Where instead.", true)]
        public static Func<Value, Boolean> CreateFromFilter(Value filters)
        {
            // Uses the uncached overload, so every call builds a new expression tree.
            return FilterFactory.CreateFromFilters(filters);
        }
    }

    /// <summary>
    /// Turns filter lists into predicates. It also holds the comparator table and the predicate
    /// cache that all callers share.
    /// </summary>
    internal static class FilterFactory
    {
        #region Fields

        /// <summary>
        /// These texts are the exact keys that filter entries must use. The table uses the default
        /// string comparer, so matching is ordinal and case-sensitive.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private const String CombinatorAnd = "AND";

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private const String ComparatorEquals = "==";

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private const String ComparatorEqualsNot = "!=";

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private const String ComparatorLess = "<";

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private const String ComparatorLessOrEquals = "<=";

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private const String ComparatorGreater = ">";

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private const String ComparatorGreaterOrEquals = ">=";

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private const String ComparatorContains = "contains";

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private const String ComparatorContainsNot = "contains not";

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private const String ComparatorEqualsIgnoreCase = "== [ignore case]";

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private const String ComparatorEqualsNotIgnoreCase = "!= [ignore case]";

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private const String ComparatorContainsIgnoreCase = "contains [ignore case]";

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private const String ComparatorContainsNotIgnoreCase = "contains not [ignore case]";

        /// <summary>
        /// Built once when the type is initialized. An unknown comparator text makes the indexer
        /// lookup in CreateFromFilters throw a KeyNotFoundException.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private static readonly IReadOnlyDictionary<String, IComparator> s_comparators = new ReadOnlyDictionary<String, IComparator>(CreateComparators());

        /// <summary>
        /// Keyed by a copy of the filter Value, so only equal filters share one cached predicate.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private static readonly ConcurrentDictionary<Value, Func<Value, Boolean>> s_expressions = new ConcurrentDictionary<Value, Func<Value, Boolean>>();

        #endregion // Fields

        #region Methods

        /// <summary>
        /// Maps each of the twelve comparator texts to the single Default instance of its class.
        /// The collection initializer calls Add, so a duplicate key would throw during type
        /// initialization.
        /// </summary>
        private static IDictionary<String, IComparator> CreateComparators()
        {
            return new Dictionary<String, IComparator>
            {
                { ComparatorEquals, Comparator<EqualsComparator>.Default                     },
                { ComparatorEqualsNot, Comparator<EqualsNotComparator>.Default               },
                { ComparatorLess, Comparator<LessComparator>.Default                         },
                { ComparatorLessOrEquals, Comparator<LessOrEqualsComparator>.Default         },
                { ComparatorGreater, Comparator<GreaterComparator>.Default                   },
                { ComparatorGreaterOrEquals, Comparator<GreaterOrEqualsComparator>.Default   },
                { ComparatorContains, Comparator<ContainsComparator>.Default                 },
                { ComparatorContainsNot, Comparator<ContainsNotComparator>.Default           },
                { ComparatorEqualsIgnoreCase, Comparator<EqualsIgnoreCaseComparator>.Default },
                { ComparatorEqualsNotIgnoreCase, Comparator<EqualsNotIgnoreCaseComparator>.Default },
                { ComparatorContainsIgnoreCase, Comparator<ContainsIgnoreCaseComparator>.Default },
                { ComparatorContainsNotIgnoreCase, Comparator<ContainsNotIgnoreCaseComparator>.Default },
            };
        }

        /// <summary>
        /// Creates a filter function based on the given filters. You should only use this function internally or
        /// only cache <paramref name="filters" /> if you are sure that its state will never change.
        /// </summary>
        /// <param name="filters">The filters.</param>
        /// <returns>A filter function.</returns>
        public static Func<Value, Boolean> CreateFromFilters(Value filters)
        {
            // Rejected before enumeration, because iterating a null Value would fail without
            // naming the parameter.
            if (filters == null)
            {
                throw new ArgumentNullException(nameof(filters));
            }

            // Holds a logic entry that has been read but not yet consumed by the next comparison.
            // None means nothing is pending.
            Combinator combinator = Combinator.None;
            IExpression expression = null;
            foreach (Value filter in filters)
            {
                // Null entries are rejected here rather than failing later in TryGetValue or the
                // indexers.
                if (filter == null)
                {
                    throw new ArgumentException("Filter cannot be null.", nameof(filters));
                }

                // Any entry with a logic key counts as a combination marker, whatever other keys
                // it also has.
                if (filter.TryGetValue("logic", out Value logic))
                {
                    if (expression == null)
                    {
                        throw new ArgumentException("Filters must start with a comparator instead of a logical combination.", nameof(filters));
                    }

                    // A logic entry is only valid after a comparison. This keeps exactly one
                    // pending combinator between two comparisons.
                    if (combinator != Combinator.None)
                    {
                        throw new ArgumentException("Filters contain several consecutive logical combinations without comparators.", nameof(filters));
                    }

                    // Only the exact, case-sensitive text AND selects And. Every other logic text,
                    // including "and", selects Or.
                    combinator = String.Equals((String)logic, CombinatorAnd, StringComparison.Ordinal) ? Combinator.And : Combinator.Or;
                    continue;
                }

                // Entries without a logic key must carry a comparator text from the table and a
                // value. The value becomes the right-hand operand of the comparison.
                IComparator comparator = s_comparators[(String)filter["comparator"]];
                Value value = filter["value"];
                // The path is optional. ComparisonExpression compares the whole item when the path
                // is null or empty.
                String path = (String)(filter.TryGetValue("path", out Value pathValue) ? pathValue : null);
                // The first comparison becomes the root of the tree.
                if (expression == null)
                {
                    if (combinator != Combinator.None)
                    {
                        throw new ArgumentException("Filters must not start with a logical combination.", nameof(filters));
                    }

                    expression = new ComparisonExpression(comparator, value, path);
                    continue;
                }

                // Two comparisons in a row with no logic entry between them are rejected.
                if (combinator == Combinator.None)
                {
                    throw new ArgumentException("Comparators must be combined by a logical combination.", nameof(filters));
                }

                // The tree grows to the left. For entries [A, AND, B, OR, C], the result after B
                // is (A And B), and after C it is ((A And B) Or C). Resetting to None makes the
                // next entry be a logic entry.
                expression = new CombinationExpression(expression, comparator, value, path, combinator);
                combinator = Combinator.None;
            }

            // Reached for an empty list. A list of only logic entries has already thrown at the
            // first entry.
            if (expression == null)
            {
                throw new ArgumentException("Filters do not contain any comparator.", nameof(filters));
            }

            // The method group binds a delegate to the root expression. All fields in the tree are
            // readonly, so every call evaluates the same tree.
            return expression.Evaluate;
        }

        /// <summary>
        /// Creates a filter function based on the given filters.
        /// </summary>
        /// <param name="filters">The filters.</param>
        /// <param name="useCache">If set to <c>true</c> the created filter function is cached.</param>
        /// <returns>A filter function.</returns>
        public static Func<Value, Boolean> CreateFromFilters(Value filters, Boolean useCache)
        {
            // Without the flag, nothing is stored and a new tree is built on each call.
            if (useCache)
            {
                if (filters == null)
                {
                    throw new ArgumentNullException(nameof(filters));
                }

                // The cache is only used when requested, and the null check is needed here because
                // the key is hashed before CreateFromFilters can validate. A new entry's key is a
                // copy, so a filter changed later does not change the entry made for it.
                return s_expressions.TryGetValue(filters, out var expression)
                    ? expression
                    : s_expressions.GetOrAdd(filters.DeepCopy(), _ => CreateFromFilters(filters));
            }

            // Fallback for useCache false. Validation happens in the one-argument overload.
            return CreateFromFilters(filters);
        }

        #endregion // Methods

        #region Nested Types

        /// <summary>
        /// None marks the absence of a pending logic entry. CombinationExpression refuses to
        /// evaluate with None.
        /// </summary>
        private enum Combinator
        {
            None = 0,
            And = 1,
            Or = 2
        }

        /// <summary>
        /// x is the item (or the value its path resolves to) and y is the value from the filter
        /// entry, so comparisons read as "item op filter value".
        /// </summary>
        private interface IComparator
        {
            bool Run(Value x, Value y);
        }

        /// <summary>
        /// One node of the tree built by CreateFromFilters. Evaluate is called once per item being
        /// filtered.
        /// </summary>
        private interface IExpression
        {
            bool Evaluate(Value value);
        }

        /// <summary>
        /// Gives each comparator class T one static instance, created on first use of
        /// Comparator&lt;T&gt;. Run is implemented explicitly, so comparators are reachable only
        /// through IComparator.
        /// </summary>
        private abstract class Comparator<T> : IComparator
            where T : IComparator, new()
        {
            #region Properties

            /// <summary>
            /// Initialized once per closed generic type. The table and the negating comparators
            /// share these instances.
            /// </summary>
            public static IComparator Default
            {
                get;
            } = new T();

            #endregion // Properties

            #region Methods

            protected abstract bool Run(Value x, Value y);

            bool IComparator.Run(Value x, Value y)
            {
                return Run(x, y);
            }

            #endregion // Methods
        }

        /// <summary>
        /// Equality follows Value's own == operator, including how it treats nulls and mixed types.
        /// </summary>
        private sealed class EqualsComparator : Comparator<EqualsComparator>
        {
            #region Methods

            protected sealed override bool Run(Value x, Value y)
            {
                return x == y;
            }

            #endregion // Methods
        }

        private sealed class EqualsNotComparator : Comparator<EqualsNotComparator>
        {
            #region Methods

            protected sealed override bool Run(Value x, Value y)
            {
                return x != y;
            }

            #endregion // Methods
        }

        /// <summary>
        /// This and the next three comparators depend entirely on Value's relational operators. For
        /// an item of 5 and a filter of "&lt;" with value 10, the result is 5 &lt; 10, which is
        /// true.
        /// </summary>
        private sealed class LessComparator : Comparator<LessComparator>
        {
            #region Methods

            protected sealed override bool Run(Value x, Value y)
            {
                return x < y;
            }

            #endregion // Methods
        }

        private sealed class LessOrEqualsComparator : Comparator<LessOrEqualsComparator>
        {
            #region Methods

            protected sealed override bool Run(Value x, Value y)
            {
                return x <= y;
            }

            #endregion // Methods
        }

        private sealed class GreaterComparator : Comparator<GreaterComparator>
        {
            #region Methods

            protected sealed override bool Run(Value x, Value y)
            {
                return x > y;
            }

            #endregion // Methods
        }

        private sealed class GreaterOrEqualsComparator : Comparator<GreaterOrEqualsComparator>
        {
            #region Methods

            protected sealed override bool Run(Value x, Value y)
            {
                return x >= y;
            }

            #endregion // Methods
        }

        /// <summary>
        /// Chooses the meaning of containment from the item's type: element membership for vectors,
        /// key presence for maps and structs, and substring for strings.
        /// </summary>
        private sealed class ContainsComparator : Comparator<ContainsComparator>
        {
            #region Methods

            protected sealed override bool Run(Value x, Value y)
            {
                // A null item, for example from a path that did not resolve, never contains
                // anything. ContainsNot turns this into true.
                if (x == null)
                {
                    return false;
                }

                ValueType valueType = x.Type;

                // Vectors are checked before the null test on y, so a null y is passed on to
                // Value.Contains.
                if (valueType == ValueType.Vector)
                {
                    return x.Contains(y);
                }

                if (y == null)
                {
                    return false;
                }

                ValueType conversionType = y.Type;
                // For non-vector items, containment needs a string filter value. For example,
                // "Motor1" contains "tor" by an ordinal, case-sensitive substring test.
                if (conversionType == ValueType.String)
                {
                    if (valueType == ValueType.Map || valueType == ValueType.Struct)
                    {
                        return x.ContainsKey((String)y);
                    }
                    if (valueType == ValueType.String)
                    {
                        String valueStr = x.GetString(CultureInfo.InvariantCulture);
                        return valueStr.Contains((String)y);
                    }
                }

                // Other type pairs, such as an Int32 item with a string filter value, throw. The
                // exception surfaces when the predicate is evaluated, not when it is created.
                throw new InvalidOperationException(String.Format(CultureInfo.CurrentCulture, "Cannot check if a value of type '{0}' contains a value of type '{1}'.", valueType, conversionType));
            }

            #endregion // Methods
        }

        /// <summary>
        /// The exact negation of ContainsComparator. A null item yields true, and unsupported type
        /// pairs still throw.
        /// </summary>
        private sealed class ContainsNotComparator : Comparator<ContainsNotComparator>
        {
            #region Fields

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private static readonly IComparator s_containsComparator = ContainsComparator.Default;

            #endregion // Fields

            #region Methods

            protected sealed override bool Run(Value x, Value y)
            {
                return !s_containsComparator.Run(x, y);
            }

            #endregion // Methods
        }

        /// <summary>
        /// Case-insensitive equality is defined only for strings. Two nulls count as equal, and
        /// exactly one null counts as unequal.
        /// </summary>
        private sealed class EqualsIgnoreCaseComparator : Comparator<EqualsIgnoreCaseComparator>
        {
            #region Fields

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private static readonly IEqualityComparer<String> s_caseInsensitiveStringComparer = StringComparer.OrdinalIgnoreCase;

            #endregion // Fields

            #region Methods

            protected sealed override bool Run(Value x, Value y)
            {
                if (x == null)
                {
                    return y == null;
                }

                if (y == null)
                {
                    return false;
                }

                ValueType valueType = x.Type;
                ValueType conversionType = y.Type;
                if (valueType == ValueType.String && conversionType == ValueType.String)
                {
                    // Uses ordinal case folding without culture rules, so "ABC" and "abc" are
                    // equal.
                    return s_caseInsensitiveStringComparer.Equals((String)x, (String)y);
                }

                // Any non-string pair throws at evaluation time rather than returning false.
                throw new InvalidOperationException(String.Format(CultureInfo.CurrentCulture, "Cannot check case-insensitive equality between a value of type '{0}' and a value of type '{1}'.", valueType, conversionType));
            }

            #endregion // Methods
        }

        /// <summary>
        /// The negation of EqualsIgnoreCaseComparator. Type mismatches still throw instead of
        /// yielding true.
        /// </summary>
        private sealed class EqualsNotIgnoreCaseComparator : Comparator<EqualsNotIgnoreCaseComparator>
        {
            #region Fields

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private static readonly IComparator s_equalsIgnoreCaseComparator = EqualsIgnoreCaseComparator.Default;

            #endregion // Fields

            #region Methods

            protected sealed override bool Run(Value x, Value y)
            {
                return !s_equalsIgnoreCaseComparator.Run(x, y);
            }

            #endregion // Methods
        }

        /// <summary>
        /// Unlike ContainsComparator, this comparator accepts only strings, and a null item with a
        /// null filter value returns true.
        /// </summary>
        private sealed class ContainsIgnoreCaseComparator : Comparator<ContainsIgnoreCaseComparator>
        {
            #region Fields

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private const Int32 NotFound = -1;

            #endregion // Fields

            #region Methods

            protected sealed override bool Run(Value x, Value y)
            {
                if (x == null)
                {
                    return y == null;
                }

                if (y == null)
                {
                    return false;
                }

                ValueType valueType = x.Type;
                ValueType conversionType = y.Type;
                if (valueType == ValueType.String && conversionType == ValueType.String)
                {
                    String str = x.GetString(CultureInfo.InvariantCulture);
                    // IndexOf returns 0 for an empty search string, so an empty filter value
                    // matches every string item.
                    return str.IndexOf((String)y, StringComparison.OrdinalIgnoreCase) != NotFound;
                }

                throw new InvalidOperationException(String.Format(CultureInfo.CurrentCulture, "Cannot perform a case-insensitive check if a value of type '{0}' contains a value of type '{1}'.", valueType, conversionType));
            }

            #endregion // Methods
        }

        /// <summary>
        /// The negation of ContainsIgnoreCaseComparator. Two nulls yield false, and type mismatches
        /// still throw.
        /// </summary>
        private sealed class ContainsNotIgnoreCaseComparator : Comparator<ContainsNotIgnoreCaseComparator>
        {
            #region Fields

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private static readonly IComparator s_containsIgnoreCaseComparator = ContainsIgnoreCaseComparator.Default;

            #endregion // Fields

            #region Methods

            protected sealed override bool Run(Value x, Value y)
            {
                return !s_containsIgnoreCaseComparator.Run(x, y);
            }

            #endregion // Methods
        }

        /// <summary>
        /// A leaf of the tree. It applies one comparator between the item, optionally narrowed by a
        /// path, and the filter value.
        /// </summary>
        private class ComparisonExpression : IExpression
        {
            #region Fields

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private readonly IComparator _comparator;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private readonly String _path;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private readonly Value _value;

            #endregion // Fields

            #region Constructors

            public ComparisonExpression(IComparator comparator, Value value, String path = null)
            {
                // The comparator is required. The filter value may be null, and comparators handle
                // a null y themselves.
                _comparator = comparator ?? throw new ArgumentNullException(nameof(comparator));
                _value = value;
                _path = path;
            }

            #endregion // Constructors

            #region Methods

            bool IExpression.Evaluate(Value value)
            {
                // The placeholders "{value}" and "{key}" are treated like an empty path, so the
                // item itself is compared.
                if (!String.IsNullOrEmpty(_path) && !_path.Equals("{value}", StringComparison.Ordinal) && !_path.Equals("{key}", StringComparison.Ordinal))
                {
                    // An unresolved path becomes null instead of throwing. The comparator then
                    // decides the outcome, for example false for Contains.
                    value = value.TryResolveBy(_path, out Value val) ? val : null;
                }

                // The item is passed first and the filter value second, which fixes the direction
                // of the relational operators.
                return _comparator.Run(value, _value);
            }

            #endregion // Methods
        }

        /// <summary>
        /// An inner node that joins the tree built so far with one new comparison.
        /// </summary>
        private class CombinationExpression : IExpression
        {
            #region Fields

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private readonly Combinator _combinator;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private readonly IExpression _first;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private readonly IExpression _second;

            #endregion // Fields

            #region Constructors

            /// <summary>
            /// Private, so callers can only add a comparison on the right. This keeps the tree
            /// left-deep.
            /// </summary>
            private CombinationExpression(IExpression first, IExpression second, Combinator combinator)
            {
                _first = first ?? throw new ArgumentNullException(nameof(first));
                _second = second ?? throw new ArgumentNullException(nameof(second));
                _combinator = combinator;
            }

            public CombinationExpression(IExpression expression, IComparator comparator, Value value, String path, Combinator combinator)
                : this(expression, new ComparisonExpression(comparator, value, path), combinator)
            {
            }

            #endregion // Constructors

            #region Methods

            bool IExpression.Evaluate(Value value)
            {
                // The && and || operators short-circuit. The second expression, and any exception
                // it would throw, is only reached when the first result does not decide the
                // outcome.
                switch (_combinator)
                {
                    case Combinator.And:
                        return _first.Evaluate(value) && _second.Evaluate(value);
                    case Combinator.Or:
                        return _first.Evaluate(value) || _second.Evaluate(value);
                    default:
                        // Reached only when the node holds None. CreateFromFilters never builds
                        // such a node, because it requires a pending combinator before combining.
                        throw new InvalidOperationException("Invalid combinator: " + _combinator);
                }
            }

            #endregion // Methods
        }

        #endregion // Nested Types
    }
}

/*
 * Extends DynamicSymbolsProvider by handing its symbols to the base ordered by key. The order uses
 * a comparer given by the caller, or ordinal comparison when none is given. The comparer is also
 * passed to the base constructor and exposed as StringComparer.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace TcHmiSrv.Core.Tools.DynamicSymbols
{
    /// <summary>
    /// Thread safe dynamic symbols provider that sorts registered symbols.
    /// </summary>
    public class SortedDynamicSymbolsProvider : DynamicSymbolsProvider
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private static readonly IComparer<string> s_ordinalStringComparer = System.StringComparer.Ordinal;

        /// <summary>
        /// A null comparer throws before the base constructor runs.
        /// </summary>
        public SortedDynamicSymbolsProvider(IEnumerable<KeyValuePair<string, Symbol>> symbols, IComparer<string> stringComparer, bool handleException, bool escapeUris) : base(symbols, stringComparer ?? throw new System.ArgumentNullException(nameof(stringComparer)), handleException, escapeUris)
        {
            StringComparer = stringComparer;
        }

        public SortedDynamicSymbolsProvider(IEnumerable<KeyValuePair<string, Symbol>> symbols, IComparer<string> stringComparer, bool handleException) : this(symbols, stringComparer, handleException, false)
        { }

        public SortedDynamicSymbolsProvider(IEnumerable<KeyValuePair<string, Symbol>> symbols, IComparer<string> stringComparer) : this(symbols, stringComparer ?? throw new System.ArgumentNullException(nameof(stringComparer)), false)
        { }

        /// <summary>
        /// Overloads without a comparer fall back to ordinal ordering.
        /// </summary>
        public SortedDynamicSymbolsProvider(IEnumerable<KeyValuePair<string, Symbol>> symbols, bool handleException, bool escapeUris) : this(symbols, s_ordinalStringComparer, handleException, escapeUris)
        { }

        public SortedDynamicSymbolsProvider(IEnumerable<KeyValuePair<string, Symbol>> symbols, bool handleException) : this(symbols, handleException, false)
        { }

        public SortedDynamicSymbolsProvider(IEnumerable<KeyValuePair<string, Symbol>> symbols) : this(symbols, false)
        { }

        public IComparer<string> StringComparer { get; }

        #region Private Methods

        /// <summary>
        /// Key selector as a method group. OrderBy infers both type parameters from it, and TSource
        /// is needed only for that inference.
        /// </summary>
        [SuppressMessage("Style", "IDE0060:Entfernen Sie den nicht verwendeten Parameter", Justification = "Generic type inference.")]
        private static TKey SelectKey<TKey, TSource>(KeyValuePair<TKey, TSource> pair) => pair.Key;
        #endregion Private Methods

        #region Fragment Overrides

        /// <summary>
        /// OrderBy sorts lazily, so the symbols are ordered when the result is enumerated, using
        /// the dictionary contents at that time. The sort is stable, so keys that the comparer
        /// calls equal keep the order of the dictionary.
        /// </summary>
        internal sealed override IEnumerable<KeyValuePair<string, Symbol>> GetSymbols(IDictionary<string, Symbol> symbols) => symbols.OrderBy(SelectKey, StringComparer);
        #endregion Fragment Overrides
    }
}

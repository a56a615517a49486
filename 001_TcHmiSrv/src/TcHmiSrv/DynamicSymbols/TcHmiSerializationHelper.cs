/*
 * Splits a symbol path into the symbol name and its remainder, cutting at "::" or at the first
 * "[", whichever comes first.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;

namespace TcHmiSrv.DynamicSymbols
{
    /// <summary>
    /// Internal helper class to create serialized object.
    /// </summary>
    internal static class TcHmiSerializationHelper
    {
        // Type of binding
        internal const BindingFlags BindingAttr = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance;

        // Separates the symbol from the context element
        internal const string Separator = "::";

        /// <summary>
        /// Splits the specified path into symbol and context element.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <returns>The splittet path.</returns>
        internal static Tuple<string, string> SplitPath(string path)
        {
            int i = path.IndexOf(Separator, StringComparison.InvariantCulture);
            bool containsSeparator = i >= 0;
            int j = path.IndexOf('[');
            bool isArrayOrDictionaryIndex = j >= 0;
            // "Sym::a.b" gives ("Sym", "a.b").
            if (containsSeparator && (!isArrayOrDictionaryIndex || i < j)) {
                return new Tuple<string, string>(path.Substring(0, i), path.Substring(i + Separator.Length));
            }
            else if (isArrayOrDictionaryIndex && (!containsSeparator || j < i)) {
                int k = path.IndexOf(']');
                // A "]" that is missing or that comes before the first "[" is a format error.
                if (k < 0 || k < j) {
                    throw new TcHmiResolutionException(path, null,
                        new FormatException("The path was not in a correct format."));
                }
                // A path that starts with a bracket takes the bracketed text as the symbol;
                // "[Sym]::x" gives ("Sym", "x"), and "[Sym]" gives ("Sym", null).
                if (j == 0) {
                    return new Tuple<string, string>(path.Substring(1, k - 1),
                        path.IndexOf(Separator, k + 1, StringComparison.InvariantCulture) >= 0 ? path.Substring(k + Separator.Length + 1) : null);
                }
                else {
                    // "Sym[3]::x" gives ("Sym", "[3]::x"), keeping the index in the remainder.
                    return new Tuple<string, string>(path.Substring(0, j), path.Substring(j));
                }
            }
            else {
                // With neither separator, the whole path is the symbol.
                return new Tuple<string, string>(path, null);
            }
        }
    }
}

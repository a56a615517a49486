/*
 * Parses command-line tokens of the form prefix plus key, or prefix plus key, suffix and value,
 * into a read-only string dictionary with ordinal, case-sensitive keys, and can write them back
 * out as tokens. All parsing happens once in the private constructor, which is reached through
 * Parse with "--", "=" and quote trimming. ToArray reuses the prefix and suffix kept by the
 * constructor. The dictionary members only forward to the inner dictionary, so the collection
 * never changes after construction.
 */
namespace Internals.CommandLine
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;

    /// <summary>
    ///   Provides a type providing arguments in a dictionary.
    ///   It parses an array of arguments with a given prefix and suffix.
    /// </summary>
    /// <remarks>
    ///   For example:
    ///   <code>
    ///     ArgumentCollection arguments = ArgumentCollection.Parse(new[]
    ///     {
    ///         "--HelloWorld",
    ///         "--Foo=Baz"
    ///     });
    /// 
    ///     bool containsHelloWorld = arguments.ContainsKey("HelloWorld"); //  true
    ///     bool containsFoo = arguments.ContainsKey("Foo"); //  true
    /// 
    ///     string foo = arguments["Foo"]; //  Baz
    ///     string helloWorld = arguments["HelloWorld"]; //  null
    ///   </code>
    /// </remarks>
    internal sealed class ArgumentCollection : IReadOnlyDictionary<string, string?>
    {
        #region Private Fields

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
#pragma warning disable SA1203 // Constants must appear before fields
        private const string DefaultIdentifierPrefix = "--";
#pragma warning restore SA1203 // Constants must appear before fields

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private const string DefaultIdentifierSuffix = "=";

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly string _prefix;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly string _suffix;

        /// <summary>
        /// Holds the parsed keys with their values, where a key given without a suffix maps to
        /// null; only the constructor fills it.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly Dictionary<string, string?> _arguments = new();

        #endregion Private Fields

        #region Private Constructors

        private ArgumentCollection(
            string[] args,
            string prefix,
            string suffix,
            bool unquote)
        {
            args.ThrowIfNull(nameof(args));

            // Both markers must be non-blank. An empty prefix would accept any token, and an empty
            // suffix would be found at index 0 of every token, so every token would be rejected.
            if (string.IsNullOrWhiteSpace(prefix))
            {
                throw new ArgumentException("Prefix cannot be null or whitespace.", nameof(prefix));
            }

            if (string.IsNullOrWhiteSpace(suffix))
            {
                throw new ArgumentException("Suffix cannot be null or whitespace.", nameof(suffix));
            }

            _prefix = prefix;
            _suffix = suffix;

            int prefixLength = _prefix.Length;
            int suffixLength = _suffix.Length;

            foreach (var rawArg in args)
            {
                var arg = rawArg;

                // Null and empty tokens are skipped without error, but any other token that lacks
                // the prefix stops the whole parse.
                if (!string.IsNullOrEmpty(arg))
                {
                    if (arg.StartsWith(_prefix, StringComparison.Ordinal))
                    {
                        arg = arg.Substring(prefixLength);
                    }
                    else
                    {
                        throw new FormatException($"Argument '{arg}' must start with '{_prefix}'.");
                    }

                    // Only the first suffix splits key from value, so "--Foo=a=b" gives key "Foo"
                    // and value "a=b". For "--=x" the remainder is "=x", and its suffix at index 0
                    // is rejected as a nameless key.
                    int suffixIndex = arg.IndexOf(_suffix, StringComparison.Ordinal);

                    if (suffixIndex == 0)
                    {
                        throw new FormatException($"Argument must contain at least one character before '{_suffix}'.");
                    }
                    else if (suffixIndex > 0)
                    {
                        string key = arg.Substring(0, suffixIndex);
                        string value = arg.Substring(suffixIndex + suffixLength);

                        // Add throws on a repeated key, so "--A=1 --A=2" fails. With unquote, all
                        // leading and trailing double quotes are removed, so the value "a b" is
                        // stored from a quoted token.
                        _arguments.Add(key, unquote
                            ? value.Trim('\"')
                            : value);
                    }
                    else
                    {
                        // A token with no suffix, such as "--HelloWorld", becomes a flag stored
                        // with a null value.
                        _arguments.Add(arg, null);
                    }
                }
            }
        }

        #endregion Private Constructors

        #region IReadOnlyDictionary<string, string?> Implementation

        /// <inheritdoc />
        public IEnumerable<string> Keys => _arguments.Keys;

        /// <inheritdoc />
        public IEnumerable<string?> Values => _arguments.Values;

        /// <inheritdoc />
        public int Count => _arguments.Count;

        /// <inheritdoc />
        public string? this[string key] => _arguments[key];

        /// <inheritdoc />
        public bool ContainsKey(string key)
        {
            return _arguments.ContainsKey(key);
        }

        /// <inheritdoc />
        public bool TryGetValue(string key, out string? value)
        {
            return _arguments.TryGetValue(key, out value);
        }

        /// <inheritdoc />
        IEnumerator<KeyValuePair<string, string?>> IEnumerable<KeyValuePair<string, string?>>.GetEnumerator()
        {
            return _arguments.GetEnumerator();
        }

        /// <inheritdoc />
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return _arguments.GetEnumerator();
        }

        #endregion IReadOnlyDictionary<string, string?> Implementation

        #region Public Methods

        /// <summary>
        ///   Parses an array of arguments into an argument collection.
        /// </summary>
        /// <param name="args">
        ///   An array of arguments.
        /// </param>
        /// <returns>
        ///   An instance of the <see cref="ArgumentCollection" /> class
        ///   containing the parsed arguments with a name prefix of '--'.
        /// </returns>
        /// <remarks>
        ///   For example:
        ///   <code>
        ///     ArgumentCollection arguments = ArgumentCollection.Parse(new[]
        ///     {
        ///         "--HelloWorld"
        ///     });
        ///   </code>
        /// </remarks>
        public static ArgumentCollection Parse(string[] args)
        {
            // Always parses with quote trimming, so a value parsed here never keeps surrounding
            // double quotes.
            return new ArgumentCollection(args, DefaultIdentifierPrefix, DefaultIdentifierSuffix, true);
        }

        /// <summary>
        ///   Converts the collection into an array of strings.
        /// </summary>
        /// <returns>
        ///   A <see cref="string" /> array.
        /// </returns>
        public string[] ToArray()
        {
            var args = new List<string>(Count);

            // Each entry is rebuilt with the stored prefix and suffix, and a null value produces a
            // bare flag such as "--HelloWorld".
            foreach (var keyValuePair in this)
            {
                var key = _prefix + keyValuePair.Key;
                var value = keyValuePair.Value;

                if (value is not null)
                {
                    // Only values containing a space are wrapped in quotes, so key Foo with value
                    // "Baz Qux" becomes --Foo="Baz Qux", which Parse reads back unchanged. An
                    // empty value yields "--Foo=", and quotes trimmed during parsing from a value
                    // without spaces are not restored.
                    key = key + (value.Contains(' ')
                        ? $"{_suffix}\"{value}\""
                        : $"{_suffix}{value}");
                }

                args.Add(key);
            }

            return args.ToArray();
        }

        #endregion Public Methods
    }
}

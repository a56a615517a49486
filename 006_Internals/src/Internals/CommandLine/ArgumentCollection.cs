#nullable enable
namespace Internals.CommandLine
{
    using System;
    using System.Collections.Generic;
    using System.Collections;
    using System.Diagnostics;

    using CompilerGeneratedAttribute = System.Runtime.CompilerServices.CompilerGeneratedAttribute;

    /// <summary>
    /// Represents an immutable collection of key-value pairs which represent an argument prefixed and optionally suffixed with a particular character, character sequence, or string.
    /// </summary>
    /// <remarks>
    /// The default <see cref="Parse(string[])"/> method translates the arguments <c>"--a=1"</c>, <c>"--b=2"</c> and <c>"--c"</c> to { ("a", "1"), ("b", "2"), ("c", null) } and removes all double quotes (")
    /// in arguments which supply a value, e.g. <c>--arg="value"</c> gets translated to <c>("arg", "value")</c>.
    /// </remarks>
    [CompilerGenerated]
    internal sealed class ArgumentCollection : IReadOnlyDictionary<string, string?>
    {
        /// <summary>
        /// The default argument prefix which is used by the default <see cref="Parse(string[])"/> method.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private const string DefaultIdentifierPrefix = "--";

        /// <summary>
        /// The default argument suffix which is used by the default <see cref="Parse(string[])"/> method.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private const string DefaultIdentifierSuffix = "=";

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly string _prefix;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly string _suffix;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly Dictionary<string, string?> _arguments = new Dictionary<string, string?>();

        /// <summary>
        /// Initializes a new instance of the <see cref="ArgumentCollection"/> class.
        /// </summary>
        /// <param name="args">The arguments to pass to this collection.</param>
        /// <param name="prefix">The prefix which should be used to identify arguments.</param>
        /// <param name="suffix">The suffix which should be used to identify argument names and values.</param>
        /// <param name="unquote"><see langword="true"/> to remove any quotes surrounding argument values, otherwise <see langword="false"/>.</param>
        /// <exception cref="ArgumentException"><paramref name="prefix"/> or <paramref name="suffix"/> is <see langword="null"/> or consists only of white-space characters.</exception>
        /// <exception cref="ArgumentNullException"><paramref name="args"/> is <see langword="null"/>.</exception>
        /// <exception cref="FormatException">Argument '<paramref name="args"/>' must start with '<paramref name="prefix"/>'.</exception>
        private ArgumentCollection(string[] args, string prefix, string suffix, bool unquote)
        {
            // Parsing runs before the fields are set, so invalid input throws before any field is
            // assigned.
            Parse(args, prefix, suffix, unquote);

            _prefix = prefix;
            _suffix = suffix;

            // This local function shadows the static Parse method, so the call above binds to it
            // and does not recurse into the public overload.
            void Parse(string[] args, string prefix, string suffix, bool unquote)
            {
                ArgumentNullExceptionExtensions.ThrowIfNull(args);

                if (string.IsNullOrWhiteSpace(prefix))
                {
                    throw new ArgumentException("Prefix cannot be null or whitespace.", nameof(prefix));
                }

                if (string.IsNullOrWhiteSpace(suffix))
                {
                    throw new ArgumentException("Suffix cannot be null or whitespace.", nameof(suffix));
                }

                var prefixLength = prefix.Length;
                var suffixLength = suffix.Length;

                // Duplicate keys make Dictionary.Add throw ArgumentException, so "--a=1 --a=2" is
                // rejected.
                foreach (var arg in args)
                {
                    var argument = arg;

                    // Null or empty entries are skipped instead of being rejected.
                    if (string.IsNullOrEmpty(argument))
                    {
                        continue;
                    }

                    // Every non-empty entry must carry the prefix, so a bare positional value such
                    // as "file.txt" throws.
                    if (argument.StartsWith(prefix, StringComparison.Ordinal))
                    {
                        argument = argument.Substring(prefixLength);
                    }
                    else
                    {
                        throw new FormatException($"Argument '{argument}' must start with '{prefix}'.");
                    }

                    // Only the first occurrence of the suffix splits the entry, so "--a=b=c" gives
                    // key "a" with value "b=c".
                    var suffixIndex = argument.IndexOf(suffix, StringComparison.Ordinal);

                    // An entry such as "--=x" would give an empty key and is rejected.
                    if (suffixIndex == 0)
                    {
                        throw new FormatException($"Argument must contain at least one character before '{suffix}'.");
                    }

                    if (suffixIndex > 0)
                    {
                        // e.g. "--arg=value"
                        //       ^   ^ ^
                        //       |   | |
                        //   prefix  | value
                        //           |
                        //           suffix

                        var key = argument.Substring(0, suffixIndex);
                        // A trailing suffix, as in "--a=", gives the empty string as the value,
                        // not null, so ToArray writes it back as "--a=".
                        var value = argument.Substring(suffixIndex + suffixLength);
                        // Trim removes quote characters only at the two ends, so "\"a\"b\""
                        // becomes "a\"b".
                        _arguments.Add(key, unquote ? value.Trim(QuoteChar) : value);
                    }
                    else
                    {
                        // e.g. "--arg"
                        _arguments.Add(argument, null);
                    }
                }
            }
        }

        /// <summary>
        /// Gets a collection containing the keys in the read-only dictionary.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public IEnumerable<string> Keys => _arguments.Keys;

        /// <summary>
        /// Gets an enumerable collection that contains the values in the read-only dictionary.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public IEnumerable<string?> Values => _arguments.Values;

        /// <summary>
        /// Gets the number of elements in the collection.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public int Count => _arguments.Count;

        /// <summary>
        /// Gets the value that is associated with the specified key.
        /// </summary>
        /// <param name="key">The key of the value to get.</param>
        /// <returns>The value of the key parameter.</returns>
        /// <exception cref="KeyNotFoundException"><paramref name="key"/> does not exist in the collection.</exception>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public string? this[string key] => _arguments[key];

        /// <summary>
        /// Determines whether the <see cref="ArgumentCollection"/> object contains an element with the specified key.
        /// </summary>
        /// <param name="key">The key to locate in the <see cref="ArgumentCollection"/> object.</param>
        /// <returns><see langword="true"/> if the <see cref="ArgumentCollection"/> object contains an element with the key, otherwise <see langword="false"/>.</returns>
        public bool ContainsKey(string key) => _arguments.ContainsKey(key);

        /// <summary>
        /// Gets the value that is associated with the specified key.
        /// </summary>
        /// <param name="key">The key of the value to get.</param>
        /// <param name="value">When this method returns, contains the value that is associated with the specified key, if the key is found. Otherwise, the default value for the type of the value parameter.</param>
        /// <returns><see langword="true"/> if this <see cref="ArgumentCollection"/> contains an element with the specified key, otherwise <see langword="false"/>.</returns>
        public bool TryGetValue(string key, out string? value) => _arguments.TryGetValue(key, out value);

        /// <inheritdoc />
        IEnumerator<KeyValuePair<string, string?>> IEnumerable<KeyValuePair<string, string?>>.GetEnumerator() => _arguments.GetEnumerator();

        /// <inheritdoc />
        IEnumerator IEnumerable.GetEnumerator() => _arguments.GetEnumerator();

        /// <summary>
        /// Parses the specified arguments.
        /// </summary>
        /// <param name="args">The arguments to parse.</param>
        /// <returns>A <see cref="ArgumentCollection"/> instance.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="args"/> is <see langword="null"/>.</exception>
        /// <exception cref="FormatException">An argument does not start with the default prefix.</exception>
        public static ArgumentCollection Parse(string[] args) => new ArgumentCollection(args, DefaultIdentifierPrefix, DefaultIdentifierSuffix, unquote: true);

        /// <summary>
        /// Converts this collection to an array of strings.
        /// </summary>
        /// <returns>An array representing this instances.</returns>
        public string[] ToArray()
        {
            // Each entry is written back with the same prefix and suffix it was parsed with; the
            // order follows the dictionary's enumeration.
            var args = new List<string>(Count);

            foreach (var pair in this)
            {
                var arg = _prefix + pair.Key;
                var value = pair.Value;

                // Keys without a value are written as a bare flag such as "--c".
                if (value is not null)
                {
                    // Only values that contain a space get quotes again, so a value that held
                    // quotes before Parse removed them may come back without them.
                    arg += _suffix + (value.Contains(' ') ? "\"" + value + "\"" : value);
                }

                args.Add(arg);
            }

            return args.ToArray();
        }

        /// <summary>
        /// The quote character which is removed from argument values.
        /// </summary>
        private const char QuoteChar = '\"';
    }
}

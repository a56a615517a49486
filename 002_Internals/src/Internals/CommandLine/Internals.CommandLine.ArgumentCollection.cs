/*
 * Turns command-line tokens of the form prefix, key, then optionally suffix and value into a
 * read-only key/value lookup, and turns them back into tokens. Parse is the only way to build one,
 * using "--" and "=" and stripping quotes from values. The constructor checks and splits each
 * token once. The lookup members read the resulting dictionary directly, and ToArray uses the
 * stored prefix and suffix to rebuild tokens. For example, "--name=\"a b\"" gives key "name" with
 * value "a b", and ToArray writes it back as --name="a b".
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;

namespace Internals.CommandLine;

/// <summary>
/// Provides command line argument handling.
/// </summary>
internal sealed class ArgumentCollection : IReadOnlyDictionary<string, string>
{
    /// <summary>
    /// Used by Parse as the marker every token has to start with.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private const string DefaultIdentifierPrefix = "--";

    /// <summary>
    /// Used by Parse to separate a key from its value.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private const string DefaultIdentifierSuffix = "=";

    /// <summary>
    /// Kept so ToArray can put the same marker back on each key.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly string _prefix;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly string _suffix;

    /// <summary>
    /// Uses the default string comparer, so keys are case-sensitive, and Add throws
    /// ArgumentException when a key repeats.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly Dictionary<string, string> _arguments = new();

    /// <summary>
    /// Null or empty entries in args are skipped. Any other entry that does not start with the
    /// prefix throws FormatException and stops parsing.
    /// </summary>
    private ArgumentCollection(string[] args, string prefix, string suffix, bool unquote)
    {
        // Check
        ArgumentNullExceptionExtensions.ThrowIfNull(args);

        // Whitespace markers are rejected because StartsWith and IndexOf with an empty marker
        // would match at every position.
        if (string.IsNullOrWhiteSpace(prefix))
        {
            throw new ArgumentException("Prefix cannot be null or whitespace.", nameof(prefix));
        }

        if (string.IsNullOrWhiteSpace(suffix))
        {
            throw new ArgumentException("Suffix cannot be null or whitespace.", nameof(suffix));
        }

        // Store
        _prefix = prefix;
        _suffix = suffix;

        var prefixLength = _prefix.Length;
        var suffixLength = _suffix.Length;

        // Entries are handled in order, so the first duplicate key throws at the point it is met.
        foreach (var arg in args)
        {
            var value = arg;

            // Defined?
            if (!string.IsNullOrEmpty(value))
            {
                // Remove prefix
                if (value.StartsWith(_prefix, StringComparison.Ordinal))
                {
                    // Only the leading prefix is removed, so "--a" becomes "a".
                    value = value.Substring(prefixLength);
                }
                else
                {
                    throw new FormatException($"Argument '{value}' must start with '{_prefix}'.");
                }

                // Only the first suffix splits the token, so "--a=b=c" gives key "a" and value
                // "b=c".
                var suffixIndex = value.IndexOf(_suffix, StringComparison.Ordinal);

                // First character?
                if (suffixIndex is 0)
                {
                    // A token such as "--=x" has an empty key and is rejected.
                    throw new FormatException("Argument must contain at least one character before '" + _suffix + "'.");
                }
                else if (suffixIndex > 0)
                {
                    // Split
                    var newKey = value.Substring(0, suffixIndex);
                    // With "--a=" the value is an empty string, not null.
                    var newValue = value.Substring(suffixIndex + suffixLength);

                    // Trim removes every leading and trailing quote character, not just one
                    // matching pair.
                    _arguments.Add(newKey, unquote ? newValue.Trim('"') : newValue);

                    continue;
                }

                // A token with no suffix becomes a flag stored with a null value, and ToArray
                // writes it back without a suffix.
                _arguments.Add(value, null!);
            }
        }
    }

    #region IReadOnlyDictionary<string,string> Members

    /// <inheritdoc/>
    public IEnumerable<string> Keys => _arguments.Keys;

    /// <inheritdoc/>
    public IEnumerable<string> Values => _arguments.Values;

    /// <inheritdoc/>
    public int Count => _arguments.Count;

    /// <inheritdoc/>
    public string this[string key] => _arguments[key];

    /// <inheritdoc/>
    public bool ContainsKey(string key)
    {
        return _arguments.ContainsKey(key);
    }

    /// <inheritdoc/>
    public bool TryGetValue(string key, [MaybeNullWhen(false)] out string value)
    {
        return _arguments.TryGetValue(key, out value);
    }

    IEnumerator<KeyValuePair<string, string>> IEnumerable<KeyValuePair<string, string>>.GetEnumerator()
    {
        return _arguments.GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        return _arguments.GetEnumerator();
    }

    #endregion

    /// <summary>
    /// Parses the specified string.
    /// </summary>
    public static ArgumentCollection Parse(string[] args)
    {
        return new(args, DefaultIdentifierPrefix, DefaultIdentifierSuffix, true);
    }

    /// <summary>
    /// Converts the argument collection to a list.
    /// </summary>
    public string[] ToArray()
    {
        // Sized to Count because exactly one token is produced per entry.
        var list = new List<string>(Count);

        foreach (var item in this)
        {
            var arg = _prefix + item.Key;

            var value = item.Value;

            if (value is not null)
            {
                // Only values that contain a space are wrapped in quotes. Parse strips those
                // quotes again, so the round trip keeps "a b" unchanged.
                arg += _suffix + (value.Contains(' ') ? "\"" + value + "\"" : value);
            }

            list.Add(arg);
        }

        return list.ToArray();
    }
}

#nullable enable
namespace Internals.Standard.Extensions
{
    using System;

    using CompilerGeneratedAttribute = global::System.Runtime.CompilerServices.CompilerGeneratedAttribute;

    /// <summary>
    /// Provides static utility methods that operate on <see cref="string"/>s.
    /// </summary>
    [CompilerGenerated]
    internal static class StringExtensions
    {
        /// <summary>
        /// Removes a leading substring from this string.
        /// </summary>
        /// <param name="value">The string to operate on.</param>
        /// <param name="trimString">The substring to be removed from the beginning of the string.</param>
        /// <returns>If the input string is empty or does not start with the substring, the input string, otherwise the input string with the specified substring removed.</returns>
        public static string? TrimStart(this string? value, string trimString)
        {
            // A null or empty value comes back unchanged, and an empty trimString would remove
            // nothing, so both return early.
            if (string.IsNullOrEmpty(value) || string.IsNullOrEmpty(trimString))
            {
                return value;
            }

            // The ordinal comparison matches exact characters, so culture rules never decide
            // whether the prefix is present.
            if (!value.StartsWith(trimString, StringComparison.Ordinal))
            {
                return value;
            }

            // Only one occurrence is removed: "aab" trimmed by "a" gives "ab".
            return value[trimString.Length..];
        }

        /// <summary>
        /// Removes a trailing substring from this string.
        /// </summary>
        /// <param name="value">The string to operate on.</param>
        /// <param name="trimString">The substring to be removed from the end of the string.</param>
        /// <returns>If the input string is empty or does not end with the substring, the input string, otherwise the input string with the specified substring removed.</returns>
        public static string? TrimEnd(this string? value, string trimString)
        {
            // The same early return as TrimStart; an empty trimString leaves the value as it is.
            if (string.IsNullOrEmpty(value) || string.IsNullOrEmpty(trimString))
            {
                return value;
            }

            if (!value.EndsWith(trimString, StringComparison.Ordinal))
            {
                return value;
            }

            // Only one trailing occurrence is removed: "xyy" trimmed by "y" gives "xy".
            return value[..^trimString.Length];
        }

        /// <summary>
        /// Splits a string into pieces of at most <paramref name="maxLength"/> characters; only the last piece may be shorter.
        /// </summary>
        public static string[] Split(this string value, int maxLength)
        {
            ArgumentOutOfRangeException.ThrowIfNegativeOrZero(maxLength);
            var pieces = new string[(value.Length + maxLength - 1) / maxLength];
            for (var i = 0; i < pieces.Length; i++) pieces[i] = value.Substring(i * maxLength, Math.Min(maxLength, value.Length - i * maxLength));
            return pieces;
        }
    }
}

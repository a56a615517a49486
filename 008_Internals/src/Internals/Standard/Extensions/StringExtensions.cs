using System;
using System.Globalization;
using System.Linq;

namespace Internals.Standard.Extensions
{
    /// <summary>
    /// Provides a set of <see langword="static"/> methods for extending <see cref="String"/> objects.
    /// </summary>
    internal static class StringExtensions
    {
        /// <summary>
        /// Trims a leading occurrence of the specified string from the current <see cref="String"/> object.
        /// </summary>
        /// <param name="value">The string to trim.</param>
        /// <param name="trimString">The string to trim from the current <see cref="String"/> object.</param>
        /// <returns>The result.</returns>
        public static string TrimStart(this string value, string trimString)
        {
            // Null or empty input is returned unchanged; only one leading occurrence is removed.
            if (string.IsNullOrEmpty(value) || string.IsNullOrEmpty(trimString))
            {
                return value;
            }

            if (!value.StartsWith(trimString, StringComparison.Ordinal))
            {
                return value;
            }

            return value.Substring(trimString.Length);
        }

        /// <summary>
        /// Trims a trailing occurrence of the specified string from the current <see cref="String"/> object.
        /// </summary>
        /// <param name="value">The string to trim.</param>
        /// <param name="trimString">The string to trim from the current <see cref="String"/> object.</param>
        /// <returns>The result.</returns>
        public static string TrimEnd(this string value, string trimString)
        {
            if (string.IsNullOrEmpty(value) || string.IsNullOrEmpty(trimString))
            {
                return value;
            }

            // The match is ordinal; only one trailing occurrence is removed, e.g. "8.0-windows"
            // becomes "8.0".
            if (!value.EndsWith(trimString, StringComparison.Ordinal))
            {
                return value;
            }

            return value.Substring(0, value.Length - trimString.Length);
        }

        /// <summary>
        /// Determines whether the beginning of the current <see cref="String"/> object matches the specified <see cref="Char"/>.
        /// </summary>
        /// <param name="s">The string to search in.</param>
        /// <param name="value">The character to seek.</param>
        /// <returns>The result.</returns>
        public static bool StartsWith(this string s, char value)
        {
            ArgumentNullExceptionExtensions.ThrowIfNull(s, nameof(s));

            // The character is compared ordinally as a one-character string, so culture rules play
            // no part.
            return s.StartsWith(Convert.ToString(value, CultureInfo.InvariantCulture), StringComparison.Ordinal);
        }
    }
}

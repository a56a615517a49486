/*
 * Removes one exact occurrence of a string from the start or end of another, compared ordinally. A
 * null or empty input, or a null or empty trim string, returns the input unchanged.
 */
using System;

namespace Internals.Standard.Extensions
{
    internal static class StringExtensions
    {
        #region Methods

        /// <summary>
        /// Only a single occurrence is removed, so trimming "a" from "aab" gives "ab".
        /// </summary>
        public static string TrimStart(this string value, string trimString)
        {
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

        public static string TrimEnd(this string value, string trimString)
        {
            if (string.IsNullOrEmpty(value) || string.IsNullOrEmpty(trimString))
            {
                return value;
            }

            if (!value.EndsWith(trimString, StringComparison.Ordinal))
            {
                return value;
            }

            // Trimming "ab" from "ab" gives an empty string.
            return value.Substring(0, value.Length - trimString.Length);
        }

        #endregion Methods
    }
}

/*
 * Checks date-time values and raw tick counts against the bounds of DateTimeRange, throwing
 * ArgumentOutOfRangeException with round-trip formatted limits when outside them.
 */
namespace TcHmiSrv.Core.Validators
{
    using System;
    using System.Globalization;

    internal static class Temporal
    {
        #region Methods

        public static string ToString(DateTime value, IFormatProvider provider)
        {
            // The "o" format is the round-trip ISO 8601 pattern, so messages show full precision
            // and kind.
            return value.ToString("o", provider);
        }

        public static DateTime ValidateDateTime(this DateTime value)
        {
            // The value is converted to UTC before the check and returned in UTC; an Unspecified
            // kind is treated as local time by ToUniversalTime.
            var result = value.ToUniversalTime();

            if (result < DateTimeRange.MinValue || result > DateTimeRange.MaxValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value), ToString(result, CultureInfo.CurrentCulture), string.Format(CultureInfo.CurrentCulture, "A value of type '{0}' is out of range. Must not be smaller than '{1}' or greater than '{2}'.", typeof(DateTime), ToString(DateTimeRange.MinValue, CultureInfo.CurrentCulture), ToString(DateTimeRange.MaxValue, CultureInfo.CurrentCulture)));
            }

            return result;
        }

        public static long ValidateTicks(this long ticks)
        {
            // Ticks are compared raw, with no time-zone conversion, against the tick counts of the
            // same bounds.
            if (ticks < DateTimeRange.MinValue.Ticks || ticks > DateTimeRange.MaxValue.Ticks)
            {
                throw new ArgumentOutOfRangeException(nameof(ticks), ticks, string.Format(CultureInfo.CurrentCulture, "Ticks are out of range. Must not be smaller than '{0}' or greater than '{1}'.", DateTimeRange.MinValue.Ticks, DateTimeRange.MaxValue.Ticks));
            }

            return ticks;
        }

        #endregion
    }
}

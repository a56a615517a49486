using System;
using System.Globalization;


namespace TcHmiSrv.Conversions
{
    /// <summary>
    /// Helper class used to convert temporal values between nanoseconds, ticks and strings.
    /// </summary>
    internal static class Temporal
    {
        /// <summary>
        /// A DateTime tick is 100 ns.
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private const long NanosecondsPerTick = 100L;

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private static readonly DateTime s_unixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// MinTicks and MaxTicks are long.MinValue and long.MaxValue divided by 100, so multiplying
        /// ticks by 100 cannot overflow.
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private const long MinTicks = -92233720368547758L;

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private const long MaxTicks = 92233720368547758L;

        /// <summary>
        /// Return the number of ticks in the nanoseconds.
        /// </summary>
        /// <param name="nanoseconds">The nanoseconds.</param>
        /// <returns>The number of ticks in the nanoseconds</returns>
        public static long NanosecondsToTicks(long nanoseconds)
        {
            // Integer division truncates toward zero: 250 ns gives 2 ticks, -250 ns gives -2.
            return nanoseconds / NanosecondsPerTick;
        }

        /// <summary>
        /// Return the number of nanoseconds in the ticks.
        /// </summary>
        /// <param name="ticks">Number of ticks.</param>
        /// <returns>The number of nanoseconds in the ticks</returns>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="ticks"/> is less than -92233720368547758
        /// or <paramref name="ticks"/> is greater than 92233720368547758.</exception>
        public static long TicksToNanoseconds(long ticks)
        {
            if (ticks < MinTicks || ticks > MaxTicks)
            {
                throw new ArgumentOutOfRangeException(nameof(ticks), ticks, string.Format(
                    CultureInfo.CurrentCulture,
                    "Ticks were out of range. Must not be less than {0} or greater than {1}.",
                    MinTicks,
                    MaxTicks));
            }

            // This cannot overflow after the range check: 92233720368547758 × 100 =
            // 9223372036854775800, which is below long.MaxValue.
            return ticks * NanosecondsPerTick;
        }

        /// <summary>
        /// Converts a timestamp to a number of 100 nanosecond ticks since 0001-01-01.
        /// </summary>
        /// <param name="value">The timestamp.</param>
        /// <returns>Returns the number of 100 nanosecond intervals since 0001-01-01.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="value"/> is <c>null</c>.</exception>
        public static long ToUniversalTicks(Timestamp value)
        {
            if (value is null)
            {
                throw new ArgumentNullException(nameof(value));
            }

            // Shifts from the Unix epoch to 0001-01-01: Nanoseconds 0 gives 621355968000000000,
            // the epoch's DateTime.Ticks.
            return NanosecondsToTicks(value.Nanoseconds) + s_unixEpoch.Ticks;
        }

        /// <summary>
        /// Converts a .NET timestamp to a number of nanoseconds since the Unix epoch.
        /// </summary>
        /// <param name="value">The .NET timestamp.</param>
        /// <returns>Returns the number of nanoseconds since 1970-01-01 UTC.</returns>
        public static long ToUniversalNanoseconds(DateTime value)
        {
            // A value of Unspecified kind is treated as local time; Utc values are unchanged.
            var universal = value.ToUniversalTime();
            // Only instants within about 292 years of 1970 fit; others make TicksToNanoseconds
            // throw.
            return TicksToNanoseconds(universal.Ticks - s_unixEpoch.Ticks);
        }

        /// <summary>
        /// Creates a round-trip string representation of a timestamp.
        /// </summary>
        /// <param name="value">The timestamp.</param>
        /// <param name="provider">The string format provide to use.</param>
        /// <returns>The timestamp string.</returns>
        public static string ToString(DateTime value, IFormatProvider provider)
        {
            // "o" is the round-trip format: seven fractional digits plus the offset or Z for the
            // Kind.
            return value.ToString(@"o", provider);
        }
    }
}

using System;
using System.Globalization;

namespace TcHmiSrv.Core
{
    /// <summary>
    /// Provides the minimum and maximum value for the <see cref="DateTime"/> structure.
    /// </summary>
    public static class DateTimeRange
    {
        /// <summary>
        /// Global <see cref="DateTime"/> for <see cref="MinValue"/>.
        /// </summary>
        static readonly DateTime _minValue
            = DateTime.Parse(
                "1677-09-21T00:12:43.1452242Z",
                null,
                DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal
            );

        /// <summary>
        /// Global <see cref="DateTime"/> for <see cref="MaxValue"/>.
        /// </summary>
        static readonly DateTime _maxValue
            = DateTime.Parse(
                "2262-04-11T23:47:16.8547758Z",
                null,
                DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal
            );
        /// <summary>
        /// Represents the minimum value of <see cref="DateTime"/>.
        /// This field is read-only.
        /// </summary>
        public static readonly DateTime MinValue = _minValue;

        /// <summary>
        /// Represents the maximum value of <see cref="DateTime"/>.
        /// This field is read-only.
        /// </summary>
        public static readonly DateTime MaxValue = _maxValue;
    }
}

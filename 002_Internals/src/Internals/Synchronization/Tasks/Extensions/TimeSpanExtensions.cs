/*
 * Converts a TimeSpan to whole milliseconds, truncating, so Timeout.InfiniteTimeSpan gives -1. A
 * span beyond the int range throws OverflowException.
 */
using System;

namespace Internals.Synchronization.Tasks.Extensions
{
    internal static class TimeSpanExtensions
    {
        #region Methods

        public static int GetMilliseconds(this TimeSpan ts)
        {
            return Convert.ToInt32(ts.Ticks / TimeSpan.TicksPerMillisecond);
        }

        #endregion Methods
    }
}

/*
 * Total whole milliseconds, truncated: 1.5 s gives 1500, -1 ms gives -1; beyond int range
 * Convert.ToInt32 throws OverflowException.
 */
using System;

namespace Internals.Synchronization.Tasks.Extensions;

internal static class TimeSpanExtensions
{
    public static int GetMilliseconds(this TimeSpan ts) => Convert.ToInt32(ts.Ticks / 10_000);
}

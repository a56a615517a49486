namespace Internals.Delegates.Extensions;

using System;

/// <summary>
/// Delegate extensions.
/// </summary>
internal static class DelegateExtensions
{
    /// <summary>
    /// Gets the number of invocation targets.
    /// </summary>
    /// <param name="d"></param>
    public static int GetInvocationCount(this Delegate? d)
    {
        // A null delegate counts as an event with no subscribers.
        if (d is null)
        {
            return 0;
        }

        var invocationList = d.GetInvocationList();

        return invocationList.Length;
    }
}

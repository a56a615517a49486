/*
 * Guard helpers that throw ArgumentNullException with the given parameter name when an argument is
 * null. The string variants also throw it for empty text, and the last one for whitespace-only
 * text.
 */
using System;
using System.Runtime.CompilerServices;

internal static class ArgumentNullExceptionExtensions
{
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static void ThrowIfNull(object argument, string paramName)
    {
        if (argument is null)
        {
            throw new ArgumentNullException(paramName);
        }
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static void ThrowIfNullOrEmpty(string argument, string paramName)
    {
        // An empty string raises ArgumentNullException as well, not ArgumentException, so callers
        // see one exception type for both cases.
        if (string.IsNullOrEmpty(argument))
        {
            throw new ArgumentNullException(paramName);
        }
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static void ThrowIfNullOrWhiteSpace(string argument, string paramName)
    {
        if (string.IsNullOrWhiteSpace(argument))
        {
            throw new ArgumentNullException(paramName);
        }
    }
}

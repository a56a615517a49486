/*
 * Guard helpers that throw ArgumentNullException naming the given parameter when an argument is
 * null or, for strings, empty or whitespace-only.
 */
using System;
using System.Runtime.CompilerServices;

internal static class ArgumentNullExceptionExtensions
{
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static void ThrowIfNull(object argument, string paramName)
    {
        if (argument == null) throw new ArgumentNullException(paramName);
    }

    /// <summary>
    /// An empty string also raises ArgumentNullException, not ArgumentException, so callers
    /// catching by type see the same exception for null and empty.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static void ThrowIfNullOrEmpty(string argument, string paramName)
    {
        if (string.IsNullOrEmpty(argument)) throw new ArgumentNullException(paramName);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static void ThrowIfNullOrWhiteSpace(string argument, string paramName)
    {
        if (string.IsNullOrWhiteSpace(argument)) throw new ArgumentNullException(paramName);
    }
}

/*
 * Throws ObjectDisposedException when the caller's condition is true. The object is named by its
 * runtime type's full name, or null when no instance is given.
 */
using System;
using System.Runtime.CompilerServices;

internal static class ObjectDisposedExceptionExtensions
{
    private static string GetFullName(object instance) => instance is null ? null : instance.GetType().FullName;

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static void ThrowIf(bool condition, object instance)
    {
        if (condition)
        {
            throw new ObjectDisposedException(GetFullName(instance));
        }
    }
}

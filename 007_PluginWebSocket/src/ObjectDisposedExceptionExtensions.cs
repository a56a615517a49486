/*
 * Throws ObjectDisposedException when a condition holds, naming the instance's full type name; a
 * null instance gives a null object name.
 */
using System;
using System.Runtime.CompilerServices;

internal static class ObjectDisposedExceptionExtensions
{
    private static string GetFullName(object instance)
    {
        var type = instance?.GetType();

        return type?.FullName;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static void ThrowIf(bool condition, object instance)
    {
        if (condition) throw new ObjectDisposedException(GetFullName(instance));
    }
}

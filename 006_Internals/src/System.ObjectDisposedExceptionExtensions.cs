using System;
using System.Runtime.CompilerServices;

/// <summary>
/// Provides extensions and compatibility shims for the <see cref="ObjectDisposedException"/> type.
/// </summary>
[CompilerGenerated]
internal static class ObjectDisposedExceptionExtensions
{
    /// <summary>
    /// Throws an <see cref="ObjectDisposedException"/> if the specified condition is <see langword="true" />.
    /// </summary>
    /// <param name="condition">The condition to evaluate.</param>
    /// <param name="instance">The object whose type's full name should be included in any resulting <see cref="ObjectDisposedException"/>.</param>
    /// <exception cref="ObjectDisposedException"><paramref name="condition" /> is <see langword="true"/>.</exception>
    /// <remarks>
    /// Compatibility shim for .NET 7 (<see href="https://learn.microsoft.com/en-us/dotnet/api/system.objectdisposedexception.throwif">
    /// System.ObjectDisposedException.ThrowIf</see>).
    /// </remarks>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static void ThrowIf(bool condition, object instance)
        => ObjectDisposedException.ThrowIf(condition, instance);
}

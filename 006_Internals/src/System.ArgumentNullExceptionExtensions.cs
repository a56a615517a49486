using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;

/// <summary>
/// Provides extensions and compatibility shims for the <see cref="ArgumentNullException"/> type.
/// </summary>
[CompilerGenerated]
internal static class ArgumentNullExceptionExtensions
{
    /// <summary>
    /// Throws an exception if an object is <see langword="null"/>.
    /// </summary>
    /// <param name="argument">The object to validate.</param>
    /// <param name="paramName">The name of the parameter that is expected to be not <see langword="null" />.</param>
    /// <returns><paramref name="argument"/>, so that the check can be chained.</returns>
    /// <exception cref="ArgumentNullException"><paramref name="argument" /> is <see langword="null"/>.</exception>
    /// <remarks>
    /// Compatibility shim for .NET 6 (<see href="https://learn.microsoft.com/en-us/dotnet/api/system.argumentnullexception.throwifnull">
    /// System.ArgumentNullException.ThrowIfNull</see>).
    /// </remarks>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static T ThrowIfNull<T>([NotNull] this T? argument, [CallerArgumentExpression(nameof(argument))] string? paramName = null)
    {
        ArgumentNullException.ThrowIfNull(argument, paramName);
        return argument;
    }

    /// <summary>
    /// Throws an <see cref="ArgumentNullException"/> or <see cref="ArgumentException"/> if <paramref name="argument"/> is null or empty.
    /// </summary>
    /// <param name="argument">The string to validate.</param>
    /// <param name="paramName">The name of the parameter that is expected to be not null or empty.</param>
    /// <exception cref="ArgumentNullException"><paramref name="argument" /> is <see langword="null"/>.</exception>
    /// <exception cref="ArgumentException"><paramref name="argument" /> is an empty string (""). </exception>
    /// <remarks>
    /// Compatibility shim for .NET 7 (<see href="https://learn.microsoft.com/en-us/dotnet/api/system.argumentexception.throwifnullorempty">
    /// System.ArgumentException.ThrowIfNullOrEmpty</see>).
    /// </remarks>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static string ThrowIfNullOrEmpty([NotNull] this string? argument, [CallerArgumentExpression(nameof(argument))] string? paramName = null)
    {
        ArgumentException.ThrowIfNullOrEmpty(argument, paramName);
        return argument;
    }

    /// <summary>
    /// Throws an <see cref="ArgumentNullException"/> or <see cref="ArgumentException"/> if <paramref name="argument"/> is null, empty, or consists only of white-space characters.
    /// </summary>
    /// <param name="argument">The string to validate.</param>
    /// <param name="paramName">The name of the parameter that is expected to be not null, empty, or consists only of white-space characters.</param>
    /// <exception cref="ArgumentNullException"><paramref name="argument" /> is <see langword="null"/>.</exception>
    /// <exception cref="ArgumentException"><paramref name="argument" /> is an empty string ("") or consists only of white-space characters. </exception>
    /// <remarks>
    /// Compatibility shim for .NET 8 (<see href="https://learn.microsoft.com/en-us/dotnet/api/system.argumentexception.throwifnullorwhitespace">
    /// System.ArgumentException.ThrowIfNullOrWhiteSpace</see>).
    /// </remarks>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static string ThrowIfNullOrWhiteSpace([NotNull] this string? argument, [CallerArgumentExpression(nameof(argument))] string? paramName = null)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(argument, paramName);
        return argument;
    }
}

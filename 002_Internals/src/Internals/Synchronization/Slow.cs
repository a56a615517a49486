using System;

namespace Internals.Synchronization;

/// <summary>
/// A thread-safe lazily initialized object.
/// </summary>
/// <typeparam name="T">The type of the instance that is lazily initialized.</typeparam>
internal class Slow<T> : Lazy<T>, ISlow<T>
{
    /// <summary>
    /// Initializes a new instance of the <see cref="Slow{T}"/> class.
    /// </summary>
    /// <param name="valueFactory">A delegate for creating the value when it is needed.</param>
    public Slow(Func<T> valueFactory) : base(valueFactory) { }

    /// <inheritdoc />
    T ISlow<T>.Value => Value;
}

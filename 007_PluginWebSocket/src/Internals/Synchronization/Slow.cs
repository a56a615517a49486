/*
 * A Lazy<T> that also serves its value through ISlow<T>; given only a factory, Lazy runs it once
 * on first access, even across threads.
 */
using System;

namespace Internals.Synchronization;

internal sealed class Slow<T>(Func<T> valueFactory) : Lazy<T>(valueFactory), ISlow<T>
{
    T ISlow<T>.Value => Value;
}

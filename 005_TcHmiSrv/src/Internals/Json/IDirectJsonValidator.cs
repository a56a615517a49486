/*
 * Declares a validator that exposes an optional Message string, which may be null.
 */
#nullable enable

namespace Internals.Json
{
    internal interface IDirectJsonValidator
    {
        string? Message { get; }
    }
}

/*
 * Exposes a message from a validator passed through direct JSON deserialization.
 */
namespace Internals.Json
{
    internal interface IDirectJsonValidator
    {
        string Message { get; }
    }
}

/*
 * Declares an item that exposes an identifier of type TIdentifier through Id.
 */
#nullable enable

namespace Internals.Collections.Generic
{
    internal interface IArticle<out TIdentifier>
    {
        TIdentifier Id { get; }
    }
}

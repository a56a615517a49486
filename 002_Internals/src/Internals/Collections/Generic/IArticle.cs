/*
 * Declares the identifier an article exposes for keyed lookup.
 */
namespace Internals.Collections.Generic
{
    internal interface IArticle<out TIdentifier>
    {
        #region Properties

        TIdentifier Id { get; }

        #endregion
    }
}

namespace Internals.Collections.Generic;

/// <summary>
///   Defines the interface for an article that is identified by an id.
/// </summary>
/// <typeparam name="TIdentifier">
///   The type of identifier of the article.
/// </typeparam>
internal interface IArticle<out TIdentifier>
{
#region Properties

   /// <summary>
   ///   Gets the id of the article.
   /// </summary>
   TIdentifier Id { get; }

#endregion
}

/*
 * Keys each article by its own Id, so the KeyedCollection base can look articles up by identifier
 * or by position; a null article is rejected when its key is taken.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Internals.Collections.Generic
{
	internal class ArticleCollection<TIdentifier, TArticle> : KeyedCollection<TIdentifier, TArticle> where TArticle : class, IArticle<TIdentifier>
    {
		public ArticleCollection(IEqualityComparer<TIdentifier> comparer, int dictionaryCreationThreshold) : base(comparer, dictionaryCreationThreshold)
        {
        }

        public ArticleCollection()
        {
        }

        protected override TIdentifier GetKeyForItem(TArticle item)
		{
			item.ThrowIfNull(nameof(item));

			return item.Id;
		}
	}
}

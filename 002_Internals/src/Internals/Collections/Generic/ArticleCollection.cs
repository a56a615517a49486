/*
 * Keeps articles in a KeyedCollection indexed by each article's Id, so an item can be found by
 * identifier as well as by position. The key is read from the item itself whenever the base class
 * needs it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Internals.Collections.Generic
{
    internal class ArticleCollection<TIdentifier, TArticle> : KeyedCollection<TIdentifier, TArticle>
        where TArticle : class, IArticle<TIdentifier>
    {
        #region Constructors

        public ArticleCollection(IEqualityComparer<TIdentifier> comparer, int dictionaryCreationThreshold) : base(comparer, dictionaryCreationThreshold)
        {
        }

        public ArticleCollection(IEqualityComparer<TIdentifier> comparer) : base(comparer)
        {
        }

        public ArticleCollection()
        {
        }

        #endregion

        #region Methods

        /// <summary>
        /// The base class calls this on add, insert and set. A null item throws before Id is read,
        /// and the base collection rejects an item whose Id is already present.
        /// </summary>
        protected override TIdentifier GetKeyForItem(TArticle item)
        {
            if (item == null)
            {
                throw new ArgumentNullException(nameof(item));
            }

            return item.Id;
        }

        #endregion
    }
}

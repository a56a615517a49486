/*
 * Presents a fixed sequence of initial values followed by an editable list as one IList. Reads
 * span both parts, but every change goes to the additional part only. The initial count is taken
 * once in the constructor, and all index math rests on it. Positions below that count are
 * read-only, so Insert, RemoveAt and the indexer setter pass their index through CheckAndSubtract
 * first.
 */
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System;

namespace Internals.Collections.Generic
{
    [DebuggerDisplay("Count = {" + nameof(Count) + "}")]
    internal class ExtendableList<T> : IList<T>
    {
        #region Constructors

        /// <summary>
        /// The initial sequence is enumerated once here to count it. A null additional list is
        /// replaced by a new empty list, while a non-null one is used as it is.
        /// </summary>
        public ExtendableList(IEnumerable<T> initialValues, IList<T> additionalValues)
        {
            InitialValues = initialValues ?? throw new ArgumentNullException(nameof(initialValues));
            InitialCount = initialValues.Count();

            AdditionalValues = additionalValues ?? new List<T>();
        }

        /// <summary>
        /// A given additional sequence is copied into a new List, so later edits don't reach the
        /// caller's sequence.
        /// </summary>
        public ExtendableList(IEnumerable<T> initialValues, IEnumerable<T> additionalValues = null) : this(initialValues, additionalValues == null ? null : new List<T>(additionalValues))
        {
        }

        #endregion

        #region Properties

        private IEnumerable<T> InitialValues { get; }

        private int InitialCount { get; }

        private IList<T> AdditionalValues { get; }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private IEnumerable<T> ConcatenatedValues => InitialValues.Concat(AdditionalValues);

        /// <summary>
        /// Builds a fresh list on each access, so CopyTo and IndexOf pay for a full copy on every
        /// call.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private IList<T> AllValues => new List<T>(ConcatenatedValues);

        #endregion

        #region Methods

        /// <summary>
        /// Maps a list index to a position in the additional values. With 3 initial values, index 4
        /// becomes 1, while index 2 throws because it points into the initial part.
        /// </summary>
        private int CheckAndSubtract(int index)
        {
            if (index < InitialCount)
            {
                throw new ArgumentOutOfRangeException(nameof(index), index, "Index must not be less than the number of initial values: " + InitialCount);
            }

            return index - InitialCount;
        }

        public void Add(T item)
        {
            AdditionalValues.Add(item);
        }

        /// <summary>
        /// Only the additional values are removed, so afterwards Count equals the initial count.
        /// </summary>
        public void Clear()
        {
            AdditionalValues.Clear();
        }

        public bool Contains(T item)
        {
            return InitialValues.Contains(item) || AdditionalValues.Contains(item);
        }

        public void CopyTo(T[] array, int arrayIndex)
        {
            AllValues.CopyTo(array, arrayIndex);
        }

        public int IndexOf(T item)
        {
            return AllValues.IndexOf(item);
        }

        public void Insert(int index, T item)
        {
            AdditionalValues.Insert(CheckAndSubtract(index), item);
        }

        /// <summary>
        /// Only the additional values are searched. An item found solely among the initial values
        /// stays, and the result comes from the additional list's Remove.
        /// </summary>
        public bool Remove(T item)
        {
            return AdditionalValues.Remove(item);
        }

        public void RemoveAt(int index)
        {
            AdditionalValues.RemoveAt(CheckAndSubtract(index));
        }

        public IEnumerator<T> GetEnumerator()
        {
            return ConcatenatedValues.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion

        #region Indexers

        public T this[int index]
        {
            // Indexes below the initial count walk the initial sequence with ElementAt. Higher
            // indexes are shifted, so index 5 with 3 initial values reads additional item 2.
            get => index < InitialCount ? InitialValues.ElementAt(index) : AdditionalValues[index - InitialCount];
            set => AdditionalValues[CheckAndSubtract(index)] = value;
        }

        #endregion

        #region Properties

        public int Count => InitialCount + AdditionalValues.Count;

        public bool IsReadOnly { get; }

        #endregion
    }
}

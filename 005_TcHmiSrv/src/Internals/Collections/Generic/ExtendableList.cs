/*
 * Shows a fixed run of initial values followed by a changeable list of additional values as one
 * list. Reads such as the indexer getter, Count, Contains and enumeration go straight to the two
 * sources. Changes go only to the additional list and are then copied into the inherited List
 * storage by SynchronizeBase. CheckAndSubtract blocks positions inside the initial run and turns
 * an overall index into an index in the additional list.
 */
using System;
using System.Diagnostics;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Internals.Collections.Generic
{
    /// <summary>
    /// A list that can be extended without allocating another copy.
    /// </summary>
    [DebuggerDisplay("Count = {" + nameof(Count) + "}")]
    internal sealed class ExtendableList<T> : List<T>, IList<T>, IEnumerable
    {
        public ExtendableList(IEnumerable<T> initialValues, IList<T> additionalValues)
        {
            InitialValues = initialValues ?? throw new ArgumentNullException(nameof(initialValues));
            // The count is taken once here, and the indexer, Count and CheckAndSubtract all use
            // it, so a later change in the initial sequence's length is not reflected.
            InitialCount = initialValues.Count();
            // This constructor keeps a supplied list itself, while the second constructor copies
            // its sequence into a new list.
            AdditionalValues = additionalValues ?? new List<T>();

            SynchronizeBase();
        }

        public ExtendableList(IEnumerable<T> initialValues, IEnumerable<T> additionalValues = null)
            : this(initialValues, additionalValues == null ? null : new List<T>(additionalValues))
        {
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly object _baseLock = new object();

        private IEnumerable<T> InitialValues { get; }

        private int InitialCount { get; }

        private IList<T> AdditionalValues { get; }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private IEnumerable<T> ConcatenatedValues => InitialValues.Concat(AdditionalValues);

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private List<T> AllValues => new List<T>(ConcatenatedValues);

        /// <summary>
        /// Rebuilds the inherited storage from both sources under a lock, so inherited
        /// List&lt;T&gt; members that are not hidden here see the same values.
        /// </summary>
        private void SynchronizeBase()
        {
            lock (_baseLock)
            {
                base.Clear();
                base.AddRange(ConcatenatedValues);
            }
        }

        /// <summary>
        /// Example: with 3 initial values, index 5 maps to 2 in the additional list, and index 2
        /// throws, because initial values cannot be replaced, removed or inserted before.
        /// </summary>
        private int CheckAndSubtract(int index)
        {
            if (index < InitialCount)
                throw new ArgumentOutOfRangeException(nameof(index), index, "Index must not be less than the number of initial values: " + InitialCount);

            return index - InitialCount;
        }

        public void Add(T item)
        {
            AdditionalValues.Add(item);
            SynchronizeBase();
        }

        public void Clear()
        {
            AdditionalValues.Clear();
            SynchronizeBase();
        }

        public bool Contains(T item)
        {
            return InitialValues.Contains(item) || AdditionalValues.Contains(item);
        }

        public void CopyTo(T[] array, int arrayIndex)
        {
            AllValues.CopyTo(array, arrayIndex);
        }

        public T this[int index]
        {
            get
            {
                // ElementAt may walk the initial sequence from its start. With 3 initial values,
                // index 4 reads AdditionalValues[1].
                if (index < InitialCount)
                    return InitialValues.ElementAt(index);

                return AdditionalValues[index - InitialCount];
            }
            set
            {
                AdditionalValues[CheckAndSubtract(index)] = value;
                SynchronizeBase();
            }
        }

        public int Count => InitialCount + AdditionalValues.Count;

        public bool IsReadOnly { get; }

        public int IndexOf(T item)
        {
            return AllValues.IndexOf(item);
        }

        public void Insert(int index, T item)
        {
            AdditionalValues.Insert(CheckAndSubtract(index), item);
            SynchronizeBase();
        }

        public bool Remove(T item)
        {
            // Only additional values can be removed. An item that is present only among the
            // initial values gives false and leaves the inherited storage untouched.
            var returnValue = AdditionalValues.Remove(item);
            if (returnValue)
                SynchronizeBase();

            return returnValue;
        }

        public void RemoveAt(int index)
        {
            AdditionalValues.RemoveAt(CheckAndSubtract(index));
            SynchronizeBase();
        }

        /// <summary>
        /// Hides the List&lt;T&gt; enumerator and walks the live concatenation instead of the
        /// inherited copy.
        /// </summary>
        public new IEnumerator<T> GetEnumerator()
        {
            return ConcatenatedValues.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}

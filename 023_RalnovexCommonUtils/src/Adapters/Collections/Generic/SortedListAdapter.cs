/*
 * Keeps a List<T> in ascending order by sorting it again after each Add, using T's IComparable<T>
 * through List<T>.Sort. Reads, removal and enumeration go straight to the inner list. Sort sorts
 * the whole list again on demand.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Ralnovex.Common.Utils.Adapters.Collections.Generic
{
    internal sealed class SortedListAdapter<T> : ISortedList<T>
        where T : IComparable<T>
    {
        public SortedListAdapter()
        {
            list = new List<T>();
        }

        public SortedListAdapter(int capacity)
        {
            list = new List<T>(capacity);
        }

        /// <summary>
        /// Copies the collection, then sorts once, so later changes to the source do not reach this
        /// list.
        /// </summary>
        public SortedListAdapter(IEnumerable<T> collection)
        {
            list = new List<T>(collection);
            list.Sort();
        }

        #region IEnumerable Members

        public IEnumerator<T> GetEnumerator()
        {
            return list.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return list.GetEnumerator();
        }

        #endregion

        #region ICollection<T> Members

        /// <summary>
        /// Appends, then sorts the whole list, so each Add costs a full sort; adding 5 to [1, 4, 9]
        /// gives [1, 4, 5, 9]. List&lt;T&gt;.Sort is not stable, so equal items may swap places.
        /// </summary>
        public void Add(T item)
        {
            list.Add(item);
            list.Sort();
        }

        public void Clear()
        {
            list.Clear();
        }

        #region Read-only

        public int Count => list.Count;

        public bool IsReadOnly => false;

        /// <summary>
        /// A linear scan using default equality, not a search by sort order.
        /// </summary>
        public bool Contains(T item)
        {
            return list.Contains(item);
        }

        public void CopyTo(T[] array, int arrayIndex)
        {
            list.CopyTo(array, arrayIndex);
        }

        #endregion

        public bool Remove(T item)
        {
            return list.Remove(item);
        }

        #endregion

        #region IList<T> Members

        public int IndexOf(T item)
        {
            return list.IndexOf(item);
        }

        public void Insert(int index, T item)
        {
            list.Insert(index, item);
        }

        public void RemoveAt(int index)
        {
            list.RemoveAt(index);
        }

        #region List implementaton

        public T this[int index]
        {
            get { return list[index]; }
            set { list[index] = value; }
        }

        #endregion

        #endregion

        public void Sort()
        {
            list.Sort();
        }

        #region Fields

        private readonly List<T> list;

        #endregion
    }
}

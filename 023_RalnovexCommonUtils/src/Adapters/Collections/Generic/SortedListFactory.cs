/*
 * Hands out ISortedList<T> instances backed by SortedListAdapter<T>. Each call returns a new list,
 * and the collection overload copies its input and sorts it once.
 */
using System;
using System.Collections.Generic;

namespace Ralnovex.Common.Utils.Adapters.Collections.Generic
{
    public sealed class SortedListFactory : ISortedListFactory
    {
        #region ISortedListFactory Members

        public ISortedList<T> Create<T>() where T : IComparable<T>
        {
            return new SortedListAdapter<T>();
        }

        public ISortedList<T> Create<T>(int capacity) where T : IComparable<T>
        {
            return new SortedListAdapter<T>(capacity);
        }

        public ISortedList<T> Create<T>(IEnumerable<T> collection) where T : IComparable<T>
        {
            return new SortedListAdapter<T>(collection);
        }

        #endregion
    }
}

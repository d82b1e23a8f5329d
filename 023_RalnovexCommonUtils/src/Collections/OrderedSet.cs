using System.Collections;
using System.Collections.Generic;

namespace Ralnovex.Common.Utils.Collections
{
    /// <summary>
    /// A set that keeps its items in the order they were first added.
    /// </summary>
    public sealed class OrderedSet<T> : IReadOnlyOrderedSet<T>
    {
        private readonly List<T> items = new List<T>();
        private readonly HashSet<T> set = new HashSet<T>();

        public int Count => items.Count;

        public T this[int index] => items[index];

        /// <summary>
        /// Returns false, and keeps the first position, when the item is already in the set.
        /// </summary>
        public bool Add(T item)
        {
            if (!set.Add(item))
            {
                return false;
            }

            items.Add(item);
            return true;
        }

        public bool Contains(T item)
        {
            return set.Contains(item);
        }

        public IEnumerator<T> GetEnumerator()
        {
            return items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}

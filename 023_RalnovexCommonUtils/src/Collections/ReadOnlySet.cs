/*
 * Holds a private HashSet copied from the given sequence, so callers can count, look up and
 * enumerate the items. Later changes to the source sequence do not show through.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Ralnovex.Common.Utils.Collections
{
    public sealed class ReadOnlySet<T> : IReadOnlySet<T>
    {
        private readonly HashSet<T> set;

        public ReadOnlySet()
            : this(Enumerable.Empty<T>())
        {
        }

        public ReadOnlySet(IEnumerable<T> collection)
        {
            // Duplicates in collection become one item. A null collection makes the HashSet
            // constructor throw.
            set = new HashSet<T>(collection);
        }

        public int Count => set.Count;

        public bool Contains(T item)
        {
            return set.Contains(item);
        }

        public IEnumerator<T> GetEnumerator()
        {
            return set.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}

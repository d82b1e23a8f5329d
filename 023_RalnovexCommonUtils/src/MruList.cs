/*
 * Keeps a bounded set of keys ordered by recent use. A linked list holds the order, most recent
 * first, and a dictionary maps each key to its node for direct lookup. A successful TryGetValue
 * moves the key to the front. An Add at the high watermark first evicts keys from the back down to
 * the low watermark and reports each evicted key to the optional callback.
 */
using System.Collections;
using System.Collections.Generic;

namespace Ralnovex.Common.Utils
{
    public class MruList<TKey>
        where TKey : class
    {
        public delegate void ItemRemovedDelegate(TKey key);

        private readonly LinkedList<TKey> mruList;
        private readonly Dictionary<TKey, LinkedListNode<TKey>> items;
        private readonly int lowWatermark;
        private readonly int highWatermark;
        private LinkedListNode<TKey> mruEntry;

        private readonly ItemRemovedDelegate deleteNotifier;

        /// <summary>
        /// The low watermark is four fifths of the given value in integer arithmetic, so 10 gives 8
        /// and 10, and 3 gives 2 and 3.
        /// </summary>
        public MruList(int watermark):this(watermark*4/5,watermark)
        {
        }

        public MruList(int lowWatermark, int highWatermark)
            : this(lowWatermark, highWatermark, null)
        {
        }

        public MruList(int lowWatermark, int highWatermark, IEqualityComparer<TKey> comparer)
            : this(lowWatermark, highWatermark, null, comparer)
        {
        }

        public MruList(int lowWatermark, int highWatermark, ItemRemovedDelegate  onItemRemoved, IEqualityComparer<TKey> comparer)
        {
            this.lowWatermark = lowWatermark;
            this.highWatermark = highWatermark;
            this.deleteNotifier = onItemRemoved;

            this.mruList = new LinkedList<TKey>();
            if (comparer == null)
            {
                this.items = new Dictionary<TKey, LinkedListNode<TKey>>(highWatermark);
            }
            else
            {
                this.items = new Dictionary<TKey, LinkedListNode<TKey>>(highWatermark, comparer);
            }
        }

        public IEnumerator<TKey> GetEnumerator()
        {
            return this.mruList.GetEnumerator();
        }

        public bool AddIfNotExists(TKey key)
        {
            if (TryGetValue(key))
            {
                return false;
            }

            Add(key);
            return true;
        }

        public void Add(TKey key)
        {
            bool success = false;
            try
            {
                // Eviction triggers only when the count is exactly the high watermark. With high
                // 10 and low 8, the two oldest keys are removed and notified, leaving 8 entries,
                // and the new key makes 9.
                if (this.items.Count == this.highWatermark)
                {
                    int temp = this.highWatermark - this.lowWatermark;
                    for (int i = 0; i < temp; ++i)
                    {
                        TKey removedKey = this.mruList.Last.Value;
                        this.mruList.RemoveLast();
                        this.items.Remove(removedKey);
                        deleteNotifier?.Invoke(removedKey);
                    }
                }

                LinkedListNode<TKey> note = this.mruList.AddFirst(key);
                this.items.Add(key, note);
                this.mruEntry = note;
                success = true;
            }
            finally
            {
                // If any step throws, such as Dictionary.Add on a key that is already present, the
                // whole list is cleared without calling the removal callback, and the exception
                // still propagates.
                if (!success)
                {
                    this.Clear();
                }
            }
        }

        public void Clear()
        {
            this.mruList.Clear();
            this.items.Clear();
            this.mruEntry = null;
        }

        public bool Remove(TKey key)
        {
            LinkedListNode<TKey> note;
            if (this.items.TryGetValue(key, out note))
            {
                this.items.Remove(key);
                this.deleteNotifier?.Invoke(key);
                this.mruList.Remove(note);
                if (this.mruEntry == note)
                {
                    this.mruEntry = null;
                }

                return true;
            }

            return false;
        }

        public bool TryGetValue(TKey key)
        {
            // On this fast path, a match with the last-used entry returns without a dictionary
            // lookup or reordering. It compares with key.Equals, not with the dictionary's
            // comparer.
            if (this.mruEntry != null && key != null)
            {
                if (key.Equals(this.mruEntry.Value))
                {
                    return true;
                }
            }

            LinkedListNode<TKey> note;
            bool found = this.items.TryGetValue(key, out note);
            if (found)
            {
                // Moves the found node to the front unless it is already first, so eviction from
                // the tail removes the least recently used key.
                if (this.mruList.Count > 1 && this.mruList.First != note)
                {
                    this.mruList.Remove(note);
                    this.mruList.AddFirst(note);

                    this.mruEntry = note;
                }
            }

            return found;
        }
    }
}

/*
 * Keyed store shared across threads: each read and write locks the same private dictionary, and a
 * key that was never stored reads as null instead of throwing.
 */
using System.Collections.Generic;

namespace Ralnovex.Agent.Modules.WiFi.Handlers
{
    public sealed class SampleCache<TKey, TValue> : ISampleCache<TKey, TValue>
        where TValue : class
    {
        readonly Dictionary<TKey, TValue> cache;

        public SampleCache()
        {
            this.cache = new Dictionary<TKey, TValue>();
        }

        public TValue Get(TKey key)
        {
            lock (this.cache)
                return this.cache.ContainsKey(key) ? this.cache[key] : null;
        }

        public void Update(TKey key, TValue value)
        {
            // Indexer assignment adds a new key or overwrites an existing one, so repeated updates
            // for one key never throw.
            lock (this.cache)
                this.cache[key] = value;
        }
    }
}

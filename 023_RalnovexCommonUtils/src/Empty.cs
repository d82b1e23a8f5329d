/*
 * Hands out shared empty lookups and read-only dictionaries, one instance per pair of type
 * arguments, created by the nested holder classes on first use.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Ralnovex.Common.Utils
{
    public static class Empty
    {
        /// <summary>
        /// Cached empty lookup.
        /// </summary>
        public static ILookup<TKey, TValue> GetLookup<TKey, TValue>()
        {
            return LookupHolder<TKey, TValue>.Empty;
        }
        
        /// <summary>
        /// Cached empty read only dictionary.
        /// </summary>
        public static ReadOnlyDictionary<TKey, TValue> GetReadOnlyDictionary<TKey, TValue>()
        {
            return ReadOnlyDictionaryHolder<TKey, TValue>.Empty;
        }
        
        /// <summary>
        /// Cached empty read only dictionary, returned as the interface type.
        /// </summary>
        public static IReadOnlyDictionary<TKey, TValue> GetReadOnlyDictionaryInterface<TKey, TValue>()
        {
            return ReadOnlyDictionaryHolder<TKey, TValue>.Empty;
        }

        private static class ReadOnlyDictionaryHolder<TKey, TValue>
        {
            /// <summary>
            /// The wrapped zero-capacity dictionary is never exposed, so the result always stays
            /// empty.
            /// </summary>
            public static readonly ReadOnlyDictionary<TKey, TValue> Empty = new ReadOnlyDictionary<TKey, TValue>(new Dictionary<TKey, TValue>(0));
        }

        private static class LookupHolder<TKey, TValue>
        {
            /// <summary>
            /// Grouping the empty int array yields an empty lookup without needing any TKey or
            /// TValue values.
            /// </summary>
            public static readonly ILookup<TKey, TValue> Empty =
                Empty<int>.Array.ToLookup(x => default(TKey), x => default(TValue));
        }
    }
}

/*
 * Shares one TableMapper per combination of row type and index converter type across the process.
 * Instance is the single factory, and Create looks up or builds the mapper under a lock. The cache
 * is never emptied, so each mapper lives for the rest of the process.
 */
using System;
using System.Collections.Generic;

namespace Ralnovex.Agent.Snmp {
    public sealed class TableMapperFactory {
        private readonly Dictionary<CacheKey, object> cache;
        private readonly object cacheLock;
        private readonly ITableIndexConverter defaultIndexConverter;

        private TableMapperFactory() {
            cacheLock = new object();
            cache = new Dictionary<CacheKey, object>();
            defaultIndexConverter = new TableIndexConverter();
        }

        public static TableMapperFactory Instance {
            get;
        } = new TableMapperFactory();

        /// <summary>
        /// A null converter falls back to the shared default. The key uses the converter's type,
        /// not the instance, so a later call with a different instance of the same type gets the
        /// mapper built with the first instance.
        /// </summary>
        public TableMapper<T> Create<T>(ITableIndexConverter indexConverter = null) where T : new() {
            var type = typeof(T);
            if (indexConverter == null) {
                indexConverter = defaultIndexConverter;
            }

            var key = new CacheKey(type, indexConverter.GetType());
            // The lock makes lookup and insert a single step, so concurrent callers never build
            // two mappers for the same key.
            lock (cacheLock) {
                if (!cache.TryGetValue(key, out var mapper)) {
                    mapper = new TableMapper<T>(indexConverter);
                    cache.Add(key, mapper);
                }

                return (TableMapper<T>)mapper;
            }
        }

        /// <summary>
        /// Value-equality key for the cache: two keys match only when both the row type and the
        /// converter type are the same.
        /// </summary>
        private sealed class CacheKey {
            private readonly Type mapperType;
            private readonly Type indexConverterType;

            public CacheKey(Type mapperType, Type indexConverterType) {
                this.mapperType = mapperType;
                this.indexConverterType = indexConverterType;
            }

            public override bool Equals(object obj) {
                var key = obj as CacheKey;
                return key != null && mapperType == key.mapperType && indexConverterType == key.indexConverterType;
            }

            public override int GetHashCode() {
                unchecked {
                    // Combines the two type hashes with a multiply-and-add. The unchecked block
                    // lets the multiplication wrap around instead of throwing.
                    int hash = 1108655841;
                    hash = (hash * -1521134295) + mapperType.GetHashCode();
                    hash = (hash * -1521134295) + indexConverterType.GetHashCode();
                    return hash;
                }
            }
        }
    }
}

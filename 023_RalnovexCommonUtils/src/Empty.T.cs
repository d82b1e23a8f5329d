using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Ralnovex.Common.Utils.Collections;

namespace Ralnovex.Common.Utils
{
    /// <summary>
    /// Cached empty typed collections.
    /// </summary>
    /// <typeparam name="T">Type of underlying collection elements.</typeparam>
    public static class Empty<T>
    {
        /// <summary>
        /// Cached empty read only collection.
        /// </summary>
        public static ReadOnlyCollection<T> ReadOnlyCollection
        {
            get
            {
                return ReadOnlyCollectionHolder.Empty;
            }
        }

        /// <summary>
        /// Cached empty read only collection.
        /// </summary>
        /// <remarks>
        /// Return type is the interface type. This is important in the rare case you want to get an empty readonly collection, but require it to have a covariant type.
        /// i.e. IReadOnlyCollection(IFoo) can be assigned from IReadOnlyCollection(Foo) but ReadOnlyCollection(IFoo) cannot be assigned from ReadOnlyCollection(Foo).
        /// </remarks>
        public static IReadOnlyCollection<T> ReadOnlyCollectionInterface
        {
            get
            {
                return ReadOnlyCollectionHolder.Empty;
            }
        }

        /// <summary>
        /// Cached empty array.
        /// </summary>
        public static T[] Array
        {
            get
            {
                return ArrayHolder.Empty;
            }
        }

        /// <summary>
        /// Cached empty set.
        /// </summary>
        public static ReadOnlySet<T> ReadOnlySet
        {
            get
            {
                return ReadOnlySetHolder.Empty;
            }
        }

        /// <summary>
        /// Cached empty read only set, returned as the interface type.
        /// </summary>
        public static IReadOnlySet<T> ReadOnlySetInterface
        {
            get
            {
                return ReadOnlySetHolder.Empty;
            }
        }

        /// <summary>
        /// The property returns the shared mutable OrderedSet instance, typed as the read-only
        /// interface.
        /// </summary>
        public static IReadOnlyOrderedSet<T> ReadOnlyOrderedSet
        {
            get
            {
                return ReadOnlyOrderedSetHolder.Empty;
            }
        }

        /// <summary>
        /// Holder classes delay each instance's creation until first use and create it once per T.
        /// </summary>
        private static class ReadOnlyCollectionHolder
        {
            public static readonly ReadOnlyCollection<T> Empty =
                new ReadOnlyCollection<T>(ArrayHolder.Empty);
        }

        private static class ArrayHolder
        {
            // ReSharper disable once StaticMemberInGenericType
            public static readonly T[] Empty = Enumerable.Empty<T>() as T[] ?? new T[0];
        }

        private static class ReadOnlySetHolder
        {
            public static readonly ReadOnlySet<T> Empty = new ReadOnlySet<T>();
        }

        private static class ReadOnlyOrderedSetHolder
        {
            public static readonly OrderedSet<T> Empty = new OrderedSet<T>();
        }
    }
}

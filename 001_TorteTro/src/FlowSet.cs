namespace TorteTro
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.ComponentModel;

    /// <summary>
    /// Defines the implementation of a base flow-set, which is a collection of
    /// options templates, templates, and/or data records.
    /// </summary>
    /// <remarks>It is impractical to define collection of heterogeneous items using generics,
    /// thus, the base class behaves like a non-generic untyped collection, whereas the
    /// implementation of a specific type of flow-set is generic.</remarks>
    public abstract class FlowSet
    {
        /// <summary>
        /// The flow-set header.
        /// </summary>
        private readonly FlowSetHeader header;

        /// <summary>
        /// Initializes a new instance of the <see cref="FlowSet"/> class.
        /// </summary>
        /// <param name="header">The <see cref="FlowSetHeader"/> associated with the flow-set.</param>
        /// <exception cref="ArgumentNullException"><paramref name="header"/> is <see langword="null"/>.</exception>
        protected FlowSet(FlowSetHeader header)
        {
            if (header == null)
            {
                throw new ArgumentNullException("header");
            }

            this.header = header;
        }

        /// <summary>
        /// Gets the flow-set header.
        /// </summary>
        public FlowSetHeader Header => this.header;
    }

    /// <summary>
    /// Defines an implementation of a specific type of flow-set that is a
    /// collection of options templates, templates, and/or data records.
    /// </summary>
    /// <typeparam name="T">The type that the collection stores.</typeparam>
    public abstract class FlowSet<T> : FlowSet, ICollection<T>
        where T : class
    {
        /// <summary>
        /// Flows in the flow-set.
        /// </summary>
        private readonly IList<T> list;

        /// <summary>
        /// Initializes a new instance of the <see cref="FlowSet{T}"/> class.
        /// </summary>
        /// <param name="header">The flow-set header.</param>
        /// <param name="list">The flows in the flow-set.</param>
        /// <exception cref="ArgumentNullException"><paramref name="header"/> is <see langword="null"/> or
        /// <paramref name="list"/> is <see langword="null"/>.</exception>
        protected FlowSet(FlowSetHeader header, IList<T> list)
            : base(header)
        {
            // The header argument was already checked for null by the base constructor before this
            // line runs.
            if (header.FlowSetType == FlowSetType.None)
            {
                throw new InvalidEnumArgumentException("header.FlowSetType is an uninitialized value (FlowSetType.None).");
            }

            if (list == null)
            {
                throw new ArgumentNullException(nameof(list));
            }

            // The list is held without a copy, so changes made through the original list still
            // appear in this flow-set.
            this.list = list;
        }

        /// <summary>
        /// Gets the <typeparamref name="T"/> at the given index.
        /// </summary>
        /// <param name="index">The zero-based index of this element.</param>
        /// <returns>The <typeparamref name="T"/> at the given index.</returns>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="index"/> is out of range of the collection.</exception>
        public T this[int index] => this.list[index];

        /// <summary>
        /// Gets the enumerator that iterates over the collection.
        /// </summary>
        /// <returns>The enumerator that iterates over the collection.</returns>
        public IEnumerator<T> GetEnumerator() => this.list.GetEnumerator();

        /// <summary>
        /// Gets the enumerator that iterates over the collection.
        /// </summary>
        /// <returns>The enumerator that iterates over the collection.</returns>
        IEnumerator IEnumerable.GetEnumerator() => this.GetEnumerator();

        /// <summary>
        /// Adds an item to the <see cref="ICollection{T}"/>.
        /// </summary>
        /// <param name="item">The object to add to the <see cref="ICollection{T}"/>.</param>
        /// <exception cref="NotSupportedException">The <see cref="ICollection{T}"/> is read-only.</exception>
        void ICollection<T>.Add(T item) => throw new NotSupportedException("Collection is read-only.");

        /// <summary>
        /// Removes all items from the <see cref="ICollection{T}"/>.
        /// </summary>
        /// <exception cref="NotSupportedException">The <see cref="ICollection{T}"/> is read-only.</exception>
        void ICollection<T>.Clear() => throw new NotSupportedException("Collection is read-only.");

        /// <summary>
        /// Determines whether the <see cref="ICollection{T}"/> contains the target item.
        /// </summary>
        /// <param name="item">The object to locate in the <see cref="ICollection{T}"/>.</param>
        /// <returns>Returns <see langword="true"/> if the value is found; otherwise, <see langword="false"/>.</returns>
        public bool Contains(T item) => this.list.Contains(item);

        /// <summary>
        /// Copies the entire contents of <see cref="ICollection{T}"/> into a <see cref="Array"/>, starting at <paramref name="arrayIndex"/>.
        /// </summary>
        /// <param name="array">The one-dimensional array that is the destination of the elements copied from <see cref="ICollection{T}"/>.</param>
        /// <param name="arrayIndex">The zero-based index in array at which copying begins.</param>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="arrayIndex"/> is out of range.</exception>
        /// <exception cref="ArgumentException">The number of elements in the source <see cref="ICollection{T}"/> exceeds the
        /// available space from the <paramref name="arrayIndex"/> to the end of the destination <paramref name="array"/>.</exception>
        public void CopyTo(T[] array, int arrayIndex) =>
            this.list.CopyTo(array, arrayIndex);

        /// <summary>
        /// Removes the first occurrence of a specific object from the <see cref="ICollection{T}"/>.
        /// </summary>
        /// <param name="item">The object to remove from the <see cref="ICollection{T}"/>.</param>
        /// <exception cref="NotSupportedException">The <see cref="ICollection{T}"/> is read-only.</exception>
        bool ICollection<T>.Remove(T item) => throw new NotSupportedException("Collection is read-only.");

        /// <summary>
        /// Gets the number of <typeparamref name="T"/>s in the collection.
        /// </summary>
        public int Count => this.list.Count;

        /// <summary>
        /// Gets a value indicating whether the <see cref="ICollection{T}"/> is read-only.
        /// </summary>
        bool ICollection<T>.IsReadOnly => true;
    }
}

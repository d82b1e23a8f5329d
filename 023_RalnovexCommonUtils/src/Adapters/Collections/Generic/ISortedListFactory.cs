/*
 * Declares a factory that builds an ISortedList<T> for any element type comparable to itself,
 * starting empty, with an initial capacity, or filled from an existing sequence.
 */
using System;
using System.Collections.Generic;

namespace Ralnovex.Common.Utils.Adapters.Collections.Generic
{
    public interface ISortedListFactory
    {
        ISortedList<T> Create<T>() where T : IComparable<T>;

        ISortedList<T> Create<T>(int capacity) where T : IComparable<T>;

        ISortedList<T> Create<T>(IEnumerable<T> collection) where T : IComparable<T>;
    }
}

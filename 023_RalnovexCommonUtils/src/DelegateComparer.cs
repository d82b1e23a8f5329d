using System;
using System.Collections;
using System.Collections.Generic;

namespace Ralnovex.Common.Utils
{
    public static class DelegateComparer
    {
        /// <summary>
        /// Factory method for the comparer facade
        /// </summary>
        /// <param name="equalityComparer">Equality comparison delegate</param>
        /// <returns>Comparer for type</returns>
        public static DelegateComparer<T> Create<T>(Func<T, T, bool> equalityComparer)
        {
            return new ComparerFacade<T>(equalityComparer, null, null);
        }

        /// <summary>
        /// Factory method for the comparer facade
        /// </summary>
        /// <param name="equalityComparer">Equality comparison delegate</param>
        /// <param name="hashFunction">Hash function delegate</param>
        /// <returns>Comparer for type</returns>
        public static DelegateComparer<T> Create<T>(Func<T, T, bool> equalityComparer, Func<T, int> hashFunction)
        {
            return new ComparerFacade<T>(equalityComparer, hashFunction, null);
        }

        /// <summary>
        /// Factory method for the comparer facade
        /// </summary>
        /// <param name="comparison">Comparison delegate</param>
        /// <returns>Comparer for type</returns>
        public static DelegateComparer<T> Create<T>(Comparison<T> comparison)
        {
            return new ComparerFacade<T>(null, null, comparison);
        }

        /// <summary>
        /// Factory method for the comparer facade
        /// </summary>
        /// <param name="equalityComparer">Equality comparison delegate</param>
        /// <param name="hashFunction">Hash function delegate</param>
        /// <param name="comparison">Comparison deleagte</param>
        /// <returns>Comparer for type</returns>
        public static DelegateComparer<T> Create<T>(Func<T, T, bool> equalityComparer, Func<T, int> hashFunction, Comparison<T> comparison)
        {
            return new ComparerFacade<T>(equalityComparer, hashFunction, comparison);
        }

        /// <summary>
        /// Factory method for the projection comparer
        /// </summary>
        public static DelegateComparer<TSource> Create<TSource, TResult>(
            Func<TSource, TResult> selector,
            IEqualityComparer<TResult> equalityComparer = null,
            IComparer<TResult> comparer = null)
        {
            return new ProjectionComparer<TSource, TResult>(selector, equalityComparer, comparer);
        }

        /// <summary>
        /// Factory method for the string projection comparer
        /// </summary>
        /// <param name="selector">Projection of string from type.</param>
        /// <param name="stringComparer">Delegates string equality and compare to the stringComparer.</param>
        public static DelegateComparer<T> Create<T>(
            Func<T, string> selector,
            StringComparer stringComparer = null)
        {
            // The same StringComparer serves both equality and ordering. A null value is passed as
            // both, leaving the choice of default to the projection comparer.
            return new ProjectionComparer<T, string>(selector, stringComparer, stringComparer);
        }
    }

    /// <summary>
    /// Defines a base case for using delegates for membership in generic collections.
    /// </summary>
    public abstract class DelegateComparer<T>
        : IEqualityComparer<T>, IEqualityComparer, IComparer<T>, IComparer
    {
        /// <summary>
        /// Determines whether the two objects are equal.
        /// </summary>
        public abstract bool Equals(T x, T y);

        /// <summary>
        /// Returns a hash code for the object.
        /// </summary>
        public abstract int GetHashCode(T obj);

        /// <summary>
        /// Compares two objects.
        /// </summary>
        /// <param name="x">First object.</param>
        /// <param name="y">Second object.</param>
        /// <returns>A signed integer that indicates the relative order of the two objects.</returns>
        public abstract int Compare(T x, T y);

        /// <summary>
        /// The internal constructor means only types in this assembly can derive from this class.
        /// </summary>
        internal DelegateComparer()
        {
        }

        bool IEqualityComparer.Equals(object x, object y)
        {
            // Reference equality covers both being null and the same instance.
            if (x == y)
                return true;
            if (x == null || y == null)
                return false;
            // A null argument is handled before the type check, so only non-null values of the
            // wrong type throw.
            if (!(x is T) || !(y is T))
                throw new ArgumentException("Argument invalid type for comparison.");

            return Equals((T)x, (T)y);
        }

        int IEqualityComparer.GetHashCode(object obj)
        {
            // Null hashes to 0, matching the non-generic contract.
            if (obj == null)
                return 0;
            if (!(obj is T))
                throw new ArgumentException("Argument invalid type for comparison.", "obj");

            return GetHashCode((T)obj);
        }

        int IComparer.Compare(object x, object y)
        {
            // Nulls sort before any non-null value.
            if (x == null)
            {
                if (y == null)
                    return 0;
                return -1;
            }

            if (y == null)
                return 1;

            if (!(x is T) || !(y is T))
                throw new ArgumentException("Argument invalid type for comparison.");

            return Compare((T)x, (T)y);
        }
    }
}

/*
 * Compares, hashes and orders values of T by a projected key. Each method applies the selector to
 * its arguments and hands the results to the TResult equality comparer or comparer, so equal
 * projections give equal hash codes.
 */
using System;
using System.Collections.Generic;

namespace Ralnovex.Common.Utils
{
    internal sealed class ProjectionComparer<T, TResult> : DelegateComparer<T>
    {
        private readonly Func<T, TResult> selector;
        private readonly IEqualityComparer<TResult> equalityComparer;
        private readonly IComparer<TResult> comparer;

        internal ProjectionComparer(
            Func<T, TResult> selector,
            IEqualityComparer<TResult> equalityComparer = null,
            IComparer<TResult> comparer = null)
        {
            if (selector == null)
            {
                throw new ArgumentNullException("selector");
            }

            this.selector = selector;
            // Null comparers fall back to the TResult defaults. Only the selector is required, and
            // a null selector throws at construction.
            this.equalityComparer = equalityComparer ?? EqualityComparer<TResult>.Default;
            this.comparer = comparer ?? Comparer<TResult>.Default;
        }

        public override bool Equals(T x, T y)
        {
            return this.equalityComparer.Equals(this.selector(x), this.selector(y));
        }

        public override int GetHashCode(T obj)
        {
            return this.equalityComparer.GetHashCode(this.selector(obj));
        }

        public override int Compare(T x, T y)
        {
            return this.comparer.Compare(this.selector(x), this.selector(y));
        }
    }

}

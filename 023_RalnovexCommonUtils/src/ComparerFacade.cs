/*
 * Adapts up to three delegates to the DelegateComparer contract, using T's default equality, hash
 * or ordering in place of any delegate that is null.
 */
using System;
using System.Collections.Generic;

namespace Ralnovex.Common.Utils
{
    internal sealed class ComparerFacade<T>
        : DelegateComparer<T>
    {
        private readonly Comparison<T> comparison;
        private readonly Func<T, T, bool> equalityComparison;
        private readonly Func<T, int> hashFunction;

        /// <summary>
        /// Each fallback is chosen separately, so passing only an equality delegate keeps the
        /// default hash. Hash-based collections need the two to agree on which values are equal.
        /// </summary>
        internal ComparerFacade(Func<T, T, bool> equalityComparer, Func<T, int> hashFunction, Comparison<T> comparison)
        {
            var equality = equalityComparer;
            if (equalityComparer == null)
                equality = EqualityComparer<T>.Default.Equals;
            this.equalityComparison = equality;

            var hashing = hashFunction;
            if (hashFunction == null)
                hashing = EqualityComparer<T>.Default.GetHashCode;
            this.hashFunction = hashing;

            var comparing = comparison;
            if (comparison == null)
                comparing = Comparer<T>.Default.Compare;
            this.comparison = comparing;
        }

        public override bool Equals(T x, T y)
        {
            return this.equalityComparison(x, y);
        }

        public override int GetHashCode(T obj)
        {
            return this.hashFunction(obj);
        }

        public override int Compare(T x, T y)
        {
            return this.comparison(x, y);
        }
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
namespace Ralnovex.Driver
{
    public static class CompareExtensions
    {
        /// <summary>
        /// Determines whether two sequences are equivalent without relying on the order
        /// of the items.
        /// http://stackoverflow.com/questions/6182607/test-if-two-arrays-are-identical-whilst-ignoring-the-order-of-the-items
        /// </summary>
        public static bool SequenceEquivalent<T>(this ICollection<T> first, ICollection<T> second)
        {
            // Two nulls count as equivalent, and a single null does not.
            if (first == null && second == null)
            {
                return true;
            }

            if (first == null || second == null)
            {
                return false;
            }

            // Equal counts do not prove equal multisets, so each item of the first is matched
            // against one still unmatched item of the second.
            if (first.Count != second.Count)
            {
                return false;
            }

            var remaining = new List<T>(second);
            return first.All(item => remaining.Remove(item));
        }

        /// <summary>
        /// Returns the symmetric difference of two sequences.
        /// </summary>
        public static IEnumerable<T> SymmetricDifference<T>(this IEnumerable<T> first, IEnumerable<T> second)
        {
            return first.SymmetricDifference(second, EqualityComparer<T>.Default);
        }

        /// <summary>
        /// Returns the symmetric difference of two sequences.
        /// </summary>
        public static IEnumerable<T> SymmetricDifference<T>(this IEnumerable<T> first, IEnumerable<T> second,
            IEqualityComparer<T> comparer)
        {
            // Both inputs are buffered first. A null comparer is therefore reported only after the
            // sequences have been enumerated.
            var firstList = first?.ToList() ?? throw new ArgumentNullException(nameof(first));
            var secondList = second?.ToList() ?? throw new ArgumentNullException(nameof(second));

            if (comparer == null)
            {
                throw new ArgumentNullException(nameof(comparer));
            }

            // Items of the first input missing from the second come first, then the reverse. For
            // example, {1,2,3} and {2,3,4} give 1, 4. Duplicates are dropped.
            return
                firstList.Except(secondList, comparer)
                    .Concat(secondList.Except(firstList, comparer));
        }
    }
}

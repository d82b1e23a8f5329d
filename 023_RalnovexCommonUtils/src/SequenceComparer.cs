using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace Ralnovex.Common.Utils
{
    /// <summary>
    /// Provides a number of methods to compare sequences for equality, regardless of concrete type.
    /// NOTE -- Comparison utilities for byte arrays specifically (of equal size) will run several orders
    /// faster with the use of  the Sequence Comparer's bespoke memcmp implementation for native byte array 
    /// comparison; as such prefer usage of the Sequence Comparer's byte array comparison utilities over
    /// similar utilities offered by .Net for byte[].AreEqual and similar methods.
    /// </summary>
    public static partial class SequenceComparer
    {
        /// <summary>
        /// Binds memcmp from the Windows C runtime, so these byte array overloads need msvcrt.dll
        /// at run time.
        /// </summary>
        [DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern int memcmp(byte[] b1, byte[] b2, nuint count);

        [DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern int memcmp(nint b1, nint b2, nuint count);

        public static bool Equals(byte[] first, byte[] second)
        {
            // Covers both null and the same array; two empty arrays reach memcmp with count 0 and
            // compare equal.
            if (first == second)
                return true;

            if (first == null || second == null || first.Length != second.Length)
                return false;

            return memcmp(first, second, (uint)first.Length) == 0;
        }

        /// <returns>Negative value if first is less than second, 0 if they are equal and a positive value if first is greater than second </returns>
        public static int Compare(byte[] first, byte[] second)
        {
            if (first == second)
                return 0;

            // Null sorts before any array, including an empty one.
            if (first == null)
                return -1;

            if (second == null)
                return 1;

            // Length decides before content, so {9} sorts before {0, 0}; this is not lexicographic
            // order.
            if (first.Length != second.Length)
                return first.Length.CompareTo(second.Length);

            // memcmp compares bytes as unsigned, and only the sign of its result is meaningful,
            // not its magnitude.
            return memcmp(first, second, (uint)first.Length);
        }

        /// <summary>
        /// Determines whether two sequences are equal relatively to the count and order of their elements. Uses the default 
        /// equality comparer for the item if the comparer parameter is left null.
        /// </summary>
        public static bool Equals<T>(IEnumerable<T> first, IEnumerable<T> second,
            IEqualityComparer<T> comparer = null)
        {
            // Ordered only, with no count precheck, so both sequences are enumerated until a
            // mismatch.
            if (ReferenceEquals(first, second))
                return true;

            if (first == null || second == null)
                return false;

            return EqualsImplementation(first, second, comparer);
        }

        private static bool EqualsImplementation<T>(IEnumerable<T> first, IEnumerable<T> second,
            IEqualityComparer<T> comparer = null, bool orderedComparison = true)
        {
            if (orderedComparison)
            {
                return first.SequenceEqual(second, comparer);
            }

            // Unordered comparison treats the inputs as multisets: each distinct key must occur
            // equally often, so {1,1,2} differs from {1,2,2}.
            var firstLookup = first.ToLookup(x => x, comparer);
            var secondLookup = second.ToLookup(x => x, comparer);

            // A key absent from secondLookup yields an empty group with count 0, so it fails the
            // check.
            return firstLookup.Count == secondLookup.Count && firstLookup.All(lookup => secondLookup[lookup.Key].Count() == lookup.Count());
        }

        /// <summary>
        /// Determines whether two collections are equal based on their count, relatively to the count and values of their elements. Can 
        /// optionally compare sequences/elements without regards for order through orderedComparison = false.  Uses the default 
        /// equality comparer for the item if the comparer parameter is left null.
        /// </summary>
        public static bool CollectionEquals<T>(ICollection<T> first, ICollection<T> second,
            IEqualityComparer<T> comparer = null, bool orderedComparison = true)
        {
            if (ReferenceEquals(first, second))
                return true;

            if (first == null || second == null || first.Count != second.Count)
                return false;

            return EqualsImplementation(first, second, comparer, orderedComparison);
        }

        /// <summary>
        /// Determines whether two read-only collections are equal based on their count, relatively to the count and values of their elements. Can 
        /// optionally compare sequences/elements without regards for order through orderedComparison = false.  Uses the default 
        /// equality comparer for the item if the comparer parameter is left null.
        /// </summary>
        public static bool ReadOnlyCollectionEquals<T>(IReadOnlyCollection<T> first, IReadOnlyCollection<T> second,
            IEqualityComparer<T> comparer = null, bool orderedComparison = true)
        {
            if (ReferenceEquals(first, second))
                return true;

            if (first == null || second == null || first.Count != second.Count)
                return false;

            return EqualsImplementation(first, second, comparer, orderedComparison);
        }

        /// <summary>
        /// Determines if the two dictionaries have the same number of items with the same keys and
        /// values. This compares BOTH KEYS AND VALUES -- though uses the default comparer for values and the specialized byte array
        /// comparison code for byte array values for efficient comparison.
        /// </summary>
        public static bool DictionaryEquals<TKey, TValue>(Dictionary<TKey, TValue> first, Dictionary<TKey, TValue> second)
        {
            return DictionaryEquals((IReadOnlyDictionary<TKey, TValue>) first, (IReadOnlyDictionary<TKey, TValue>) second);
        }

        /// <summary>
        /// Compares keys with the dictionary's own lookup, byte array values by content and other
        /// values with the default comparer.
        /// </summary>
        public static bool DictionaryEquals<TKey, TValue>(IReadOnlyDictionary<TKey, TValue> first, IReadOnlyDictionary<TKey, TValue> second)
        {
            if (ReferenceEquals(first, second))
                return true;

            if (first == null || second == null || first.Count != second.Count)
                return false;

            foreach (var pair in first)
            {
                if (!second.TryGetValue(pair.Key, out var value))
                    return false;

                if (pair.Value is byte[] firstBytes && value is byte[] secondBytes
                    ? !Equals(firstBytes, secondBytes)
                    : !EqualityComparer<TValue>.Default.Equals(pair.Value, value))
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Determines if the two dictionaries have the same number of items with the same keys and
        /// values. This compares BOTH KEYS AND VALUES.
        /// </summary>
        public static bool DictionaryEquals<TKey, TValue>(IDictionary<TKey, TValue> first, IDictionary<TKey, TValue> second)
        {
            if (ReferenceEquals(first, second))
                return true;

            if (first == null || second == null || first.Count != second.Count)
                return false;

            // Contains on a pair matches key and value; with equal counts and unique keys, finding
            // every pair of second in first proves equality. For Dictionary, values use default
            // equality, so byte arrays compare by reference.
            return second.All(first.Contains);
        }

        /// <summary>
        /// Determines if the two sets are considered equal. This likely has very
        /// similar semantics to the way ISet{T}.SetEquals uses for its set equality comparison.
        /// All items in 'first' must be in 'second' regardless of duplicates.
        /// All items in 'second' must be in 'first' regardless of duplicates.
        /// Thus, {2,2,3} would be equal to {2,3}
        /// </summary>
        public static bool SetEquals<T>(ISet<T> first, ISet<T> second)
        {
            if (ReferenceEquals(first, second))
                return true;

            // Sets hold no duplicates, so unequal counts reject early before SetEquals runs.
            if (first == null || second == null || first.Count != second.Count)
                return false;

            return first.SetEquals(second);
        }

        /// <summary>
        /// Generates a sequence-order dependent hash code where 
        /// two sequences that are considered equal (based upon the same comparer)
        /// will be considered to have the same hash code.
        /// Uses the default comparer for T as well as per recommendations in the
        /// reference below for the seed and prime number.
        /// https://safari.oreilly.com/library/view/effective-c/9780321334879/ch19.html#ch19
        /// </summary>
        public static int GetHashCode<T>(IEnumerable<T> collection)
        {
            return GetHashCode(collection, null);
        }

        /// <summary>
        /// Generates a sequence-order dependent hash code where 
        /// two sequences that are considered equal (based upon the same comparer)
        /// will be considered to have the same hash code.
        /// https://docs.microsoft.com/en-us/dotnet/api/system.collections.structuralequalitycomparer.gethashcode
        /// https://safari.oreilly.com/library/view/effective-c/9780321334879/ch19.html#ch19
        /// </summary>
        public static int GetHashCode<T>(IEnumerable<T> collection, IEqualityComparer<T> comparer)
        {
            // A null and an empty collection both hash to 0.
            if (collection == null)
                return 0;

            // The comparer must match the one used for equality, or equal sequences may hash
            // differently.
            if (comparer == null)
                comparer = EqualityComparer<T>.Default;

            var hash = 0;
            unchecked
            {
                foreach (var item in collection)
                {
                    // Order-dependent: with int items {1,2} gives (1*397)^2 = 399, while {2,1}
                    // gives (2*397)^1 = 795. Null items add 0, and overflow wraps.
                    hash = (hash * 397) ^ (item == null ? 0 : comparer.GetHashCode(item));
                }
            }

            return hash;
        }
    }
}

using System.Collections.Generic;

namespace Ralnovex.Common.Utils
{
    /// <summary>
    /// Combines hash codes for GetHashCode overrides.
    /// </summary>
    public static class HashFunction
    {
        public static int Combine(int first, int second)
        {
            unchecked
            {
                return (first * 397) ^ second;
            }
        }

        /// <summary>
        /// Combines the hash codes of the first count items of the array; null items hash as 0.
        /// </summary>
        public static int GetHashCode<T>(T[] items, int count)
        {
            var hash = 17;
            for (var i = 0; i < count; i++)
            {
                hash = Combine(hash, EqualityComparer<T>.Default.GetHashCode(items[i]));
            }

            return hash;
        }
    }
}

/*
 * Splits a sequence into consecutive groups of size items, keyed by group number.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ralnovex.Driver
{
    public static class IEnumerableExtensions
    {
        public static IEnumerable<IGrouping<int, T>> Batch<T>(this IEnumerable<T> items, int size)
        {
            if (items == null)
            {
                throw new ArgumentNullException(nameof(items));
            }

            if (size < 1)
            {
                throw new ArgumentOutOfRangeException(nameof(size), "Batch size must be at least 1");
            }
            
                // Key is index divided by size: size 3 puts items 0-2 under 0 and 3-5 under 1, the
                // last group may be shorter; the checks above throw at once.
                return items.Select((i, index) => new { i, index }).GroupBy(group => group.index / size, element => element.i);
        }
    }
}

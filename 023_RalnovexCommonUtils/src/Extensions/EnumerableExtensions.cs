using System.Collections.Generic;
using System.Linq;

namespace Ralnovex.Common.Utils.Extensions
{
    public static class EnumerableExtensions
    {
        /// <summary>
        /// The items of every sequence, one sequence after another.
        /// </summary>
        public static IEnumerable<T> Flatten<T>(this IEnumerable<IEnumerable<T>> sequences) => sequences.SelectMany(sequence => sequence);
    }
}

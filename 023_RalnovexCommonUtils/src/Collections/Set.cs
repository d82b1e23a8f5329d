/*
 * A mutable HashSet that can also be passed wherever an IReadOnlySet is expected.
 */
using System.Collections.Generic;

namespace Ralnovex.Common.Utils.Collections
{
    public class Set<T> : HashSet<T>, IReadOnlySet<T>
    {
        public Set()
        {
        }

        public Set(IEnumerable<T> collection)
            : base(collection)
        {
        }
    }
}

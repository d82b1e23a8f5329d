using System.Collections.Generic;

namespace Ralnovex.Common.Utils.Collections
{
    /// <summary>
    /// A read-only set that enumerates its items in the order they were added.
    /// </summary>
    public interface IReadOnlyOrderedSet<T> : IReadOnlySet<T>, IReadOnlyList<T>
    {
    }
}

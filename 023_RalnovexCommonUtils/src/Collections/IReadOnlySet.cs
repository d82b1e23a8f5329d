using System.Collections.Generic;

namespace Ralnovex.Common.Utils.Collections
{
    public interface IReadOnlySet<T> : IReadOnlyCollection<T>
    {
        bool Contains(T item);
    }
}

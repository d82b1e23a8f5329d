using System;
using System.Collections.Generic;

namespace Ralnovex.Common.Utils.Adapters.Collections.Generic
{
    public interface ISortedList<T> : IList<T>
        where T : IComparable<T>
    {
        void Sort();
    }
}

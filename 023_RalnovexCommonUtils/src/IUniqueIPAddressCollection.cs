/*
 * Gathers IP addresses without duplicates, one at a time or as a range, and hands the list back
 * while clearing it. Private ranges can be set to be ignored.
 */
using System.Collections.Generic;
using System.Net;

namespace Ralnovex.Common.Utils
{
    public interface IUniqueIPAddressCollection
    {
        int AddDeduplicateRange(IEnumerable<IPAddress> newAddressSet);

        IList<IPAddress> ReturnAndClearUniqueList();

        bool AddIPAddress(IPAddress address);

        void Clear();

        int Count { get; }

        bool IgnorePrivateIPRanges { get; set; }
    }
}

/*
 * Contract for a store of switch port status snapshots, keyed by sample date, from which traffic
 * usage for a single switch port is computed.
 */
using Ralnovex.Driver.Meraki.Api.v1.Dto;
using System;
using System.Collections.Generic;
using System.Runtime.Caching;

namespace Ralnovex.Driver.Meraki.SdWan
{
    public interface ISwitchTrafficCache
    {
        /// <summary>
        /// Each date holds a short and a long set, and both are dictionaries of port statuses
        /// nested under two string keys.
        /// </summary>
        void Add(
            DateTime sampleDate,
            IReadOnlyDictionary<string, IReadOnlyDictionary<string, SwitchPortStatusDto>> shortSamples,
            IReadOnlyDictionary<string, IReadOnlyDictionary<string, SwitchPortStatusDto>> longSamples);

        /// <summary>
        /// Traffic is requested per switch and port pair and comes back as received, sent and total
        /// kilobytes.
        /// </summary>
        UsageInKB CalculateTraffic(string switchId, string portId);

        void Clear();

        /// <summary>
        /// Follows the Try pattern: the result says whether the cache holds both sets for that
        /// date.
        /// </summary>
        bool TryGet(
            DateTime sampleDate,
            out IReadOnlyDictionary<string, IReadOnlyDictionary<string, SwitchPortStatusDto>> shortSamples,
            out IReadOnlyDictionary<string, IReadOnlyDictionary<string, SwitchPortStatusDto>> longSamples);
    }
}

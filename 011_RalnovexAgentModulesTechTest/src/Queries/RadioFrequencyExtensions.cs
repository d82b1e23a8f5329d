/*
 * Extension helpers that map Wi-Fi channel numbers to a band, then build and read a per-MAC,
 * per-band table of peak utilization.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;

namespace Ralnovex.Agent.Modules.TechTest.Queries
{
    internal static class RadioFrequencyExtensions
    {
        /// <summary>
        /// Channels 0 to 14 give Band2400MHz and anything higher gives Band5000MHz. For example,
        /// channel 6 is 2.4 GHz and channel 36 is 5 GHz, while a negative channel throws.
        /// </summary>
        public static RadioFrequency FromChannel(this int channel)
        {
            if (channel < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(channel), channel, $"'{nameof(channel)}' must be >= 0");
            }

            if (channel <= 14)
            {
                return RadioFrequency.Band2400MHz;
            }

            return RadioFrequency.Band5000MHz;
        }

        /// <summary>
        /// Returns 0 when the mapping is null, the MAC is absent, or the band has no entry, because
        /// a failed lookup leaves result at 0.
        /// </summary>
        public static int GetMaxUtilization(this Dictionary<PhysicalAddress, Dictionary<RadioFrequency, int>> maxUtilization, PhysicalAddress macAddress, RadioFrequency radioFrequency)
        {
            int result = 0;
            if (maxUtilization != null && maxUtilization.TryGetValue(macAddress, out var utilizationDictionary))
            {
                utilizationDictionary.TryGetValue(radioFrequency, out result);
            }
            return result;
        }

        public static Dictionary<PhysicalAddress, Dictionary<RadioFrequency, int>> ToMaxUtilizationMapping<T>(
            this IEnumerable<T> entries,
            Func<T, PhysicalAddress> macSelector,
            Func<T, RadioFrequency> frequencySelector,
            Func<T, int> utilizationSelector)
        {
            // Groups entries by MAC and stores the peak utilization for each band. For example,
            // 2.4 GHz readings of 30 and 55 with no 5 GHz readings give 55 and 0. DefaultIfEmpty
            // keeps Max from seeing an empty sequence.
            return entries.GroupBy(macSelector, entry => entry).ToDictionary(
                grouping => grouping.Key,
                grouping => new Dictionary<RadioFrequency, int>
                {
                    [RadioFrequency.Band2400MHz] = grouping.Where(u => frequencySelector(u) == RadioFrequency.Band2400MHz).DefaultIfEmpty().Max(u => u != null ? utilizationSelector(u) : 0),
                    [RadioFrequency.Band5000MHz] = grouping.Where(u => frequencySelector(u) == RadioFrequency.Band5000MHz).DefaultIfEmpty().Max(u => u != null ? utilizationSelector(u) : 0)
                });
        }
    }
}

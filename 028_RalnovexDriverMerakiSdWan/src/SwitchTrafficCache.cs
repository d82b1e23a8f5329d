/*
 * Caches per-switch, per-port status samples keyed by the date they were taken, so callers can
 * reuse a sample set instead of fetching it again. Add records a new sample set, and when the date
 * advances it keeps the old short samples as a baseline. CalculateTraffic then takes the
 * difference between the current long samples and that baseline for one port.
 */
using Ralnovex.Driver;
using Ralnovex.Driver.Meraki.Api.v1;
using Ralnovex.Driver.Meraki.Api.v1.Dto;
using log4net;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Ralnovex.Driver.Meraki.SdWan
{
    public class SwitchTrafficCache : ISwitchTrafficCache
    {
        private IReadOnlyDictionary<string, IReadOnlyDictionary<string, SwitchPortStatusDto>> currentShortSamples;
        private IReadOnlyDictionary<string, IReadOnlyDictionary<string, SwitchPortStatusDto>> currentLongSamples;
        /// <summary>
        /// Short samples from the most recent earlier date, used as the traffic baseline; null
        /// until a second, later date has been added.
        /// </summary>
        private IReadOnlyDictionary<string, IReadOnlyDictionary<string, SwitchPortStatusDto>> previousShortSamples;
        private DateTime currentSampleDate;

        public SwitchTrafficCache()
        {
            // MinValue lets the first Add accept any date; a later date then moves the still-null
            // current samples into the baseline.
            currentSampleDate = DateTime.MinValue;
            currentShortSamples = null;
            currentLongSamples = null;
            previousShortSamples = null;
        }

        public void Add(
            DateTime sampleDate,
            IReadOnlyDictionary<string, IReadOnlyDictionary<string, SwitchPortStatusDto>> shortSamples,
            IReadOnlyDictionary<string, IReadOnlyDictionary<string, SwitchPortStatusDto>> longSamples)
        {
            if (sampleDate < currentSampleDate)
            {
                throw new ArgumentException("sampleDate must not be older than previously provided sample date.", nameof(sampleDate));
            }
            // Adding again with the same date only replaces the current samples and leaves the
            // baseline as it was.
            if (sampleDate > currentSampleDate)
            {
                previousShortSamples = currentShortSamples;
                currentSampleDate = sampleDate;
            }
            currentShortSamples = shortSamples;
            currentLongSamples = longSamples;
        }

        public void Clear()
        {
            currentSampleDate = DateTime.MinValue;
            currentShortSamples = null;
            currentLongSamples = null;
            previousShortSamples = null;
        }

        public bool TryGet(
            DateTime sampleDate,
            out IReadOnlyDictionary<string, IReadOnlyDictionary<string, SwitchPortStatusDto>> shortSamples,
            out IReadOnlyDictionary<string, IReadOnlyDictionary<string, SwitchPortStatusDto>> longSamples)
        {
            // A null current short sample set counts as a miss, even when the date matches.
            var cached = sampleDate == currentSampleDate && currentShortSamples != null;
            shortSamples = cached ? currentShortSamples : null;
            longSamples = cached ? currentLongSamples : null;
            return cached;
        }

        public UsageInKB CalculateTraffic(string switchId, string portId)
        {
            // Returns null unless the switch and port appear in both the baseline short samples
            // and the current long samples.
            if (previousShortSamples != null 
                && currentLongSamples != null
                && previousShortSamples.TryGetValue(switchId, out var switchPreviousPorts) 
                && switchPreviousPorts.TryGetValue(portId, out var previousPort)
                && currentLongSamples.TryGetValue(switchId, out var switchCurrentPorts)
                && switchCurrentPorts.TryGetValue(portId, out var currentPort))
            {
                if ((previousPort?.UsageInKB == null) == false && (currentPort?.UsageInKB == null) == false)
                {
                    var trafficUsage = currentPort.UsageInKB.Subtract(previousPort.UsageInKB);

                    // Negative parts become zero in place on the returned object, e.g. Sent of
                    // -200 becomes 0.
                    ClampUsage(trafficUsage);

                    return trafficUsage;
                }
            }
            
            return null;
        }

        private void ClampUsage(UsageInKB value)
        {
            if (value.Sent < 0)
            {
                value.Sent = 0;
            }
            if (value.Received < 0)
            {
                value.Received = 0;
            }
        }
    }
}

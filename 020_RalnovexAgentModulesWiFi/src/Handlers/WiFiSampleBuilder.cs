/*
 * Turns one polling cycle's access point readings into WapSample records for the access points
 * configured on one controller. BuildSamples matches each configured access point to a polled one
 * by MAC address. A match goes through BuildSample, and a configured access point missing from the
 * poll gets an uncontactable sample instead. BuildSample keeps each watch ID's previous reading in
 * apCache, so traffic volumes and client activity come from the difference between consecutive
 * polls. The cache belongs to the instance, so deltas only appear when the same builder handles
 * successive polls, and an access point that is up produces no sample on the first poll that sees
 * it.
 */
using Ralnovex.Agent.Driver.WiFi.Contracts;
using Ralnovex.Agent.Modules.WiFi.Contracts;
using log4net;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Ralnovex.Agent.Modules.WiFi.Handlers
{
    public sealed class WiFiSampleBuilder
    {
        public WiFiSampleBuilder()
        {
            // Each builder owns its own cache, so previous readings are not shared between
            // instances.
            this.apCache = new SampleCache<int, IAccessPoint>();
        }

        #region Public methods

        public IList<WapSample> BuildSamples(DateTime pollingTime, IList<IAccessPoint> accessPoints, WiFiController configuration)
        {
            List<WapSample> samples = new List<WapSample>();
            // The dictionary is keyed by Identifier and looked up with the configured MacAddress.
            // Two polled access points with the same Identifier make ToDictionary throw
            // ArgumentException, and then no samples are built.
            var apsByMac = accessPoints.ToDictionary(ap => ap.Identifier);

            log.DebugFormat("Creating samples for controller: {0}", configuration.ControllerName);
            // These counters only feed the debug log lines after the loop and do not affect the
            // returned list.
            int apHasNoPreviousData = 0;
            int apDown = 0;
            int apUpAndHasData = 0;
            int apNotFound = 0;
            foreach (var wapConfig in configuration.AccessPoints)
            {
                // A configured access point without a watch ID gets no sample at all, not even an
                // uncontactable one.
                if (!wapConfig.Id.HasValue)
                {
                    log.DebugFormat("\tAP has no watch ID: {0}", wapConfig.Name);
                    continue;
                }
                int watchId = wapConfig.Id.Value;
                WapSample sample;
                if (apsByMac.TryGetValue(wapConfig.MacAddress, out var accessPoint))
                {
                    sample = BuildSample(pollingTime, watchId, accessPoint);
                    // A null result means the access point was up but had no cached previous
                    // reading, so there was nothing to take deltas against.
                    if (sample == null)
                    {
                        apHasNoPreviousData++;
                    }
                    else if (sample.AccessPointUncontactable)
                    {
                        apDown++;
                    }
                    else
                    {
                        apUpAndHasData++;
                    }
                }
                else
                {
                    // The configuration lists this access point but the poll did not return it, so
                    // it is reported with Exists false rather than skipped.
                    sample = UncontactableSample(pollingTime, watchId);
                    apNotFound++;
                }

                // Only BuildSample can return null here, so first sightings are left out of the
                // result.
                if (sample != null)
                    samples.Add(sample);
            }

            log.DebugFormat("\t{0} APs with no previous data.", apHasNoPreviousData);
            log.DebugFormat("\t{0} APs are down.", apDown);
            log.DebugFormat("\t{0} APs are up and have data.", apUpAndHasData);
            log.DebugFormat("\t{0} APs not found.", apNotFound);

            return samples;
        }

        /// <summary>
        /// Flags the sample with AccessPointUncontactable true, Exists and SampleFullQuality both false and all counters zero.
        /// </summary>
        public WapSample UncontactableSample(DateTime timestamp, int watchId)
        {
            // The DateTimeOffset constructor with a zero offset accepts a Utc or Unspecified time.
            // A Local time in a zone whose offset is not zero makes it throw ArgumentException.
            WapSample sample = new WapSample
            {
                ConnectedClientsCount = 0,
                Timestamp = new DateTimeOffset(timestamp, TimeSpan.Zero),
                CpuUtilizationMc = 0,
                WatchId = watchId,
                VolumeAb = 0,
                AccessPointUpTime = 0,
                CongestionPpm = 0,
                InUtilizationMc = 0,
                ChannelChanged = false,
                VolumeBa = 0,
                SignalPoorClientsCount = 0,
                LastChange = 1,
                SampleFullQuality = false,
                AccessPointUncontactable = true,
                Exists = false,
                OutUtilizationMc = 0
            };

            return sample;
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Starting point for BuildSample: the sample is marked as existing and full quality, with
        /// every counter at zero, and the later steps fill in the real values.
        /// </summary>
        private static WapSample BuildEmptySample(DateTime pollingTime, int watchId)
        {
            return new WapSample
            {
                AccessPointUpTime = 0,
                ChannelChanged = false,
                CongestionPpm = 0,
                CpuUtilizationMc = 0,
                Exists = true,
                SampleFullQuality = true,
                InUtilizationMc = 0,
                OutUtilizationMc = 0,
                ConnectedClientsCount = 0,
                SignalPoorClientsCount = 0,
                VolumeBa = 0,
                LastChange = 1,
                VolumeAb = 0,
                Timestamp = new DateTimeOffset(pollingTime, TimeSpan.Zero),
                WatchId = watchId
            };
        }

        /// <summary>
        /// Returns a flagged but otherwise empty sample when the access point is down, a filled
        /// sample when a previous reading exists, and null on the first reading. In every case the
        /// current reading replaces the cached one.
        /// </summary>
        private WapSample BuildSample(DateTime pollingTime, int watchId, IAccessPoint accessPoint)
        {
            WapSample wapSample = BuildEmptySample(pollingTime, watchId);

            if (accessPoint.State == AccessPointState.Down)
            {
                wapSample.AccessPointUncontactable = true;
                // We need to always update the APs state in the cache
                //  otherwise our "SampleFullQuality" concept breaks.
                apCache.Update(wapSample.WatchId, accessPoint);
                // A down access point keeps the zero utilisation, client and volume values from
                // BuildEmptySample.
                return wapSample;
            }

            // A null result is treated as no previous reading for this watch ID.
            IAccessPoint lastAccessPoint = this.apCache.Get(wapSample.WatchId);
            // This runs even without a previous reading, but that sample is then dropped by the
            // null return below.
            UpdateSample(wapSample, lastAccessPoint, accessPoint);
            if (lastAccessPoint != null)
            {
                CalculateSampleDeltas(wapSample, lastAccessPoint, accessPoint);
                apCache.Update(wapSample.WatchId, accessPoint);
                return wapSample;
            }

            // This stores the first reading, so the next poll of this watch ID yields a full
            // sample with deltas.
            apCache.Update(wapSample.WatchId, accessPoint);
            return null;
        }

        /// <summary>
        /// Update the sample with data from the current and last APs.
        /// </summary>
        /// <param name="sample"></param>
        /// <param name="lastAccessPoint"></param>
        /// <param name="accessPoint"></param>
        private void UpdateSample(WapSample sample, IAccessPoint lastAccessPoint, IAccessPoint accessPoint)
        {
            // A missing uptime gives 0, and the fractional seconds are truncated by the cast.
            sample.AccessPointUpTime = (uint)(accessPoint.Uptime?.TotalSeconds ?? 0);
            sample.CpuUtilizationMc = (short)accessPoint.Cpu;

            // Go through the channels of all bands and collect the number of
            //  connected clients. Also, count "poor" and "active" clients of
            //  respective channels.

            List<IChannel> lastChannels = lastAccessPoint?.Channels.Where(channel => channel.Number >= 0).ToList() ?? new List<IChannel>();
            // Channels with a negative number are dropped from both the previous and the current
            // list before the bands are split.
            List<IChannel> channels = accessPoint.Channels.Where(channel => channel.Number >= 0).ToList();

            // Only the first channel found in each band is used. Numbers up to 14 count as 2.4 GHz
            // and any higher number as 5 GHz.
            IChannel lastChannel24Ghz = lastChannels.FirstOrDefault(channel => IsChannel24Ghz(channel.Number));
            IChannel channel24Ghz = channels.FirstOrDefault(channel => IsChannel24Ghz(channel.Number));

            IChannel lastChannel5Ghz = lastChannels.FirstOrDefault(channel => !IsChannel24Ghz(channel.Number));
            IChannel channel5Ghz = channels.FirstOrDefault(channel => !IsChannel24Ghz(channel.Number));

            // 2.4 GHz utilisation goes to OutUtilizationMc and 5 GHz utilisation to
            // InUtilizationMc.
            UpdateSample24Ghz(sample, channel24Ghz);
            UpdateSample5Ghz(sample, channel5Ghz);

            // A band missing from either poll never counts as a change, so ChannelChanged is set
            // only when both polls have that band on different numbers.
            if (IsChannelChanged(lastChannel24Ghz, channel24Ghz) || IsChannelChanged(lastChannel5Ghz, channel5Ghz))
            {
                sample.ChannelChanged = true;
            }

            List<IClient> lastClients24Ghz = lastChannel24Ghz?.Clients.ToList() ?? new List<IClient>();
            List<IClient> lastClients5Ghz = lastChannel5Ghz?.Clients.ToList() ?? new List<IClient>();

            // Both calls add to the same counters, so the client totals cover both bands.
            UpdateClientsInfo(sample, lastClients24Ghz, lastClients5Ghz, channel24Ghz);
            UpdateClientsInfo(sample, lastClients5Ghz, lastClients24Ghz, channel5Ghz);

            // An out-of-service access point still gets a full sample; only this flag marks it.
            sample.AccessPointOutOfService = accessPoint.State == AccessPointState.OutOfService;
        }

        /// <summary>
        /// A channel absent on either side is not reported as changed.
        /// </summary>
        private static bool IsChannelChanged(IChannel previous, IChannel current)
        {
            if(previous == null || current == null)
            {
                return false;
            }

            return !(current.Number == previous.Number);
        }

        /// <summary>
        /// Update the sample with client information of the given channel.
        /// </summary>
        /// <param name="sample"></param>
        /// <param name="previousClientsSameBand"></param>
        /// <param name="previousClientsOtherBand">It's possible that the AP drops a client's band in a roaming situation.</param>
        /// <param name="channel"></param>
        private void UpdateClientsInfo(WapSample sample,
            List<IClient> previousClientsSameBand,
            List<IClient> previousClientsOtherBand,
            IChannel channel)
        {
            // With no channel in this band, no clients are counted for it.
            if (channel == null)
                return;

            List<IClient> clients = channel.Clients.ToList();
            foreach (IClient client in clients)
            {
                // Every current client counts as connected. Only clients also seen on the same
                // band in the previous poll can count as active, and only active clients are
                // checked for a poor signal.
                ++sample.ConnectedClientsCount;
                IClient previousClient = previousClientsSameBand.FirstOrDefault(lastC => lastC.MacAddress.Equals(client.MacAddress));

                if (previousClient != null && ClientIsActive(previousClient, client))
                {
                    ++sample.ActiveClientsCount;
                    if (ConnectionIsPoor(client))
                    {
                        ++sample.SignalPoorClientsCount;
                    }
                }
            }
        }

        private void UpdateSample24Ghz(WapSample sample, IChannel channel)
        {
            if (channel != null)
            {
                sample.OutUtilizationMc = GetUtilization(UtilizationType.Channel24GHz, channel.Number, channel.Utilization);
            }
        }

        private void UpdateSample5Ghz(WapSample sample, IChannel channel)
        {

            if (channel != null)
            {
                sample.InUtilizationMc = GetUtilization(UtilizationType.Channel5GHz, channel.Number, channel.Utilization);
            }
        }

        /// <summary>
        /// Returns the growth in the client's traffic between polls. If the difference's Total is
        /// negative, the counter is treated as reset and the current Total is returned instead. For
        /// example, a difference Total of 80000 exceeds the 50000 active threshold.
        /// </summary>
        private long GetDelta(IClient clientSample, IClient previousClientSample)
        {
            if (previousClientSample == null)
                return 0;

            Traffic traffic = clientSample.Traffic;
            Traffic previousTraffic = previousClientSample.Traffic;
            Traffic trafficDelta = traffic - previousTraffic;

            if (trafficDelta.Total >= 0)
                return trafficDelta.Total;

            return traffic.Total;
        }

        /// <summary>
        /// Utilisation is scaled by 10, so 37 becomes 370. A channel outside the requested band
        /// gives 0.
        /// </summary>
        private short GetUtilization(UtilizationType utilizationType, int channelNumber, int channelUtilization)
        {
            switch (utilizationType)
            {
                case UtilizationType.Channel24GHz:
                    return IsChannel24Ghz(channelNumber) ? (short)(channelUtilization * 10) : (short)0;
                case UtilizationType.Channel5GHz:
                    return IsChannel24Ghz(channelNumber) ? (short)0 : (short)(channelUtilization * 10);
                default:
                    throw new ArgumentOutOfRangeException(nameof(utilizationType), utilizationType, null);
            }
        }

        private bool IsChannel24Ghz(int channelNumber)
        {
            // Channel 0 also falls in the 2.4 GHz band here, because negative numbers were
            // filtered out earlier.
            return channelNumber <= 14;
        }

        private bool ConnectionIsPoor(IClient client)
        {
            // A client with no reported signal-to-noise ratio is never counted as poor, and a
            // value of exactly 20 is not poor either.
            return client.SignalNoiseRatio.HasValue && client.SignalNoiseRatio.Value < poorConnectionThreshold;
        }

        private bool ClientIsActive(IClient previousClient, IClient client)
        {
            if (previousClient == null)
                return false;

            long delta = GetDelta(client, previousClient);
            // The comparison is strict: a delta of exactly 50000 does not make the client active.
            return delta > clientActiveThreshold;
        }


        /// <summary>
        /// Adds the sample deltas.
        /// </summary>
        /// <param name="previousAccessPoint">The last access point.</param>
        /// <param name="sample">The sample.</param>
        /// <param name="accessPoint">The ap.</param>
        private void CalculateSampleDeltas(WapSample sample, IAccessPoint previousAccessPoint, IAccessPoint accessPoint)
        {
            if (previousAccessPoint != null)
            {
                // Received maps to VolumeBa and Sent to VolumeAb, in both branches below.
                Traffic trafficDelta = accessPoint.Traffic - previousAccessPoint.Traffic;
                if (trafficDelta.Total >= 0)
                {
                    sample.VolumeBa = trafficDelta.Received;
                    sample.VolumeAb = trafficDelta.Sent;
                }
                else // The AP must have been rebooted (at least 1 of the 2 counters are incorrect)
                {
                    sample.VolumeBa = accessPoint.Traffic.Received;
                    sample.VolumeAb = accessPoint.Traffic.Sent;
                }
            }
        }
        #endregion

        #region Private fields

        private const int kiloBytes = 1000;
        /// <summary>
        /// This is compared with the Total of a client's traffic growth between two polls.
        /// </summary>
        private const int clientActiveThreshold = 50000;
        /// <summary>
        /// This is compared with a client's SignalNoiseRatio.
        /// </summary>
        private const int poorConnectionThreshold = 20;

        private readonly ISampleCache<int, IAccessPoint> apCache;
        /// <summary>
        /// The logger is named after the declaring type, and this class only uses it for
        /// debug-level counts.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #endregion
    }
}

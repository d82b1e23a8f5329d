/*
 * Builds a PerformanceMosSample through staged interfaces. ForWatch leads to On, the public With*
 * setters record jitter, latency, packet counts and MOS on the state stage, WhenSampleCollected
 * marks the link up at full quality, and Create produces the sample. The values are only stored
 * until Create, where the PerformanceMosSample and PerformanceSample property setters check or
 * clamp them. A missing min or max latency is filled in from the average.
 */
using System;

namespace Ralnovex.Driver.Samples
{
    internal sealed class MosSampleBuilder : IMosBuilderWatchId, IMosBuilderDate, IMosBuilderState, IMosBuilderFinal
    {
        /// <summary>
        /// These two statics are never assigned, so both stay 0. In Create, a max or min latency of
        /// 0 therefore counts as "not given".
        /// </summary>
        private static readonly int defaultLatencyMax;
        private static readonly int defaultLatencyMin;
        private InterfaceState interfaceState;
        private SampleQuality quality;
        private DateTime sampleDate;
        private int sampleJitter;
        private int sampleLatencyAvg;
        private int sampleLatencyMax;
        private int sampleLatencyMin;
        private decimal? sampleMos;
        private int samplePacketsReceived;
        private int samplePacketsSent;
        private int watchId;

        /// <summary>
        /// Given WithLatency(40, 0, 0), max and min both become 40. Negative jitter, latency or
        /// packet counts throw here, inside the object initializer, and not in the With* call. If
        /// WithMos was never called, Mos is set to null, which the setter stores as null.
        /// </summary>
        PerformanceMosSample IMosBuilderFinal.Create()
        {
            return new PerformanceMosSample
            {
                WatchId = watchId,
                TimestampUtc = sampleDate,
                Jitter = sampleJitter,
                LatencyAvg = sampleLatencyAvg,
                LatencyMax = (sampleLatencyMax == defaultLatencyMax) ? sampleLatencyAvg : sampleLatencyMax,
                LatencyMin = (sampleLatencyMin == defaultLatencyMin) ? sampleLatencyAvg : sampleLatencyMin,
                PacketsSent = samplePacketsSent,
                PacketsReceived = samplePacketsReceived,
                Mos = sampleMos,
                SampleStatus = new SampleStatus
                {
                    ConfigChange = false,
                    InterfaceState = interfaceState,
                    LinkReset = false,
                    Priority = SamplePriority.Primary,
                    SystemReset = false,
                    Quality = this.quality
                }
            };
        }

        IMosBuilderState IMosBuilderDate.On(DateTime date)
        {
            sampleDate = date;
            return this;
        }

        IMosBuilderDate IMosBuilderWatchId.ForWatch(Int32 id)
        {
            if (id < 1)
            {
                throw new ArgumentOutOfRangeException("id", id, "watch ID is invalid");
            }
            watchId = id;
            return this;
        }

        /// <summary>
        /// This is the only step that sets interfaceState and quality, and the chain must pass
        /// through it to reach IMosBuilderFinal.Create.
        /// </summary>
        IMosBuilderFinal IMosBuilderState.WhenSampleCollected()
        {
            interfaceState = InterfaceState.Up;
            quality = SampleQuality.Full;
            return this;
        }

        public IMosBuilderState WithJitter(int jitter)
        {
            sampleJitter = jitter;
            return this;
        }

        public IMosBuilderState WithLatency(int latencyAvg, int latencyMax, int latencyMin)
        {
            sampleLatencyAvg = latencyAvg;
            sampleLatencyMax = latencyMax;
            sampleLatencyMin = latencyMin;
            return this;
        }


        public IMosBuilderState WithPacketLossPercentage(int packetsSent, int packetsReceived)
        {
            samplePacketsSent = packetsSent;
            samplePacketsReceived = packetsReceived;
            return this;
        }

        /// <summary>
        /// The percentage is turned into counts out of 1000, so 5 gives 1000 sent and 950 received,
        /// and 100 gives 0 received. A value above 100, such as 120, gives -200 received, which the
        /// PacketsReceived setter rejects when Create runs.
        /// </summary>
        public IMosBuilderState WithPacketLossPercentage(int packetsLossPercentage)
        {
            samplePacketsSent = 1000;
            samplePacketsReceived = 1000 - (packetsLossPercentage*10);
            return this;
        }

        public IMosBuilderState WithMos(decimal mos)
        {
            sampleMos = mos;
            return this;
        }
    }
}

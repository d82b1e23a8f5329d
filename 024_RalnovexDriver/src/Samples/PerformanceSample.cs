/*
 * An abstract base for performance samples that holds latency, jitter and packet counts as
 * non-negative integers. Each property setter throws ArgumentOutOfRangeException for a negative
 * value. Zero values are left out of the JSON. Equals requires the exact same runtime type and
 * then compares all six fields along with the Sample base. Subclasses reuse the typed Equals
 * overload for their own comparisons.
 */
using System;
using Newtonsoft.Json;

namespace Ralnovex.Driver.Samples
{
    public abstract class PerformanceSample : Sample
    {
        private const int minJitter = 0;
        /// <summary>
        /// The latency checks compare an int with this decimal, so the int is widened and the test
        /// is simply value &gt;= 0.
        /// </summary>
        private const decimal minLatency = 0M;
        private const int minPacketsReceived = 0;
        private const int minPacketsSent = 0;

        /// <summary>
        /// The values reach JSON only through the public properties below, which carry the names
        /// and DefaultValueHandling.
        /// </summary>
        [JsonIgnore] private int latencyMin;

        [JsonIgnore] private int latencyMax;

        [JsonIgnore] private int latencyAvg;

        [JsonIgnore] private int jitter;

        [JsonIgnore] private int packetsReceived;

        [JsonIgnore] private int packetsSent;

        protected PerformanceSample(WatchType watchType) : base(watchType)
        {
        }

        /// <summary>
        /// With Ignore, a jitter of 0 is not written and cannot be told apart from a missing value.
        /// </summary>
        [JsonProperty(PropertyName = "jitter", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public int Jitter
        {
            get { return jitter; }
            // -1 throws and 0 is accepted. The builders' object initializers run this check when
            // they create a sample.
            set
            {
                if (value < minJitter)
                {
                    throw new ArgumentOutOfRangeException("Jitter", value, String.Format("Must be >={0}.", minJitter));
                }
                jitter = value;
            }
        }

        [JsonProperty(PropertyName = "latencyAvg", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public int LatencyAvg
        {
            get { return latencyAvg; }
            set
            {
                // Average, max and min latency share the same non-negative rule, and the message
                // reads "Must be >=0.".
                if (value < minLatency)
                {
                    throw new ArgumentOutOfRangeException("LatencyAvg", value, String.Format("Must be >={0}.", minLatency));
                }
                latencyAvg = value;
            }
        }

        [JsonProperty(PropertyName = "latencyMax", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public int LatencyMax
        {
            get { return latencyMax; }
            set
            {
                if (value < minLatency)
                {
                    throw new ArgumentOutOfRangeException("LatencyMax", value, String.Format("Must be >={0}.", minLatency));
                }
                latencyMax = value;
            }
        }

        [JsonProperty(PropertyName = "latencyMin", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public int LatencyMin
        {
            get { return latencyMin; }
            set
            {
                if (value < minLatency)
                {
                    throw new ArgumentOutOfRangeException("LatencyMin", value, String.Format("Must be >={0}.", minLatency));
                }
                latencyMin = value;
            }
        }

        [JsonProperty(PropertyName = "packetsReceived", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public int PacketsReceived
        {
            get { return packetsReceived; }
            set
            {
                // A negative received count throws here. The percentage form of
                // WithPacketLossPercentage produces one when given more than 100.
                if (value < minPacketsReceived)
                {
                    throw new ArgumentOutOfRangeException("PacketsReceived", value, String.Format("Must be >={0}.",
                        minPacketsReceived));
                }
                packetsReceived = value;
            }
        }

        [JsonProperty(PropertyName = "packetsSent", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public int PacketsSent
        {
            get { return packetsSent; }
            set
            {
                if (value < minPacketsSent)
                {
                    throw new ArgumentOutOfRangeException("PacketsSent", value, String.Format("Must be >={0}.", minPacketsSent));
                }
                packetsSent = value;
            }
        }

        /// <summary>
        /// A subclass call to base.Equals(other) with a typed argument binds to this overload
        /// rather than Equals(object). That skips the GetType check and compares the base fields
        /// and these six fields directly.
        /// </summary>
        protected bool Equals(PerformanceSample other)
        {
            return base.Equals(other)
                   && latencyMin == other.latencyMin
                   && latencyMax == other.latencyMax
                   && latencyAvg == other.latencyAvg
                   && jitter == other.jitter
                   && packetsReceived == other.packetsReceived
                   && packetsSent == other.packetsSent;
        }

        /// <summary>
        /// Because the runtime types must match, a MOS sample and a precision sample with identical
        /// fields are never equal.
        /// </summary>
        public override bool Equals(Object obj)
        {
            if (obj == null)
            {
                return false;
            }
            if (ReferenceEquals(this, obj))
            {
                return true;
            }
            if (obj.GetType() != this.GetType())
            {
                return false;
            }
            return Equals((PerformanceSample)obj);
        }

        /// <summary>
        /// The hash comes only from the base class, so samples that differ only in these fields
        /// share a hash.
        /// </summary>
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}

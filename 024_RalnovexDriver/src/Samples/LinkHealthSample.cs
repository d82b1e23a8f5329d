/*
 * Models a link health sample that Newtonsoft.Json reads and writes under camel-case property
 * names. Members marked JsonRequired with DefaultValueHandling.Include are written even when 0,
 * and deserialising JSON that lacks them fails. The other members use DefaultValueHandling.Ignore,
 * so a zero value is left out of the output. Equals compares the base sample and every field
 * declared here, while GetHashCode and ToString build on the base class's results.
 */
using Newtonsoft.Json;
using System;
using System.Text;

namespace Ralnovex.Driver.Samples
{
    public class LinkHealthSample : Sample
    {
        /// <summary>
        /// The caller picks the watch type and passes it to Sample, because this class has no
        /// parameterless constructor.
        /// </summary>
        public LinkHealthSample(WatchType watchType) : base(watchType)
        {
        }

        /// <summary>
        /// Ignore means a bandwidth of 0 is not written, so a zero reading and an absent one look
        /// the same in the JSON.
        /// </summary>
        [JsonProperty(PropertyName = "bandwidthDownstream", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public long BandwidthDownstream { get; set; }

        [JsonProperty(PropertyName = "bandwidthUpstream", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public long BandwidthUpstream { get; set; }

        /// <summary>
        /// Include keeps a count of 0 in the output, which matters because JsonRequired demands the
        /// property when the JSON is read back.
        /// </summary>
        [JsonRequired]
        [JsonProperty(PropertyName = "bytesIn", DefaultValueHandling = DefaultValueHandling.Include)]
        public ulong BytesIn { get; set; }

        [JsonRequired]
        [JsonProperty(PropertyName = "bytesOut", DefaultValueHandling = DefaultValueHandling.Include)]
        public ulong BytesOut { get; set; }

        /// <summary>
        /// A CPU figure of exactly 0 is omitted when serialising.
        /// </summary>
        [JsonProperty(PropertyName = "cpuUtilisation", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public float CpuUtilisation { get; set; }

        /// <summary>
        /// The in and out discard and error rates are whole numbers and are omitted when 0, like
        /// the other optional members.
        /// </summary>
        [JsonProperty(PropertyName = "discardsInPpm", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public int DiscardsInPpm { get; set; }

        [JsonProperty(PropertyName = "discardsOutPpm", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public int DiscardsOutPpm { get; set; }

        [JsonProperty(PropertyName = "errorsInPpm", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public int ErrorsInPpm { get; set; }

        [JsonProperty(PropertyName = "errorsOutPpm", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public int ErrorsOutPpm { get; set; }

        /// <summary>
        /// A value of 0 is omitted, so a sample with no recorded config change carries no
        /// lastConfigChange property.
        /// </summary>
        [JsonProperty(PropertyName = "lastConfigChange", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public long LastConfigChange { get; set; }

        [JsonProperty(PropertyName = "queueLength", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public int QueueLength { get; set; }

        /// <summary>
        /// SystemUpTime and the two utilisation values belong to the required group, so they are
        /// always written and must be present when reading.
        /// </summary>
        [JsonRequired]
        [JsonProperty(PropertyName = "systemUpTime", DefaultValueHandling = DefaultValueHandling.Include)]
        public long SystemUpTime { get; set; }

        [JsonRequired]
        [JsonProperty(PropertyName = "utilisationIn", DefaultValueHandling = DefaultValueHandling.Include)]
        public float UtilisationIn { get; set; }

        [JsonRequired]
        [JsonProperty(PropertyName = "utilisationOut", DefaultValueHandling = DefaultValueHandling.Include)]
        public float UtilisationOut { get; set; }

        /// <summary>
        /// The as-cast returns false for null and for unrelated types, but a subclass instance
        /// passes it. The floats are compared within Single.Epsilon, the smallest positive float,
        /// so in practice only identical values (or +0 and -0) match. For example, 0.5 and
        /// 0.50000006 differ, and two NaN readings are never equal.
        /// </summary>
        public override bool Equals(Object obj)
        {
            var that = obj as LinkHealthSample;

            if (that == null)
            {
                return false;
            }

            return (base.Equals(obj)
                && (Math.Abs(CpuUtilisation - that.CpuUtilisation) <= Single.Epsilon)
                && (BytesIn == that.BytesIn)
                && (DiscardsInPpm == that.DiscardsInPpm)
                && (ErrorsInPpm == that.ErrorsInPpm)
                && (Math.Abs(UtilisationIn - that.UtilisationIn) <= Single.Epsilon)
                && (LastConfigChange == that.LastConfigChange)
                && (BytesOut == that.BytesOut)
                && (DiscardsOutPpm == that.DiscardsOutPpm)
                && (ErrorsOutPpm == that.ErrorsOutPpm)
                && (Math.Abs(UtilisationOut - that.UtilisationOut) <= Single.Epsilon)
                && (QueueLength == that.QueueLength)
                && (SystemUpTime == that.SystemUpTime)
                && (BandwidthDownstream == that.BandwidthDownstream)
                && (BandwidthUpstream == that.BandwidthUpstream));
        }

        /// <summary>
        /// The hash comes only from the base class, so samples that differ only in fields declared
        /// here share a hash and fall back on Equals.
        /// </summary>
        public override Int32 GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// The base string is followed by ",CpuUtilisation: x," and then the other fields. The last
        /// entry has no trailing comma, giving "...,BandwidthUpstream: 0". String.Format uses the
        /// current culture, so the floats' decimal separator depends on it. The 200 is only a
        /// starting capacity and the builder grows past it.
        /// </summary>
        public override string ToString()
        {
            var sb = new StringBuilder(200);
            sb.Append(base.ToString());
            sb.Append(String.Format(",{0}: {1},", "CpuUtilisation", CpuUtilisation));
            sb.Append(String.Format("{0}: {1},", "BytesIn", BytesIn));
            sb.Append(String.Format("{0}: {1},", "DiscardsInPpm", DiscardsInPpm));
            sb.Append(String.Format("{0}: {1},", "ErrorsInPpm", ErrorsInPpm));
            sb.Append(String.Format("{0}: {1},", "UtilisationIn", UtilisationIn));
            sb.Append(String.Format("{0}: {1},", "LastConfigChange", LastConfigChange));
            sb.Append(String.Format("{0}: {1},", "BytesOut", BytesOut));
            sb.Append(String.Format("{0}: {1},", "DiscardsOutPpm", DiscardsOutPpm));
            sb.Append(String.Format("{0}: {1},", "ErrorsOutPpm", ErrorsOutPpm));
            sb.Append(String.Format("{0}: {1},", "UtilisationOut", UtilisationOut));
            sb.Append(String.Format("{0}: {1},", "QueueLength", QueueLength));
            sb.Append(String.Format("{0}: {1},", "SystemUpTime", SystemUpTime));
            sb.Append(String.Format("{0}: {1},", "BandwidthDownstream", BandwidthDownstream));
            sb.Append(String.Format("{0}: {1}", "BandwidthUpstream", BandwidthUpstream));
            return sb.ToString();
        }
    }
}

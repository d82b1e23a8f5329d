/*
 * A sample type for switches that adds per-port details, keyed by port number, a port count and a
 * switch id to the base sample. Zero counts and ids and a null dictionary are left out of the
 * JSON.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Newtonsoft.Json;

namespace Ralnovex.Driver.Samples
{
    /// <inheritdoc cref="Sample" />
    /// <summary>
    /// Sample for Switch devices
    /// </summary>
    public sealed class SwitchSample : Sample
    {
        public SwitchSample(WatchType watchType) : base(watchType)
        {
            SwitchPortSampleDetails = new Dictionary<int, SwitchSampleDetail>();
        }

        [JsonProperty(PropertyName = "switchPortSampleDetail", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public Dictionary<int, SwitchSampleDetail> SwitchPortSampleDetails { get; set; }

        [JsonProperty(PropertyName = "portCount", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public int PortCount { get; set; }

        /// <summary>
        /// The device id
        /// </summary>
        [JsonProperty(PropertyName = "switchId", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public int SwitchId { get; set; }

        public override bool Equals(object obj)
        {
            if (!(obj is SwitchSample other))
            {
                return false;
            }

            // Port details are compared with SequenceEquivalent rather than by reference.
            return base.Equals(other) &&
                PortCount == other.PortCount &&
                SwitchId == other.SwitchId &&
                SwitchPortSampleDetails.SequenceEquivalent(other.SwitchPortSampleDetails);
        }

        public override int GetHashCode()
        {
            // Uses only the base hash, which stays consistent with Equals because equal samples
            // must already pass base.Equals.
            return base.GetHashCode();
        }

        public override string ToString()
        {
            // The fields are appended with no separator, giving text such as "PortCount:
            // 24SwitchId: 7".
            var sb = new StringBuilder(200);
            sb.Append($"{nameof(PortCount)}: {PortCount}");
            sb.Append($"{nameof(SwitchId)}: {SwitchId}");
            return sb.ToString();
        }
    }
}

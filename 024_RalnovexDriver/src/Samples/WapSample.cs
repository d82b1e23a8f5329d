/*
 * Holds one access point measurement in the Sample shape, each value bound to the JSON name given.
 * The three band utilisations are nullable: a band that was never set is left out of the JSON,
 * while client count and byte totals are always written, zero included. Two samples are equal only
 * when the base sample and every field here match.
 */
using Newtonsoft.Json;

namespace Ralnovex.Driver.Samples
{
    /// <summary>
    /// A wireless access point's clients, traffic and radio utilisation for one sample date.
    /// </summary>
    public sealed class WapSample : Sample
    {
        /// <summary>
        /// Every instance is typed WirelessAccessPoint, the watch type Poller selects.
        /// </summary>
        public WapSample() : base(WatchType.WirelessAccessPoint)
        {
        }

        [JsonProperty(PropertyName = "clientCount")]
        public int ClientCount { get; set; }

        [JsonProperty(PropertyName = "bytesIn")]
        public ulong BytesIn { get; set; }

        [JsonProperty(PropertyName = "bytesOut")]
        public ulong BytesOut { get; set; }

        /// <summary>
        /// DefaultValueHandling.Ignore drops only null, the default of double?, so a measured 0.0
        /// is still written.
        /// </summary>
        [JsonProperty(PropertyName = "utilization24GHz", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public double? Utilization24GHz { get; set; }

        [JsonProperty(PropertyName = "utilization5GHz", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public double? Utilization5GHz { get; set; }

        [JsonProperty(PropertyName = "utilization6GHz", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public double? Utilization6GHz { get; set; }

        public override bool Equals(object obj) =>
            base.Equals(obj) && obj is WapSample that && ClientCount == that.ClientCount && BytesIn == that.BytesIn && BytesOut == that.BytesOut
            && Utilization24GHz == that.Utilization24GHz && Utilization5GHz == that.Utilization5GHz && Utilization6GHz == that.Utilization6GHz;

        /// <summary>
        /// The hash comes from the base alone, so samples that differ only in their measurements
        /// share a hash yet compare unequal, which Equals and GetHashCode permit.
        /// </summary>
        public override int GetHashCode() => base.GetHashCode();

        public override string ToString() => $"{base.ToString()}, Clients: {ClientCount}, BytesIn: {BytesIn}, BytesOut: {BytesOut}, 2.4GHz: {Utilization24GHz}, 5GHz: {Utilization5GHz}, 6GHz: {Utilization6GHz}";
    }
}

/*
 * Partial binding of a tunnel statistics record: octet counters plus the reporting device's system
 * IP and host name.
 */
using System.Diagnostics.CodeAnalysis;
using Newtonsoft.Json;

namespace Ralnovex.Driver.CiscoCatalyst.Api.Dto
{
    public class TunnelStatistics
    {
        // Only properties of interest are document here
        [JsonProperty("tx_octets")]              public long TxOctets { get; set; }
        /// <summary>
        /// The octet keys use underscores, while the other keys use hyphens.
        /// </summary>
        [JsonProperty("rx_octets")]              public long RxOctets { get; set; }
        [JsonProperty("system-ip")]              public string SystemIp { get; set; }
        [JsonProperty("vdevice-host-name")]      public string VdeviceHostName { get; set; }
    }
}

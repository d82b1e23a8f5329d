/*
 * Maps VPN and uplink health data read from JSON. It covers loss and latency time series per
 * uplink, tunnel status per device with Meraki and third-party peers, per-network tunnel stats,
 * traffic rates in kbps, and usage summaries. Two members use custom converters: PublicIp is read
 * through IPAddressConverter, and device status and VPN mode go through DefaultValueEnumConverter,
 * which falls back to None. TunnelUsageSummary derives byte counts from the kilobyte values.
 */
using System.Collections.Generic;
using System.Net;

namespace Ralnovex.Driver.Meraki.Api.v1.Dto
{
    [System.Diagnostics.DebuggerDisplay("Uplink: {Uplink} Serial: {Serial} IP: {IP} NetworkId: {NetworkId}")]
    public sealed class UplinkLossAndLatencyDto
    {
        [Newtonsoft.Json.JsonProperty("networkId")]
        public string NetworkId { get; set; }

        [Newtonsoft.Json.JsonProperty("serial")]
        public string Serial { get; set; }

        [Newtonsoft.Json.JsonProperty("uplink")]
        public string Uplink { get; set; }

        [Newtonsoft.Json.JsonProperty("ip")]
        public string IP { get; set; }

        [Newtonsoft.Json.JsonProperty("timeSeries")]
        public LossAndLatency[] TimeSeries { get; set; }
    }

    public sealed class ThirdPartyVpnPeersDto
    {
        [Newtonsoft.Json.JsonProperty("name")]
        public string Name { get; set; }

        [Newtonsoft.Json.JsonProperty("publicIp")]
        [Newtonsoft.Json.JsonConverter(typeof(Converters.IPAddressConverter))]
        public IPAddress PublicIp { get; set; }

        [Newtonsoft.Json.JsonProperty("reachability")]
        public TunnelReachability Reachability { get; set; }
    }

    public sealed class TrafficInKbps
    {
        [Newtonsoft.Json.JsonProperty("recv")]
        public float Received { get; set; }

        [Newtonsoft.Json.JsonProperty("sent")]
        public float Sent { get; set; }

        [Newtonsoft.Json.JsonProperty("total")]
        public float Total { get; set; }
    }

    public sealed class TunnelStatsDto
    {
        [Newtonsoft.Json.JsonProperty("networkId")]
        public string NetworkId { get; set; }

        [Newtonsoft.Json.JsonProperty("networkName")]
        public string NetworkName { get; set; }

        [Newtonsoft.Json.JsonProperty("merakiVpnPeers")]
        public List<MerakiTunnelPeerStatsDto> MerakiVpnPeers;
    }

    public sealed class TunnelStatusDto
    {
        [Newtonsoft.Json.JsonProperty("networkId")]
        public string NetworkId { get; set; }

        [Newtonsoft.Json.JsonProperty("networkName")]
        public string NetworkName { get; set; }

        [Newtonsoft.Json.JsonProperty("deviceSerial")]
        public string DeviceSerial { get; set; }

        [Newtonsoft.Json.JsonProperty("merakiVpnPeers")]
        public List<MerakiTunnelPeerDto> MerakiVpnPeers;

        [Newtonsoft.Json.JsonProperty("thirdPartyVpnPeers")]
        public List<ThirdPartyVpnPeersDto> ThirdPartyVpnPeers;

        [Newtonsoft.Json.JsonProperty("deviceStatus")]
        [Newtonsoft.Json.JsonConverter(typeof(Converters.DefaultValueEnumConverter), TunnelDeviceStatus.None)]
        public TunnelDeviceStatus VpnDeviceStatus { get; set; }

        [Newtonsoft.Json.JsonProperty("vpnMode")]
        [Newtonsoft.Json.JsonConverter(typeof(Converters.DefaultValueEnumConverter), TunnelModeStatus.None)]
        public TunnelModeStatus VpnMode { get; set; }
    }

    public sealed class TunnelUsageSummary
    {
        [Newtonsoft.Json.JsonProperty("receivedInKilobytes")]
        public long ReceivedInKilobytes { get; set; }

        [Newtonsoft.Json.JsonProperty("sentInKilobytes")]
        public long SentInKilobytes { get; set; }

        [Newtonsoft.Json.JsonIgnore]
        public long SentInBytes => this.SentInKilobytes * 1000;

        /// <summary>
        /// Computed on each read and ignored by JSON, so only the kilobyte fields round-trip.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public long ReceivedInBytes => this.ReceivedInKilobytes * 1000;
    }
}

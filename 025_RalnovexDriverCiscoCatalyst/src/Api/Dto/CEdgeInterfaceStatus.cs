/*
 * Maps one row of the CEdgeInterface state query onto IInterfaceStatus. JSON names are bound by
 * attribute, and the status enums are parsed by custom converters. IsValidIpAddress and AfType are
 * computed from the raw address strings, and AfType prefers IPv4 over IPv6.
 */
using System.Diagnostics;
using System.Net;
using Newtonsoft.Json;

namespace Ralnovex.Driver.CiscoCatalyst.Api.Dto
{
    [DebuggerDisplay("{" + nameof(VDeviceDataKey) + "} {" + nameof(InterfaceType) + "} {" + nameof(SpeedMbps) + "}")]
    public sealed class CEdgeInterfaceStatus : IInterfaceStatus
    {
        public bool IsValidIpAddress => IpAddress != null && IpAddress.Trim() != "0.0.0.0";

        public AfType AfType
        {
            get
            {
                if (IpAddress != null && IpAddress.Trim() != "0.0.0.0" && IPAddress.TryParse(IpAddress, out _))
                {
                    return AfType.IPv4;
                }

                if (Ipv6Address != null && IPAddress.TryParse(Ipv6Address, out _))
                {
                    return AfType.IPv6;
                }

                return AfType.Unknown;
            }
        }

        /// <summary>
        /// Carries no JsonProperty name, so none of the hyphenated response fields fill it.
        /// </summary>
        public PortType PortType { get; set; }

        [JsonProperty("ifindex")]
        public long IfIndex { get; set; }

        [JsonProperty("ifname")]
        public string IfName { get; set; }

        [JsonProperty("if-oper-status"), JsonConverter(typeof (IfOperStatusConverter))]
        public IfOperStatus IfOperStatus { get; set; }

        [JsonProperty("ip-address")]
        public string IpAddress { get; set; }

        /// <summary>
        /// Held as one string. If the field carries more than a single address, TryParse fails and
        /// AfType falls back to Unknown.
        /// </summary>
        [JsonProperty("ipv6-addrs")]
        public string Ipv6Address { get; set; }

        [JsonProperty("interface-type")]
        public string InterfaceType { get; set; }

        [JsonProperty("vdevice-host-name")]
        public string VDeviceHostName { get; set; }

        /// <summary>
        /// Nullable, so a missing or null speed stays null instead of becoming 0.
        /// </summary>
        [JsonProperty("speed-mbps")]
        public double? SpeedMbps { get; set; }

        [JsonProperty("vdevice-dataKey")]
        public string VDeviceDataKey { get; set; }

        [JsonProperty("vdevice-name")]
        public string VDeviceName { get; set; }

        [JsonProperty("vpn-id")]
        public string VpnId { get; set; }

        [JsonProperty("if-admin-status"), JsonConverter(typeof (IfAdminStatusConverter))]
        public IfAdminStatus IfAdminStatus { get; set; }

        [JsonProperty("lastupdated")]
        public long LastUpdated { get; set; }
    }
}

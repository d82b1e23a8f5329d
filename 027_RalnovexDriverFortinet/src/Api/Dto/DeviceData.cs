/*
 * Describes a managed device as listed by the device database, together with the request and
 * response types that fetch that list for one administrative domain. The raw connection status
 * integer is kept private and exposed as an enum.
 */
using System.Collections.Generic;
using System.Diagnostics;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Ralnovex.Driver.Fortinet.Api.Dto {
    [DebuggerDisplay("Name: {Name} Serial: {Serial}")]
    public sealed class DeviceData {
        /// <summary>
        /// Serialized as the raw integer from "conn_status"; the public enum property is
        /// JsonIgnore'd, so only this field is read from or written to JSON.
        /// </summary>
        [JsonProperty("conn_status")] private int connectionStatus;

        [JsonIgnore]
        public ConnectionStatus ConnectionStatus {
            // A plain cast with no range check, so a code with no matching ConnectionStatus member
            // still comes through as that numeric value.
            get => (ConnectionStatus) connectionStatus;
            set => connectionStatus = (int) value;
        }

        [JsonProperty("desc")]
        public string Description { get; set; }

        [JsonProperty("ha_slave")]
        public List<HighAvailabilitySlave> Slaves { get; set; }

        [JsonProperty("hostname")]
        public string Hostname { get; set; }

        [JsonProperty("ip")]
        public string IP { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("platform_str")]
        public string Platform { get; set; }

        [JsonProperty("sn")]
        public string Serial { get; set; }

        [JsonProperty("version")]
        public int Version { get; set; }

        [JsonProperty("ha_mode")]
        public int HaMode { get; set; }

        [JsonProperty("mgt_vdom")]
        public string MgtVdom { get; set; }
    }

    /// <summary>
    /// https://fndn.fortinet.net/index.php?/topic/100859-get-all-sd-wan-members/
    /// </summary>
    public sealed class DevicesRequest : Request {
        /// <summary>
        /// The URL is "dvmdb/adom/{adom}/device" with no leading slash, and DeviceData is passed as
        /// the result type.
        /// </summary>
        public DevicesRequest(string adom, string session) :
            base(ApiMethod.Get, $"dvmdb/adom/{adom}/device", session, typeof(DeviceData)) {
        }
    }

    /// <summary>
    /// https://fndn.fortinet.net/index.php?/topic/100859-get-all-sd-wan-members/
    /// </summary>
    public sealed class DevicesResponse : Response<DeviceData> {
    }
}

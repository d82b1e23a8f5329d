/*
 * Maps switch and port status data read from JSON. SwitchPortStatusDto holds a port's enabled and
 * uplink flags, its id, speed and status text, and its traffic in kilobytes through UsageInKB.
 * PortsBySwitchDto describes one switch by mac, model, name, network and serial and lists its
 * ports as MerakiSwitchPort entries. SecurePort holds active and enabled flags, an authentication
 * status string and ConfigOverrides.
 */
namespace Ralnovex.Driver.Meraki.Api.v1.Dto
{
    public sealed class SwitchPortStatusDto
    {
        [Newtonsoft.Json.JsonProperty("enabled")]
        public bool Enabled { get; set; }

        [Newtonsoft.Json.JsonProperty("isUplink")]
        public bool IsUplink { get; set; }

        [Newtonsoft.Json.JsonProperty("portId")]
        public string PortId { get; set; }

        /// <summary>
        /// Speed and status are kept as raw strings, so no value list is enforced while reading.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("speed")]
        public string Speed { get; set; }

        [Newtonsoft.Json.JsonProperty("status")]
        public string Status { get; set; }

        [Newtonsoft.Json.JsonProperty("usageInKb")]
        public UsageInKB UsageInKB { get; set; }
    }

    public sealed class UsageInKB
    {
        /// <summary>
        /// The counts are int, so each JSON value must fit in Int32; Newtonsoft rejects larger
        /// numbers while reading.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("recv")]
        public int Received { get; set; }

        [Newtonsoft.Json.JsonProperty("sent")]
        public int Sent { get; set; }

        [Newtonsoft.Json.JsonProperty("total")]
        public int Total { get; set; }
    }

    public sealed class PortsBySwitchDto
    {
        [Newtonsoft.Json.JsonProperty("mac")]
        public string Mac { get; set; }

        [Newtonsoft.Json.JsonProperty("model")]
        public string Model { get; set; }

        [Newtonsoft.Json.JsonProperty("name")]
        public string Name { get; set; }

        [Newtonsoft.Json.JsonProperty("network")]
        public Network Network { get; set; }

        /// <summary>
        /// Stays null when the JSON has no ports array.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("ports")]
        public MerakiSwitchPort[] Ports { get; set; }

        [Newtonsoft.Json.JsonProperty("serial")]
        public string Serial { get; set; }
    }

    public sealed class SecurePort
    {
        [Newtonsoft.Json.JsonProperty("active")]
        public bool Active { get; set; }

        [Newtonsoft.Json.JsonProperty("authenticationStatus")]
        public string AuthenticationStatus { get; set; }

        [Newtonsoft.Json.JsonProperty("configOverrides")]
        public ConfigOverrides ConfigOverrides { get; set; }

        [Newtonsoft.Json.JsonProperty("enabled")]
        public bool Enabled { get; set; }
    }
}

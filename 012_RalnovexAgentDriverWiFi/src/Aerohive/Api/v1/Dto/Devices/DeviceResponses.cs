/*
 * Declares the Json.NET shapes of a device list entry and of one device's details. The list entry
 * reads SimType and MgmtStatus as member names.
 */
using System.Net.NetworkInformation;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Ralnovex.Agent.Driver.WiFi.Aerohive.Api.v1.Dto.Clients;
using Ralnovex.Agent.Driver.WiFi.Converters;

namespace Ralnovex.Agent.Driver.WiFi.Aerohive.Api.v1.Dto.Devices
{
    /// <summary>
    /// A device of the monitor's device list.
    /// </summary>
    public sealed class ListDevicesResponse
    {
        [JsonProperty("deviceId")]
        public long DeviceId { get; set; }

        [JsonProperty("macAddress"), JsonConverter(typeof(PhysicalAddressConverter))]
        public PhysicalAddress MacAddress { get; set; }

        [JsonProperty("model")]
        public string Model { get; set; }

        [JsonProperty("serialId")]
        public string SerialId { get; set; }

        [JsonProperty("connected")]
        public bool Connected { get; set; }

        [JsonProperty("hostName")]
        public string HostName { get; set; }

        /// <summary>
        /// StringEnumConverter matches the JSON text to an enum member's name; text that names no
        /// member makes deserialization throw.
        /// </summary>
        [JsonProperty("simType"), JsonConverter(typeof(StringEnumConverter))]
        public SimType SimType { get; set; }

        [JsonProperty("mgmtStatus"), JsonConverter(typeof(StringEnumConverter))]
        public ManagementStatus MgmtStatus { get; set; }
    }

    /// <summary>
    /// The details of one device.
    /// </summary>
    public sealed class DeviceDetailsResponse
    {
        [JsonProperty("deviceId")]
        public long DeviceId { get; set; }

        /// <summary>
        /// CpuUsage is nullable, so a device that reports no CPU usage is told apart from one
        /// running at 0.
        /// </summary>
        [JsonProperty("cpuUsage")]
        public int? CpuUsage { get; set; }
    }
}

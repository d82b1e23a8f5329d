/*
 * Reports one device's status along with its name, serial, network and the time it last reported.
 */
using System;
using System.Diagnostics;
using Ralnovex.Driver.Meraki.Api.Converters;
using Newtonsoft.Json;

namespace Ralnovex.Driver.Meraki.Api.v1.Dto
{
    [DebuggerDisplay("Name: {Name} Serial: {Serial} Status: {Status} NetworkId: {NetworkId}")]
    public sealed class DeviceStatusDto
    {
        /// <summary>
        /// This is nullable, so a missing or null lastReportedAt stays null instead of becoming
        /// DateTime.MinValue.
        /// </summary>
        [JsonProperty("lastReportedAt")]
        public DateTime? LastReportedAt { get; set; }

        [JsonProperty("networkId")]
        public string NetworkId { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }
        
        [JsonProperty("serial")]
        public string Serial { get; set; }

        /// <summary>
        /// The converter is constructed with DeviceStatus.Unknown, the same argument used in
        /// DeviceAvailabilityDto.
        /// </summary>
        [JsonProperty("status")]
        [JsonConverter(typeof(DefaultValueEnumConverter), DeviceStatus.Unknown)]
        public DeviceStatus Status { get; set; }
    }
}

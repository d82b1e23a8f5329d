/*
 * Defines the JSON shapes of device records: top-level device fields, an array of per-radio
 * statistics, and system statistics. The MAC is parsed by a custom converter. Absent nullable
 * counters stay null, while absent integer fields default to 0.
 */
using System.Net.NetworkInformation;
using Ralnovex.Agent.Driver.WiFi.Converters;
using Newtonsoft.Json;

namespace Ralnovex.Agent.Driver.WiFi.Ubiquiti.Api.v0.Dto
{
    public sealed class DeviceDto
    {
        [JsonProperty("disabled")]
        public bool Disabled { get; set; }

        /// <summary>
        /// PhysicalAddressConverter turns the JSON MAC value into a PhysicalAddress.
        /// </summary>
        [JsonConverter(typeof(PhysicalAddressConverter))]
        [JsonProperty("mac")]
        public PhysicalAddress Mac { get; set; }

        [JsonProperty("model")]
        public string Model { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("radio_table_stats")]
        public DeviceRadioTableStatsDto[] RadioTableStats { get; set; }

        /// <summary>
        /// Rx, Tx and uptime are nullable, so a missing field stays distinct from 0.
        /// </summary>
        [JsonProperty("rx_bytes")]
        public long? RxBytes { get; set; }

        [JsonProperty("serial")]
        public string Serial { get; set; }

        [JsonProperty("state")]
        public DeviceState State { get; set; }

        [JsonProperty("system-stats")]
        public DeviceSystemStatsDto SystemStats { get; set; }

        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonProperty("tx_bytes")]
        public long? TxBytes { get; set; }

        [JsonProperty("uptime")]
        public long? Uptime { get; set; }
    }

    /// <summary>
    /// One entry per radio: its channel, station count, name and total channel utilization.
    /// </summary>
    public sealed class DeviceRadioTableStatsDto
    {
        [JsonProperty("channel")]
        public int Channel { get; set; }

        [JsonProperty("num_sta")]
        public int ClientCount { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("cu_total")]
        public int UtilizationTotal { get; set; }
    }

    public sealed class DeviceSystemStatsDto
    {
        /// <summary>
        /// Newtonsoft falls back to case-insensitive matching, so "cpu" also binds here. CPU and
        /// memory arrive as strings.
        /// </summary>
        [JsonProperty("Cpu")]
        public string Cpu { get; set; }

        [JsonProperty("mem")]
        public string Memory { get; set; }
    }
}

/*
 * Maps per-port usage history read from JSON as a nested tree.
 * SwitchPortUsageByDeviceByIntervalDto describes one switch by name, serial, mac, network and
 * model, and holds a Ports array. Each port holds its id and an Intervals array. Each interval has
 * start and end timestamps and three wrappers under the JSON keys data, bandwidth and energy, each
 * nesting its numbers inside a usage object. Traffic counts are long integers, bandwidth values
 * are floats, and energy carries only a total.
 */
using System;

namespace Ralnovex.Driver.Meraki.Api.v1.Dto
{
    /// <summary>
    /// Holds whole-number traffic amounts, so fractional JSON values do not fit here; upstream and
    /// downstream are kept separately next to the total.
    /// </summary>
    public sealed class SwitchPortTrafficUsage
    {
        [Newtonsoft.Json.JsonProperty("total")]
        public long Total { get; set; }

        [Newtonsoft.Json.JsonProperty("upstream")]
        public long Upstream { get; set; }

        [Newtonsoft.Json.JsonProperty("downstream")]
        public long Downstream { get; set; }
    }

    /// <summary>
    /// Uses floats, unlike the traffic counts, because bandwidth figures may be fractional.
    /// </summary>
    public sealed class SwitchPortBandwidthUsage
    {
        [Newtonsoft.Json.JsonProperty("total")]
        public float Total { get; set; }

        [Newtonsoft.Json.JsonProperty("upstream")]
        public float Upstream { get; set; }

        [Newtonsoft.Json.JsonProperty("downstream")]
        public float Downstream { get; set; }
    }

    /// <summary>
    /// Has no upstream or downstream split; only the total is read.
    /// </summary>
    public sealed class SwitchPortEnergyUsage
    {
        [Newtonsoft.Json.JsonProperty("total")]
        public float Total { get; set; }
    }

    public sealed class SwitchPortTrafficData
    {
        [Newtonsoft.Json.JsonProperty("usage")]
        public SwitchPortTrafficUsage Usage { get; set; }
    }

    public sealed class SwitchPortBandwidth
    {
        [Newtonsoft.Json.JsonProperty("usage")]
        public SwitchPortBandwidthUsage Usage { get; set; }
    }

    public sealed class SwitchPortEnergy
    {
        [Newtonsoft.Json.JsonProperty("usage")]
        public SwitchPortEnergyUsage Usage { get; set; }
    }

    public sealed class SwitchPortUsageInterval
    {
        /// <summary>
        /// Newtonsoft parses the startTs and endTs strings into DateTime values; a missing key
        /// leaves DateTime.MinValue.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("startTs")]
        public DateTime StartTs { get; set; }

        [Newtonsoft.Json.JsonProperty("endTs")]
        public DateTime EndTs { get; set; }

        /// <summary>
        /// Any of the three wrappers stays null when its key is absent from the interval object.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("data")]
        public SwitchPortTrafficData Data { get; set; }

        [Newtonsoft.Json.JsonProperty("bandwidth")]
        public SwitchPortBandwidth Bandwidth { get; set; }

        [Newtonsoft.Json.JsonProperty("energy")]
        public SwitchPortEnergy Energy { get; set; }
    }

    public sealed class SwitchPortUsageIntervals
    {
        [Newtonsoft.Json.JsonProperty("portId")]
        public string PortId { get; set; }

        [Newtonsoft.Json.JsonProperty("intervals")]
        public SwitchPortUsageInterval[] Intervals { get; set; }
    }

    public sealed class SwitchPortUsageByDeviceByIntervalDto
    {
        [Newtonsoft.Json.JsonProperty("name")]
        public string Name { get; set; }

        [Newtonsoft.Json.JsonProperty("serial")]
        public string Serial { get; set; }

        [Newtonsoft.Json.JsonProperty("mac")]
        public string Mac { get; set; }

        [Newtonsoft.Json.JsonProperty("network")]
        public Network Network { get; set; }

        [Newtonsoft.Json.JsonProperty("model")]
        public string Model { get; set; }

        [Newtonsoft.Json.JsonProperty("ports")]
        public SwitchPortUsageIntervals[] Ports { get; set; }
    }
}

/*
 * Models one entry of a device's change history: when it happened, its category, the affected
 * device and network, and the settings that changed. Details pairs an old list and a new list of
 * name/value entries, so a change reads as the old values set beside the new ones.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Newtonsoft.Json;

namespace Ralnovex.Driver.Meraki.Api.v1.Dto
{
    [DebuggerDisplay("Device: {Device.Name} ({Device.Serial})")]
    public sealed class DeviceChangeHistoryDto
    {
        /// <summary>
        /// The ts key is parsed into a non-nullable DateTime, so a missing key leaves
        /// DateTime.MinValue.
        /// </summary>
        [JsonProperty("ts")]
        public DateTime Timestamp { get; set; }

        [JsonProperty("category")]
        public string Category { get; set; }

        [JsonProperty("device")]
        public DeviceChangeDevice Device { get; set; }

        [JsonProperty("details")]
        public DeviceChangeDetails Details { get; set; }
        
        [JsonProperty("network")]
        public DeviceChangeNetwork Network { get; set; }
    }

    /// <summary>
    /// The debugger display reads Old.Count, so it can only show a count when Old is non-null.
    /// </summary>
    [DebuggerDisplay("Count={Old.Count}")]
    public sealed class DeviceChangeDetails
    {
        [JsonProperty("old")]
        public List<KeyValuePair> Old { get; set; }

        [JsonProperty("new")]
        public List<KeyValuePair> New { get; set; }
    }

    [DebuggerDisplay("Name: {Name}, Serial: {Serial}")]
    public sealed class DeviceChangeDevice
    {
        [JsonProperty("serial")]
        public string Serial { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("productType")]
        public string ProductType { get; set; }

        [JsonProperty("model")]
        public string Model { get; set; }

        [JsonProperty("tags")]
        public List<string> Tags { get; set; }
    }

    /// <summary>
    /// Inherits Id from IdentifiableObject and adds name, url and tags, so the network of the
    /// change is read in full.
    /// </summary>
    [DebuggerDisplay("Name: {Name}, ID: {Id}")]
    public sealed class DeviceChangeNetwork : IdentifiableObject
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("url")]
        public string Url { get; set; }
        
        [JsonProperty("tags")]
        public List<string> Tags { get; set; }
    }

    /// <summary>
    /// This type is non-generic, so it does not clash with the generic
    /// System.Collections.Generic.KeyValuePair&lt;TKey,TValue&gt;. Both its values are strings.
    /// </summary>
    [DebuggerDisplay("Name: {Name}, Value: {Value}")]
    public sealed class KeyValuePair
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("value")]
        public string Value { get; set; }
    }
}

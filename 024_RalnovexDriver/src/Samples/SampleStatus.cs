/*
 * Carries the status flags of one sample and sets how they travel as JSON and how they compare by
 * value. The three enum properties are written as names, always included and required on read, so
 * a payload missing any of them fails to deserialize. The boolean flags are left out while false
 * and read as false when absent. Equals, GetHashCode and ToString cover the same six properties.
 */
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Ralnovex.Driver.Samples
{
    public sealed class SampleStatus
    {
        [JsonProperty(PropertyName = "configChange", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public bool ConfigChange { get; set; }

        /// <summary>
        /// Current link state.
        /// </summary>
        [JsonProperty(PropertyName = "interfaceState", DefaultValueHandling = DefaultValueHandling.Include)]
        [JsonConverter(typeof(StringEnumConverter))]
        [JsonRequired]
        public InterfaceState InterfaceState { get; set; }

        [JsonProperty(PropertyName = "linkReset", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public bool LinkReset { get; set; }

        /// <summary>
        /// Normally, sample priority is primary unless it's an optional sample, for example an alarm sample.
        /// </summary>
        [JsonProperty(PropertyName = "priority", DefaultValueHandling = DefaultValueHandling.Include)]
        [JsonConverter(typeof(StringEnumConverter))]
        [JsonRequired]
        public SamplePriority Priority { get; set; }

        [JsonProperty(PropertyName = "quality", DefaultValueHandling = DefaultValueHandling.Include)]
        [JsonConverter(typeof(StringEnumConverter))]
        [JsonRequired]
        public SampleQuality Quality { get; set; }

        [JsonProperty(PropertyName = "systemReset", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public bool SystemReset { get; set; }

        public override bool Equals(object obj)
        {
            if (!(obj is SampleStatus sampleStatus))
            {
                return false;
            }

            // Two statuses built separately are equal when all six properties match.
            return Priority == sampleStatus.Priority &&
                   ConfigChange == sampleStatus.ConfigChange &&
                   InterfaceState == sampleStatus.InterfaceState &&
                   LinkReset == sampleStatus.LinkReset &&
                   Quality == sampleStatus.Quality &&
                   SystemReset == sampleStatus.SystemReset;
        }

        public override int GetHashCode()
        {
            // Combines the same six properties with the 397 multiplier, so equal statuses hash
            // alike. Every property is settable, so the hash changes whenever a property does.
            return (((((((Priority.GetHashCode() * 397) ^ ConfigChange.GetHashCode()) * 397) ^ InterfaceState.GetHashCode()) * 397) ^ LinkReset.GetHashCode()) * 397 ^ Quality.GetHashCode()) * 397 ^ SystemReset.GetHashCode();
        }
        public override string ToString()
        {
            // Seven is only the starting capacity, and the builder grows as text is appended. The
            // output reads like "Priority: Primary,ConfigChange: False,…" with no space after each
            // comma.
            var sb = new StringBuilder(7);
            sb.Append($"{nameof(Priority)}: {Priority},");
            sb.Append($"{nameof(ConfigChange)}: {ConfigChange},");
            sb.Append($"{nameof(InterfaceState)}: {InterfaceState},");
            sb.Append($"{nameof(LinkReset)}: {LinkReset},");
            sb.Append($"{nameof(Quality)}: {Quality},");
            sb.Append($"{nameof(SystemReset)}: {SystemReset}");
            return sb.ToString();
        }

    }
}

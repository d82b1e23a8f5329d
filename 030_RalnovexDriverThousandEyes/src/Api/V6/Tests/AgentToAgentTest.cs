/*
 * Agent-to-agent test settings, the subtype that Test's JsonSubtypes mapping selects for
 * TestType.AgentToAgent.
 */
using Ralnovex.Driver.ThousandEyes.Api.V6.Bgp;
using Ralnovex.Driver.ThousandEyes.Api.V6.Serialization.Converters;
using Newtonsoft.Json;

namespace Ralnovex.Driver.ThousandEyes.Api.V6.Tests
{
    public sealed class AgentToAgentTest : Test
    {
        /// <summary>
        /// The API sends this flag as 1 or 0.
        /// </summary>
        [JsonConverter(typeof(BoolConverter))]
        public bool BgpMeasurements { get; set; }

        public BgpMonitor[] BgpMonitors { get; set; }

        /// <summary>
        /// Unrecognized direction strings become Direction.Unknown rather than failing the whole
        /// test list.
        /// </summary>
        [JsonConverter(typeof(TolerantEnumConverter), Direction.Unknown)]
        public Direction Direction { get; set; }

        public string Dscp { get; set; }

        public int DscpId { get; set; }

        public int Interval { get; set; }

        public int Mss { get; set; }

        public int NumPathTraces { get; set; }

        /// <summary>
        /// Unrecognized path trace modes fall back to Unknown in the same way.
        /// </summary>
        [JsonConverter(typeof(TolerantEnumConverter), PathTraceMode.Unknown)]
        public PathTraceMode PathTraceMode { get; set; }

        public int Port { get; set; }

        [JsonConverter(typeof(TolerantEnumConverter), AgentToAgentProtocol.Unknown)]
        public AgentToAgentProtocol Protocol { get; set; }

        public int TargetAgentId { get; set; }

        /// <summary>
        /// Unlike BgpMeasurements, this flag has no BoolConverter and uses Json.NET's default bool
        /// parsing.
        /// </summary>
        public bool ThroughputMeasurements { get; set; }

        public int ThroughputDuration { get; set; }

        public int ThroughputRate { get; set; }
    }
}

/*
 * Agent-to-server test settings, selected for TestType.AgentToServer. Four flags go through
 * BoolConverter, and three enums fall back to their Unknown member.
 */
using Ralnovex.Driver.ThousandEyes.Api.V6.Bgp;
using Ralnovex.Driver.ThousandEyes.Api.V6.Serialization.Converters;
using Newtonsoft.Json;

namespace Ralnovex.Driver.ThousandEyes.Api.V6.Tests
{
    public sealed class AgentToServerTest : Test
    {
        [JsonConverter(typeof(BoolConverter))]
        public bool BandwidthMeasurements { get; set; }

        [JsonConverter(typeof(BoolConverter))]
        public bool BgpMeasurements { get; set; }

        public BgpMonitor[] BgpMonitors { get; set; }

        [JsonConverter(typeof(BoolConverter))]
        public bool ContinuousMode { get; set; }

        public int FixedPacketRate { get; set; }

        public int Interval { get; set; }

        [JsonConverter(typeof(BoolConverter))]
        public bool MtuMeasurements { get; set; }

        public int NumPathTraces { get; set; }

        [JsonConverter(typeof(TolerantEnumConverter), PathTraceMode.Unknown)]
        public PathTraceMode PathTraceMode { get; set; }

        public int Port { get; set; }

        /// <summary>
        /// An unrecognized probe mode string yields ProbeMode.Unknown instead of a JsonException.
        /// </summary>
        [JsonConverter(typeof(TolerantEnumConverter), ProbeMode.Unknown)]
        public ProbeMode ProbeMode { get; set; }

        [JsonConverter(typeof(TolerantEnumConverter), AgentToServerProtocol.Unknown)]
        public AgentToServerProtocol Protocol { get; set; }

        /// <summary>
        /// The target server as the API gives it, kept as a plain string.
        /// </summary>
        public string Server { get; set; }
    }
}

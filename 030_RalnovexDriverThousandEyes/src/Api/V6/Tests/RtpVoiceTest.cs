/*
 * Voice test settings, selected for TestType.Voice. DscpId is a string here, while
 * AgentToAgentTest types it as int. Only BgpMeasurements goes through BoolConverter.
 */
using Ralnovex.Driver.ThousandEyes.Api.V6.Serialization.Converters;
using Newtonsoft.Json;

namespace Ralnovex.Driver.ThousandEyes.Api.V6.Tests
{
    public sealed class RtpVoiceTest : Test
    {
        /// <summary>
        /// Read from the API's 1 or 0.
        /// </summary>
        [JsonConverter(typeof(BoolConverter))]
        public bool BgpMeasurements { get; set; }

        public string Codec { get; set; }

        public int CodecId { get; set; }

        public string Dscp { get; set; }

        public string DscpId { get; set; }

        public int Duration { get; set; }

        public int Interval { get; set; }

        public int JitterBuffer { get; set; }

        public int NumPathTraces { get; set; }

        public int Port { get; set; }

        public int TargetAgentId { get; set; }
    }
}

/*
 * Holds a client's traffic usage. The JSON key recv maps to Received and sent maps to Sent, both
 * as doubles.
 */
using System.Diagnostics;
using Newtonsoft.Json;

namespace Ralnovex.Driver.Meraki.Api.v1.Dto
{
    [DebuggerDisplay("Received: {Received} Sent: {Sent}")]
    public sealed class ClientUsageDto
    {
        [JsonProperty("recv")]
        public double Received { get; set; }

        [JsonProperty("sent")]
        public double Sent { get; set; }
    }
}

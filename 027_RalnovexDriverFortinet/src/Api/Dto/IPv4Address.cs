/*
 * Wraps one "ip" string, which in the sample responses carries address and mask separated by a
 * slash.
 */
using System.Diagnostics;
using Newtonsoft.Json;

namespace Ralnovex.Driver.Fortinet.Api.Dto
{
    [DebuggerDisplay("IP: {" + nameof(IP) + "}")]
    public class IPv4Address
    {
        [JsonProperty("ip")]
        public string IP { get; set; }
    }
}

/*
 * Serializable WLAN record pairing an index with raw SSID bytes; ToString renders the SSID as
 * ASCII text.
 */
using System.Runtime.Serialization;
using System.Text;

namespace Ralnovex.Agent.Modules.TechTest.Queries.Cisco
{
    [DataContract]
    internal sealed class Wlan
    {
        [DataMember]
        public int Index { get; set; }

        [DataMember]
        public byte[] Ssid { get; set; }

        public override string ToString()
        {
            if (this.Ssid == null || this.Ssid.Length == 0)
            {
                return string.Empty;
            }

            // Encoding.ASCII turns each byte above 0x7F into '?'.
            return Encoding.ASCII.GetString(this.Ssid);
        }
    }
}

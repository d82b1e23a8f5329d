using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Ralnovex.Agent.Modules.WiFi.Contracts.RealTimeVisibility
{
    /// <summary>
    /// An access point as a real-time view shows it, with the clients connected to it.
    /// </summary>
    [DataContract]
    public sealed class RtvWirelessAccessPoint
    {
        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string Location { get; set; }

        [DataMember]
        public string MacAddress { get; set; }

        [DataMember]
        public string Model { get; set; }

        [DataMember]
        public string Serial { get; set; }

        [DataMember]
        public int MaxUtilization2400MHz { get; set; }

        [DataMember]
        public int MaxUtilization5000MHz { get; set; }

        [DataMember]
        public List<RtvWirelessAccessPointClient> Clients { get; set; }
    }
}

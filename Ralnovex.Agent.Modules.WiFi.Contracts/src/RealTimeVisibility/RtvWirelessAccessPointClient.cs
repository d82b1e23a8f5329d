using System;
using System.Runtime.Serialization;

namespace Ralnovex.Agent.Modules.WiFi.Contracts.RealTimeVisibility
{
    /// <summary>
    /// A client of an access point, with the bytes counted from the access point's side.
    /// </summary>
    [DataContract]
    public sealed class RtvWirelessAccessPointClient
    {
        [DataMember]
        public long BytesReceived { get; set; }

        [DataMember]
        public long BytesSent { get; set; }

        [DataMember]
        public string IP { get; set; }

        [DataMember]
        public string MacAddress { get; set; }

        [DataMember]
        public int Channel { get; set; }

        [DataMember]
        public int SignalNoiseRatio { get; set; }

        [DataMember]
        public string Ssid { get; set; }

        [DataMember]
        public string Username { get; set; }

        [DataMember]
        public TimeSpan ConnectionTime { get; set; }
    }
}

using System;
using System.Runtime.Serialization;

namespace Ralnovex.Agent.Modules.Diagnostics.Messages
{
    /// <summary>
    /// A clock probe; the agent stamps the two times when it receives it and sends it back.
    /// </summary>
    [Serializable]
    [DataContract]
    public sealed class ClockDriftMessage
    {
        [DataMember]
        public DateTime RequestPacketReceiveTime { get; set; }

        [DataMember]
        public DateTime ResponsePacketTransmissionTime { get; set; }
    }
}

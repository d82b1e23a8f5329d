using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Ralnovex.Agent.Driver.WiFi.Contracts;

namespace Ralnovex.Agent.Modules.WiFi.Contracts.RealTimeVisibility
{
    /// <summary>
    /// A one-off read of a controller (the first of the connection details) for a real-time view,
    /// within the timeout.
    /// </summary>
    [DataContract]
    [KnownType(typeof(AerohiveConnectionDetails))]
    [KnownType(typeof(MerakiConnectionDetails))]
    [KnownType(typeof(RuckusConnectionDetails))]
    [KnownType(typeof(UbiquitiConnectionDetails))]
    [KnownType(typeof(ArubaAirwaveConnectionDetails))]
    public sealed class RtvWiFiControllerRequest
    {
        [DataMember]
        public ControllerType ControllerType { get; set; }

        [DataMember]
        public IList<object> ConnectionDetails { get; set; }

        [DataMember]
        public TimeSpan Timeout { get; set; }
    }

    /// <summary>
    /// The controller's access points, or the error that kept them.
    /// </summary>
    [DataContract]
    public sealed class RtvWiFiControllerResponse
    {
        [DataMember]
        public List<RtvWirelessAccessPoint> AccessPoints { get; set; }

        [DataMember]
        public string Error { get; set; }
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Ralnovex.Agent.Driver.WiFi.Contracts;

namespace Ralnovex.Agent.Modules.WiFi.Contracts
{
    /// <summary>
    /// The module asks the server for the configuration of its controllers, naming the access
    /// points (watch ids) it knows.
    /// </summary>
    [DataContract]
    public sealed class WiFiConfigurationRequest
    {
        [DataMember]
        public IList<int> WapIds { get; set; }
    }

    /// <summary>
    /// The controllers to read.
    /// </summary>
    [DataContract]
    [KnownType(typeof(AerohiveConnectionDetails))]
    [KnownType(typeof(MerakiConnectionDetails))]
    [KnownType(typeof(RuckusConnectionDetails))]
    [KnownType(typeof(UbiquitiConnectionDetails))]
    [KnownType(typeof(ArubaAirwaveConnectionDetails))]
    public sealed class WiFiConfiguration
    {
        [DataMember]
        public IList<WiFiController> WiFiControllers { get; set; }
    }

    /// <summary>
    /// A controller, how to reach it and the access points it has that the server watches. Equal
    /// by value, so that a configuration sent again changes nothing.
    /// </summary>
    [DataContract]
    public sealed class WiFiController : IEquatable<WiFiController>
    {
        [DataMember]
        public int ControllerId { get; set; }

        [DataMember]
        public string ControllerName { get; set; }

        [DataMember]
        public ControllerType ControllerType { get; set; }

        [DataMember]
        public object ConnectionDetails { get; set; }

        [DataMember]
        public TimeSpan PollInterval { get; set; }

        [DataMember]
        public IList<WirelessAccessPoint> AccessPoints { get; set; }

        public bool Equals(WiFiController other) =>
            other != null && ControllerId == other.ControllerId && ControllerName == other.ControllerName && ControllerType == other.ControllerType &&
            Equals(ConnectionDetails, other.ConnectionDetails) && PollInterval == other.PollInterval &&
            (AccessPoints ?? new List<WirelessAccessPoint>()).SequenceEqual(other.AccessPoints ?? new List<WirelessAccessPoint>());

        public override bool Equals(object obj) => Equals(obj as WiFiController);

        public override int GetHashCode() => ControllerId;
    }

    /// <summary>
    /// An access point the server knows (with its watch id) or the module found.
    /// </summary>
    [DataContract]
    public sealed class WirelessAccessPoint : IEquatable<WirelessAccessPoint>
    {
        [DataMember]
        public int? Id { get; set; }

        [DataMember]
        public int ControllerId { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string MacAddress { get; set; }

        [DataMember]
        public string Serial { get; set; }

        [DataMember]
        public string Model { get; set; }

        [DataMember]
        public List<string> Ssids { get; set; }

        [DataMember]
        public TimeSpan PollInterval { get; set; }

        public bool Equals(WirelessAccessPoint other) =>
            other != null && Id == other.Id && ControllerId == other.ControllerId && Name == other.Name && MacAddress == other.MacAddress &&
            Serial == other.Serial && Model == other.Model && PollInterval == other.PollInterval &&
            (Ssids ?? new List<string>()).SequenceEqual(other.Ssids ?? new List<string>());

        public override bool Equals(object obj) => Equals(obj as WirelessAccessPoint);

        public override int GetHashCode() => (Id ?? 0) ^ (MacAddress?.GetHashCode() ?? 0);
    }
}

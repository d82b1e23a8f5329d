/*
 * Data contracts for device discovery, updates, additions, deletions and collected samples, plus
 * the IDeviceModule service contract whose two operations take agent and id strings.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.ServiceModel;

namespace Ralnovex.Agent.Modules.Device.Contracts
{
    [DataContract]
    public class DeviceDiscovery
    {
        [DataMember]
        public string DeviceId { get; set; }
    }

    [DataContract]
    public class DevicesUpdated
    {
        [DataMember]
        public List<string> Devices { get; set; }
    }

    [DataContract]
    public class GetDevices
    {
        [DataMember]
        public string DeviceId { get; set; }
    }

    /// <summary>
    /// Data member names default to property names, so DeviceIds here and Devices in the added and
    /// updated messages differ on the wire.
    /// </summary>
    [DataContract]
    public sealed class DevicesDeleted
    {
        [DataMember]
        public List<string> DeviceIds { get; set; }
    }

    [DataContract]
    public sealed class DevicesAdded
    {
        [DataMember]
        public List<string> Devices { get; set; }

        [DataMember]
        public string ParentId { get; set; }
    }

    [DataContract]
    public class SamplesCollected
    {
        [DataMember]
        public string Samples { get; set; }

        [DataMember]
        public string Type { get; set; }
    }

    /// <summary>
    /// Neither operation sets IsOneWay, so callers wait for each reply even though nothing is
    /// returned.
    /// </summary>
    [ServiceContract]
    public interface IDeviceModule
    {
        [OperationContract]
        void Update( string agent, string id );

        [OperationContract]
        void Discover( string agent, string id );
    }
}

using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Ralnovex.Agent.Modules.WiFi.Contracts
{
    /// <summary>
    /// One poll of an access point that the server watches: clients, utilization (in tenths of a
    /// percent), volumes since the last sample, and whether it could be read.
    /// </summary>
    [DataContract]
    public sealed class WapSample
    {
        [DataMember]
        public int WatchId { get; set; }

        [DataMember]
        public DateTimeOffset Timestamp { get; set; }

        [DataMember]
        public int ConnectedClientsCount { get; set; }

        [DataMember]
        public int ActiveClientsCount { get; set; }

        [DataMember]
        public int SignalPoorClientsCount { get; set; }

        [DataMember]
        public short CpuUtilizationMc { get; set; }

        [DataMember]
        public short InUtilizationMc { get; set; }

        [DataMember]
        public short OutUtilizationMc { get; set; }

        [DataMember]
        public long VolumeAb { get; set; }

        [DataMember]
        public long VolumeBa { get; set; }

        [DataMember]
        public uint AccessPointUpTime { get; set; }

        [DataMember]
        public int CongestionPpm { get; set; }

        [DataMember]
        public bool ChannelChanged { get; set; }

        [DataMember]
        public int LastChange { get; set; }

        [DataMember]
        public bool SampleFullQuality { get; set; }

        [DataMember]
        public bool AccessPointUncontactable { get; set; }

        [DataMember]
        public bool AccessPointOutOfService { get; set; }

        [DataMember]
        public bool Exists { get; set; }
    }

    /// <summary>
    /// The band a utilization is of.
    /// </summary>
    public enum UtilizationType
    {
        Channel24GHz,
        Channel5GHz
    }

    [DataContract]
    public sealed class WapSamplesMessage
    {
        [DataMember]
        public IList<WapSample> Samples { get; set; }
    }

    /// <summary>
    /// Access points a controller has that the configuration does not name.
    /// </summary>
    [DataContract]
    public sealed class DiscoveredWapsMessage
    {
        [DataMember]
        public IList<WirelessAccessPoint> WirelessAccessPoints { get; set; }
    }

    /// <summary>
    /// Configured access points whose name changed.
    /// </summary>
    [DataContract]
    public sealed class UpdateWapsMessage
    {
        [DataMember]
        public IList<WirelessAccessPoint> WirelessAccessPoints { get; set; }
    }

    /// <summary>
    /// The configured access points as the controller describes them now.
    /// </summary>
    [DataContract]
    public sealed class InformationUpdateWapsMessage
    {
        [DataMember]
        public IList<WirelessAccessPoint> WirelessAccessPoints { get; set; }
    }
}

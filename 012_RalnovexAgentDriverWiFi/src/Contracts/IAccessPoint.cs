using System;
using System.Collections.Generic;

namespace Ralnovex.Agent.Driver.WiFi.Contracts
{
    /// <summary>
    /// Represents an access point: a vendor-neutral view; Uptime is null where the vendor gives none.
    /// </summary>
    public interface IAccessPoint
    {
        /// <summary>
        /// Gets the enumeration of channels managed by the access point.
        /// </summary>
        IEnumerable<IChannel> Channels { get; }

        /// <summary>
        /// Gets the current congestion of the access point.
        /// </summary>
        int Congestion { get; }

        /// <summary>
        /// Gets the current CPU utilization of the access point.
        /// </summary>
        int Cpu { get; }

        /// <summary>
        /// Gets the unique identifier of the access point.
        /// </summary>
        string Identifier { get; }

        /// <summary>
        /// Gets the location of the access point.
        /// </summary>
        string Location { get; }

        /// <summary>
        /// Gets the model of the access point.
        /// </summary>
        string Model { get; }

        /// <summary>
        /// Gets the name of the access point.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Gets the serial number of the access point.
        /// </summary>
        string Serial { get; }

        /// <summary>
        /// Gets the current state of the access point.
        /// </summary>
        AccessPointState State { get; }

        /// <summary>
        /// Gets the amount of traffic received and sent by the access point.
        /// </summary>
        Traffic Traffic { get; }

        /// <summary>
        /// Gets the amount of time the access point has been running.
        /// </summary>
        TimeSpan? Uptime { get; }
    }
}

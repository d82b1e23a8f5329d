using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace Ralnovex.Agent.Driver.WiFi.Contracts
{
    /// <summary>
    /// Represents an access point.
    /// </summary>
    [DebuggerDisplay("Name: {Name,nq} Identifier: {Identifier,nq} State: {State}")]
    public class AccessPoint : IAccessPoint
    {
        #region Properties

        /// <summary>
        /// Gets or sets the enumeration of channels managed by the access point.
        /// </summary>
        public IEnumerable<IChannel> Channels { get; set; }
        /// <summary>
        /// Gets or sets the current congestion of the access point.
        /// </summary>
        public int Congestion { get; set; }
        /// <summary>
        /// Gets or sets the current CPU utilization of the access point.
        /// </summary>
        public int Cpu { get; set; }
        /// <summary>
        /// Gets or sets the unique identifier of the access point.
        /// </summary>
        public string Identifier { get; set; }
        /// <summary>
        /// Gets or sets the location of the access point.
        /// </summary>
        public string Location { get; set; }
        /// <summary>
        /// Gets or sets the model of the access point.
        /// </summary>
        public string Model { get; set; }
        /// <summary>
        /// Gets or sets the name of the access point.
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// Gets or sets the serial number of the access point.
        /// </summary>
        public string Serial { get; set; }
        /// <summary>
        /// Gets or sets the current state of the access point.
        /// </summary>
        public AccessPointState State { get; set; }
        /// <summary>
        /// Gets or sets the amount of traffic received and sent by the access point.
        /// </summary>
        public Traffic Traffic { get; set; }
        /// <summary>
        /// Gets or sets the amount of time the access point has been running.
        /// </summary>
        public TimeSpan? Uptime { get; set; }

        #endregion
    }
}

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.Serialization;

namespace Ralnovex.Agent.Modules.TechTest.Contracts
{
    /// <summary>
    /// Provides information about a network adapter.
    /// </summary>
    [Serializable]
    [DataContract]
    public sealed class NetworkInterface
    {
        /// <summary>
        /// Gets or sets a value that uniquely identifies this interface.
        /// </summary>
        [DataMember]
        public int Index { get; set; }

        /// <summary>
        /// Gets or sets the name of the organization or company, year of manufacture, part of the device.
        /// </summary>
        [DataMember]
        public string Description { get; set; }

        /// <summary>
        /// Gets or sets the name of the device.
        /// </summary>
        [DataMember]
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets a unique, assigned by a network manager, name for this interface.
        /// </summary>
        [DataMember]
        public string Alias { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the interface supports NBar (Network Based Application Recognition).
        /// </summary>
        [DataMember]
        public bool SupportNbar { get; set; }

        /// <summary>
        /// Gets or sets the interface type.
        /// 
        /// <seealso cref="InterfaceType"/>
        /// </summary>
        [DataMember]
        public InterfaceType Type { get; set; }

        /// <summary>
        /// Gets or sets the interface speed.
        /// </summary>
        [DataMember]
        public uint Speed { get; set; }

        /// <summary>
        /// Gets or sets the administration status. In version 1 this is a read-write state enumeration (ignores testing state).
        /// In versions 2 and 3 this is a read-write metric and allows for a testing mode under a diagnostic to process.
        /// </summary>
        [DataMember]
        public InterfaceAdminStatus AdminStatus { get; set; }

        /// <summary>
        /// Gets or sets the operational status. The operational status does not change when the admin status
        /// changes.
        /// </summary>
        [DataMember]
        public InterfaceOperationalStatus OperationalStatus { get; set; }

        /// <summary>
        /// Gets or sets a list of addresses assigned to this interface.
        /// </summary>
        [DataMember]
        public IList<IPAddressEntry> IPAddresses { get; set; }

        /// <summary>
        /// Gets a description of the network interface.
        /// </summary>
        /// <returns>
        /// A <see cref="T:System.String"/> that represents the current <see cref="T:System.Object"/>.
        /// </returns>
        public override string ToString()
        {
            // Invariant culture keeps the text the same on every host, whatever its locale.
            return string.Format(CultureInfo.InvariantCulture, "[{0}] {1}/{2} {3} Speed: {4} Supports NBar: {5} Operational Status: {6} Admin Status: {7}",
                Index, Description, Name, Type, Speed, SupportNbar, OperationalStatus, AdminStatus);
        }
    }
}

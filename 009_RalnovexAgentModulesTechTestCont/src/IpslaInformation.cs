using System;
using System.Runtime.Serialization;

namespace Ralnovex.Agent.Modules.TechTest.Contracts
{
    /// <summary>
    /// IP SLA Information
    /// </summary>
    [Serializable]
    [DataContract]
    public sealed class IpslaInformation
    {
        /// <summary>
        /// Gets or sets a value indicating whether this device can be written to.
        /// </summary>
        [DataMember]
        public bool CanWrite { get; set; }

        /// <summary>
        /// Gets or sets the capacity value indicating standard, advanced, or unavailable IP SLA capacity.
        /// </summary>
        [DataMember]
        public int Capacity { get; set; }

        /// <summary>
        /// Gets or sets the version of IP SLA that this device exists on.
        /// </summary>
        /// <value>
        /// The version.
        /// </value>
        [DataMember]
        public string Version { get; set; }
    }
}

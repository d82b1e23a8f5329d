using System;
using System.Runtime.Serialization;

namespace Ralnovex.Agent.Modules.TechTest.Contracts
{
    /// <summary>
    /// Indicates the type of authentication protocol to use for SNMP version 3 or greater requests.
    /// </summary>
    [Serializable]
    [DataContract]
    public enum AuthenticationProtocol
    {
        /// <summary>
        /// No authentication protocol. This is the default.
        /// </summary>
        [EnumMember]
        None = 0,

        /// <summary>
        /// Uses the message digest 5 authentication protocol.
        /// </summary>
        [EnumMember]
        MD5 = 1,

        /// <summary>
        /// Uses the secure hash algorithm authentication protocol.
        /// </summary>
        [EnumMember]
        SHA1 = 2
    }
}

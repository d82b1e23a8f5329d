using System;
using System.Runtime.Serialization;

namespace Ralnovex.Agent.Modules.TechTest.Contracts
{
    /// <summary>
    /// The administrative state of the interface. 
    /// </summary>
    [Serializable]
    [DataContract]
    public enum InterfaceAdminStatus
    {
        /// <summary>
        /// The state is not defined in this metric. The interface is unknown.
        /// </summary>
        [EnumMember]
        Undefined = 0,

        /// <summary>
        /// The interface is ready to pass packets.
        /// </summary>
        [EnumMember]
        Up = 1,

        /// <summary>
        /// The interface is not is not in the normal state, and not in test mode up.
        /// </summary>
        [EnumMember]
        Down = 2,

        /// <summary>
        /// The interface is in testing mode.
        /// </summary>
        [EnumMember]
        Testing = 3
    }
}

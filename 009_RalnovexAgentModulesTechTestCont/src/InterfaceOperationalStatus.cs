using System;
using System.Runtime.Serialization;

namespace Ralnovex.Agent.Modules.TechTest.Contracts
{
    /// <summary>
    /// Implements the operational state of the interface.
    /// </summary>
    [Serializable]
    [DataContract]
    public enum InterfaceOperationalStatus
    {
        /// <summary>
        /// The state of the interface is not defined in this metric. The interface is unknown.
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
        Testing = 3,

        /// <summary>
        /// The interface is down, but there is something physical state prevents it from being in the up or down state.
        /// </summary>
        [EnumMember]
        Unknown = 4,

        /// <summary>
        /// Get the interface down waiting on an external event.
        /// </summary>
        [EnumMember]
        Dormant = 5,

        /// <summary>
        /// The interface down due to some missing state such as a required component.
        /// </summary>
        [EnumMember]
        NotPresent = 6,

        /// <summary>
        /// The interface is down due to a low layer interface being down.
        /// </summary>
        [EnumMember]
        LowerLayerDown = 7
    }
}

/*
 * Controller kinds, marked for data-contract and binary serialization; values count up from
 * Aerohive at 0 to ArubaAirwave at 4.
 */
using System;
using System.Runtime.Serialization;

namespace Ralnovex.Agent.Driver.WiFi.Contracts
{
    [DataContract]
    [Serializable]
    public enum ControllerType
    {
        [EnumMember]
        Aerohive = 0,

        [EnumMember]
        Meraki,

        [EnumMember]
        Ruckus,

        [EnumMember]
        Ubiquiti,

        [EnumMember]
        ArubaAirwave
    }
}

/*
 * Maps device vendors to their SNMP private enterprise numbers, and each value serializes as an
 * enum member.
 */
using System;
using System.Runtime.Serialization;

namespace Ralnovex.Agent.Modules.TechTest.Contracts
{
    [Serializable]
    [DataContract]
    public enum EnterpriseNumber
    {
        /// <summary>
        /// SystemInformation.EnterpriseNumber casts a raw int to this type, so a number not listed
        /// here still converts but has no name.
        /// </summary>
        [EnumMember]
        Cisco = 9,
        [EnumMember]
        HewlettPackard = 11,
        [EnumMember]
        X3Com = 43,
        [EnumMember]
        Synoptics = 45,
        [EnumMember]
        Nokia = 94,
        [EnumMember]
        Perle = 151,
        [EnumMember]
        Compaq = 232,
        [EnumMember]
        Microsoft = 311,
        [EnumMember]
        Nortel = 562,
        [EnumMember]
        Xedia = 838,
        [EnumMember]
        Extreme = 1916,
        [EnumMember]
        X2021 = 2021,
        [EnumMember]
        VirtAccess = 2078,
        [EnumMember]
        Juniper = 2636,
        [EnumMember]
        Force10 = 6027,
        [EnumMember]
        Avaya = 6889,
        [EnumMember]
        Draytek = 7367,
        [EnumMember]
        NetSnmp = 8072,
        [EnumMember]
        Sonic = 8741,
        [EnumMember]
        ArubaNetworks = 14823,
        [EnumMember]
        MikroTik = 14988,
        [EnumMember]
        Ralnovex = 19012,
        [EnumMember]
        H3C = 25506,
        /// <summary>
        /// Out of numeric order; declaration order does not change values, and conversions go by
        /// the number, e.g. 1991 gives RuckusFoundry.
        /// </summary>
        [EnumMember]
        RuckusFoundry = 1991,
        [EnumMember]
        Ubiquiti = 41112
    }
}

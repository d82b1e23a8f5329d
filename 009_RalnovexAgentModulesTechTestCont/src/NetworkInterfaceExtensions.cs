/*
 * Classifies a NetworkInterface as virtual or physical by its Type, using a fixed set of virtual
 * types; any type outside that set counts as physical, so the two methods always give opposite
 * answers.
 */
using System;
using System.Collections.Generic;

namespace Ralnovex.Agent.Modules.TechTest.Contracts
{
    public static class NetworkInterfaceExtensions
    {
        /// <summary>
        /// Static, built once and only read afterwards; the HashSet makes each Contains a hash
        /// lookup, and adding a type here moves it from physical to virtual for every caller.
        /// </summary>
        static readonly HashSet<InterfaceType> virtualInterfaces = new HashSet<InterfaceType>
        {
            InterfaceType.PropPointToPointSerial, InterfaceType.Ppp, InterfaceType.SoftwareLoopback,
            InterfaceType.Aal5, InterfaceType.PropVirtual, InterfaceType.Lapd,
            InterfaceType.AtmLogical, InterfaceType.VirtualIpAddress,
            InterfaceType.Hdlc, InterfaceType.AtmSubInterface, InterfaceType.L2Vlan,
            InterfaceType.L3Ipvlan, InterfaceType.L3Ipxvlan,
            InterfaceType.AtmVirtual, InterfaceType.MplsTunnel,
            InterfaceType.Mpls, InterfaceType.Aal2, InterfaceType.VirtualTg,
            InterfaceType.SipTg, InterfaceType.SipSig,
            InterfaceType.CiscoIsLvlan
        };

        /// <summary>
        /// Throws ArgumentNullException on null; for example, Type L2Vlan returns true and any
        /// unlisted type returns false.
        /// </summary>
        public static bool IsVirtualInterface(this NetworkInterface networkInterface)
        {
            if (networkInterface == null)
                throw new ArgumentNullException("networkInterface");

            return virtualInterfaces.Contains(networkInterface.Type);
        }

        public static bool IsPhysicalInterface(this NetworkInterface networkInterface)
        {
            if (networkInterface == null)
                throw new ArgumentNullException("networkInterface");

            // Defined as the negation, so every unlisted type counts as physical.
            return !networkInterface.IsVirtualInterface();
        }
    }
}

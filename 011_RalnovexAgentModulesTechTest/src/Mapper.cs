/*
 * Turns a contract SNMP request into the ordered list of bindings the SNMP layer can try against
 * one endpoint. The public Map builds community credentials for versions 1 and 2, and user-based
 * security for version 3. Private Map overloads, chosen by argument type, convert the protocol
 * enums, the security blocks and the proxy data.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Net;
using TechTestContracts = Ralnovex.Agent.Modules.TechTest.Contracts;
using SnmpBinding = Ralnovex.Agent.Snmp.Binding;
using SnmpSecurity = Ralnovex.Agent.Snmp.Security;
using SnmpSecurityOptions = Ralnovex.Agent.Snmp.SecurityOptions;
using Ralnovex.Agent.Modules.TechTest.Contracts;

namespace Ralnovex.Agent.Modules.TechTest
{
    internal static class Mapper
    {
        /// <summary>
        /// Bindings come out in a fixed order: v1 read, v1 write, v2 read, v2 write, v3 read, v3
        /// write, skipping each one whose credential is missing. For example, PreferredSnmpVersion
        /// 2 with only a read community gives two read-only bindings, one for v1 and one for v2. A
        /// version of 0 or less gives an empty list.
        /// </summary>
        public static IList<SnmpBinding> Map(TechTestContracts.SnmpRequest request, IPEndPoint endpoint)
        {
            if (request == null)
                throw new ArgumentNullException("request");

            if (endpoint == null)
                throw new ArgumentNullException("endpoint");

            // The community string goes in as the user name with an empty password; a null or
            // empty string means no binding for that access mode.
            var v1ReadSecurity = !string.IsNullOrEmpty(request.ReadCommunityString)
                ? new NetworkCredential(request.ReadCommunityString, String.Empty)
                : null;

            var v1WriteSecurity = !string.IsNullOrEmpty(request.WriteCommunityString)
                ? new NetworkCredential(request.WriteCommunityString, String.Empty)
                : null;

            var bindings = new List<SnmpBinding>();

            if (request.PreferredSnmpVersion >= 1)
            {
                if (v1ReadSecurity != null)
                    bindings.Add(new SnmpBinding(1, endpoint, new SnmpSecurity(v1ReadSecurity), Snmp.AccessMode.ReadOnly));

                if (v1WriteSecurity != null)
                    bindings.Add(new SnmpBinding(1, endpoint, new SnmpSecurity(v1WriteSecurity), Snmp.AccessMode.ReadWrite));
            }

            // Versions 1 and 2 share the same community credentials, so a version 2 request also
            // yields the version 1 bindings.
            if (request.PreferredSnmpVersion >= 2)
            {
                if (v1ReadSecurity != null)
                    bindings.Add(new SnmpBinding(2, endpoint, new SnmpSecurity(v1ReadSecurity), Snmp.AccessMode.ReadOnly));

                if (v1WriteSecurity != null)
                    bindings.Add(new SnmpBinding(2, endpoint, new SnmpSecurity(v1WriteSecurity), Snmp.AccessMode.ReadWrite));
            }

            if (request.PreferredSnmpVersion >= 3)
            {
                if (request.ReadSecurity != null)
                {
                    var severity = Map(request.ReadSecurity);
                    // This call resolves to the single-argument overload that takes the request
                    // and returns the proxy redirect or null, not to this method.
                    var proxyData = Map(request);
                    bindings.Add(new SnmpBinding(3, endpoint, severity, Snmp.AccessMode.ReadOnly, proxyData));
                }

                if (request.WriteSecurity != null)
                {
                    var severity = Map(request.WriteSecurity);
                    var proxyData = Map(request);
                    bindings.Add(new SnmpBinding(3, endpoint, severity, Snmp.AccessMode.ReadWrite, proxyData));
                }
            }

            return bindings;
        }

        /// <summary>
        /// Contract SHA1 maps to Snmp SHA; any value outside the three cases throws
        /// InvalidEnumArgumentException.
        /// </summary>
        private static Snmp.AuthenticationProtocol Map(TechTestContracts.AuthenticationProtocol authenticationProtocol)
        {
            switch (authenticationProtocol)
            {
                case TechTestContracts.AuthenticationProtocol.None:
                    return Snmp.AuthenticationProtocol.None;

                case TechTestContracts.AuthenticationProtocol.MD5:
                    return Snmp.AuthenticationProtocol.MD5;

                case TechTestContracts.AuthenticationProtocol.SHA1:
                    return Snmp.AuthenticationProtocol.SHA;

                default:
                    throw new InvalidEnumArgumentException("authenticationProtocol", (int)authenticationProtocol, typeof(TechTestContracts.AuthenticationProtocol));
            }
        }

        private static Snmp.PrivacyProtocol Map(TechTestContracts.PrivacyProtocol privacyProtocol)
        {
            switch (privacyProtocol)
            {
                case TechTestContracts.PrivacyProtocol.None:
                    return Snmp.PrivacyProtocol.None;

                case TechTestContracts.PrivacyProtocol.DES:
                    return Snmp.PrivacyProtocol.DES;

                case TechTestContracts.PrivacyProtocol.AES:
                    return Snmp.PrivacyProtocol.AES;

                default:
                    throw new InvalidEnumArgumentException("privacyProtocol", (int)privacyProtocol, typeof(TechTestContracts.PrivacyProtocol));
            }
        }

        /// <summary>
        /// Combines the user name and password, the encryption key and the converted authentication
        /// and privacy protocols; an undefined protocol value throws from the enum mappers.
        /// </summary>
        private static SnmpSecurity Map(TechTestContracts.Security security)
        {
            var credential = new NetworkCredential(security.UserName, security.Password);
            var securityOption = new SnmpSecurityOptions(Map(security.AuthenticationProtocol), Map(security.PrivacyProtocol));
            return new SnmpSecurity(credential, security.EncryptionKey, securityOption);
        }

        private static Snmp.SnmpProxyRedirect Map(TechTestContracts.SnmpRequest snmpRequest)
        {
            // With no proxy data the binding gets null; otherwise the redirect pairs the proxy's
            // agent name with the request's own address and port.
            if (!snmpRequest.ProxyInfo.HasProxyData())
                return null;

            var proxyData = new Snmp.SnmpProxyRedirect
                (
                    snmpRequest.ProxyInfo.AgentName,
                    snmpRequest.Address,
                    snmpRequest.Port
                );

            return proxyData;
        }
    }
}

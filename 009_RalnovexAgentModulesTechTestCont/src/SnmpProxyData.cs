/*
 * Data contract for sending SNMP through a proxy: the constructors set agent name, proxy server
 * address and port, and the private setters keep code outside the class from changing them.
 */
using System;
using System.Runtime.Serialization;

namespace Ralnovex.Agent.Modules.TechTest.Contracts
{
    [Serializable]
    [DataContract]
    public class SnmpProxyData
    {
        /// <summary>
        /// Used by the two-argument constructor; 161 is the standard SNMP UDP port.
        /// </summary>
        private const int UdpProxyDefaultPort = 161;
        public SnmpProxyData(string agentName, string proxyServer) : this(agentName, proxyServer, UdpProxyDefaultPort)
        {
        }

        /// <summary>
        /// Stores nulls, blank strings and any port number as given; HasProxyData decides whether
        /// the values count as proxy data.
        /// </summary>
        public SnmpProxyData(string agentName, string proxyServer, int proxyPortNo)
        {
            AgentName = agentName;
            RalnovexProxyServerAddress = proxyServer;
            ProxyPort = proxyPortNo;
        }

        [DataMember]
        public string AgentName { get; private set; }
        [DataMember]
        public string RalnovexProxyServerAddress { get; private set; }
        [DataMember]
        public int ProxyPort { get; private set; }

    }
}

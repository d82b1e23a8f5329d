using System;

namespace Ralnovex.Agent.Snmp
{
    /// Record class encapsulating a destination target device and port address for redirecting an SNMP request - used for SNMP Proxy support
    [Serializable]
    public class SnmpProxyRedirect
    {
        /// <summary>
        /// 161 is the standard SNMP agent UDP port and is used whenever no port is given.
        /// </summary>
        public const int UdpProxyDefaultTargetPort = 161;

        public SnmpProxyRedirect(string agentName, string deviceIp)
            : this(agentName, deviceIp, UdpProxyDefaultTargetPort)
        {
        }

        public SnmpProxyRedirect(string agentName, string deviceIp, int devicePortNo = UdpProxyDefaultTargetPort)
        {
            AgentName = agentName;
            TargetDevice = deviceIp;
            TargetDevicePort = devicePortNo;
        }

        public string AgentName { get; private set; }
        public string TargetDevice { get; private set; }
        public int TargetDevicePort { get; private set; }
    }
}

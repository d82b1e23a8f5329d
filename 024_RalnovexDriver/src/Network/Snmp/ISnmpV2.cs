/*
 * SNMPv2 settings, which consist of only a community string.
 */
using JetBrains.Annotations;

namespace Ralnovex.Driver.Network.Snmp
{
    public interface ISnmpV2
    {
        string CommunityString { get; set; }
    }
}

using Lextm.SharpSnmpLib;
using Lextm.SharpSnmpLib.Messaging;

namespace Ralnovex.Agent.Snmp
{
    /// <summary>
    /// Adds the proxy redirect details to an SNMPv3 request bound for a proxy agent, and reads them
    /// back.
    /// </summary>
    public interface ISnmpProxySupport
    {
        byte[] RemoveSnmpProxyDetailsFromNetworkPacket(byte[] originalBytes, int encryptedAgentInfoLen);

        ISnmpMessage GetSnmpMessageHandler(ISnmpMessage sourceMessage, Binding binding);

        (SnmpProxyRedirect redirectInfo, int encryptedContentsLen) DecodeProxyDetails(OctetString encryptedAgentInfo);

        byte[] AgentAsnEncodeData(SnmpProxyRedirect redirectTo);

        byte[] AppendSnmpProxyDetailsToNetworkPacket(byte[] originalBytes, SnmpProxyRedirect redirectTo);

        ISnmpMessage CreateSynchRequest(Binding binding);
    }
}

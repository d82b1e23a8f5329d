/*
 * SNMPv3 credentials: a user name, an authentication key and protocol, and a privacy key and
 * protocol.
 */
using JetBrains.Annotations;

namespace Ralnovex.Driver.Network.Snmp
{
    public interface ISnmpV3
    {
        string Username { get; set; }

        string AuthenticationKey { get; set; }

        AuthenticationProtocol AuthenticationProtocol { get; set; }

        string PrivacyKey { get; set; }

        PrivacyProtocol PrivacyProtocol { get; set; }
    }
}

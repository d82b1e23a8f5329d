/*
 * SNMPv3 authentication choices used by ISnmpV3: none, MD5 or SHA-1.
 */
using System.ComponentModel.DataAnnotations;
using JetBrains.Annotations;

namespace Ralnovex.Driver.Network.Snmp
{
    public enum AuthenticationProtocol
    {
        None,
        Md5,
        Sha1
    }
}

/*
 * SNMPv3 privacy choices used by ISnmpV3: none, DES or AES-128.
 */
using System.ComponentModel.DataAnnotations;
using JetBrains.Annotations;

namespace Ralnovex.Driver.Network.Snmp
{
    public enum PrivacyProtocol
    {
        None,
        Des,
        Aes128
    }
}

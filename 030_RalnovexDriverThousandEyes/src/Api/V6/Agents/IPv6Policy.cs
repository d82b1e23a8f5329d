/*
 * IPv6 policy values read from upper-case JSON names such as FORCE_IPV4. Unknown is 0 and has no
 * serialized name.
 */
using System.Runtime.Serialization;

namespace Ralnovex.Driver.ThousandEyes.Api.V6.Agents
{
    public enum IPv6Policy
    {
        Unknown = 0,

        [EnumMember(Value = "FORCE_IPV4")]
        ForceIPv4,

        [EnumMember(Value = "PREFER_IPV6")]
        PreferIPv6,

        [EnumMember(Value = "FORCE_IPV6")]
        ForceIPv6
    }
}

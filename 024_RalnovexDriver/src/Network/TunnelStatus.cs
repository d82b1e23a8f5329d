/*
 * Tunnel reachability states. EnumMember supplies the lower-case names for serializers that honour
 * it.
 */
using System.Runtime.Serialization;
using Ralnovex.Driver.Attributes;
using JetBrains.Annotations;
using Newtonsoft.Json;

namespace Ralnovex.Driver.Network
{
    public enum TunnelStatus
    {
        Unknown,
        [EnumMember(Value = "reachable")] Reachable,
        [EnumMember(Value = "unreachable")] Unreachable
    }
}

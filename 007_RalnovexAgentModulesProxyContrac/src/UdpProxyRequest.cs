/*
 * Carries a UDP datagram to forward as a data contract: raw payload bytes, a destination endpoint,
 * and a context string.
 */
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace Ralnovex.Agent.Modules.Proxy.Contracts;

[DataContract]
[SuppressMessage("ReSharper", "MemberCanBePrivate.Global")]
public sealed class UdpProxyRequest
{
    [DataMember]
    public string Context { get; set; } = default!;
    [DataMember]
    public byte[] Payload { get; set; } = default!;
    [DataMember]
    public ProxyEndPoint Destination { get; set; } = default!;
}

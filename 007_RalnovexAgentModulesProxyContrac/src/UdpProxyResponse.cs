/*
 * Returns the outcome of a proxied UDP exchange as a data contract: a payload byte array, an error
 * string, and a context string.
 */
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace Ralnovex.Agent.Modules.Proxy.Contracts;

[DataContract]
[SuppressMessage("ReSharper", "MemberCanBePrivate.Global")]
public sealed class UdpProxyResponse
{
    [DataMember]
    public string Context { get; set; } = default!;
    [DataMember]
    public byte[] Payload { get; set; } = default!;
    [DataMember]
    public string Error { get; set; } = default!;
}

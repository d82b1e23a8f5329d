/*
 * Describes a network destination as a host and port pair that serializes through data contracts.
 */
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace Ralnovex.Agent.Modules.Proxy.Contracts;

[DataContract]
[SuppressMessage("ReSharper", "MemberCanBePrivate.Global")]
public sealed class ProxyEndPoint
{
    [DataMember]
    public string Host { get; set; } = default!;
    [DataMember]
    public int Port { get; set; }
}

/*
 * A protobuf-net surrogate that stores an IPAddress as its raw bytes in field 1 and maps null to
 * null in both directions.
 */
using ProtoBuf;
using System.Net;

namespace Ralnovex.Agent.Messaging.Serialisation
{
    [ProtoContract]
    public class IPAddressProtobufSurrogate
    {
        [ProtoMember(1)]
        public byte[] Address { get; set; }

        public static implicit operator IPAddressProtobufSurrogate(IPAddress ipAddress)
        {
            return ipAddress is null ? null : new IPAddressProtobufSurrogate { Address = ipAddress.GetAddressBytes() };
        }

        public static implicit operator IPAddress(IPAddressProtobufSurrogate surrogate)
        {
            // A 4-byte array rebuilds an IPv4 address and a 16-byte array an IPv6 one.
            return surrogate is null ? null : new IPAddress(surrogate.Address);
        }
    }
}

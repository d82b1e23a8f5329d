/*
 * Identifies a conversation by server address, client address, server port and protocol, with both
 * addresses stored as unsigned integers. Value equality and a matching hash code make the class
 * usable as a dictionary key in Conversations. The client port is not part of the key, so flows
 * from different client ports between the same hosts and server port share one conversation.
 */
using System;
using System.Net;
using System.Runtime.Serialization;
using ProtoBuf;

namespace Ralnovex.Agent.Modules.NetFlow.Aggregation
{
    [DataContract]
    [ProtoContract]
    public sealed class ConversationKey : IEquatable<ConversationKey>
    {
        [DataMember]
        [ProtoMember(1)]
        private readonly uint serverAddress;

        [DataMember]
        [ProtoMember(2)]
        private readonly uint clientAddress;

        [DataMember]
        [ProtoMember(3)]
        private readonly ushort serverPort;

        [DataMember]
        [ProtoMember(4)]
        private readonly byte protocol;

        public ConversationKey(IPAddress serverAddress, IPAddress clientAddress, ushort serverPort, byte protocol)
        {
            if (serverAddress == null)
            {
                throw new ArgumentNullException(nameof(serverAddress));
            }
            if (clientAddress == null)
            {
                throw new ArgumentNullException(nameof(clientAddress));
            }

            // Addresses are reduced to 32-bit values by IPAddressHelpers; ServerAddress and
            // ClientAddress rebuild them as IPAddressSlim values.
            this.serverAddress = IPAddressHelpers.AddressFromIPAddress(serverAddress);
            this.clientAddress = IPAddressHelpers.AddressFromIPAddress(clientAddress);
            this.serverPort = serverPort;
            this.protocol = protocol;
        }

        public IPAddressSlim ServerAddress => new IPAddressSlim(serverAddress);

        public IPAddressSlim ClientAddress => new IPAddressSlim(clientAddress);

        public ushort ServerPort => serverPort;

        public byte Protocol => protocol;

        #region IEquatable<ConversationKey> Members

        public bool Equals(ConversationKey other)
        {
            if (other == null)
            {
                return false;
            }

            if (ReferenceEquals(other, this))
            {
                return true;
            }

            // Two keys are equal only when all four stored fields match.
            return other.serverPort == serverPort &&
                   other.protocol == protocol &&
                   other.clientAddress == clientAddress &&
                   other.serverAddress == serverAddress;
        }

        #endregion

        public override bool Equals(object obj)
        {
            return obj is ConversationKey key && Equals(key);
        }

        public override int GetHashCode()
        {
            // Unchecked arithmetic lets the multiplications wrap instead of throwing, and the
            // factor of 397 mixes each field into the hash.
            unchecked
            {
                var hashCode = serverAddress.GetHashCode();
                hashCode = (hashCode * 397) ^ clientAddress.GetHashCode();
                hashCode = (hashCode * 397) ^ serverPort.GetHashCode();
                hashCode = (hashCode * 397) ^ protocol.GetHashCode();
                return hashCode;
            }
        }

        public override string ToString()
        {
            // The addresses are printed as their raw integer values, not in dotted form.
            return $"ServerAddress: {serverAddress}, ClientAddress: {clientAddress}, ServerPort: {serverPort}, Protocol: {protocol}";
        }
    }
}

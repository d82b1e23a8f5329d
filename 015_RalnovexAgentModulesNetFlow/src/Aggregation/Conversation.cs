/*
 * Holds a serializable record of one conversation: flow and byte counts in each direction toward
 * and away from the server, the type of service, the server location, the last update time, the
 * last client port and the conversation key. The class is marked for both DataContract and
 * protobuf serialization. In this file the counters can only be read, never changed.
 */
using System;
using System.Runtime.Serialization;
using Ralnovex.Agent.Modules.NetFlow.NetFlow;
using ProtoBuf;

namespace Ralnovex.Agent.Modules.NetFlow.Aggregation
{
    [DataContract]
    [ProtoContract]
    public sealed class Conversation
    {
        /// <summary>
        /// Protobuf identifies each field on the wire by its member number, so renumbering a field
        /// changes how data that was already serialized maps back onto it.
        /// </summary>
        [DataMember]
        [ProtoMember(1)]
        private uint flowsToServer;

        [DataMember]
        [ProtoMember(2)]
        private uint flowsFromServer;

        [DataMember]
        [ProtoMember(3)]
        private long bytesToServer;

        [DataMember]
        [ProtoMember(4)]
        private long bytesFromServer;

        [DataMember]
        [ProtoMember(5)]
        private readonly byte typeOfService;

        [DataMember]
        [ProtoMember(6)]
        private readonly ServerLocation serverLocation;

        [DataMember]
        [ProtoMember(7)]
        private DateTime lastUpdateTime;

        [DataMember]
        [ProtoMember(8)]
        private ushort lastClientPort;

        [DataMember]
        [ProtoMember(9)]
        private ConversationKey key;

        public Conversation(ConversationKey key, ServerLocation serverLocation)
        {
            this.key = key;
            this.serverLocation = serverLocation;
        }

        public long BytesFromServer => bytesFromServer;

        public long BytesToServer => bytesToServer;

        /// <summary>
        /// The property is ignored by protobuf because the key is serialized through its backing
        /// field as member 9. Unlike the constructor, the setter rejects null.
        /// </summary>
        [ProtoIgnore]
        public ConversationKey Key
        {
            get => key;
            set => key = value ?? throw new ArgumentNullException(nameof(value));
        }

        public ServerLocation ServerLocation => serverLocation;
    }
}

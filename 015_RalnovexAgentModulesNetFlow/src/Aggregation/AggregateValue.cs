/*
 * Serializable pair of minute and hour counters, with fixed member tags for both DataContract and
 * protobuf serialization.
 */
using System.Runtime.Serialization;

using ProtoBuf;

namespace Ralnovex.Agent.Modules.NetFlow.Aggregation
{
    #region using

    #endregion

    [DataContract]
    [ProtoContract]
    internal struct AggregateValue
    {
        [DataMember]
        [ProtoMember(1)]
        public long Minute;

        [DataMember]
        [ProtoMember(2)]
        public long Hour;
    }
}

/*
 * Stores a DateTimeOffset for protobuf-net as two tick counts, the local clock time and the UTC
 * offset, and rebuilds it through implicit conversions.
 */
using ProtoBuf;
using System;

namespace Ralnovex.Agent.Messaging.Serialisation
{
    [ProtoContract]
    public struct DateTimeOffsetSurrogate
    {
        [ProtoMember(1)]
        public long DateTimeTicks { get; set; }

        [ProtoMember(2)]
        public long OffsetTicks { get; set; }

        public static implicit operator DateTimeOffset(DateTimeOffsetSurrogate surrogate)
        {
            // For example, 10:00 at +02:00 is stored as the ticks of 10:00 plus two hours of
            // offset ticks; the unspecified-kind DateTime accepts that offset.
            return new DateTimeOffset(new DateTime(surrogate.DateTimeTicks), new TimeSpan(surrogate.OffsetTicks));
        }

        public static implicit operator DateTimeOffsetSurrogate(DateTimeOffset value)
        {
            return new DateTimeOffsetSurrogate { DateTimeTicks = value.Ticks, OffsetTicks = value.Offset.Ticks };
        }
    }
}

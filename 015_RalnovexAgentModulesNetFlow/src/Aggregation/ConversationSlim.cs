/*
 * Keeps byte counts for one client/server conversation, in both directions and over a minute
 * window and an hour window, and can be serialized with both DataContract and protobuf-net. Add
 * folds a DataRecordSummary's bytes into both windows at once. Reset then clears the minute
 * window, or the hour and minute windows together. The fixed server location decides how to-server
 * and from-server bytes become inbound and outbound, and which key address is inside or outside.
 * ToDto reads one window through that mapping.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using ProtoBuf;
using Ralnovex.Agent.Modules.NetFlow.NetFlow;

namespace Ralnovex.Agent.Modules.NetFlow.Aggregation
{
    /// <summary>
    /// With SkipConstructor, protobuf-net does not run the constructor when deserializing, so every
    /// field comes only from protobuf members 1 to 4.
    /// </summary>
    [DataContract]
    [ProtoContract(SkipConstructor = true)]
    public sealed class ConversationSlim
    {
        /// <summary>
        /// Client-to-server bytes, with separate Minute and Hour totals in one AggregateValue.
        /// </summary>
        [DataMember]
        [ProtoMember(1)]
        private Aggregation.AggregateValue bytesToServer;

        [DataMember]
        [ProtoMember(2)]
        private Aggregation.AggregateValue bytesFromServer;

        /// <summary>
        /// Readonly, so it is fixed at construction; every inbound/outbound and inside/outside
        /// mapping below switches on it.
        /// </summary>
        [DataMember]
        [ProtoMember(3)]
        private readonly NetFlow.ServerLocation serverLocation;

        /// <summary>
        /// The serialized field behind Key; the Key setter rejects null, but the constructor
        /// assigns it directly.
        /// </summary>
        [DataMember]
        [ProtoMember(4)]
        private ConversationKey key;

        public ConversationSlim(ConversationKey key, NetFlow.ServerLocation serverLocation)
        {
            this.key = key;
            this.serverLocation = serverLocation;

            bytesToServer = new Aggregation.AggregateValue();
            bytesFromServer = new Aggregation.AggregateValue();
        }

        /// <summary>
        /// Overwrites the chosen window rather than adding to it; only Minutes and Hour are
        /// accepted, and any other period throws NotSupportedException.
        /// </summary>
        public void SetBytesToServer(long bytes, NetFlow.FlowPeriod period)
        {
            switch (period)
            {
                case NetFlow.FlowPeriod.Minutes:
                    bytesToServer.Minute = bytes;
                    break;

                case NetFlow.FlowPeriod.Hour:
                    bytesToServer.Hour = bytes;
                    break;

                default:
                    throw new NotSupportedException($"Cannot support setting FlowPeriod: {period}");
            }
        }

        public void SetBytesFromServer(long bytes, NetFlow.FlowPeriod period)
        {
            switch (period)
            {
                case NetFlow.FlowPeriod.Minutes:
                    bytesFromServer.Minute = bytes;
                    break;

                case NetFlow.FlowPeriod.Hour:
                    bytesFromServer.Hour = bytes;
                    break;

                default:
                    throw new NotSupportedException($"Cannot support setting FlowPeriod: {period}");
            }
        }

        /// <summary>
        /// Reads one window; only Minutes and Hour are accepted.
        /// </summary>
        public long BytesFromServer(NetFlow.FlowPeriod period)
        {
            switch (period)
            {
                case NetFlow.FlowPeriod.Minutes:
                    return bytesFromServer.Minute;

                case NetFlow.FlowPeriod.Hour:
                    return bytesFromServer.Hour;

                default:
                    throw new NotSupportedException($"Cannot support setting FlowPeriod: {period}");
            }
        }

        public long BytesToServer(NetFlow.FlowPeriod period)
        {
            switch (period)
            {
                case NetFlow.FlowPeriod.Minutes:
                    return bytesToServer.Minute;

                case NetFlow.FlowPeriod.Hour:
                    return bytesToServer.Hour;

                default:
                    throw new NotSupportedException($"Cannot support setting FlowPeriod: {period}");
            }
        }

        /// <summary>
        /// Inbound is traffic going toward the inside. With the server Outside, 5000 bytes from the
        /// server reach an inside client, so inbound is 5000. Undetermined returns 0, so such a
        /// conversation counts in neither direction.
        /// </summary>
        public long BytesInbound(NetFlow.FlowPeriod period)
        {
            switch (serverLocation)
            {
                case NetFlow.ServerLocation.Outside:
                    return BytesFromServer(period);

                case NetFlow.ServerLocation.Inside:
                    return BytesToServer(period);

                case NetFlow.ServerLocation.Undetermined:
                default:
                    return 0;
            }
        }

        /// <summary>
        /// This is the mirror of BytesInbound. With the server Inside, bytes the server sends count
        /// as outbound. Undetermined again gives 0.
        /// </summary>
        public long BytesOutbound(NetFlow.FlowPeriod period)
        {
            switch (serverLocation)
            {
                case NetFlow.ServerLocation.Outside:
                    return BytesToServer(period);

                case NetFlow.ServerLocation.Inside:
                    return BytesFromServer(period);

                case NetFlow.ServerLocation.Undetermined:
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Undetermined falls back to the same choice as Outside, which treats the client as the
        /// inside address.
        /// </summary>
        public IPAddressSlim InsideAddress
        {
            get
            {
                switch (serverLocation)
                {
                    case NetFlow.ServerLocation.Outside:
                        return Key.ClientAddress;

                    case NetFlow.ServerLocation.Inside:
                        return Key.ServerAddress;

                    case NetFlow.ServerLocation.Undetermined:
                    default:
                        return Key.ClientAddress;
                }
            }
        }

        public IPAddressSlim OutsideAddress
        {
            get
            {
                switch (serverLocation)
                {
                    case NetFlow.ServerLocation.Outside:
                        return Key.ServerAddress;

                    case NetFlow.ServerLocation.Inside:
                        return Key.ClientAddress;

                    case NetFlow.ServerLocation.Undetermined:
                    default:
                        return Key.ServerAddress;
                }
            }
        }

        /// <summary>
        /// ProtoIgnore keeps the key from being serialized twice, because the backing field is
        /// already protobuf member 4.
        /// </summary>
        [ProtoIgnore]
        public ConversationKey Key
        {
            get => key;
            set => key = value ?? throw new ArgumentNullException(nameof(value));
        }

        /// <summary>
        /// Adds the data record's numeric data to the current values.
        /// </summary>
        /// <param name="summary">The summary.</param>
        public void Add(DataRecordSummary summary)
        {
            // The same bytes go into both windows. After summaries of 100 and 50, Minute and Hour
            // are both 150. If Reset(Minutes) follows and then a summary of 30 arrives, Minute is
            // 30 and Hour is 180.
            if (summary == null)
            {
                throw new ArgumentNullException(nameof(summary));
            }

            bytesToServer.Minute += summary.BytesToServer;
            bytesToServer.Hour += summary.BytesToServer;
            bytesFromServer.Minute += summary.BytesFromServer;
            bytesFromServer.Hour += summary.BytesFromServer;
        }

        /// <summary>
        /// Resets non-cumulative, non-historical values.
        /// </summary>
        /// <param name="period">The period reset.</param>
        public void Reset(NetFlow.FlowPeriod period)
        {
            switch (period)
            {
                case NetFlow.FlowPeriod.Minutes:
                    ResetMinuteData();
                    break;

                // An hour reset also clears the minute window, so both windows start again at
                // zero.
                case NetFlow.FlowPeriod.Hour:
                    ResetHourlyData();
                    ResetMinuteData();
                    break;

                // This throws ArgumentOutOfRangeException, unlike the NotSupportedException raised
                // by the getters and setters for unsupported periods.
                default:
                    throw new ArgumentOutOfRangeException(nameof(period), period, null);
            }

            void ResetHourlyData()
            {
                bytesToServer.Hour = 0;
                bytesFromServer.Hour = 0;
            }

            void ResetMinuteData()
            {
                bytesToServer.Minute = 0;
                bytesFromServer.Minute = 0;
            }
        }

        /// <summary>
        /// The period picks which window feeds the byte counts. ServerOutside is true only for
        /// Outside, so both Inside and Undetermined report false.
        /// </summary>
        public Ralnovex.NetFlow.Contracts.Data.Conversation ToDto(NetFlow.FlowPeriod period)
        {
            var result = new Ralnovex.NetFlow.Contracts.Data.Conversation
            {
                BytesInbound = BytesInbound(period),
                BytesOutbound = BytesOutbound(period),
                InsideIP = InsideAddress.ToIPAddress(),
                OutsideIP = OutsideAddress.ToIPAddress(),
                ServerOutside = serverLocation == NetFlow.ServerLocation.Outside,
                ServerPort = Key.ServerPort,
                Protocol = Key.Protocol
            };


            return result;
        }

        /// <summary>
        /// Key is null-checked so "(null)" is printed instead of throwing. Port and protocol use
        /// the invariant culture, and each value is padded to a fixed width so lines line up as
        /// columns.
        /// </summary>
        public override string ToString()
        {
            //// ReSharper disable once RedundantToStringCallForValueType
            string text = $"Client: {Key?.ClientAddress.ToString() ?? "(null)",-17} Server: {Key?.ServerAddress.ToString() ?? "(null)",-17} ServerPrt: {Key?.ServerPort.ToString(System.Globalization.CultureInfo.InvariantCulture) ?? "(null)",-8} BytesTo: {bytesToServer,-8} BytesFrom: {bytesFromServer,-8} ServerLocation: {serverLocation,-10} Protocol: {Key?.Protocol.ToString(System.Globalization.CultureInfo.InvariantCulture) ?? "(null)",-3}";

            return text;
        }
    }
}

// SNMP data types of the SNMP library stand-in (see Ber.cs).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Text;

namespace Lextm.SharpSnmpLib
{
    public enum SnmpType
    {
        EndMarker = 0x00,
        Integer32 = 0x02,
        OctetString = 0x04,
        Null = 0x05,
        ObjectIdentifier = 0x06,
        Sequence = 0x30,
        IPAddress = 0x40,
        Counter32 = 0x41,
        Gauge32 = 0x42,
        TimeTicks = 0x43,
        Opaque = 0x44,
        NetAddress = 0x45,
        Counter64 = 0x46,
        NoSuchObject = 0x80,
        NoSuchInstance = 0x81,
        EndOfMibView = 0x82,
        GetRequestPdu = 0xA0,
        GetNextRequestPdu = 0xA1,
        ResponsePdu = 0xA2,
        SetRequestPdu = 0xA3,
        TrapV1Pdu = 0xA4,
        GetBulkRequestPdu = 0xA5,
        InformRequestPdu = 0xA6,
        TrapV2Pdu = 0xA7,
        ReportPdu = 0xA8,
        Unknown = 0xFFFF,
    }

    public interface ISnmpData
    {
        SnmpType TypeCode { get; }

        byte[] ToBytes();
    }

    /// <summary>
    /// A value held as its BER content; equal when type and content are.
    /// </summary>
    public abstract class SnmpData : ISnmpData
    {
        private protected SnmpData(SnmpType typeCode, byte[] content)
        {
            TypeCode = typeCode;
            Content = content;
        }

        public SnmpType TypeCode { get; }

        private protected byte[] Content { get; }

        public byte[] ToBytes() => Ber.Encode(TypeCode, Content);

        public override bool Equals(object obj) => obj is SnmpData other && other.TypeCode == TypeCode && other.Content.SequenceEqual(Content);

        public override int GetHashCode() => Content.Aggregate((int)TypeCode, (hash, b) => hash * 31 + b);
    }

    public sealed class Integer32 : SnmpData
    {
        public static readonly Integer32 Zero = new Integer32(0);

        public Integer32(int value) : base(SnmpType.Integer32, Ber.SignedContent(value))
        {
        }

        internal Integer32(byte[] content) : base(SnmpType.Integer32, content)
        {
            ToInt32();
        }

        public int ToInt32() => checked((int)Ber.ReadSigned(Content));

        public override string ToString() => ToInt32().ToString();
    }

    public sealed class Counter32 : SnmpData
    {
        public Counter32(uint value) : base(SnmpType.Counter32, Ber.UnsignedContent(value))
        {
        }

        internal Counter32(byte[] content) : base(SnmpType.Counter32, content)
        {
        }

        public uint ToUInt32() => (uint)Ber.ReadUnsigned(Content);

        public override string ToString() => ToUInt32().ToString();
    }

    public sealed class Gauge32 : SnmpData
    {
        public Gauge32(uint value) : base(SnmpType.Gauge32, Ber.UnsignedContent(value))
        {
        }

        internal Gauge32(byte[] content) : base(SnmpType.Gauge32, content)
        {
        }

        public uint ToUInt32() => (uint)Ber.ReadUnsigned(Content);

        public override string ToString() => ToUInt32().ToString();
    }

    public sealed class Counter64 : SnmpData
    {
        public Counter64(ulong value) : base(SnmpType.Counter64, Ber.UnsignedContent(value))
        {
        }

        internal Counter64(byte[] content) : base(SnmpType.Counter64, content)
        {
        }

        public ulong ToUInt64() => Ber.ReadUnsigned(Content);

        public override string ToString() => ToUInt64().ToString();
    }

    /// <summary>
    /// Hundredths of a second.
    /// </summary>
    public sealed class TimeTicks : SnmpData
    {
        public TimeTicks(uint value) : base(SnmpType.TimeTicks, Ber.UnsignedContent(value))
        {
        }

        public TimeTicks(TimeSpan value) : this((uint)(value.Ticks / 100000))
        {
        }

        internal TimeTicks(byte[] content) : base(SnmpType.TimeTicks, content)
        {
        }

        public uint ToUInt32() => (uint)Ber.ReadUnsigned(Content);

        public TimeSpan ToTimeSpan() => TimeSpan.FromTicks(ToUInt32() * 100000L);

        public override string ToString() => ToTimeSpan().ToString();
    }

    public sealed class OctetString : SnmpData
    {
        public static readonly OctetString Empty = new OctetString(new byte[0]);

        public OctetString(string value) : this(value, Encoding.UTF8)
        {
        }

        public OctetString(string value, Encoding encoding) : base(SnmpType.OctetString, encoding.GetBytes(value))
        {
        }

        public OctetString(byte[] raw) : base(SnmpType.OctetString, (byte[])raw.Clone())
        {
        }

        public byte[] GetRaw() => (byte[])Content.Clone();

        public string ToString(Encoding encoding) => encoding.GetString(Content);

        public PhysicalAddress ToPhysicalAddress() => new PhysicalAddress(GetRaw());

        public override string ToString() => ToString(Encoding.UTF8);
    }

    public sealed class IP : SnmpData
    {
        public IP(string address) : this(IPAddress.Parse(address).GetAddressBytes())
        {
        }

        public IP(byte[] address) : base(SnmpType.IPAddress, (byte[])address.Clone())
        {
            if (address.Length != 4)
            {
                throw new ArgumentException("An IpAddress is 4 bytes.", nameof(address));
            }
        }

        public IPAddress ToIPAddress() => new IPAddress(Content);

        public override string ToString() => ToIPAddress().ToString();
    }

    public sealed class Opaque : SnmpData
    {
        public Opaque(byte[] raw) : base(SnmpType.Opaque, (byte[])raw.Clone())
        {
        }

        public byte[] GetRaw() => (byte[])Content.Clone();
    }

    public sealed class Null : SnmpData
    {
        public Null() : base(SnmpType.Null, new byte[0])
        {
        }

        public override string ToString() => "Null";
    }

    public sealed class NoSuchObject : SnmpData
    {
        public NoSuchObject() : base(SnmpType.NoSuchObject, new byte[0])
        {
        }

        public override string ToString() => "NoSuchObject";
    }

    public sealed class NoSuchInstance : SnmpData
    {
        public NoSuchInstance() : base(SnmpType.NoSuchInstance, new byte[0])
        {
        }

        public override string ToString() => "NoSuchInstance";
    }

    public sealed class EndOfMibView : SnmpData
    {
        public EndOfMibView() : base(SnmpType.EndOfMibView, new byte[0])
        {
        }

        public override string ToString() => "EndOfMibView";
    }

    public sealed class ObjectIdentifier : SnmpData, IComparable<ObjectIdentifier>
    {
        private readonly uint[] ids;

        public ObjectIdentifier(string dotted) : this(dotted.Trim('.').Split('.').Select(uint.Parse).ToArray())
        {
        }

        public ObjectIdentifier(uint[] ids) : base(SnmpType.ObjectIdentifier, EncodeIds(ids))
        {
            this.ids = (uint[])ids.Clone();
        }

        internal ObjectIdentifier(byte[] content) : this(DecodeIds(content))
        {
        }

        public uint[] ToNumerical() => (uint[])ids.Clone();

        public int CompareTo(ObjectIdentifier other)
        {
            for (var i = 0; i < Math.Min(ids.Length, other.ids.Length); i++)
            {
                if (ids[i] != other.ids[i])
                {
                    return ids[i].CompareTo(other.ids[i]);
                }
            }

            return ids.Length.CompareTo(other.ids.Length);
        }

        public override string ToString() => string.Join(".", ids);

        private static byte[] EncodeIds(uint[] ids)
        {
            if (ids.Length < 2 || ids[0] > 2 || (ids[0] < 2 && ids[1] >= 40))
            {
                throw new ArgumentException("An object identifier starts with 0, 1 or 2 and a second arc.", nameof(ids));
            }

            var bytes = new List<byte>();
            foreach (var id in new[] { (ulong)ids[0] * 40 + ids[1] }.Concat(ids.Skip(2).Select(id => (ulong)id)))
            {
                var arc = new List<byte> { (byte)(id & 0x7F) };
                for (var rest = id >> 7; rest > 0; rest >>= 7)
                {
                    arc.Insert(0, (byte)(0x80 | (rest & 0x7F)));
                }

                bytes.AddRange(arc);
            }

            return bytes.ToArray();
        }

        private static uint[] DecodeIds(byte[] content)
        {
            var arcs = new List<ulong>();
            ulong arc = 0;
            foreach (var b in content)
            {
                arc = (arc << 7) | (uint)(b & 0x7F);
                if ((b & 0x80) == 0)
                {
                    arcs.Add(arc);
                    arc = 0;
                }
            }

            if (arcs.Count == 0 || (content[content.Length - 1] & 0x80) != 0)
            {
                throw new SnmpException("Bad object identifier.");
            }

            var first = Math.Min(arcs[0] / 40, 2);
            return new[] { (uint)first, (uint)(arcs[0] - first * 40) }.Concat(arcs.Skip(1).Select(a => checked((uint)a))).ToArray();
        }
    }

    public sealed class Variable
    {
        public Variable(ObjectIdentifier id) : this(id, null)
        {
        }

        public Variable(ObjectIdentifier id, ISnmpData data)
        {
            Id = id ?? throw new ArgumentNullException(nameof(id));
            Data = data ?? new Null();
        }

        public ObjectIdentifier Id { get; }

        public ISnmpData Data { get; }

        internal ISnmpData ToSequence() => new Sequence(new[] { Id, Data });

        public override string ToString() => $"Variable: Id: {Id}; Data: {Data}";
    }

    public sealed class Sequence : ISnmpData
    {
        private readonly IList<ISnmpData> items;

        public Sequence(IEnumerable<ISnmpData> items)
        {
            this.items = items.ToList();
        }

        public SnmpType TypeCode => SnmpType.Sequence;

        public int Length => items.Count;

        public ISnmpData this[int index] => items[index];

        public byte[] ToBytes() => Ber.Encode(SnmpType.Sequence, items);
    }

    public static class DataFactory
    {
        public static ISnmpData CreateSnmpData(byte[] buffer)
        {
            var offset = 0;
            var (type, content) = Ber.Read(buffer, ref offset, buffer.Length);
            return Create(type, content);
        }

        internal static ISnmpData Create(SnmpType type, byte[] content)
        {
            switch (type)
            {
                case SnmpType.Integer32: return new Integer32(content);
                case SnmpType.OctetString: return new OctetString(content);
                case SnmpType.Null: return new Null();
                case SnmpType.ObjectIdentifier: return new ObjectIdentifier(content);
                case SnmpType.IPAddress: return new IP(content);
                case SnmpType.Counter32: return new Counter32(content);
                case SnmpType.Gauge32: return new Gauge32(content);
                case SnmpType.TimeTicks: return new TimeTicks(content);
                case SnmpType.Opaque: return new Opaque(content);
                case SnmpType.Counter64: return new Counter64(content);
                case SnmpType.NoSuchObject: return new NoSuchObject();
                case SnmpType.NoSuchInstance: return new NoSuchInstance();
                case SnmpType.EndOfMibView: return new EndOfMibView();
                case SnmpType.Sequence: return new Sequence(Ber.ReadAll(content).Select(item => Create(item.Type, item.Content)));
                default:
                    if (Enum.IsDefined(typeof(SnmpType), type) && (int)type >= 0xA0)
                    {
                        return Pdu.Decode(type, content);
                    }

                    throw new SnmpException("Unknown SNMP type 0x" + ((int)type).ToString("X2"));
            }
        }
    }
}

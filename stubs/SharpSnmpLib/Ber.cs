// Stand-in for the SNMP library that 002 (Ralnovex.Agent.Snmp) and 011 call (Lextm.SharpSnmpLib is not
// served): the SNMP data types, PDUs and messages with their BER encoding and decoding (X.690
// definite lengths), written from what those callers use. Sending is the caller's: 002's Manager.
using System;
using System.Collections.Generic;
using System.IO;

namespace Lextm.SharpSnmpLib
{
    /// <summary>
    /// BER tag-length-value reading and writing.
    /// </summary>
    internal static class Ber
    {
        public static byte[] Encode(SnmpType type, byte[] content)
        {
            var stream = new MemoryStream();
            stream.WriteByte((byte)type);
            WriteLength(stream, content.Length);
            stream.Write(content, 0, content.Length);
            return stream.ToArray();
        }

        public static byte[] Encode(SnmpType type, IEnumerable<ISnmpData> items)
        {
            var content = new MemoryStream();
            foreach (var item in items)
            {
                var bytes = item.ToBytes();
                content.Write(bytes, 0, bytes.Length);
            }

            return Encode(type, content.ToArray());
        }

        public static void WriteLength(Stream stream, int length)
        {
            if (length < 0x80)
            {
                stream.WriteByte((byte)length);
                return;
            }

            var bytes = new List<byte>();
            for (var rest = length; rest > 0; rest >>= 8)
            {
                bytes.Insert(0, (byte)rest);
            }

            stream.WriteByte((byte)(0x80 | bytes.Count));
            stream.Write(bytes.ToArray(), 0, bytes.Count);
        }

        /// <summary>
        /// Reads one element at offset: its tag and content, and moves offset past it.
        /// </summary>
        public static (SnmpType Type, byte[] Content) Read(byte[] buffer, ref int offset, int end)
        {
            if (offset + 2 > end)
            {
                throw new SnmpException("Truncated BER element.");
            }

            var type = (SnmpType)buffer[offset++];
            int length = buffer[offset++];
            if (length >= 0x80)
            {
                var count = length & 0x7F;
                if (count == 0 || count > 4 || offset + count > end)
                {
                    throw new SnmpException("Unsupported BER length.");
                }

                length = 0;
                for (var i = 0; i < count; i++)
                {
                    length = (length << 8) | buffer[offset++];
                }
            }

            if (length < 0 || offset + length > end)
            {
                throw new SnmpException("Truncated BER element.");
            }

            var content = new byte[length];
            Array.Copy(buffer, offset, content, 0, length);
            offset += length;
            return (type, content);
        }

        public static List<(SnmpType Type, byte[] Content)> ReadAll(byte[] content)
        {
            var items = new List<(SnmpType, byte[])>();
            for (var offset = 0; offset < content.Length;)
            {
                items.Add(Read(content, ref offset, content.Length));
            }

            return items;
        }

        public static byte[] SignedContent(long value)
        {
            var bytes = new List<byte>();
            do
            {
                bytes.Insert(0, (byte)value);
                value >>= 8;
            }
            while (!((value == 0 && (bytes[0] & 0x80) == 0) || (value == -1 && (bytes[0] & 0x80) != 0)));

            return bytes.ToArray();
        }

        public static byte[] UnsignedContent(ulong value)
        {
            var bytes = new List<byte>();
            do
            {
                bytes.Insert(0, (byte)value);
                value >>= 8;
            }
            while (value != 0);

            if ((bytes[0] & 0x80) != 0)
            {
                bytes.Insert(0, 0);
            }

            return bytes.ToArray();
        }

        public static long ReadSigned(byte[] content)
        {
            if (content.Length == 0 || content.Length > 8)
            {
                throw new SnmpException("Bad integer length.");
            }

            long value = (sbyte)content[0];
            for (var i = 1; i < content.Length; i++)
            {
                value = (value << 8) | content[i];
            }

            return value;
        }

        public static ulong ReadUnsigned(byte[] content)
        {
            if (content.Length == 0 || content.Length > 9 || (content.Length == 9 && content[0] != 0))
            {
                throw new SnmpException("Bad unsigned integer length.");
            }

            ulong value = 0;
            foreach (var b in content)
            {
                value = (value << 8) | b;
            }

            return value;
        }
    }

    /// <summary>
    /// A malformed SNMP message or value.
    /// </summary>
    public class SnmpException : Exception
    {
        public SnmpException(string message) : base(message)
        {
        }
    }
}

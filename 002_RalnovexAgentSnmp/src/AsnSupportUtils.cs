using System;

namespace Ralnovex.Agent.Snmp;

/// <summary>
/// Class containing functions to support asynchronous operations not provided by SharpSnmpLib
/// </summary>
public static class AsnSupportUtils
{
    // ASN.1 constants as defined in SharpSnmpLib
    private const byte AsnSequenceIdentifier = 48; // Sequence: 0x30
    public const byte AsnOctetStringIdentifier = 4; // Octet string: 0x4
                                                    
    /// <summary>
    /// Decodes an ASN.1 sequence, without the "SEQUENCE {} overhead
    /// <see href="https://github.com/lextm/sharpsnmplib/blob/master/Messaging/Security.cs#L93"/>
    /// </summary>
    /// <param name="data"></param>
    /// <returns></returns>
    /// <exception cref="ArgumentException"></exception>
    public static byte[] AsnSequenceDecodeRaw(byte[] data)
    {
        if (data == null || data.Length == 0)
        {
            throw new ArgumentException("Data cannot be null or empty in call to: AsnSequenceDecodeRaw method.");
        }

        // Only a SEQUENCE tag (0x30) is accepted here; any other tag is rejected before the length
        // bytes are read.
        if (data[0] != 48) // 0x30
        {
            throw new ArgumentException(string.Format("Data must be an ASN Sequence byte array in call to: {0} method. Was: {1}", "AsnSequenceDecodeRaw", data[0]));
        }

        (int raw, int headerLength) = AsnSequenceHeaderLength(data);

        // The result holds only the content bytes. The tag and length header are stripped.
        var result = new byte[raw];

        // The copy starts right after the tag and length bytes. If data is shorter than the
        // declared length, Array.Copy throws.
        Array.Copy(data, headerLength, result, 0, raw);
        
        return result;
    }
    
    /// <summary>
    /// Gets the headerLength
    /// <see href="https://github.com/lextm/sharpsnmplib/blob/master/Messaging/Security.cs#L107"/>
    /// </summary>
    /// <param name="data"></param>
    /// <returns></returns>
    /// <exception cref="InvalidOperationException"></exception>
    public static (int raw, int headerLength) AsnSequenceHeaderLength(byte[] data)
    {
        // data[1] is the first length byte. Index 0 is the tag, already checked by the caller.
        var length = data[1];
        int raw, headerLength;

        // Short form: a byte of 0-127 is the content length itself.
        if (length <= 127)
        {
            raw = length;
            headerLength = 1;
        }
        else if (length == 129)
        {
            // 0x81 means one further byte holds the length. For example, 30 81 C8 gives 200
            // content bytes.
            raw = data[2];
            headerLength = 2;
        }
        else if (length == 130)
        {
            // 0x82 means two big-endian bytes hold the length. For example, 30 82 01 00 gives 256
            // content bytes and a header length of 4. Longer forms are not supported and throw
            // below.
            raw = (data[2] << 8) | data[3];
            headerLength = 3;
        } 
        else
        {
            throw new InvalidOperationException("Invalid ASN.1 length encoding in call to: AsnSequenceHeaderLength method.");
        }

        // Adds the tag byte, so headerLength becomes the offset of the first content byte.
        headerLength++; // Always increment to return header length for next step
        return (raw, headerLength);
    }

    /// <summary>
    /// Gets the size of the ASN header based on the length of the data
    /// <see href="https://github.com/lextm/sharpsnmplib/blob/master/Messaging/Security.cs#L128-L139"/>
    /// </summary>
    /// <param name="valueLength">Length of data to be encoded</param>
    /// <returns>Returns the length of the prefixed header, this included both the ASN.1 type identifier and the encoding of the number of bytes defining the data length</returns>
    public static int AsnGetHeaderLength(int valueLength) {
		// Starts with one byte for the type identifier.
		var size = 1;

      // Below 128 the length fits in a single short-form byte.
      if (valueLength < 128) { 
         size++; 
      } else { 
         // The number of base-256 bytes needed for the length. For example, 200 needs 1 byte, so
         // the size is 3, and 300 needs 2 bytes, so the size is 4. The extra 1 on the next line is
         // the 0x81/0x82 marker byte.
         var arraySize = (int)Math.Ceiling(Math.Log(valueLength + 1, 256)); 
         size += 1 + arraySize;
      }

		return size;
    }
    
    /// <summary>
    /// Encodes an array of bytes as an ASN.1 sequence - Adds the 0x30 and bytes for the length of the array
    /// </summary>
    /// <param name="data"></param>
    /// <returns></returns>
    /// <exception cref="ArgumentException"></exception>
    public static byte[] AsnSequenceEncode(byte[] data)
    {
        if (data == null || data.Length == 0)
        {
            throw new ArgumentException("Data cannot be null or empty in call to: AsnSequenceEncode method.");
        }

        // 48 is the SEQUENCE tag (0x30).
        var result = AsnPrefixEncodeBytes(48, data); // asnSequenceIdentifier
        return result;
    }
    
    /// <summary>
    /// Encodes an array of bytes as an ASN.1 octet string - Adds the 0x4 and bytes for the length of the array
    /// </summary>
    /// <param name="data">The data to be encoded</param>
    /// <returns>Returns the array of bytes prefixed with the ASN.1 type identifer that define an octet string and the length of the data being encoded</returns>
    /// <exception cref="ArgumentException"></exception>
    public static byte[] AsnOctetStringEncode(byte[] data)
    {
        if (data == null || data.Length == 0)
        {
            throw new ArgumentException("Data cannot be null or empty in call to: AsnOctetStringEncode method.");
        }

        var result = AsnPrefixEncodeBytes(AsnOctetStringIdentifier, data);
        return result;
    }
    
    /// <summary>
    /// Encodes an array of bytes (<paramref name="data"/>) by adding a prefix determined by the identifier (<paramref name="asnPrefixId"/>)
    /// <see href="https://github.com/lextm/sharpsnmplib/blob/master/Messaging/Security.cs#L274-L287"/>
    /// </summary>
    /// <param name="asnPrefixId"></param>
    /// <param name="data"></param>
    /// <returns></returns>
    /// <exception cref="ArgumentException"></exception>
    private static byte[] AsnPrefixEncodeBytes(byte asnPrefixId, byte[] data)
    {
        if (data == null || data.Length == 0)
        {
            throw new ArgumentException("Data cannot be null or empty in call to: AsnPrefixEncodeBytes method.");
        }

        // The header is built from data.Length, so the header and body are always consistent.
        var head = AsnEncodeEncodePrefix(asnPrefixId, data);
        var all = new byte[data.Length + head.Length];

        Array.Copy(head, all, head.Length);
        Array.Copy(data, 0, all, head.Length, data.Length);

        return all;
    }

    /// <summary>
    /// Encodes statement
    /// <see href="https://github.com/lextm/sharpsnmplib/blob/master/Messaging/Security.cs#L289-L300"/>
    /// </summary>
    /// <param name="prefixIdentifier"></param>
    /// <param name="data"></param>
    /// <returns></returns>
    private static byte[] AsnEncodeEncodePrefix(byte prefixIdentifier, byte[] data)
    {
        var size = data.Length;
        if (size <= 127)
        {
            return [prefixIdentifier, (byte)size];
        }

        // Lengths 128-255 use 0x81 plus one byte. Larger lengths use 0x82 plus two big-endian
        // bytes, so only lengths up to 65535 are encoded correctly. For example, 300 becomes 04 82
        // 01 2C for an octet string.
        return size <= byte.MaxValue
            ? [prefixIdentifier, 0x81, (byte)size]
            : [prefixIdentifier, 0x82, (byte)(size >> 8), (byte)(size & byte.MaxValue)];
    }
}

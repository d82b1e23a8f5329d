/*
 * Converts between byte arrays and Ascii85 text. Each four bytes are packed big-endian into a
 * 32-bit value, which is written as five base-85 digits from '!' to 'u'. Encoding writes into the
 * caller's StringBuilder through Append, emitting 'z' for an all-zero full group and a shortened
 * final group. Decoding happens in the private TryParse, which adds up the digits of each group
 * and writes bytes to a MemoryStream through DecodeValue. It reports failure by returning null
 * together with an exception rather than throwing; Parse throws that exception and the public
 * TryParse discards it.
 */
using System;
using System.IO;
using System.Text;

namespace Ralnovex.Common.Utils
{
    public static class Base85Encoding
    {
        /// <summary>
        /// Place values for the five digits of a group, most significant first, indexed by the
        /// digit's position within the group.
        /// </summary>
        private static readonly uint[] powersOf85 = { 85 * 85 * 85 * 85, 85 * 85 * 85, 85 * 85, 85, 1 };

        private const char FirstCharacter = '!';
        private const char LastCharacter = 'u';

        public static string ToString(byte[] bytes)
        {
            if (bytes == null)
                throw new ArgumentNullException("bytes");

            // The capacity is only an estimate of five characters per four bytes; the builder
            // grows if more are written.
            var sb = new StringBuilder((bytes.Length * 5) / 4);
            Append(sb, bytes);

            return sb.ToString();
        }

        public static StringBuilder Append(StringBuilder sb, byte[] bytes)
        {
            if (sb == null)
                throw new ArgumentNullException("sb");

            if (bytes == null)
                throw new ArgumentNullException("bytes");

            int spaces = 0;
            uint current = 0;

            for (int i = 0; i < bytes.Length; i++)
            {
                byte b = bytes[i];

                // Bytes fill the value from the top: the first byte of a group lands in bits 24-31
                // and the fourth in bits 0-7.
                current |= (uint)b << ((24 - spaces * 8));
                spaces++;

                // Only a full group of four zero bytes becomes 'z'; a short final group of zeros
                // is written as digits.
                if (spaces == 4)
                {
                    // Special Case
                    if (current == 0)
                        sb.Append('z');
                    else
                        EncodeValue(sb, current, 0);

                    spaces = 0;
                    current = 0;
                }

            }

            // A final group of n bytes (1 to 3) keeps its missing low bytes at zero and emits n+1
            // digits; e.g. one byte gives two characters.
            if (spaces > 0)
                EncodeValue(sb, current, 4 - spaces);

            return sb;
        }

        /// <summary>
        /// Null or malformed input gives false with null results; an empty string gives true with
        /// an empty array.
        /// </summary>
        public static bool TryParse(string encoded, out byte[] results)
        {
            Exception e;
            results = TryParse(encoded, out e);
            return results != null;
        }

        public static byte[] Parse(string encoded)
        {
            Exception e;
            var result = TryParse(encoded, out e);
            // The exception comes from the private TryParse, so null input throws
            // ArgumentNullException and malformed input throws FormatException.
            if (result == null)
                throw e;

            return result;
        }

        private static byte[] TryParse(string encoded, out Exception exception)
        {
            if (encoded == null)
            {
                exception = new ArgumentNullException("encoded");
                return null;
            }

            // Empty input is valid and decodes to the shared empty byte array.
            if (encoded.Length == 0)
            {
                exception = null;
                return Empty<byte>.Array;
            }

            // Capacity is estimated at four bytes per five characters, which is exact for input
            // made only of full five-character groups.
            using (var stream = new MemoryStream((encoded.Length * 4) / 5))
            {
                int spaces = 0;
                uint current = 0;

                foreach (var c in encoded)
                {
                    // 'z' counts only between groups; inside a group it reaches the range check
                    // and is rejected, because it lies above 'u'.
                    if (c == 'z' && spaces == 0)
                    {
                        DecodeValue(stream, current, 0);
                        continue;
                    }

                    if (c < FirstCharacter || c > LastCharacter)
                    {
                        exception = new FormatException(string.Format("Invalid character '{0}' in Ascii85 block.", c));
                        return null;
                    }

                    try
                    {
                        // The addition is checked, so an overflow while adding a digit becomes a
                        // FormatException instead of a wrapped value.
                        current = checked(current + (uint)unchecked(powersOf85[spaces] * (c - FirstCharacter)));
                    }
                    catch (OverflowException ex)
                    {
                        exception = new FormatException("The current group of characters decodes to a value greater than UInt32.MaxValue.", ex);
                        return null;
                    }

                    spaces++;

                    if (spaces == 5)
                    {
                        DecodeValue(stream, current, 0);
                        spaces = 0;
                        current = 0;
                    }
                }

                // A lone trailing character cannot carry a whole byte, so it is rejected.
                if (spaces == 1)
                {
                    exception = new FormatException("The final Ascii85 block must contain more than one character.");
                    return null;
                }

                if (spaces > 1)
                {
                    // Missing digits are filled with the top digit 84 ('u'), which rounds the
                    // value up so the dropped low bits cannot lower the kept bytes; e.g. two
                    // trailing characters fill positions 2-4 and decode to one byte.
                    for (int i = spaces; i < 5; i++)
                    {
                        try
                        {
                            current = checked(current + (84u * powersOf85[i]));
                        }
                        catch (OverflowException ex)
                        {
                            exception = new FormatException("The current group of characters decodes to a value greater than UInt32.MaxValue.", ex);
                            return null;
                        }

                    }

                    DecodeValue(stream, current, 5 - spaces);
                }

                exception = null;
                // When the written bytes exactly fill the stream's buffer, that buffer is returned
                // without copying; otherwise ToArray copies just the written bytes.
                return stream.Length == stream.Capacity ? stream.GetBuffer() : stream.ToArray();
            }
        }

        /// <summary>
        /// Produces five digits by repeated division by 85, filling from the last position, then
        /// cuts paddingBytes digits from the end so the leading ones remain.
        /// </summary>
        private static void EncodeValue(StringBuilder sb, uint value, int paddingBytes)
        {
            char[] array = new char[5];

            for (int i = 4; i >= 0; i--)
            {
                array[i] = (char)((value % 85) + FirstCharacter);
                value /= 85;
            }

            if (paddingBytes != 0)
                Array.Resize(ref array, 5 - paddingBytes);

            sb.Append(array);
        }

        /// <summary>
        /// Writes the value's bytes from the most significant down, stopping paddingChars bytes
        /// early; 3 writes one byte and 0 writes all four.
        /// </summary>
        private static void DecodeValue(Stream stream, uint value, int paddingChars)
        {
            stream.WriteByte((byte)(value >> 24));

            if (paddingChars != 3)
            {
                stream.WriteByte((byte)((value >> 16) & 0xFFu));

                if (paddingChars != 2)
                {
                    stream.WriteByte((byte)((value >> 8) & 0xFFu));

                    if (paddingChars != 1)
                        stream.WriteByte((byte)(value & 0xFFu));
                }
            }
        }
    }
}

using System;

namespace Ralnovex.Common.Utils
{
    /// <summary>
    /// Implementation of Base32 as defined in RFC 4648
    /// </summary>
    public static class Base32Encoding
    {
        /// <summary>
        /// Defines the characters in the base32 alphabet
        /// </summary>
        private static readonly char[] base32Alphabet = "ABCDEFGHIJKLMNOPQRSTUVWXYZ234567".ToCharArray();

        /// <summary>
        /// Encodes a byte array to a string.
        /// </summary>
        /// <param name="bytes">The bytes to encode.</param>
        /// <param name="usePadding">If set to true, adds trailing padding charactes to the string.</param>
        /// <returns>The Base32 representation of the byte array.</returns>
        public static string ToString(byte[] bytes, bool usePadding = true)
        {
            if (bytes == null)
            {
                throw new ArgumentNullException("bytes");
            }

            if (bytes.Length == 0)
            {
                throw new ArgumentException("Array of bytes cannot be empty.", "bytes");
            }

            char[] alphabet = base32Alphabet;
            // Every 5 input bytes become 8 characters, rounded up to a whole block. For example, 6
            // bytes give ceil(1.2) * 8 = 16 slots.
            char[] buffer = new char[(int)Math.Ceiling(bytes.Length / 5d) * 8];
            int value = 0, bufferCount = 0;
            // currentIndex counts the bits still free in the pending 5-bit group; it starts at a
            // full group of 5.
            int currentIndex = 5;

            foreach (byte currentByte in bytes)
            {
                // This completes the pending group with the top bits of the byte. The earlier
                // leftover in value already sits in the high positions.
                value |= currentByte >> 8 - currentIndex;
                buffer[bufferCount++] = alphabet[value];

                // When fewer than 4 bits were free, the byte still holds at least 5 unused bits,
                // so a second character is emitted from this same byte.
                if (currentIndex < 4)
                {
                    value = currentByte >> 3 - currentIndex & 0x1F;
                    buffer[bufferCount++] = alphabet[value];

                    currentIndex += 5;
                }

                currentIndex -= 3;
                // The remaining low bits of the byte are kept, left-aligned within 5 bits, as the
                // start of the next group.
                value = currentByte << currentIndex & 0x1F;
            }

            // Leftover bits from the last byte go out as one final character. Padding is added
            // only when the output is not a whole 8-character block.
            if (bufferCount < buffer.Length)
            {
                buffer[bufferCount++] = alphabet[value];

                if (usePadding)
                {
                    while (bufferCount < buffer.Length)
                    {
                        buffer[bufferCount++] = '=';
                    }
                }
            }

            return new string(buffer, 0, bufferCount);
        }

        /// <summary>
        /// Parses the specified input string and returns the byte array represented by the string.
        /// </summary>
        /// <param name="input">The input string to parse.</param>
        /// <returns>A byte array with the data represented by the input string.</returns>
        /// <exception cref="System.ArgumentNullException">If input is null.</exception>
        /// <exception cref="System.FormatException">If input is not valid base32.</exception>
        public static byte[] Parse(string input)
        {
            if (input == null)
            {
                throw new ArgumentNullException("input");
            }

            if (input.Length == 0)
            {
                throw new FormatException("Input is not base 32 encoded.");
            }

            byte[] bytes;
            if (TryParse(input, out bytes))
            {
                return bytes;
            }

            throw new FormatException("Input is not base 32 encoded.");
        }

        /// <summary>
        /// Tries to parse the specified input string and gets the byte array represented by the string.
        /// </summary>
        /// <param name="input">The input string to parse.</param>
        /// <param name="bytes">A byte array from the string representation for output.</param>
        /// <returns>true if the string was base32 encoded and parsable. Else false.</returns>
        public static bool TryParse(string input, out byte[] bytes)
        {
            return TryParse(input, 0, input.Length, out bytes);
        }

        /// <summary>
        /// Tries to parse the specified input string and gets the byte array represented by the string.
        /// </summary>
        /// <param name="input">The input string to parse.</param>
        /// <param name="offset">The zero-based position in the input string to begin parsing.</param>
        /// <param name="count">The number of characters in the input string to parse.</param>
        /// <param name="bytes">A byte array from the string representation for output.</param>
        /// <returns>true if the string was base32 encoded and parsable. Else false.</returns>
        /// <exception cref="System.ArgumentOutOfRangeException">offset or count is outside the available input range.</exception>
        /// <remarks>
        /// The partial parsing of base32 blocks with a relative position defined with offset and count is not optimized for multiple parsing within a
        /// large block of text. The characters outside the specified range offset and range size will not be validated,
        /// thus parsing a part of a block with bad characters outside the specified range will be a success.
        /// </remarks>
        public static bool TryParse(string input, int offset, int count, out byte[] bytes)
        {
            if (count < 0)
            {
                // Checking count first keeps the offset test below from being thrown off by a
                // negative count.
                throw new ArgumentOutOfRangeException("count", count, "Count must be positive.");
            }

            if (offset < 0 || offset > input.Length - count)
            {
                throw new ArgumentOutOfRangeException("offset", offset, "Offset must be positive and not more than input length minus count.");
            }

            if (count == 0)
            {
                bytes = null;
                return false;
            }

            // Calculate end of input
            int endOfInput = offset + count - 1;
            // Trailing '=' signs are stripped before decoding. An input made only of '=' ends up
            // with a length of zero.
            while (endOfInput >= offset && input[endOfInput] == '=')
            {
                endOfInput--;
            }

            // Length calculation using padding
            endOfInput = endOfInput - offset + 1;
            if (endOfInput != count)
            {
                // If we have padding characters they must be within the allowed number (6) and the string length must have a valid length (divisible by 8)
                if (count - endOfInput > 6 || count % 8 != 0)
                {
                    bytes = null;
                    return false;
                }
            }

            // Output buffer is based on the base character length of the string
            var decodedLength = endOfInput * 5 / 8;
            byte[] buffer = new byte[decodedLength];

            // Target byte and the current bit mask within the target byte. We allocated it with the count, thereby we will never expand the value, so we can skip this check.
            byte nextByte = 0;
            // bitMask is the number of bits still empty in nextByte, counting down from 8.
            byte bitMask = 8;
            var numberOfBytes = 0;

            // Parse array as long as we have data (and stop if we encounter bad data)
            endOfInput += offset;
            while (offset < endOfInput)
            {
                // Conver the current character to a base 32 value (0-31)
                char ch = input[offset];
                int charValue = CharToValue(ch);
                if (charValue == -1)
                {
                    bytes = null;
                    return false;
                }

                if (bitMask > 5)
                {
                    // If the current target byte can accomodate the whole base32 value, we just add it.
                    int shift = bitMask - 5;
                    nextByte |= (byte)(charValue << shift);
                    bitMask -= 5;
                }
                else
                {
                    // Otherwise we need to add the beginning of it to the last bits of the current character as to fit it into the target byte, before we start the next target byte
                    int bitsToSaveForNextByte = 5 - bitMask;
                    byte mask = (byte)(charValue >> bitsToSaveForNextByte);
                    nextByte |= mask;
                    buffer[numberOfBytes++] = nextByte;

                    // Prepare the next byte with the spill over
                    nextByte = (byte)(charValue << 8 - bitsToSaveForNextByte);
                    // A new byte was started with 8 - bitsToSaveForNextByte bits already used. Net
                    // of the 5 consumed, the free count rises by 3.
                    bitMask += 3;
                }

                offset++;
            }

            // If we didnt finish reading the input in whole output bytes, we need to add the current, incomplete output byte to our output (and pad it with zeros in the end).
            if (numberOfBytes != decodedLength)
            {
                buffer[numberOfBytes] = nextByte;
            }

            bytes = buffer;
            return true;
        }

        /// <summary>
        /// Gets the value represented by a certain chcracter (0-31) or -1 for invalid character.
        /// </summary>
        /// <param name="ch">The character to get the value for.</param>
        /// <returns>The value of the character (0-31), else -1.</returns>
        private static int CharToValue(char ch)
        {
            if (ch >= 'A' && ch <= 'Z')
            {
                return ch - 'A';
            }

            if (ch >= '2' && ch <= '7')
            {
                return ch - '2' + 26;
            }

            // Lowercase is accepted and decodes to the same value as uppercase.
            if (ch >= 'a' && ch <= 'z')
            {
                return ch - 'a';
            }

            return -1;
        }
    }
}

using System;
using System.Numerics;

namespace TorteTro
{
    /// <summary>
    /// Encodes and decodes value types to and from byte arrays with big endian encoding.
    /// </summary>
    public static class BigEndianConverter
    {
        /// <summary>
        /// Returns the specified 16-bit signed integer value as an array of bytes.
        /// </summary>
        /// <param name="value">The number to convert.</param>
        public static byte[] GetBytes(short value)
        {
            // For 0x0102 this returns {0x01, 0x02}.
            var bytes = BitConverter.GetBytes(value);

            // return in big endian byte order
            Array.Reverse(bytes);

            return bytes;
        }

        /// <summary>
        /// Returns the specified 32-bit signed integer value as an array of bytes.
        /// </summary>
        /// <param name="value">The number to convert.</param>
        public static byte[] GetBytes(int value)
        {
            var bytes = BitConverter.GetBytes(value);

            // return in big endian byte order
            Array.Reverse(bytes);

            return bytes;
        }

        /// <summary>
        /// Returns the specified 64-bit signed integer value as an array of bytes.
        /// </summary>
        /// <param name="value">The number to convert.</param>
        public static byte[] GetBytes(long value)
        {
            // For 258 this returns {0, 0, 0, 0, 0, 0, 1, 2}. ApplicationIdentifier strips the
            // leading zeros before use.
            var bytes = BitConverter.GetBytes(value);

            // return in big endian byte order
            Array.Reverse(bytes);

            return bytes;
        }

        /// <summary>
        /// Returns the specified 16-bit unsigned integer value as an array of bytes.
        /// </summary>
        /// <param name="value">The number to convert.</param>
        public static byte[] GetBytes(ushort value)
        {
            var bytes = BitConverter.GetBytes(value);

            // return in big endian byte order
            Array.Reverse(bytes);

            return bytes;
        }

        /// <summary>
        /// Returns the specified 32-bit unsigned integer value as an array of bytes.
        /// </summary>
        /// <param name="value">The number to convert.</param>
        public static byte[] GetBytes(uint value)
        {
            var bytes = BitConverter.GetBytes(value);

            // return in big endian byte order
            Array.Reverse(bytes);

            return bytes;
        }

        /// <summary>
        /// Returns the specified 64-bit unsigned integer value as an array of bytes.
        /// </summary>
        /// <param name="value">The number to convert.</param>
        public static byte[] GetBytes(ulong value)
        {
            var bytes = BitConverter.GetBytes(value);

            // return in big endian byte order
            Array.Reverse(bytes);

            return bytes;
        }

        /// <summary>
        /// Returns the specified single-precision floating point value as an array of bytes.
        /// </summary>
        /// <param name="value">The number to convert.</param>
        public static byte[] GetBytes(float value)
        {
            var bytes = BitConverter.GetBytes(value);

            // return in big endian byte order
            Array.Reverse(bytes);

            return bytes;
        }

        /// <summary>
        /// Returns the specified double-precision floating point value as an array of bytes.
        /// </summary>
        /// <param name="value">The number to convert.</param>
        public static byte[] GetBytes(double value)
        {
            var bytes = BitConverter.GetBytes(value);

            // return in big endian byte order
            Array.Reverse(bytes);

            return bytes;
        }

        /// <summary>
        /// Converts an array of big endian bytes to an unsigned 16-bit integer.
        /// </summary>
        /// <param name="value">The byte array.</param>
        public static ushort ToUInt16(byte[] value)
        {
            // The variable-length unsigned readers accept any non-empty length. A zero byte is
            // appended after reversal, in the most significant position, so BigInteger reads the
            // value as non-negative: {0xFF, 0xFF} becomes 65535 rather than -1.
            var littleEndian = ToLittleEndian(value, true);
            var bigInteger = new BigInteger(littleEndian);

            // A value too large for ushort, such as one with three significant bytes, throws
            // OverflowException from the explicit BigInteger conversion.
            return (ushort)bigInteger;
        }

        /// <summary>
        /// Converts an array of big endian bytes to an unsigned 16-bit integer.
        /// </summary>
        /// <param name="value">The byte array.</param>
        /// <param name="startIndex">The start index.</param>
        public static ushort ToUInt16(byte[] value, int startIndex)
        {
            // Reads exactly two bytes starting at startIndex and ignores any bytes after them. The
            // reversed copy starts at index 0, so it is read from 0.
            var littleEndian = BitConverter.IsLittleEndian ? ToLittleEndian(value, startIndex, sizeof(ushort), false) : value;

            return BitConverter.ToUInt16(littleEndian, 0);
        }

        /// <summary>
        /// Converts an array of big endian bytes to an unsigned 32-bit integer.
        /// </summary>
        /// <param name="value">The byte array.</param>
        public static uint ToUInt32(byte[] value)
        {
            // Uses the same zero prefix as ToUInt16, so {0x80, 0, 0, 0} gives 2147483648 and the
            // single byte {0x05} gives 5.
            var littleEndian = ToLittleEndian(value, true);
            var bigInteger = new BigInteger(littleEndian);

            return (uint)bigInteger;
        }

        /// <summary>
        /// Converts an array of big endian bytes to an unsigned 32-bit integer.
        /// </summary>
        /// <param name="value">The byte array.</param>
        /// <param name="startIndex">The start index.</param>
        public static uint ToUInt32(byte[] value, int startIndex)
        {
            var littleEndian = BitConverter.IsLittleEndian ? ToLittleEndian(value, startIndex, sizeof(uint), false) : value;

            return BitConverter.ToUInt32(littleEndian, 0);
        }

        /// <summary>
        /// Converts an array of big endian bytes to an unsigned 64-bit integer.
        /// </summary>
        /// <param name="value">The byte array.</param>
        public static ulong ToUInt64(byte[] value)
        {
            // Eight 0xFF bytes give 18446744073709551615. The prefix keeps the value within ulong
            // range instead of reading it as -1.
            var littleEndian = ToLittleEndian(value, true);
            var bigInteger = new BigInteger(littleEndian);

            return (ulong)bigInteger;
        }

        /// <summary>
        /// Converts an array of big endian bytes to an unsigned 64-bit integer.
        /// </summary>
        /// <param name="value">The byte array.</param>
        /// <param name="startIndex">The start index.</param>
        public static ulong ToUInt64(byte[] value, int startIndex)
        {
            var littleEndian = BitConverter.IsLittleEndian ? ToLittleEndian(value, startIndex, sizeof(ulong), false) : value;

            return BitConverter.ToUInt64(littleEndian, 0);
        }

        /// <summary>
        /// Converts an array of big endian bytes to an 16-bit signed integer.
        /// </summary>
        /// <param name="value">The byte array.</param>
        public static short ToInt16(byte[] value)
        {
            // There is no zero prefix, so the top bit of the first byte is the sign and the value
            // sign-extends from the array's own width: {0xFF, 0xFE} gives -2 and {0x80} gives
            // -128.
            var littleEndian = ToLittleEndian(value, false);
            var bigInteger = new BigInteger(littleEndian);

            // A value outside the short range throws OverflowException from the explicit
            // conversion.
            return (short)bigInteger;
        }

        /// <summary>
        /// Converts an array of big endian bytes to an 16-bit signed integer.
        /// </summary>
        /// <param name="value">The byte array.</param>
        /// <param name="startIndex">The start index.</param>
        public static short ToInt16(byte[] value, int startIndex)
        {
            var littleEndian = BitConverter.IsLittleEndian ? ToLittleEndian(value, startIndex, sizeof(short), false) : value;

            return BitConverter.ToInt16(littleEndian, 0);
        }

        /// <summary>
        /// Converts an array of big endian bytes to an 32-bit signed integer.
        /// </summary>
        /// <param name="value">The byte array.</param>
        public static int ToInt32(byte[] value)
        {
            var littleEndian = ToLittleEndian(value, false);
            var bigInteger = new BigInteger(littleEndian);

            return (int)bigInteger;
        }

        /// <summary>
        /// Converts an array of big endian bytes to an 32-bit signed integer.
        /// </summary>
        /// <param name="value">The byte array.</param>
        /// <param name="startIndex">The start index.</param>
        public static int ToInt32(byte[] value, int startIndex)
        {
            var littleEndian = BitConverter.IsLittleEndian ? ToLittleEndian(value, startIndex, sizeof(int), false) : value;

            return BitConverter.ToInt32(littleEndian, 0);
        }

        /// <summary>
        /// Converts an array of big endian bytes to an 64-bit signed integer.
        /// </summary>
        /// <param name="value">The byte array.</param>
        public static long ToInt64(byte[] value)
        {
            // ApplicationIdentifier passes arrays whose first byte is zero, so its results are
            // never negative here.
            var littleEndian = ToLittleEndian(value, false);
            var bigInteger = new BigInteger(littleEndian);

            return (long)bigInteger;
        }

        /// <summary>
        /// Converts an array of big endian bytes to an 64-bit signed integer.
        /// </summary>
        /// <param name="value">The byte array.</param>
        /// <param name="startIndex">The start index.</param>
        public static long ToInt64(byte[] value, int startIndex)
        {
            var littleEndian = BitConverter.IsLittleEndian ? ToLittleEndian(value, startIndex, sizeof(long), false) : value;

            return BitConverter.ToInt64(littleEndian, 0);
        }

        /// <summary>
        /// Converts an array of big endian bytes to an a floating point number.
        /// </summary>
        /// <param name="value">The byte array.</param>
        /// <exception cref="ArgumentNullException"><paramref name="value"/> is <see langword="null"/>.</exception>
        /// <exception cref="ArgumentException">The length of <paramref name="value"/> is not 4 or 8 bytes.</exception>
        public static float ToSingle(byte[] value)
        {
            if (value == null) throw new ArgumentNullException("value");

            // Only 4- or 8-byte arrays are valid. An 8-byte value is narrowed to float, losing
            // precision, and becomes infinity if it is beyond float's range.
            switch (value.Length)
            {
                case sizeof(float):
                    return ToSingle(value, 0);

                case sizeof(double):
                    return (float)ToDouble(value, 0);
                    
                default:
                    throw new ArgumentException("Value array must contain either " + sizeof(float) + " or " + sizeof(double) + " bytes.");
            }
        }

        /// <summary>
        /// Converts an array of big endian bytes to a single-precision floating point number.
        /// </summary>
        /// <param name="value">The byte array.</param>
        /// <param name="startIndex">The start index.</param>
        public static float ToSingle(byte[] value, int startIndex)
        {
            var littleEndian = BitConverter.IsLittleEndian ? ToLittleEndian(value, startIndex, sizeof(float), false) : value;

            return BitConverter.ToSingle(littleEndian, 0);
        }

        /// <summary>
        /// Converts an array of big endian bytes to an a floating point number.
        /// </summary>
        /// <param name="value">The byte array.</param>
        /// <exception cref="ArgumentNullException"><paramref name="value"/> is <see langword="null"/>.</exception>
        /// <exception cref="ArgumentException">The length of <paramref name="value"/> is not 4 or 8 bytes.</exception>
        public static double ToDouble(byte[] value)
        {
            if (value == null) throw new ArgumentNullException("value");

            switch (value.Length)
            {
                case sizeof(float):
                    // A 4-byte value widens to double exactly.
                    return ToSingle(value, 0);

                case sizeof(double):
                    return ToDouble(value, 0);
                    
                default:
                    throw new ArgumentException("Value array must contain either " + sizeof(float) + " or " + sizeof(double) + " bytes.");
            }
        }

        /// <summary>
        /// Converts an array of big endian bytes to a double-precision floating point number.
        /// </summary>
        /// <param name="value">The byte array.</param>
        /// <param name="startIndex">The start index.</param>
        public static double ToDouble(byte[] value, int startIndex)
        {
            var littleEndian = BitConverter.IsLittleEndian ? ToLittleEndian(value, startIndex, sizeof(double), false) : value;

            return BitConverter.ToDouble(littleEndian, 0);
        }

        private static byte[] ToLittleEndian(byte[] value, bool zeroBytePrefix)
        {
            if (value == null) throw new ArgumentNullException("value");

            return ToLittleEndian(value, 0, value.Length, zeroBytePrefix);
        }

        /// <summary>
        /// Copies length bytes from startIndex and reverses them. When zeroBytePrefix is set, one
        /// extra trailing byte is left for the sign.
        /// </summary>
        private static byte[] ToLittleEndian(byte[] value, int startIndex, int length, bool zeroBytePrefix)
        {
            if (value == null) throw new ArgumentNullException("value");
            // Empty arrays are rejected, so the variable-length readers throw ArgumentException on
            // empty input.
            if (value.Length == 0) throw new ArgumentException("The value array cannot be empty.", "value");
            if (startIndex < 0 || startIndex >= value.Length) throw new ArgumentOutOfRangeException("startIndex", "startIndex was out of range. Must be non-negative and within the bounds of the array.");
            // Requires length bytes from startIndex, so a 4-byte array with startIndex 1 and
            // length 4 fails because 1 > 4 - 4.
            if (startIndex > value.Length - length) throw new ArgumentException("Value array is not long enough to obtain" + length + " bytes from it. Check startIndex and value array length.", "startIndex");

            // little endian array length might be 1 byte longer than big endian, if we need to add a zero byte prefix.
            var littleEndianLength = length + (zeroBytePrefix ? 1 : 0);
            // The new array is zero-filled, so the optional extra byte is already 0.
            var littleEndian = new byte[littleEndianLength];
            
            Array.Copy(value, startIndex, littleEndian, 0, length);
            // Only the copied bytes are reversed, so the zero prefix stays last, where BigInteger
            // treats it as the most significant byte.
            Array.Reverse(littleEndian, 0, length);

            return littleEndian;
        }
    }
}

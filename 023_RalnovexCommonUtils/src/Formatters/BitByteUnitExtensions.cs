using System;

namespace Ralnovex.Common.Utils.Formatters
{
    /// <summary>
    /// Provides the ability to use the <see cref="BitByteUnit"/> modifier without explicitly
    /// interfacing with the format info instance.
    /// </summary>
    public static class BitByteUnitExtensions
    {
        /// <summary>
        /// Returns a string of type <see cref="BitByteUnit"/>.
        /// </summary>
        /// <param name="value"></param>
        /// <param name="format">
        /// "B" - decimal, divisible by 1000
        /// "b" - ditto, use lowercase symbols
        /// "K" - binary, divisible by 1024, etc
        /// "k" - ditto, use lowercase symbols
        /// Null or any other character indicates raw, unformatted output.
        /// </param>
        /// <param name="provider">
        /// Defines the radix to use: if the radix is base 10, the number will be written in unsigned decimal. If the
        /// radix is base 16, the number will be writen in uppercase hexadecimal.
        /// </param>
        public static string ToBitByteUnitString(this sbyte value, string format = null,
            IFormatProvider provider = null)
        {
            // Every overload forwards the value, the format and the provider unchanged to the same
            // formatter. Changes to formatting belong there, so all the overloads stay alike.
            return BitByteUnitFormatInfo.GetInstance(provider).Format(format, value);
        }

        /// <summary>
        /// Returns a string of type <see cref="BitByteUnit"/>.
        /// </summary>
        /// <param name="value"></param>
        /// <param name="format">
        /// "B" - decimal, divisible by 1000
        /// "b" - ditto, use lowercase symbols
        /// "K" - binary, divisible by 1024, etc
        /// "k" - ditto, use lowercase symbols
        /// Null or any other character indicates raw, unformatted output.
        /// </param>
        /// <param name="provider">
        /// Defines the radix to use: if the radix is base 10, the number will be written in unsigned decimal. If the
        /// radix is base 16, the number will be writen in uppercase hexadecimal.
        /// </param>
        public static string ToBitByteUnitString(this byte value, string format = null, IFormatProvider provider = null)
        {
            return BitByteUnitFormatInfo.GetInstance(provider).Format(format, value);
        }

        /// <summary>
        /// Returns a string of type <see cref="BitByteUnit"/>.
        /// </summary>
        /// <param name="value"></param>
        /// <param name="format">
        /// "B" - decimal, divisible by 1000
        /// "b" - ditto, use lowercase symbols
        /// "K" - binary, divisible by 1024, etc
        /// "k" - ditto, use lowercase symbols
        /// Null or any other character indicates raw, unformatted output.
        /// </param>
        /// <param name="provider">
        /// Defines the radix to use: if the radix is base 10, the number will be written in unsigned decimal. If the
        /// radix is base 16, the number will be writen in uppercase hexadecimal.
        /// </param>
        public static string ToBitByteUnitString(this short value, string format = null, IFormatProvider provider = null)
        {
            return BitByteUnitFormatInfo.GetInstance(provider).Format(format, value);
        }

        /// <summary>
        /// Returns a string of type <see cref="BitByteUnit"/>.
        /// </summary>
        /// <param name="value"></param>
        /// <param name="format">
        /// "B" - decimal, divisible by 1000
        /// "b" - ditto, use lowercase symbols
        /// "K" - binary, divisible by 1024, etc
        /// "k" - ditto, use lowercase symbols
        /// Null or any other character indicates raw, unformatted output.
        /// </param>
        /// <param name="provider">
        /// Defines the radix to use: if the radix is base 10, the number will be written in unsigned decimal. If the
        /// radix is base 16, the number will be writen in uppercase hexadecimal.
        /// </param>
        public static string ToBitByteUnitString(this ushort value, string format = null,
            IFormatProvider provider = null)
        {
            return BitByteUnitFormatInfo.GetInstance(provider).Format(format, value);
        }

        /// <summary>
        /// Returns a string of type <see cref="BitByteUnit"/>.
        /// </summary>
        /// <param name="value"></param>
        /// <param name="format">
        /// "B" - decimal, divisible by 1000
        /// "b" - ditto, use lowercase symbols
        /// "K" - binary, divisible by 1024, etc
        /// "k" - ditto, use lowercase symbols
        /// Null or any other character indicates raw, unformatted output.
        /// </param>
        /// <param name="provider">
        /// Defines the radix to use: if the radix is base 10, the number will be written in unsigned decimal. If the
        /// radix is base 16, the number will be writen in uppercase hexadecimal.
        /// </param>
        public static string ToBitByteUnitString(this int value, string format = null, IFormatProvider provider = null)
        {
            return BitByteUnitFormatInfo.GetInstance(provider).Format(format, value);
        }

        /// <summary>
        /// Returns a string of type <see cref="BitByteUnit"/>.
        /// </summary>
        /// <param name="value"></param>
        /// <param name="format">
        /// "B" - decimal, divisible by 1000
        /// "b" - ditto, use lowercase symbols
        /// "K" - binary, divisible by 1024, etc
        /// "k" - ditto, use lowercase symbols
        /// Null or any other character indicates raw, unformatted output.
        /// </param>
        /// <param name="provider">
        /// Defines the radix to use: if the radix is base 10, the number will be written in unsigned decimal. If the
        /// radix is base 16, the number will be writen in uppercase hexadecimal.
        /// </param>
        public static string ToBitByteUnitString(this uint value, string format = null, IFormatProvider provider = null)
        {
            return BitByteUnitFormatInfo.GetInstance(provider).Format(format, value);
        }

        /// <summary>
        /// Returns a string of type <see cref="BitByteUnit"/>.
        /// </summary>
        /// <param name="value"></param>
        /// <param name="format">
        /// "B" - decimal, divisible by 1000
        /// "b" - ditto, use lowercase symbols
        /// "K" - binary, divisible by 1024, etc
        /// "k" - ditto, use lowercase symbols
        /// Null or any other character indicates raw, unformatted output.
        /// </param>
        /// <param name="provider">
        /// Defines the radix to use: if the radix is base 10, the number will be written in unsigned decimal. If the
        /// radix is base 16, the number will be writen in uppercase hexadecimal.
        /// </param>
        public static string ToBitByteUnitString(this long value, string format = null, IFormatProvider provider = null)
        {
            return BitByteUnitFormatInfo.GetInstance(provider).Format(format, value);
        }

        /// <summary>
        /// Returns a string of type <see cref="BitByteUnit"/>.
        /// </summary>
        /// <param name="value"></param>
        /// <param name="format">
        /// "B" - decimal, divisible by 1000
        /// "b" - ditto, use lowercase symbols
        /// "K" - binary, divisible by 1024, etc
        /// "k" - ditto, use lowercase symbols
        /// Null or any other character indicates raw, unformatted output.
        /// </param>
        /// <param name="provider">
        /// Defines the radix to use: if the radix is base 10, the number will be written in unsigned decimal. If the
        /// radix is base 16, the number will be writen in uppercase hexadecimal.
        /// </param>
        public static string ToBitByteUnitString(this ulong value, string format = null, IFormatProvider provider = null)
        {
            return BitByteUnitFormatInfo.GetInstance(provider).Format(format, value);
        }

        /// <summary>
        /// Returns a string of type <see cref="BitByteUnit"/>.
        /// </summary>
        /// <param name="value"></param>
        /// <param name="format">
        /// "B" - decimal, divisible by 1000
        /// "b" - ditto, use lowercase symbols
        /// "K" - binary, divisible by 1024, etc
        /// "k" - ditto, use lowercase symbols
        /// Null or any other character indicates raw, unformatted output.
        /// </param>
        /// <param name="provider">
        /// Defines the radix to use: if the radix is base 10, the number will be written in unsigned decimal. If the
        /// radix is base 16, the number will be writen in uppercase hexadecimal.
        /// </param>
        public static string ToBitByteUnitString(this float value, string format = null, IFormatProvider provider = null)
        {
            return BitByteUnitFormatInfo.GetInstance(provider).Format(format, value);
        }

        /// <summary>
        /// Returns a string of type <see cref="BitByteUnit"/>.
        /// </summary>
        /// <param name="value"></param>
        /// <param name="format">
        /// "B" - decimal, divisible by 1000
        /// "b" - ditto, use lowercase symbols
        /// "K" - binary, divisible by 1024, etc
        /// "k" - ditto, use lowercase symbols
        /// Null or any other character indicates raw, unformatted output.
        /// </param>
        /// <param name="provider">
        /// Defines the radix to use: if the radix is base 10, the number will be written in unsigned decimal. If the
        /// radix is base 16, the number will be writen in uppercase hexadecimal.
        /// </param>
        public static string ToBitByteUnitString(this double value, string format = null,
            IFormatProvider provider = null)
        {
            return BitByteUnitFormatInfo.GetInstance(provider).Format(format, value);
        }

        /// <summary>
        /// Returns a string of type <see cref="BitByteUnit"/>.
        /// </summary>
        /// <param name="value"></param>
        /// <param name="format">
        /// "B" - decimal, divisible by 1000
        /// "b" - ditto, use lowercase symbols
        /// "K" - binary, divisible by 1024, etc
        /// "k" - ditto, use lowercase symbols
        /// Null or any other character indicates raw, unformatted output.
        /// </param>
        /// <param name="provider">
        /// Defines the radix to use: if the radix is base 10, the number will be written in unsigned decimal. If the
        /// radix is base 16, the number will be writen in uppercase hexadecimal.
        /// </param>
        public static string ToBitByteUnitString(this decimal value, string format = null,
            IFormatProvider provider = null)
        {
            return BitByteUnitFormatInfo.GetInstance(provider).Format(format, value);
        }
    }
}

/*
 * Formats a count with a decimal or binary unit prefix. GetInstance asks the provider for its own
 * formatter first and falls back to a new instance. Format picks a divisor from the format string,
 * sends any other format to the raw formatter, and divides until the value is below the divisor.
 */
using System;
using System.Globalization;

namespace Ralnovex.Common.Utils.Formatters
{
    /// <summary>
    /// Writes a count with a unit prefix: "B"/"b" divides by 1000 (K, M, G ...), "K"/"k" by 1024
    /// (Ki, Mi, Gi ...), the lowercase formats with lowercase symbols; any other format is raw.
    /// </summary>
    public sealed class BitByteUnitFormatInfo : IBitByteFortmatter
    {
        /// <summary>
        /// Seven prefixes. A value past the E range stays in E with a large number rather than
        /// running off the array.
        /// </summary>
        private static readonly string[] prefixes = { "", "K", "M", "G", "T", "P", "E" };

        private readonly IFormatProvider provider;

        private BitByteUnitFormatInfo(IFormatProvider provider)
        {
            // With no provider, the number uses the current culture's digits and separators.
            this.provider = provider ?? CultureInfo.CurrentCulture;
        }

        public static IBitByteFortmatter GetInstance(IFormatProvider provider)
        {
            return provider?.GetFormat(typeof(BitByteUnitFormatInfo)) as IBitByteFortmatter ?? new BitByteUnitFormatInfo(provider);
        }

        public string Format(string format, object arg)
        {
            int divisor;
            switch (format)
            {
                case "B":
                case "b":
                    divisor = 1000;
                    break;
                case "K":
                case "k":
                    divisor = 1024;
                    break;
                default:
                    return new BitByteRawFormatInfo().Format(format, arg);
            }

            var value = Convert.ToDouble(arg, CultureInfo.InvariantCulture);
            var index = 0;
            // For example, 1536 with "K" divides once to 1.5 at index 1 and gives "1.5 Ki", or
            // "1.5 ki" with "k". 999 with "B" does not divide and gives "999".
            while (Math.Abs(value) >= divisor && index < prefixes.Length - 1)
            {
                value /= divisor;
                index++;
            }

            var symbol = prefixes[index] + (divisor == 1024 && index > 0 ? "i" : "");
            if (char.IsLower(format[0]))
            {
                symbol = symbol.ToLowerInvariant();
            }

            // Keeps at most two decimals and drops trailing zeros, so 1.5 is written, not 1.50.
            var number = value.ToString("0.##", provider);
            return symbol.Length == 0 ? number : number + " " + symbol;
        }
    }
}

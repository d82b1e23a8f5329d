/*
 * Formats network speeds in bits per second as readable text, usable both as a custom formatter
 * with the "speed" format string and through the static FormatSpeed. Values that are multiples of
 * ten are scaled by powers of 1000, and other values by powers of 1024, with at most one decimal
 * place.
 */
using System;
using System.Globalization;

namespace Ralnovex.Agent.Modules.Diagnostics.Handlers.Network
{
    internal sealed class NetworkSpeedFormatter : IFormatProvider, ICustomFormatter
    {
        /// <summary>
        /// The 0.# pattern shows a decimal only when it is not zero, so 1.0 prints as 1 and 1.5 as
        /// 1.5.
        /// </summary>
        private const string FormatGigabitsPerSecond = "{0:0.#} Gb/s";
        private const string FormatMegabitsPerSecond = "{0:0.#} Mb/s";
        private const string FormatKilobitsPerSecond = "{0:0.#} Kb/s";
        private const string FormatBitsPerSecond = "{0} bits/s";
        private const string FormatBitPerSecond = "1 bit/s";

        #region IFormatProvider Members

        public object GetFormat(Type formatType)
        {
            if (formatType == typeof(ICustomFormatter))
            {
                return this;
            }

            return null;
        }

        /// <summary>
        /// Arguments other than int or long, or a null format, are printed with invariant culture.
        /// An int or long with the speed format, in any case, goes to FormatSpeed, and any other
        /// format is passed to the number's own ToString.
        /// </summary>
        public string Format(string format, object arg, IFormatProvider formatProvider)
        {
            if (format == null || (!(arg is int) && !(arg is long)))
            {
                return String.Format(CultureInfo.InvariantCulture, "{0}", arg);
            }
          
            IFormattable argFormattable;
            if (String.Equals(format, "speed", StringComparison.OrdinalIgnoreCase))
            {
                var speed = Convert.ToInt64(arg, CultureInfo.InvariantCulture);
                return FormatSpeed(speed);
            }

            argFormattable = arg as IFormattable;
            return argFormattable.ToString(format, formatProvider);
        }

        /// <summary>
        /// Exactly 1 gets the singular text. Example: 100000000 ends in zero, so it uses base 10
        /// and gives 100 Mb/s; 1536 does not, so it uses base 2 and gives 1.5 Kb/s. Zero is a
        /// multiple of ten and prints as 0 bits/s.
        /// </summary>
        public static string FormatSpeed(long speed)
        {
            if (speed == 1)
            {
                return FormatBitPerSecond;
            }

            if (speed % 10 == 0)
            {
                // use base-10 units
                return FormatSpeedBase10(speed);
            }

            // use base-2 units
            return FormatSpeedBase2(speed);
        }

        #endregion // IFormatProvider Members

        /// <summary>
        /// The speed is shown in the largest unit it reaches, with the thresholds compared as
        /// doubles; below 1024 the raw count is printed.
        /// </summary>
        private static string FormatSpeedBase2(long speed)
        {
            const double Giga = 1073741824; // 2^30
            if (speed >= Giga)
            {
                return String.Format(CultureInfo.InvariantCulture, FormatGigabitsPerSecond, speed / Giga);
            }

            const double Mega = 1048576; // 2^20
            if (speed >= Mega)
            {
                return String.Format(CultureInfo.InvariantCulture, FormatMegabitsPerSecond, speed / Mega);
            }

            const double Kilo = 1024; // 2^10
            if (speed >= Kilo)
            {
                return String.Format(CultureInfo.InvariantCulture, FormatKilobitsPerSecond, speed / Kilo);
            }

            return String.Format(CultureInfo.InvariantCulture, FormatBitsPerSecond, speed);
        }

        /// <summary>
        /// Example: 2500000 reaches 10^6 but not 10^9, so it prints as 2.5 Mb/s.
        /// </summary>
        private static string FormatSpeedBase10(long speed)
        {
            const double Giga = 1e9; // 10^9
            if (speed >= Giga)
            {
                return String.Format(CultureInfo.InvariantCulture, FormatGigabitsPerSecond, speed / Giga);
            }

            const double Mega = 1e6; // 10^6
            if (speed >= Mega)
            {
                return String.Format(CultureInfo.InvariantCulture, FormatMegabitsPerSecond, speed / Mega);
            }

            const double Kilo = 1e3; // 10^3
            if (speed >= Kilo)
            {
                return String.Format(CultureInfo.InvariantCulture, FormatKilobitsPerSecond, speed / Kilo);
            }

            return String.Format(CultureInfo.InvariantCulture, FormatBitsPerSecond, speed);
        }
    }
}

/*
 * Parses a speed text such as "1.5 Gbps" into bits per second, using a regular expression and a
 * unit multiplier.
 */
using System.Globalization;
using System.Text.RegularExpressions;

namespace Ralnovex.Driver.Meraki.SdWan
{
    public static class SpeedParser
    {
        public static bool TryParseSpeed(string speed, out long SpeedInBitsPerSecond)
        {
            // Preset so that callers still hold 100000000 when parsing fails.
            SpeedInBitsPerSecond = 100_000_000;

            // The number and the unit must be separated by whitespace, and the pattern is anchored
            // only at the start, so any text after bps is ignored.
            var re = new Regex(@"^(?<numeral>\d+\.?\d*)\s+(?<speed>[KMGT]?)bps");

            var match = re.Match(speed);

            if (!match.Success)
                return false;

            if (!decimal.TryParse(match.Groups["numeral"].Value, NumberStyles.Number, CultureInfo.InvariantCulture, out var mantissa))
                return false;

            var multiplier = match.Groups["speed"].Value switch
            {
                "T" => 1_000_000_000_000L,
                "G" => 1_000_000_000L,
                "M" => 1_000_000L,
                "K" => 1_000L,
                _ => 1L,
            };

            //Fractions are allowed with a unit prefix like 100.5Kbps, but not for plain bps like 100.5bps.
            if (multiplier == 1L && decimal.Floor(mantissa) != mantissa)
                return false;

            // "1.5 Gbps" gives 1.5 times 1000000000, which is 1500000000; any fraction left after
            // multiplying is cut off by the cast.
            SpeedInBitsPerSecond = (long)(mantissa * multiplier);
            return true;

        }
    }
}

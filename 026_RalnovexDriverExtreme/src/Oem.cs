/*
 * Holds the manufacturer name as a compile-time constant.
 */
namespace Ralnovex.Driver.Extreme
{
    internal static class Oem
    {
        public const string Manufacturer = "Extreme";
    }
}

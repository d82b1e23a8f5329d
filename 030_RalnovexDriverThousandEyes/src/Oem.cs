/*
 * Holds the manufacturer name ThousandEyes as an internal constant.
 */
namespace Ralnovex.Driver.ThousandEyes
{
    internal static class Oem
    {
        public const string Manufacturer = "ThousandEyes";
    }
}

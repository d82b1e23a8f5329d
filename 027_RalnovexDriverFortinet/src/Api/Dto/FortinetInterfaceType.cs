/*
 * String constants for interface type values, compared against API text, not enums.
 */
namespace Ralnovex.Driver.Fortinet.Api.Dto
{
    internal static class FortinetInterfaceType
    {
        public const string Physical = "physical";
        public const string Tunnel = "tunnel";
        public const string SdWanZone = "sdwan-zone";
    }
}

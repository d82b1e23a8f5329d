/*
 * Pairs a device name with its IP address as two plain settable strings.
 */
namespace Ralnovex.Driver.Fortinet.Api.Dto {
    internal class DeviceAddress {
        public string DeviceName { get; set; }

        public string IpAddress { get; set; }
    }
}

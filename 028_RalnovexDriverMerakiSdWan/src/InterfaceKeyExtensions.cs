namespace Ralnovex.Driver.Meraki.SdWan
{
    internal static class InterfaceKeyExtensions
    {
        /// <summary>
        /// The key an uplink's interface name is known by, as ModelMapper.GetInterfaceKey gives it.
        /// </summary>
        public static string GetInterfaceKey(this string interfaceName) => ModelMapper.GetInterfaceKey(interfaceName);
    }
}

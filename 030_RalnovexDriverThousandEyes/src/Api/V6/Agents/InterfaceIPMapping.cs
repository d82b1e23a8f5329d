/*
 * Pairs one network interface name with its list of IP addresses.
 */
namespace Ralnovex.Driver.ThousandEyes.Api.V6.Agents
{
    public sealed class InterfaceIPMapping
    {
        public string InterfaceName { get; set; }

        public string[] IPAddresses { get; set; }
    }
}

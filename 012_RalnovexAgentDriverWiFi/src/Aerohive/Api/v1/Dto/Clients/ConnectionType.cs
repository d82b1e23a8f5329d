/*
 * Client link kinds with explicit codes; zero, the default, names no member.
 */
namespace Ralnovex.Agent.Driver.WiFi.Aerohive.Api.v1.Dto.Clients
{
    public enum ConnectionType
    {
        Unknown = -1,

        Wireless = 1,

        Wired = 2
    }
}

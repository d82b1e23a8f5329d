/*
 * Groups shared constant values; its only port constant is the standard SNMP port.
 */
namespace Ralnovex.Agent.Modules.Proxy.Contracts;

public static class Constants
{
    public static class WellKnownPorts
    {
        public const int Snmp = 161;
    }
}

/*
 * Reports whether an SnmpProxyData is present and filled in, returning false on null instead of
 * throwing.
 */
namespace Ralnovex.Agent.Modules.TechTest.Contracts
{
    public static class SnmpProxyDataExtensions
    {
        public static bool HasProxyData(this SnmpProxyData proxyData)
        {
            if (proxyData == null)
            {
                return false;
            }
            else
            {
                // Both names must be non-blank; the port is never checked, so address " " yields
                // false.
                var hasData = !string.IsNullOrWhiteSpace(proxyData.AgentName) && !string.IsNullOrWhiteSpace(proxyData.RalnovexProxyServerAddress);
                return hasData;
            }
        }
    }

}

namespace Ralnovex.Agent.Snmp
{
    public static class SnmpProxyRedirectExtensions
    {
        /// <summary>
        /// Determine whether Proxy redirect data is present or not
        /// </summary>
        /// <param name="proxyRedirect"></param>
        /// <returns></returns>
        public static bool HasProxyRedirectData(this SnmpProxyRedirect proxyRedirect)
        {
            if (proxyRedirect == null)
                return false;

            // Both agent name and target device must be non-blank. The port is not checked because
            // it always has a value.
            var result = !string.IsNullOrWhiteSpace(proxyRedirect.AgentName)
                   && !string.IsNullOrWhiteSpace(proxyRedirect.TargetDevice);
            return result;
        }
    }
}

/*
 * Holds the limit of 20 passed when building each credential's request policy.
 */
namespace Ralnovex.Agent.Driver.WiFi.Ruckus
{
    internal sealed class Constants
    {
        public const int MaxConcurrentRequests = 20;
    }
}

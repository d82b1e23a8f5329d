/*
 * String constants naming two processes, kept in one shared place.
 */
namespace Ralnovex.Agent.Modules.Diagnostics.Handlers.Host
{
    public static class ProcessName
    {
        public const string Poller = "Poller";

        public const string TunnellingProxy = "TProxy";
    }
}

/*
 * String constants naming two Windows services; W32Time is the Windows Time service.
 */
namespace Ralnovex.Agent.Modules.Diagnostics.Handlers.Host
{
    public static class ServiceName
    {
        public const string PollerShim = "HL.PollerShim";

        public const string WindowsTimeService = "W32Time";
    }
}

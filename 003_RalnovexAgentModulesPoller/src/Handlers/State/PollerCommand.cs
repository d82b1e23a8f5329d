/*
 * Command texts for the poller; {0} and {1} are format placeholders, and GetList takes no
 * argument.
 */
namespace Ralnovex.Agent.Modules.Poller.Handlers.State
{
    internal static class PollerCommand
    {
        public const string Revalidate = "Revalidate,{0}";
        public const string RevalidateByWatch = "RevalidateWatch,{0}";
        public const string SetOption = "SetOption,{0},{1}";
        public const string TaskList = "GetList";
        public const string TaskDetails = "GetDetails,{0}";
    }
}

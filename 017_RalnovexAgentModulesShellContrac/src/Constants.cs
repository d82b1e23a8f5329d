/*
 * String constants shared by the module: its name and, nested under Commands, two command names.
 */
namespace Ralnovex.Agent.Modules.Shell.Contracts
{
    public static class Constants
    {
        public const string ModuleName = "Shell";
        public static class Commands
        {
            public const string Wireshark = "Wireshark";
            public const string Http = "HTTP";
        }
    }
}

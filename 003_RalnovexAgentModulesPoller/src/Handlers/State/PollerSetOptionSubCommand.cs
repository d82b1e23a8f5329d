/*
 * String constants for poller options: two option names plus the Yes and No value texts.
 */
namespace Ralnovex.Agent.Modules.Poller.Handlers.State
{
    public static class PollerSetOptionSubCommand
    {
        public const string SetLoggingLevel = "SetLoggingLevel";
        public const string SetSendSamplesToRalnovex = "PostSamplesToRag";
        public const string SetOptionOnText = "Yes";
        public const string SetOptionOffText = "No";
    }
}

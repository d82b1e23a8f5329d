namespace Ralnovex.Agent.Modules.WiFi.Contracts
{
    public static class Constants
    {
        /// <summary>
        /// The WiFi module's name, which its messages are addressed to.
        /// </summary>
        public const string ModuleName = "WiFi";
    }
}

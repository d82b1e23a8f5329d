using System;
using System.Configuration;

namespace Ralnovex.Agent.Modules.Diagnostics
{
    /// <summary>
    /// Settings from the module's appSettings, with defaults when a key is missing.
    /// </summary>
    public static class DiagnosticsAppSettings
    {
        /// <summary>
        /// Largest log file, in bytes, whose content a LogContentRequest returns.
        /// </summary>
        public static long LogFileMaxContentLength => long.Parse(ConfigurationManager.AppSettings["LogFileMaxContentLength"] ?? "10485760");

        /// <summary>
        /// How often old agent logs are tidied.
        /// </summary>
        public static TimeSpan LogTidyInterval => TimeSpan.Parse(ConfigurationManager.AppSettings["LogTidyInterval"] ?? "1.00:00:00");
    }
}

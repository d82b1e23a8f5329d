namespace Ralnovex.Agent.Modules.Poller.Handlers.Lifetime
{
    /// <summary>
    /// Holds what is needed to launch the CLI poller and builds its switches.
    /// </summary>
    internal sealed class PollerCommandLine
    {
        /// <summary>
        /// The root path for poller data.
        /// </summary>
        public string DataPath { get; set; }

        /// <summary>
        /// The path to the poller executable.
        /// </summary>
        public string ExecutablePath { get; set; }

        /// <summary>
        /// The name of the semaphore used to signal the poller to shutdown.
        /// </summary>
        public string MutexName { get; set; }

        /// <summary>
        /// Converts this instance to a string of command line switches for the poller.
        /// </summary>
        /// <returns>A string of command line switches for the poller.</returns>
        public string ToCommandLineArguments()
        {
            // With no data path, no switches are emitted, so the mutex name is dropped too. For
            // example, DataPath "C:\d" and MutexName "Global\p" give "--root-data-path="C:\d"
            // --mutex-name=Global\p".
            if (!string.IsNullOrWhiteSpace(DataPath))
                return "--root-data-path=\"" + DataPath + new string('\\', DataPath.Length - DataPath.TrimEnd('\\').Length) + "\" --mutex-name=" + MutexName;

            return string.Empty;
        }
    }
}

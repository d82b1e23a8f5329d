/*
 * Declares command-line options that are processed on demand, optionally reporting through a
 * log4net ILog.
 */
using log4net;
using System.Configuration;

namespace Ralnovex.Common.Utils
{
    public interface ICommandLine
    {
        /// <summary>
        /// Binds the optional debugger option, which defaults to false, and supplies its help text
        /// and example.
        /// </summary>
        [ConfigurationProperty("debugger", IsRequired = false, DefaultValue = false)]
        [System.ComponentModel.Description("Specifies whether to attach the debugger (if available on the local system).")]
        [CommandLine.Example("True")]
        bool LaunchDebugger { get; set; }

        void ProcessOptions();
        void ProcessOptions(ILog log);
    }
}

/*
 * Builds ProcessAdapter objects around either a new, unstarted Process set up from a
 * ProcessStartInfo, or an already running process found by its id.
 */
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;

namespace Ralnovex.Common.Utils.Adapters.Diagnostics
{
    [ExcludeFromCodeCoverage]
    public sealed class ProcessFactory : IProcessFactory
    {
        #region IProcessFactory Members

        public IProcess Create(ProcessStartInfo startInfo, bool enableRaisingEvents)
        {
            var process = new Process
            {
                StartInfo = startInfo,
                EnableRaisingEvents = enableRaisingEvents
            };

            return new ProcessAdapter(process);
        }

        public IProcess Create(int processIdentifier)
        {
            // Throws ArgumentException when no process has that id.
            var process = Process.GetProcessById(processIdentifier);
            return new ProcessAdapter(process);
        }

        #endregion
    }
}

using System;
using Ralnovex.Agent.Modules.Poller.Contracts;
using Ralnovex.Common.Utils.Adapters.Diagnostics;
using Ralnovex.Common.Utils.Adapters.Threading;

namespace Ralnovex.Agent.Modules.Poller.Handlers.Lifetime
{
    /// <summary>
    /// Creates poller processes.
    /// </summary>
    internal sealed class PollerProcessFactory : IPollerProcessFactory
    {
        /// <summary>
        /// PollerProcess rejects signal names without this prefix.
        /// </summary>
        private const string SignalNamePrefix = @"Global\";
        private readonly IPollerEnvironment pollerEnvironment;
        private readonly TimeSpan pollerStopTimeout;
        private readonly IProcessFactory processFactory;
        private readonly IDelayFactory delayFactory;

        /// <summary>
        /// Initializes a new instance of the <see cref="PollerProcessFactory"/> class using the provided settings.
        /// </summary>
        /// <param name="pollerStopTimeout">The poller stop timeout to use for created processes.</param>
        /// <param name="processFactory">The process factory to use for creating processes.</param>
        /// <param name="delayFactory">The delay factory to use for waiting.</param>
        /// <param name="pollerEnvironment">The poller environment.</param>
        public PollerProcessFactory(TimeSpan pollerStopTimeout, IProcessFactory processFactory, IDelayFactory delayFactory, IPollerEnvironment pollerEnvironment)
        {
            // There are no null checks here. processFactory and delayFactory are checked when
            // PollerProcess is built.
            this.pollerStopTimeout = pollerStopTimeout;
            this.processFactory = processFactory;
            this.delayFactory = delayFactory;
            this.pollerEnvironment = pollerEnvironment;
        }

        /// <summary>
        /// Creates a new poller process for a specified poller configuration.
        /// </summary>
        /// <remarks>The caller of this method is responsible for disposing of the process after using it.</remarks>
        /// <param name="configuration">The poller configuration to create the process for.</param>
        /// <returns>The new poller process.</returns>
        public IPollerProcess Create( PollerConfiguration configuration )
        {
            // The same name goes to the signal and to --mutex-name, so agent and poller refer to
            // the same mutex. For example, "Main" gives "Global\Main". Two configurations with the
            // same name would share one mutex name.
            var signalName = GetSignalName(configuration.Name);

            var commandLine = new PollerCommandLine();
            commandLine.ExecutablePath = this.pollerEnvironment.GetCliPollerExePath();
            // This is the folder PollerTaskFactory writes poller.ini into, keyed by the poller
            // name.
            commandLine.DataPath = this.pollerEnvironment.GetPollerDataPath(configuration.Name);
            commandLine.MutexName = GetSignalName(configuration.Name);

            var process = new PollerProcess(signalName, commandLine, this.pollerStopTimeout, this.processFactory, this.delayFactory);
            return process;
        }

        private static string GetSignalName(string pollerName)
        {
            return SignalNamePrefix + pollerName;
        }
    }
}

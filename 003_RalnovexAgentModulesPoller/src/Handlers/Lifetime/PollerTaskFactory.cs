/*
 * Turns a poller configuration into a long-running watch: it writes the poller's settings to
 * poller.ini in its data folder, creates and starts a poller process, keeps it running until the
 * cancellation token fires, then stops and disposes it. The returned task completes only after
 * that stop.
 */
using System;
using Ralnovex.Agent.Framework.Modules;
using Ralnovex.Agent.Modules.Poller.Contracts;
using System.IO;
using System.Threading.Tasks;
using System.Threading;

namespace Ralnovex.Agent.Modules.Poller.Handlers.Lifetime
{
    /// <summary>
    /// Builds a poller task.
    /// </summary>
    internal sealed class PollerTaskFactory : IWatchFactory<PollerConfiguration>
    {
        private readonly IPollerProcessFactory pollerProcessFactory;
        private readonly IPollerEnvironment pollerEnvironment;
        private readonly ISettingsWriter settingsWriter;

        /// <summary>
        /// Initializes a new instance of the <see cref="PollerTaskFactory"/> class using the specified parameters.
        /// </summary>
        /// <param name="pollerProcessFactory"></param>
        /// <param name="pollerEnvironment">The settings to use.</param>
        /// <param name="settingsWriter"></param>
        public PollerTaskFactory(IPollerProcessFactory pollerProcessFactory, IPollerEnvironment pollerEnvironment, ISettingsWriter settingsWriter)
        {
            if (pollerProcessFactory == null)
                throw new ArgumentNullException("pollerProcessFactory");
            if (pollerEnvironment == null)
                throw new ArgumentNullException("pollerEnvironment");
            if (settingsWriter == null)
                throw new ArgumentNullException("settingsWriter");

            this.pollerProcessFactory = pollerProcessFactory;
            this.pollerEnvironment = pollerEnvironment;
            this.settingsWriter = settingsWriter;
        }

        /// <summary>
        /// Creates a poller task for the specified configuration.
        /// </summary>
        /// <param name="configuration">The configuration for the poller.</param>
        /// <param name="cancellationToken"></param>
        /// <returns>A poller task.</returns>
        public async Task Create(PollerConfiguration configuration, CancellationToken cancellationToken)
        {
            if (configuration == null)
                throw new ArgumentNullException("configuration");

            var pollerPath = this.pollerEnvironment.GetPollerDataPath(configuration.Name);

            var iniPath = Path.Combine(pollerPath, "poller.ini");
            // The ini is written before the process exists so the poller sees the current settings
            // at launch; a writer failure throws here before any process is created.
            settingsWriter.Write(iniPath, configuration.Settings);

            using (var pollerProcess = pollerProcessFactory.Create(configuration))
            {
                using( CreateCancellationTask(cancellationToken, out Task task))
                {
                    pollerProcess.Start();

                    // Completes when the token is cancelled; if it already was, Register ran the
                    // callback at once, so the process is started and then stopped straight away.
                    await task;

                    // A Stop failure propagates out of the task after the registration and the
                    // process are disposed.
                    pollerProcess.Stop();
                    return;
                }
            }
        }

        private static CancellationTokenRegistration CreateCancellationTask(CancellationToken cancellationToken, out Task task)
        {
            var taskSource = new TaskCompletionSource<bool>();
            // The registration is returned so the caller disposes it, removing the callback once
            // the watch ends.
            var registration = cancellationToken.Register(state => ((TaskCompletionSource<bool>)state).SetResult(true), taskSource);
            task = taskSource.Task;

            return registration;
        }
    }
}

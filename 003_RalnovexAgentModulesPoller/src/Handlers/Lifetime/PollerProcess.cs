/*
 * Runs the poller executable as a child process and keeps it alive. Start first creates a
 * PollerSignal holding a named mutex, then launches the process with stdout and stderr redirected
 * into the log. Stop asks for a graceful exit by disposing that signal, kills the process if it
 * does not exit within the stop timeout, and throws if even that fails. An unexpected exit
 * schedules a restart 30 seconds later; stopCount works as a generation number so a Stop made
 * meanwhile cancels that restart. Process state is changed under processLock.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Ralnovex.Common.Utils.Adapters.Diagnostics;
using Ralnovex.Common.Utils.Adapters.Threading;
using log4net;

namespace Ralnovex.Agent.Modules.Poller.Handlers.Lifetime
{
    /// <summary>
    /// Represents a poller process.
    /// </summary>
    internal sealed class PollerProcess : IPollerProcess
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly CancellationTokenSource cancellationTokenSource;
        private readonly IDelayFactory delayFactory;
        private readonly IProcessFactory processFactory;
        private readonly object processLock;
        private readonly ProcessStartInfo startInfo;
        private readonly string signalName;
        private readonly TimeSpan stopTimeout;
        private bool disposed;
        /// <summary>
        /// Bumped by every Stop; a pending restart compares it with the value it captured to tell
        /// whether its process is still current.
        /// </summary>
        private int stopCount;
        private IProcess process;
        private PollerSignal shutdownSignal;

        /// <summary>
        /// Initializes a new instance of the <see cref="PollerProcess"/> class using the provided poller and settings.
        /// </summary>
        /// <param name="signalName">The name of the semaphore used to signal the poller to shutdown.</param>
        /// <param name="commandLine">The poller command line that defines how to run the poller.</param>
        /// <param name="stopTimeout">The time to wait for the process to exit when it is shutting down, before killing the process.</param>
        /// <param name="processFactory">The factory for creating poller processes.</param>
        /// <param name="delayFactory"></param>
        public PollerProcess(string signalName, PollerCommandLine commandLine, TimeSpan stopTimeout, IProcessFactory processFactory, IDelayFactory delayFactory)
        {
            if (string.IsNullOrEmpty(signalName))
                throw new ArgumentException("A semaphore name must be specified.");
            // The Global\ prefix puts the mutex in the machine-wide namespace rather than the
            // current session's.
            if (!signalName.StartsWith(@"Global\"))
                throw new ArgumentException( @"The semaphore name must be prefixed with 'Global\'");
            if (string.IsNullOrEmpty(commandLine.ExecutablePath))
                throw new ArgumentException("An executable path must be specified.", "commandLine");
            // Zero is allowed and makes the exit waits check without waiting; the value is
            // truncated to whole milliseconds when used.
            if (stopTimeout < TimeSpan.Zero)
                throw new ArgumentOutOfRangeException("stopTimeout", "The timeout must be >= 0 seconds.");

            this.processLock = new object();
            // UseShellExecute must be false for output redirection; the arguments are built once
            // here and reused on every restart.
            this.startInfo = new ProcessStartInfo
                                 {
                                     CreateNoWindow = true,
                                     FileName = commandLine.ExecutablePath,
                                     RedirectStandardError = true,
                                     RedirectStandardOutput = true,
                                     UseShellExecute = false,
                                     Arguments = commandLine.ToCommandLineArguments()
                                 };

            this.signalName = signalName;
            this.stopTimeout = stopTimeout;
            this.processFactory = processFactory ?? throw new ArgumentNullException("processFactory");
            this.delayFactory = delayFactory ?? throw new ArgumentNullException("delayFactory");
            this.cancellationTokenSource = new CancellationTokenSource();
        }

        /// <summary>
        /// Releases resources associated with this instance.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
        }

        /// <summary>
        /// Starts the process.
        /// </summary>
        public void Start()
        {
            if (disposed)
                throw new ObjectDisposedException("PollerProcess");

            this.Start(false);
        }

        /// <summary>
        /// Stops this process.
        /// </summary>
        public void Stop()
        {
            if (disposed)
                throw new ObjectDisposedException("PollerProcess");

            lock (this.processLock)
            {
                if (this.process == null)
                    throw new InvalidOperationException("The process has not been started.");

                // Counted before shutting down, so a restart already waiting sees the change and
                // gives up.
                this.stopCount++;

                try
                {
                    // Detached first, so this deliberate exit does not run ProcessOnExited and
                    // schedule a restart.
                    this.process.Exited -= this.ProcessOnExited;
                    log.InfoFormat("Shutting down process: {0}", this.startInfo.FileName);

                    if (!this.Shutdown())
                    {
                        log.WarnFormat("Shutting down process failed, killing process: {0}", this.startInfo.FileName);

                        if (!this.Kill())
                        {
                            log.ErrorFormat("Killing process failed: {0}", this.startInfo.FileName);
                            throw new TimeoutException("Timed out shutting down process.");
                        }
                    }
                    else
                    {
                        log.InfoFormat("Shutdown process: {0}", this.startInfo.FileName);
                    }
                }
                finally
                {
                    // Runs even when the process could not be stopped, so afterwards the instance
                    // counts as not started and Start may be called again.
                    this.process.ErrorDataReceived -= this.ProcessErrorDataReceived;
                    this.process.OutputDataReceived -= this.ProcessOutputDataReceived;

                    this.process.Dispose();
                    this.process = null;
                }
            }
        }

        private void Dispose(bool disposing)
        {
            if (this.disposed)
                return;

            if (disposing)
            {
                // Cancelling ends a restart that is waiting out its delay; the running process is
                // not touched here.
                if (this.cancellationTokenSource != null)
                {
                    this.cancellationTokenSource.Cancel();
                    this.cancellationTokenSource.Dispose();
                }

                this.shutdownSignal?.Dispose();
            }

            this.disposed = true;
        }

        private bool Kill()
        {
            this.process.Kill();
            // Waits up to the stop timeout for the killed process to go away.
            var hasExited = this.process.WaitForExit((int)stopTimeout.TotalMilliseconds);
            return hasExited;
        }

        private async Task RestartProcessAsync(CancellationToken cancellationToken)
        {
            try
            {
                int generation;
                lock (this.processLock)
                {
                    generation = this.stopCount;
                }

                // A fixed pause: a crash is followed by a restart 30 seconds later unless Stop or
                // Dispose comes first.
                var delay = TimeSpan.FromSeconds(30);

                log.InfoFormat("Waiting {0} before restarting process.", delay);
                await this.delayFactory.CreateDelay(delay, cancellationToken);

                log.InfoFormat("Restarting process.");
                lock (this.processLock)
                {
                    // A Stop during the wait means the current process is not the one that exited.
                    if (generation != this.stopCount)
                        return;

                    this.Start(true);
                }
            }
            catch (Exception ex)
            {
                // Every failure, including the wait being cancelled by Dispose, ends here and is
                // logged, since the async void exit handler cannot pass it on.
                log.Fatal("Failed to restart process.", ex);
            }
        }

        private bool Shutdown()
        {
            // Disposing the signal lets its thread release the named mutex, which tells the poller
            // to shut down; the result says whether it exited within the stop timeout.
            this.shutdownSignal.Dispose();
            var hasExited = this.process.WaitForExit((int)stopTimeout.TotalMilliseconds);
            return hasExited;
        }

        private void Start( bool restarting)
        {
            lock (this.processLock)
            {
                if (restarting)
                {
                    // A Stop that slipped in first has already disposed the process, so there is
                    // nothing to restart.
                    if (this.process == null)
                        return;

                    this.process.Exited -= this.ProcessOnExited;
                    this.process.ErrorDataReceived -= this.ProcessErrorDataReceived;
                    this.process.OutputDataReceived -= this.ProcessOutputDataReceived;

                    this.process.Dispose();
                    this.process = null;
                    // The old signal goes before a new one is made, because PollerSignal throws
                    // when a mutex of that name already exists.
                    this.shutdownSignal.Dispose();
                }
                else if (this.process != null)
                    throw new InvalidOperationException("Process already started.");

                log.InfoFormat("Starting process: ");
                log.InfoFormat("  FileName: " + this.startInfo.FileName);
                log.InfoFormat("  Arguments: " + this.startInfo.Arguments);

                // Created before the process starts, so the named mutex exists when the poller
                // launches.
                this.shutdownSignal = new PollerSignal(this.signalName);

                this.process = this.processFactory.Create(this.startInfo, true);
                this.process.Exited += ProcessOnExited;
                this.process.ErrorDataReceived += ProcessErrorDataReceived;
                this.process.OutputDataReceived += ProcessOutputDataReceived;

                this.process.Start();
                // Asynchronous reading of the redirected streams can only begin after Start; lines
                // then arrive through the two data handlers.
                this.process.BeginOutputReadLine();
                this.process.BeginErrorReadLine();
                log.InfoFormat("Started process: " + this.startInfo.FileName);
            }
        }

        private async void ProcessOnExited(object sender, EventArgs eventArgs)
        {
            // Only reached for exits not caused by Stop or a restart, since both detach this
            // handler first.
            log.InfoFormat("Process exited unexpectedly.");

            if (sender is IProcess process)
                log.DebugFormat("Exit code: " + process.ExitCode);

            CancellationToken token;
            try
            {
                // Token throws once the source is disposed, so an exit after Dispose restarts
                // nothing.
                token = this.cancellationTokenSource.Token;
            }
            catch (ObjectDisposedException)
            {
                return;
            }

            await this.RestartProcessAsync(token);
        }

        private void ProcessErrorDataReceived(object sender, DataReceivedEventArgs e)
        {
            // At end of stream e.Data is null, which logs an empty line.
            log.InfoFormat("Poller stderr: " + e.Data);
        }

        private void ProcessOutputDataReceived(object sender, DataReceivedEventArgs e)
        {
            log.InfoFormat("Poller stdout: " + e.Data);
        }
    }
}

/*
 * Starts a command-line process through an IProcessFactory and captures its standard output and
 * standard error line by line. It returns those with the exit code once the process exits or the
 * token kills it. A single TaskCompletionSource is completed either by the Exited event or by the
 * cancellation callback. All event handlers are detached in a finally block.
 */
namespace Ralnovex.Agent.Modules.Diagnostics.Handlers.Command
{
    using System;
    using System.Diagnostics;
    using System.Text;
    using System.Threading;
    using System.Threading.Tasks;
    using Ralnovex.Common.Utils.Adapters.Diagnostics;

    public class CommandlineProcessFactory
    {
        private readonly IProcessFactory processFactory;

        public CommandlineProcessFactory(IProcessFactory processFactory)
        {
            if (processFactory == null)
            {
                throw new ArgumentNullException("processFactory");
            }

            this.processFactory = processFactory;
        }

        /// <summary>
        /// Virtual so tests or callers can substitute the process run; null file name or arguments
        /// throw before any process is created.
        /// </summary>
        public virtual async Task<ProcessResult> CreateAsync(string fileName, string arguments, CancellationToken cancellationToken)
        {
            if (fileName == null)
            {
                throw new ArgumentNullException("fileName");
            }

            if (arguments == null)
            {
                throw new ArgumentNullException("arguments");
            }

            ProcessStartInfo processStartInfo = CreateStartInfo(fileName, arguments);
            using (IProcess process = this.processFactory.Create(processStartInfo, false))
            {
                var standardError = new StringBuilder();
                var standardOutput = new StringBuilder();
                // Both the exit handler and the cancellation callback may complete this, so
                // TrySetResult keeps the second call harmless.
                var completed = new TaskCompletionSource<bool>();

                DataReceivedEventHandler errorHandler = CreateStandardIoHandler(standardError);
                DataReceivedEventHandler outputHandler = CreateStandardIoHandler(standardOutput);

                EventHandler exitHandler = (obj, eventArgs) =>
                {
                    completed.TrySetResult(true);
                };

                // Handlers are attached before Start so no early output line or exit is missed.
                process.ErrorDataReceived += errorHandler;
                process.OutputDataReceived += outputHandler;
                process.Exited += exitHandler;

                try
                {
                    // Exited is only raised when EnableRaisingEvents is true, and the await below
                    // depends on that event.
                    process.EnableRaisingEvents = true;
                    process.Start();
                    process.BeginErrorReadLine();
                    process.BeginOutputReadLine();

                    // If the token is already cancelled, Register runs the callback immediately,
                    // killing the just-started process.
                    using (cancellationToken.Register(() =>
                    {
                        try
                        {
                            process.Kill();
                        }
                        catch (Exception)
                        {
                            // The process may already have exited
                        }

                        completed.TrySetResult(true);
                    }))
                    {
                        await completed.Task;
                    }

                    // Exited can come before the last output lines; this waits for them.
                    process.WaitForExit();
                    return new ProcessResult(process.ExitCode, standardOutput.ToString(), standardError.ToString());
                }
                finally
                {
                    // Unsubscribing in finally stops the builders and completion source from being
                    // touched after the method returns or throws.
                    process.ErrorDataReceived -= errorHandler;
                    process.OutputDataReceived -= outputHandler;
                    process.Exited -= exitHandler;
                }
            }
        }

        /// <summary>
        /// A null Data value marks the end of the stream and is skipped; lines "a" and "b" become
        /// "a" and "b" each followed by a newline.
        /// </summary>
        private DataReceivedEventHandler CreateStandardIoHandler(StringBuilder builder)
        {
            DataReceivedEventHandler outputHandler = (obj, eventArgs) =>
            {
                if (eventArgs.Data != null)
                {
                    builder.AppendLine(eventArgs.Data);
                }
            };

            return outputHandler;
        }

        /// <summary>
        /// UseShellExecute must be false for standard output and error to be redirected.
        /// </summary>
        private static ProcessStartInfo CreateStartInfo(string fileName, string arguments)
        {
            var processStartInfo = new ProcessStartInfo
            {
                FileName = fileName,
                Arguments = arguments,
                CreateNoWindow = true,
                UseShellExecute = false,
                RedirectStandardError = true,
                RedirectStandardOutput = true,
                WindowStyle = ProcessWindowStyle.Hidden
            };

            return processStartInfo;
        }
    }
}

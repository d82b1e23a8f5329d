/*
 * Runs ping.exe or tracert.exe for an incoming PingRequest or TraceRouteRequest and posts a
 * CommandResponse back against the request. Handle turns the message into an executable, arguments
 * and timeout while still on the caller's thread. The process then runs on a background task under
 * a token that fires on either the caller's cancellation or the request timeout. A finished run,
 * even a cut-short one, is reported through OnRequestCompleted with any output gathered so far.
 * Any exception is reported through OnRequestError, which posts a response carrying only the error
 * message.
 */
namespace Ralnovex.Agent.Modules.Diagnostics.Handlers.Command
{
    using System;
    using System.ServiceModel;
    using System.Threading;
    using System.Threading.Tasks;
    using Ralnovex.Agent.Framework.Modules;
    using Ralnovex.Agent.Messaging;
    using Ralnovex.Agent.Modules.Diagnostics.Contracts.Commands;
    using Ralnovex.Common.Utils.Adapters.Diagnostics;

    [KnownMessageType(typeof(PingRequest))]
    [KnownMessageType(typeof(TraceRouteRequest))]
    public sealed class CommandHandler : AgentMessageHandler
    {
        private const string ErrorCancelled = "The request was cancelled.";

        private const string ErrorTimeout = "The request timed out.";

        private const string PingArguments = "{0}";

        private const string PingExecutable = "ping.exe";

        /// <summary>
        /// tracert's -d switch skips resolving each hop address to a host name.
        /// </summary>
        private const string TraceRouteArguments = "-d {0}";

        private const string TraceRouteExecutable = "tracert.exe";

        /// <summary>
        /// Whitespace and double quotes are rejected so the target cannot split into extra
        /// arguments or break out of quoting once it is put into the argument string.
        /// </summary>
        private static readonly char[] InvalidTargetCharacters = { ' ', '\t', '\r', '\n', '"' };

        private readonly CommandlineProcessFactory processFactory;

        public CommandHandler(CommandlineProcessFactory processFactory)
        {
            if (processFactory == null)
            {
                throw new ArgumentNullException("processFactory");
            }

            this.processFactory = processFactory;
        }

        public override void Handle(IMessageEnvelope message, CancellationToken cancellationToken)
        {
            base.Handle(message, cancellationToken);

            TimeSpan timeout;
            string filename, arguments;
            // Settings are read before Task.Run so that an unsupported message type or an invalid
            // target throws a ProtocolException straight to Handle's caller, with no response
            // posted.
            GetCommandSettings(message, out filename, out arguments, out timeout);

            // The task is not awaited: Handle returns at once and the outcome arrives only through
            // Post.
            Task.Run(async () =>
            {
                // The timeout clock starts when this source is created inside the task, e.g. a 30
                // second Timeout cancels the linked token 30 seconds after the task begins.
                using (var timeoutTokenSource = new CancellationTokenSource(timeout))
                {
                    using (var linkedTokenSource = CancellationTokenSource.CreateLinkedTokenSource(
                        cancellationToken, timeoutTokenSource.Token))
                    {
                        try
                        {
                            string errorMessage = null;
                            ProcessResult result = await this.processFactory.CreateAsync(
                                filename, arguments, linkedTokenSource.Token);
                            // Timeout is checked first, so if both tokens fired the response says
                            // timed out; when neither fired the error message stays null.
                            if (timeoutTokenSource.IsCancellationRequested)
                            {
                                errorMessage = ErrorTimeout;
                            }
                            else if (cancellationToken.IsCancellationRequested)
                            {
                                errorMessage = ErrorCancelled;
                            }

                            this.OnRequestCompleted(message, result, errorMessage);
                        }
                        catch (Exception ex)
                        {
                            this.OnRequestError(message, ex);
                        }
                    }
                }
            });
        }

        private static void GetCommandSettings(
            IMessageEnvelope message, out string fileName, out string arguments, out TimeSpan timeout)
        {
            if (MessageEnvelopeFactory.Default.HasContentType<PingRequest>(message))
            {
                var request = MessageEnvelopeFactory.Default.ReadContentAs<PingRequest>(message);
                fileName = PingExecutable;
                arguments = string.Format(PingArguments, ValidateTarget(request.Target));
                timeout = request.Timeout;
            }
            else if (MessageEnvelopeFactory.Default.HasContentType<TraceRouteRequest>(message))
            {
                var request = MessageEnvelopeFactory.Default.ReadContentAs<TraceRouteRequest>(message);
                fileName = TraceRouteExecutable;
                arguments = string.Format(TraceRouteArguments, ValidateTarget(request.Target));
                timeout = request.Timeout;
            }
            else
            {
                throw new ProtocolException(
                    "The message type is not supported: " + message.Header.Destination);
            }
        }

        /// <summary>
        /// Null or empty targets pass through unchanged and format to empty arguments; "-t host"
        /// and "/?" are rejected by the prefix checks, "my host" by the space check.
        /// </summary>
        private static string ValidateTarget(string target)
        {
            if (!string.IsNullOrEmpty(target)
                && (target.StartsWith("-", StringComparison.Ordinal)
                    || target.StartsWith("/", StringComparison.Ordinal)
                    || target.IndexOfAny(InvalidTargetCharacters) >= 0))
            {
                throw new ProtocolException("The target is not a valid host name or address: " + target);
            }

            return target;
        }

        /// <summary>
        /// Copies exit code and both output streams into the response alongside the timeout or
        /// cancellation message, if any.
        /// </summary>
        private void OnRequestCompleted(IMessageEnvelope request, ProcessResult result, string errorMessage)
        {
            var response = new Contracts.Commands.CommandResponse
            {
                StandardError = result.StandardError,
                ExitCode = result.ExitCode,
                StandardOutput = result.StandardOutput,
                ErrorMessage = errorMessage
            };

            this.Post(request, response);
        }

        private void OnRequestError(IMessageEnvelope request, Exception ex)
        {
            this.Log.Error(ex);
            this.Post(request, new Contracts.Commands.CommandResponse { ErrorMessage = ex.Message });
        }
    }
}

/*
 * Answers five poller request messages by sending each one to the poller as a short
 * comma-separated text command through IPollerTcpClient. The typed reply is posted back against
 * the message that asked for it. Each public Handle captures the current envelope and starts the
 * exchange on Task.Run, so the handler returns before the poller answers. The private async
 * methods build the command, await CommunicateAsync and fill in ErrorMessage when the reply could
 * not be read. SendResponse posts the result and falls back to an error-only response of the same
 * type if posting throws.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Ralnovex.Agent.Framework;
using Ralnovex.Agent.Framework.Modules;
using Ralnovex.Agent.Messaging;
using Ralnovex.Agent.Modules.Poller.Contracts;

namespace Ralnovex.Agent.Modules.Poller.Handlers.State {
    internal sealed class PollerStateHandler : AgentMessageHandler {
        private readonly IPollerTcpClient pollerTcpClient;

        public PollerStateHandler(IPollerTcpClient pollerTcpClient) {
            this.pollerTcpClient = pollerTcpClient ?? throw new ArgumentNullException(nameof(pollerTcpClient));
        }

        [KnownMessageType]
        public void Handle(PollerTaskRevalidateRequest request, CancellationToken cancellationToken) {
            base.Handle(this.Message, cancellationToken);
            // The envelope is copied into a local after base.Handle, so the background task posts
            // to the message that was current when this Handle ran.
            var messageEnvelope = this.Message;

            // The same token goes to Task.Run and to the exchange. If it is already cancelled when
            // the task is scheduled, the delegate never runs and nothing is posted. A later
            // cancellation is turned into an error response by PollerTcpClient.
            System.Threading.Tasks.Task.Run(async () => {
                var response = await HandlePollerTaskRevalidateRequestAsync(request, cancellationToken);

                this.SendResponse(messageEnvelope, response);
            }, cancellationToken);
        }

        [KnownMessageType]
        public void Handle(PollerTaskRevalidateWatchRequest request, CancellationToken cancellationToken) {
            base.Handle(this.Message, cancellationToken);
            var messageEnvelope = this.Message;

            System.Threading.Tasks.Task.Run(async () => {
                var response = await HandlePollerTaskRevalidateWatchRequestAsync(request, cancellationToken);

                this.SendResponse(messageEnvelope, response);
            }, cancellationToken);
        }

        [KnownMessageType]
        public void Handle(PollerTaskDetailsRequest request, CancellationToken cancellationToken) {
            base.Handle(this.Message, cancellationToken);
            var messageEnvelope = this.Message;

            System.Threading.Tasks.Task.Run(async () => {
                var response = await HandlePollerTaskDetailsRequestAsync(request, cancellationToken);

                this.SendResponse(messageEnvelope, response);
            }, cancellationToken);
        }

        [KnownMessageType]
        public void Handle(PollerTaskListRequest request, CancellationToken cancellationToken) {
            base.Handle(this.Message, cancellationToken);
            var messageEnvelope = this.Message;

            System.Threading.Tasks.Task.Run(async () => {
                var response = await HandlePollerTaskListRequestAsync(request, cancellationToken);

                this.SendResponse(messageEnvelope, response);
            }, cancellationToken);
        }

        [KnownMessageType]
        public void Handle(PollerTaskSetOptionRequest request, CancellationToken cancellationToken) {
            base.Handle(this.Message, cancellationToken);
            var messageEnvelope = this.Message;

            System.Threading.Tasks.Task.Run(async () => {
                var response = await HandlePollerTaskSetOptionRequestAsync(request, cancellationToken);

                this.SendResponse(messageEnvelope, response);
            }, cancellationToken);
        }

        private async Task<PollerTaskRevalidateResponse> HandlePollerTaskRevalidateRequestAsync(PollerTaskRevalidateRequest request, CancellationToken cancellationToken) {

            // Produces, for example, "Revalidate,42" for task id 42.
            var dataToSend = $"Revalidate,{request.PollerTaskId}";
            var response = await this.pollerTcpClient.CommunicateAsync<PollerTaskRevalidateResponse>(dataToSend, request.Timeout, cancellationToken);
            // A non-blank error from the poller or the TCP client is logged, then passes the null
            // check below unchanged.
            if (!string.IsNullOrWhiteSpace(response.ErrorMessage)) {
                this.Log.InfoFormat("Revalidate failed for task {0}: {1}", request.PollerTaskId, response.ErrorMessage);
            }
            // A reply counts as parsed only if its ErrorMessage is non-null, so on success the
            // poller must send an empty or blank ErrorMessage rather than omit it.
            if (response.ErrorMessage == null) {
                response.ErrorMessage = "Message returned from poller could not be deserialised.";
            }

            return response;

        }

        private async Task<PollerTaskRevalidateWatchResponse> HandlePollerTaskRevalidateWatchRequestAsync(PollerTaskRevalidateWatchRequest request, CancellationToken cancellationToken) {

            // Uses the watch id instead of a task id, e.g. "RevalidateWatch,7". Error handling is
            // the same as for task revalidation.
            var dataToSend = $"RevalidateWatch,{request.WatchId}";
            var response = await this.pollerTcpClient.CommunicateAsync<PollerTaskRevalidateWatchResponse>(dataToSend, request.Timeout, cancellationToken);
            if (!string.IsNullOrWhiteSpace(response.ErrorMessage)) {
                this.Log.InfoFormat("Revalidate failed for Watch Id {0}: {1}", request.WatchId, response.ErrorMessage);
            }
            if (response.ErrorMessage == null) {
                response.ErrorMessage = "Message returned from poller could not be deserialised.";
            }

            return response;
        }

        private async Task<PollerTaskSetOptionResponse> HandlePollerTaskSetOptionRequestAsync(PollerTaskSetOptionRequest request, CancellationToken cancellationToken) {

            // Name and value are joined with commas as they are, so option "Interval" set to "30"
            // sends "SetOption,Interval,30".
            var dataToSend = $"SetOption,{request.OptionName},{request.OptionValue}";
            var response = await this.pollerTcpClient.CommunicateAsync<PollerTaskSetOptionResponse>(dataToSend, request.Timeout, cancellationToken);
            // Unlike revalidation, a reported error is returned straight away without logging.
            if (!string.IsNullOrWhiteSpace(response.ErrorMessage)) {
                return response;
            }

            // Success needs both a non-null ErrorMessage and a PreviousValue. ErrorMessage "" with
            // PreviousValue "10" passes through unchanged, while the same reply without
            // PreviousValue gets the deserialisation error.
            if (response.ErrorMessage == null || response.PreviousValue == null) {
                response.ErrorMessage = "Message returned from poller could not be deserialised.";
            }

            return response;

        }

        private async Task<PollerTaskListResponse> HandlePollerTaskListRequestAsync(PollerTaskListRequest request, CancellationToken cancellationToken) {

            // The list command takes no argument, so the fixed string is sent as it is.
            var response = await this.pollerTcpClient.CommunicateAsync<PollerTaskListResponse>("GetList", request.Timeout, cancellationToken);
            if (!string.IsNullOrWhiteSpace(response.ErrorMessage)) {
                return response;
            }

            // Same rule as SetOption, with List as the field that must be present.
            if (response.ErrorMessage == null || response.List == null) {
                response.ErrorMessage = "Message returned from poller could not be deserialised.";
            }

            return response;

        }

        private async Task<PollerTaskDetailsResponse> HandlePollerTaskDetailsRequestAsync(PollerTaskDetailsRequest request, CancellationToken cancellationToken) {

            // E.g. "GetDetails,42". Below, Details must be present for the reply to count as
            // parsed.
            var dataToSend = $"GetDetails,{request.PollerTaskId}";
            var response = await this.pollerTcpClient.CommunicateAsync<PollerTaskDetailsResponse>(dataToSend, request.Timeout, cancellationToken);
            if (!string.IsNullOrWhiteSpace(response.ErrorMessage)) {
                return response;
            }

            if (response.ErrorMessage == null || response.Details == null) {
                response.ErrorMessage = "Message returned from poller could not be deserialised.";
            }

            return response;

        }

        /// <summary>
        /// Posts on the captured envelope. If Post throws, a fresh T is posted instead, carrying
        /// the exception's inner message when there is one and its own message otherwise. If that
        /// second Post also throws, the exception leaves the background task started by Handle.
        /// </summary>
        private void SendResponse<T>(IMessageEnvelope request, T response) where T : AgentResponse, new() {
            try {
                base.Post(request, response);
            } catch (Exception ex) {
                var errorResponse = new T { ErrorMessage = ex.InnerException?.Message ?? ex.Message };
                this.Log.Info("Failed to send response", ex);
                base.Post(request, errorResponse);
            }
        }
    }
}

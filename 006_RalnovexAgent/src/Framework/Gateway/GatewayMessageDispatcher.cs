/*
 * Relays messages between local MSMQ queues and an HTTP gateway. RunAsync first retries an
 * authenticating GET until it gets a success status, then runs a send loop and a receive loop side
 * by side until the cancellation token fires. The send loop peeks the outgoing queue, POSTs each
 * envelope and removes it only after a success status, so a failed post leaves the message queued
 * for the next attempt. The receive loop polls with GET, enqueues the returned envelopes into the
 * incoming queue inside a transaction, and sends back the response ETag as lastMessageId on the
 * next poll. Authentication and both loops pass each response to OnResponseReceived, which keeps
 * LastStatus current, and all of them take their back-off periods from HttpSettings.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

using log4net;

using Ralnovex.Agent.Framework.Configuration;
using Ralnovex.Agent.Messaging;
using Ralnovex.Agent.Messaging.Http;
using Ralnovex.Agent.Messaging.Serialisation;
using Ralnovex.Common.Messaging;
using Ralnovex.Common.Messaging.Http;
using Ralnovex.Common.Messaging.Msmq;

namespace Ralnovex.Agent.Framework.Gateway
{
    internal sealed class GatewayMessageDispatcher : ComponentTask, IGatewayMessageDispatcher
    {
        #region Fields

        private static readonly ILog log = LogManager.GetLogger("GatewayMessageDispatcher");
        private readonly AgentName agentName;
        private readonly HttpSettings httpSettings;
        private readonly IMessageQueueSender incomingMessageQueue;
        private readonly IMessageQueueReceiver<MsmqMessageHandle> outgoingMessageQueue;
        private readonly IMessageQueueReceiver<MsmqMessageHandle> poisonedMessageQueue;
        private readonly IHttpClient receiveClient;
        private readonly IHttpClient sendClient;
        /// <summary>
        /// Threshold for BuildMessageSource: the source is rewritten only when both the source and
        /// destination module versions are at least 8.2.
        /// </summary>
        private static readonly Version version82 = new Version(8, 2, 0, 0);
        /// <summary>
        /// Volatile because the send and receive loops write it from separate long-running tasks
        /// while callers may read LastStatus at any time; it is reset to default(HttpStatusCode),
        /// numeric 0, after transport failures and when RunAsync exits.
        /// </summary>
        private volatile HttpStatusCode lastStatus;

        #endregion

        #region Events

        /// <summary>
        /// Raised for each HTTP response the dispatcher receives, on whichever loop task received
        /// it, so handlers may run concurrently.
        /// </summary>
        public event EventHandler<ResponseReceivedEventArgs> ResponseReceived;

        private void OnResponseReceived(ResponseReceivedEventArgs e)
        {
            // The status is recorded before handlers run, so a handler that reads LastStatus sees
            // this response's code.
            this.LastStatus = e.Response.StatusCode;
            // Copied to a local so that an unsubscribe between the null check and the call cannot
            // cause a null invocation.
            EventHandler<ResponseReceivedEventArgs> handler = this.ResponseReceived;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        #endregion

        /// <summary>
        /// The configured credentials value is cast to IGatewayHmacCredentials, so a credential
        /// object of any other type throws InvalidCastException here.
        /// </summary>
        public GatewayMessageDispatcher(GatewayConfigurationSection gatewayConfig, IMessageQueueSender incomingMessageQueue, IMessageQueueReceiver<MsmqMessageHandle> outgoingMessageQueue, IMessageQueueReceiver<MsmqMessageHandle> poisonedMessageQueue, AgentName agentName, CancellationToken cancellationToken)
            : this(gatewayConfig.HttpSettings, (IGatewayHmacCredentials) gatewayConfig.Credentials.ConfigurationValue, incomingMessageQueue, outgoingMessageQueue, poisonedMessageQueue, agentName, cancellationToken)
        {
        }

        /// <summary>
        /// Builds two separate gateway clients from the same settings and credentials. The second
        /// one, used for receiving, has ResponseHeadersRead set, so its SendAsync returns once the
        /// headers arrive and EnqueueAsync reads the body afterwards.
        /// </summary>
        internal GatewayMessageDispatcher(HttpSettings httpSettings, IGatewayHmacCredentials credentials, IMessageQueueSender incomingMessageQueue, IMessageQueueReceiver<MsmqMessageHandle> outgoingMessageQueue, IMessageQueueReceiver<MsmqMessageHandle> poisonedMessageQueue, AgentName agentName, CancellationToken cancellationToken)
            : this(new GatewayHttpClient(httpSettings, credentials), new GatewayHttpClient(httpSettings, credentials) { CompletionOption = HttpCompletionOption.ResponseHeadersRead }, incomingMessageQueue, outgoingMessageQueue, poisonedMessageQueue, httpSettings, agentName, cancellationToken)
        {
        }

        /// <summary>
        /// Takes ownership of both clients and of the incoming and outgoing queues, all of which
        /// Dispose releases.
        /// </summary>
        internal GatewayMessageDispatcher(IHttpClient sendClient, IHttpClient receiveClient, IMessageQueueSender incomingMessageQueue, IMessageQueueReceiver<MsmqMessageHandle> outgoingMessageQueue, IMessageQueueReceiver<MsmqMessageHandle> poisonedMessageQueue, HttpSettings httpSettings, AgentName agentName, CancellationToken cancellationToken)
            : base(cancellationToken)
        {
            if (sendClient == null)
            {
                throw new ArgumentNullException("sendClient");
            }
            if (receiveClient == null)
            {
                throw new ArgumentNullException("receiveClient");
            }
            if (incomingMessageQueue == null)
            {
                throw new ArgumentNullException("incomingMessageQueue");
            }
            if (outgoingMessageQueue == null)
            {
                throw new ArgumentNullException("outgoingMessageQueue");
            }
            if (httpSettings == null)
            {
                throw new ArgumentNullException("httpSettings");
            }
            this.sendClient = sendClient;
            this.receiveClient = receiveClient;
            this.incomingMessageQueue = incomingMessageQueue;
            this.outgoingMessageQueue = outgoingMessageQueue;
            this.poisonedMessageQueue = poisonedMessageQueue;
            this.httpSettings = httpSettings;
            this.agentName = agentName;
        }

        public HttpStatusCode LastStatus
        {
            get { return this.lastStatus; }
            private set { this.lastStatus = value; }
        }

        /// <summary>
        /// Also used by EnqueueAsync as the gateway address when it rewrites message sources.
        /// </summary>
        public Uri ServerAddress
        {
            get { return this.httpSettings.ServerAddress; }
        }

        /// <summary>
        /// The base class is disposed first, then the two clients and the two queues this instance
        /// owns.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            if (disposing)
            {
                this.sendClient.Dispose();
                this.receiveClient.Dispose();
                this.incomingMessageQueue.Dispose();
                this.outgoingMessageQueue.Dispose();
            }
        }

        /// <summary>
        /// Timeouts are set before any request is sent. Authentication must succeed before either
        /// loop starts. Awaiting WhenAll keeps this task alive until both loops have ended, and it
        /// surfaces a fault or cancellation from either loop.
        /// </summary>
        protected override async Task RunAsync()
        {
            try
            {
                this.sendClient.Timeout = this.httpSettings.RequestTimeout;
                this.receiveClient.Timeout = this.httpSettings.RequestTimeout;
                await this.AuthenticateAsync(this.CancellationToken);
                Task sendTask = this.SendAsync(this.CancellationToken);
                Task receiveTask = this.ReceiveAsync(this.CancellationToken);
                await Task.WhenAll(sendTask, receiveTask);
            }
            finally
            {
                // Runs on every exit path, so observers never see a stale success status after the
                // dispatcher stops.
                this.LastStatus = default(HttpStatusCode);
                log.Debug("GatewayMessageDispatcher task exiting.");
            }
        }

        /// <summary>
        /// Repeats the authentication GET until a 2xx response arrives. Any other status backs off
        /// through DelayAsync by status code, and any exception backs off through DelayAsync by
        /// exception.
        /// </summary>
        private async Task AuthenticateAsync(CancellationToken cancellationToken)
        {
            while (!cancellationToken.IsCancellationRequested)
            {
                // The agent name, cast to string, is appended without encoding; for a name a1 the
                // relative request URI is ?agentName=a1.
                var authRequest = new HttpRequestMessage
                {
                    Method = HttpMethod.Get,
                    RequestUri = new Uri("?agentName=" + (string) this.agentName, UriKind.Relative)
                };
                using (authRequest)
                {
                    try
                    {
                        using (HttpResponseMessage response = await this.receiveClient.SendAsync(authRequest, cancellationToken))
                        {
                            this.OnResponseReceived(new ResponseReceivedEventArgs(response));
                            if (response.IsSuccessStatusCode)
                            {
                                return;
                            }
                            // If the token is cancelled during this delay, the
                            // OperationCanceledException falls into the catch below, which
                            // rethrows it through DelayAsync.
                            await this.DelayAsync(response, cancellationToken);
                        }
                    }
                    catch (Exception ex)
                    {
                        // Clears the status for any exception. DelayAsync then throws at once if
                        // the token is cancelled, so cancellation ends authentication instead of
                        // being logged as an error.
                        this.LastStatus = default(HttpStatusCode);
                        await this.DelayAsync(ex, cancellationToken);
                    }
                }
            }
            // Reached when the loop condition sees cancellation; throwing here stops RunAsync
            // before the send and receive loops start.
            cancellationToken.ThrowIfCancellationRequested();
        }

        /// <summary>
        /// Returns originalSource unchanged unless a gateway address and a source are present, the
        /// source module is named AgentPoller (compared case-insensitively), and both source and
        /// destination versions are at least 8.2. For example, an AgentPoller source at version 8.1
        /// is kept as it is.
        /// </summary>
        private static AgentUri BuildMessageSource(AgentUri originalSource, AgentUri destination, Uri gatewayUri)
        {
            if (gatewayUri == null || originalSource == null)
            {
                return originalSource;
            }
            if (!originalSource.ModuleName.Name.Equals("AgentPoller", StringComparison.OrdinalIgnoreCase))
            {
                return originalSource;
            }
            if (originalSource.ModuleName.Version < version82 || destination.ModuleName.Version < version82)
            {
                return originalSource;
            }
            // Only the gateway host is used for the name; the scheme, port and path of the address
            // are dropped.
            var moduleName = new GatewayName(gatewayUri.Host);
            return AgentUri.CreateGatewayUri(moduleName, originalSource.ModuleName, originalSource.Action);
        }

        private async Task DelayAsync(Exception exception, CancellationToken cancellationToken)
        {
            // Checked before logging so that a cancelled request is not reported as a
            // communication error.
            cancellationToken.ThrowIfCancellationRequested();
            var httpRequestException = exception as HttpRequestException;
            // When an HttpRequestException wraps a WebException, only the web status and message
            // are logged instead of the full exception.
            var webException = httpRequestException != null ? httpRequestException.InnerException as WebException : null;
            if (webException != null)
            {
                log.ErrorFormat("Error communicating with gateway: ({0}) {1}", webException.Status, webException.Message);
            }
            else
            {
                log.Error("Error communicating with gateway: ", exception);
            }
            await Task.Delay(this.httpSettings.MinCommunicationErrorRetryPeriod, cancellationToken);
        }

        /// <summary>
        /// Chooses the back-off by status code. 403 and 401 use their own configured periods, and
        /// 503, every other code and a null response use MinCommunicationErrorRetryPeriod.
        /// </summary>
        private async Task DelayAsync(HttpResponseMessage errorResponse, CancellationToken cancellationToken)
        {
            if (errorResponse == null)
            {
                log.Warn("No server response");
                await Task.Delay(this.httpSettings.MinCommunicationErrorRetryPeriod, cancellationToken);
                return;
            }
            switch (errorResponse.StatusCode)
            {
                case HttpStatusCode.Forbidden:
                    log.Warn("Server has forbidden access - The agent needs to be authorized (403).");
                    await Task.Delay(this.httpSettings.MinForbiddenRetryPeriod, cancellationToken);
                    break;

                case HttpStatusCode.Unauthorized:
                    log.Warn("Server has not authorised client - invalid/expired activation code (401).");
                    await Task.Delay(this.httpSettings.MinUnauthorisedRetryPeriod, cancellationToken);
                    break;

                case HttpStatusCode.ServiceUnavailable:
                    log.Warn("Server is temporarily unavailable (503).");
                    await Task.Delay(this.httpSettings.MinCommunicationErrorRetryPeriod, cancellationToken);
                    break;

                default:
                    // Uses the reason phrase when there is one, otherwise the enum name; a 500
                    // with an empty reason phrase logs InternalServerError (500).
                    string description = !string.IsNullOrEmpty(errorResponse.ReasonPhrase) ? errorResponse.ReasonPhrase : errorResponse.StatusCode.ToString("G");
                    log.WarnFormat("Could not communicate with the server: {0} ({1}).", description, (int) errorResponse.StatusCode);
                    await Task.Delay(this.httpSettings.MinCommunicationErrorRetryPeriod, cancellationToken);
                    break;
            }
        }

        /// <summary>
        /// Reads every envelope from the response body, returns at once when there are none, and
        /// otherwise retries the whole batch until it is enqueued or cancellation stops it.
        /// </summary>
        private async Task EnqueueAsync(HttpResponseMessage response)
        {
            var incomingMessages = await response.ReadContentAsMessageEnvelopesAsync();
            if (incomingMessages.Count == 0)
            {
                return;
            }
            while (true)
            {
                try
                {
                    // The ambient transaction is completed only after every envelope in the batch
                    // has been enqueued; an exception disposes the scope uncompleted and the batch
                    // is retried from its first envelope.
                    using (var scope = new System.Transactions.TransactionScope(System.Transactions.TransactionScopeOption.Required))
                    {
                        foreach (IMessageEnvelope e in incomingMessages)
                        {
                            // The source is rewritten before the envelope is enqueued, so local
                            // consumers see the gateway-based source.
                            AgentUri source = BuildMessageSource(e.Header.Source, e.Header.Destination, this.ServerAddress);
                            e.Header.Source = source;
                            // The queue label is the destination URI text, or empty when the
                            // envelope has no destination.
                            string label = e.Header.Destination == null ? string.Empty : e.Header.Destination.ToString();
                            this.incomingMessageQueue.Enqueue(e, label);
                        }
                        scope.Complete();
                    }
                    log.DebugFormat("Enqueued {0} received messages.", incomingMessages.Count);
                    break;
                }
                catch (Exception e)
                {
                    log.Error("Could not enqueue incoming messages.", e);
                    log.DebugFormat("Waiting {0} before reattempting enqueue.", this.httpSettings.MinCommunicationErrorRetryPeriod);
                }
                // Uses the component's own token, so cancellation ends this retry loop by throwing
                // OperationCanceledException into the receive loop.
                await Task.Delay(this.httpSettings.MinCommunicationErrorRetryPeriod, this.CancellationToken);
            }
        }

        /// <summary>
        /// Moves the message to the poison queue inside a completed ambient transaction, taking it
        /// off the outgoing queue.
        /// </summary>
        private void MovePoisonedMessage(MsmqMessageHandle messageHandle)
        {
            using (var scope = new System.Transactions.TransactionScope(System.Transactions.TransactionScopeOption.Required))
            {
                this.outgoingMessageQueue.MoveTo(messageHandle, this.poisonedMessageQueue);
                scope.Complete();
            }
        }

        /// <summary>
        /// StartNew with an async lambda yields a Task&lt;Task&gt;; Unwrap returns a task that
        /// completes only when the whole polling loop ends. LongRunning hints at a dedicated thread
        /// for the loop's synchronous start.
        /// </summary>
        private Task ReceiveAsync(CancellationToken cancellationToken)
        {
            return Task.Factory.StartNew(async () =>
            {
                // Starts as null, so the first poll sends ?lastMessageId= with an empty value.
                string lastMessageId = null;
                while (!cancellationToken.IsCancellationRequested)
                {
                    try
                    {
                        log.Debug("Receiving messages from gateway.");
                        var request = new HttpRequestMessage
                        {
                            Method = HttpMethod.Get,
                            RequestUri = new Uri("?lastMessageId=" + lastMessageId, UriKind.Relative)
                        };
                        using (request)
                        {
                            HttpResponseMessage response;
                            try
                            {
                                response = await this.receiveClient.SendAsync(request, cancellationToken);
                            }
                            catch (OperationCanceledException)
                            {
                                // Re-checks the token in the loop condition. If the token is
                                // cancelled the loop exits and throws below; otherwise polling
                                // restarts immediately without the retry delay.
                                continue;
                            }
                            using (response)
                            {
                                this.OnResponseReceived(new ResponseReceivedEventArgs(response));
                                if (response.IsSuccessStatusCode)
                                {
                                    // 204 No Content means nothing is waiting, so the next poll
                                    // starts at once.
                                    if (response.StatusCode == HttpStatusCode.NoContent)
                                    {
                                        continue;
                                    }
                                    // lastMessageId advances only after this call returns; if
                                    // enqueueing throws, the next poll repeats the previous id.
                                    await this.EnqueueAsync(response);
                                    if (response.Headers.ETag != null)
                                    {
                                        // Quotes are trimmed, so an ETag of "42" is sent on the
                                        // next poll as ?lastMessageId=42.
                                        lastMessageId = response.Headers.ETag.Tag.Trim('"');
                                    }
                                    continue;
                                }
                                // Non-success statuses back off here and then skip the shared
                                // delay at the bottom of the loop.
                                await this.DelayAsync(response, cancellationToken);
                                continue;
                            }
                        }
                    }
                    catch (HttpRequestException hre) when (hre.InnerException is WebException)
                    {
                        var webException = (WebException) hre.InnerException;
                        this.LastStatus = default(HttpStatusCode);
                        log.ErrorFormat("Could not receive messages: ({0}) {1}", webException.Status, webException.Message);
                    }
                    catch (Exception ex)
                    {
                        this.LastStatus = default(HttpStatusCode);
                        // Cancellation, including cancellation raised inside EnqueueAsync, is
                        // rethrown and ends the loop instead of being logged.
                        cancellationToken.ThrowIfCancellationRequested();
                        log.Error("Could not receive messages: ", ex);
                    }
                    // Reached only after a caught exception; every other path uses continue.
                    await Task.Delay(this.httpSettings.MinCommunicationErrorRetryPeriod, cancellationToken);
                }
                cancellationToken.ThrowIfCancellationRequested();
            }, cancellationToken, TaskCreationOptions.LongRunning, TaskScheduler.Default).Unwrap();
        }

        /// <summary>
        /// Does nothing for a timed-out peek. The transaction is completed only when TryRemove
        /// reports success; otherwise the scope is disposed uncompleted and the message stays
        /// queued.
        /// </summary>
        private void Remove(ReceiveResult<IMessageEnvelope, MsmqMessageHandle> peekResult)
        {
            if (!peekResult.IsTimedOut)
            {
                using (var scope = new System.Transactions.TransactionScope(System.Transactions.TransactionScopeOption.Required))
                {
                    if (this.outgoingMessageQueue.TryRemove(peekResult.MessageHandle))
                    {
                        scope.Complete();
                    }
                    else
                    {
                        log.ErrorFormat("Dequeued outgoing message could not be removed from queue: {0} {1}.", peekResult.MessageHandle, peekResult.MessageHandle);
                    }
                }
                log.Debug("Committed dequeue of outgoing messages.");
            }
        }

        /// <summary>
        /// Sends one outgoing message at a time. Peeking leaves each message in the queue until the
        /// gateway accepts it, so a failure causes the same message to be sent again on the next
        /// pass.
        /// </summary>
        private Task SendAsync(CancellationToken cancellationToken)
        {
            return Task.Factory.StartNew(async () =>
            {
                while (!cancellationToken.IsCancellationRequested)
                {
                    try
                    {
                        using (ReceiveResult<IMessageEnvelope, MsmqMessageHandle> peekResult = await this.outgoingMessageQueue.PeekAsync<IMessageEnvelope>(MessagePropertyFilter.All, cancellationToken))
                        {
                            log.DebugFormat("Sending outgoing message to the gateway: {0}", peekResult.Message.Header.Destination);
                            var request = new HttpRequestMessage
                            {
                                Method = HttpMethod.Post,
                                Content = new MessageEnvelopeContent(peekResult.Message)
                            };
                            HttpResponseMessage response = await this.sendClient.SendAsync(request, cancellationToken);
                            this.OnResponseReceived(new ResponseReceivedEventArgs(response));
                            if (response.IsSuccessStatusCode)
                            {
                                log.DebugFormat("Sent message to the gateway: {0}", peekResult.Message.Header.Destination);
                                // Removal happens only after a success status, which is what keeps
                                // a rejected message in the queue.
                                this.Remove(peekResult);
                                continue;
                            }
                            // The response body is logged before backing off; the message stays at
                            // the head of the queue for the next attempt.
                            await LogSendError(peekResult.Message, response);
                            await this.DelayAsync(response, cancellationToken);
                            continue;
                        }
                    }
                    catch (PoisonedMessageException<MsmqMessageHandle> poisonedMessage)
                    {
                        log.Error("Message to send to gateway is poisoned. Moving to poison queue: ", poisonedMessage);
                        // The poisoned message is moved off the outgoing queue so the loop can go
                        // on to the next message without a delay.
                        this.MovePoisonedMessage(poisonedMessage.PoisonedMessageHandle);
                        continue;
                    }
                    catch (HttpRequestException hre) when (hre.InnerException is WebException)
                    {
                        var webException = (WebException) hre.InnerException;
                        this.LastStatus = default(HttpStatusCode);
                        log.ErrorFormat("Could not send messages: ({0}) {1}", webException.Status, webException.Message);
                    }
                    catch (Exception ex)
                    {
                        // Cancellation is rethrown so that it ends the loop; any other error is
                        // logged and followed by the shared retry delay.
                        cancellationToken.ThrowIfCancellationRequested();
                        log.Error("Could not send message to gateway: ", ex);
                    }
                    await Task.Delay(this.httpSettings.MinCommunicationErrorRetryPeriod, cancellationToken);
                }
                cancellationToken.ThrowIfCancellationRequested();
            }, cancellationToken, TaskCreationOptions.LongRunning, TaskScheduler.Default).Unwrap();
        }

        /// <summary>
        /// Any failure while reading the body is replaced by an empty string, so logging a send
        /// error cannot throw into the send loop.
        /// </summary>
        private static async Task LogSendError(IMessageEnvelope message, HttpResponseMessage response)
        {
            string responseData;
            try
            {
                responseData = await response.Content.ReadAsStringAsync();
            }
            catch (Exception)
            {
                responseData = string.Empty;
            }
            log.DebugFormat("Error communicating with gateway:\n\tDestination: {0}\n\tStatus code: {1}\n\tError: {2}", message.Header.Destination, response.StatusCode, responseData);
        }
    }
}

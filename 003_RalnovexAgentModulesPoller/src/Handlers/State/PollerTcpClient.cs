/*
 * Carries one command to the poller over a fresh TCP connection and returns the single line it
 * answers with, deserialised from JSON into the requested response type. CommunicateAsync joins
 * the caller's token with a timeout token and connects. It then hands the client to
 * PollerConversationAsync, which runs SendAsync and then ReceiveAsync on one stream. Failures
 * inside that exchange, including cancellation and timeout, come back as a TResponse whose
 * ErrorMessage describes them, not as exceptions. An empty command is rejected by throwing.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Ralnovex.Agent.Adapters.Net;
using Ralnovex.Agent.Modules.Poller.Contracts;
using Newtonsoft.Json;
using log4net;
using Ralnovex.Common.Utils.Adapters.IO;
using Ralnovex.Common.Utils.Extensions;

namespace Ralnovex.Agent.Modules.Poller.Handlers.State {
    internal sealed class PollerTcpClient : IPollerTcpClient {
        private readonly IPEndPoint pollerEndPoint;
        private readonly Ralnovex.Common.Utils.Adapters.IO.StreamReaderFactory streamReaderFactory;
        private readonly ITcpClientFactory tcpClientFactory;
        private static readonly ILog log = LogManager.GetLogger($"PollerTcpClient");

        public PollerTcpClient(ITcpClientFactory tcpClientFactory, IPEndPoint pollerEndPoint, StreamReaderFactory streamReaderFactory) {
            this.tcpClientFactory = tcpClientFactory ?? throw new ArgumentNullException(nameof(tcpClientFactory));
            this.pollerEndPoint = pollerEndPoint ?? throw new ArgumentNullException(nameof(pollerEndPoint));
            this.streamReaderFactory = streamReaderFactory ?? throw new ArgumentNullException(nameof(streamReaderFactory));
        }

        public async Task<TResponse> CommunicateAsync<TResponse>(string pollerCommand, TimeSpan timeout, CancellationToken cancellationToken) where TResponse : AgentResponse, new() {
            if (string.IsNullOrEmpty(pollerCommand)) {
                throw new ArgumentException(nameof(pollerCommand));
            }

            // The timeout clock starts here and covers connecting, sending and reading together,
            // so a 5-second timeout with a 4-second connect leaves 1 second for the reply. A
            // negative timeout other than -1 ms makes the CancellationTokenSource constructor
            // throw before anything is sent.
            using (var timeoutTokenSource = new CancellationTokenSource(timeout))
            using (var linkedTokenSource = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, timeoutTokenSource.Token)) {
                // A new client is created per call and disposed when the call returns, so no
                // connection is shared between commands.
                using (var client = this.tcpClientFactory.Create()) {
                    try {
                        log.InfoFormat("Connecting to poller at {0}.", this.pollerEndPoint);
                        await client.ConnectAsync(this.pollerEndPoint.Address, this.pollerEndPoint.Port).WithCancellation(linkedTokenSource.Token);

                        var responseAsString = await this.PollerConversationAsync(client, pollerCommand, linkedTokenSource.Token);
                        return DeserializeResponse<TResponse>(responseAsString);
                    } catch (OperationCanceledException) {
                        // Timeout is checked first, so when both the timeout and the caller's
                        // token have fired, the result reports a timeout.
                        if (timeoutTokenSource.IsCancellationRequested) {
                            log.InfoFormat(
                                "Task cancelled due to request timed out. Id: {0}",
                                pollerCommand);
                            return new TResponse()
                            {
                                ErrorMessage = "Operation cancelled due to request timed out"
                            };
                        }

                        if (cancellationToken.IsCancellationRequested) {
                            log.InfoFormat(
                                "Task cancelled due to handler cancellation timed out. Id: {0}",
                                pollerCommand);
                            return new TResponse()
                            {
                                ErrorMessage = "Operation cancelled due to handler cancellation timed out"
                            };
                        }

                        // Reached when the cancellation came from neither token, for example an
                        // OperationCanceledException raised elsewhere inside the exchange.
                        log.InfoFormat(
                            "The request was cancelled. Id: {0}",
                            pollerCommand);
                        return new TResponse()
                        {
                            ErrorMessage = "The request was cancelled."
                        };
                    } catch (SocketException ex) {
                        log.Info(ex.Message);
                        // Socket errors such as a refused connection keep their message without a
                        // prefix.
                        return new TResponse() { ErrorMessage = ex.Message };
                    } catch (IOException ex) {
                        log.Info(ex.Message);
                        return new TResponse() { ErrorMessage = "IO message: " + ex.Message };
                    } catch (InvalidOperationException ex) {
                        log.Info(ex.Message);
                        // TrimEnd removes the trailing space left when there is no inner
                        // exception, giving "Invalid Operation: " followed by only the outer
                        // message.
                        var exMessage = "Invalid Operation: " + ex.Message + " " + ex.InnerException?.Message;
                        return new TResponse() { ErrorMessage = exMessage.TrimEnd() };
                    } catch (Exception ex) {
                        log.Info(ex.Message);
                        return new TResponse() { ErrorMessage = "Unhandled Exception: " + ex.Message };
                    }
                }
            }
        }

        private static TResponse DeserializeResponse<TResponse>(string responseJson) where TResponse : AgentResponse, new() {
            TResponse response;
            try {
                // A JSON null literal makes DeserializeObject return null, which is replaced by a
                // default TResponse.
                response = JsonConvert.DeserializeObject<TResponse>(responseJson) ?? new TResponse();
            } catch (JsonException ex) {
                // Only the first 500 characters of the reply are appended, so a 2,000-character
                // reply contributes just its first 500 to the message.
                var exMessage = "Json Parsing Error: " + ex.Message + " " + ex.InnerException?.Message + Environment.NewLine + responseJson.Substring(0, Math.Min(responseJson.Length, 500));
                response = new TResponse() { ErrorMessage = exMessage.TrimEnd() };
            }
            // An empty reply gives a response without an ErrorMessage, which callers treat as unparsed.
            log.Info(response);
            return response;
        }

        private async Task<string> PollerConversationAsync(ITcpClient client, string dataToSend, CancellationToken cancellationToken) {
            cancellationToken.ThrowIfCancellationRequested();

            if (client == null) {
                throw new ArgumentNullException(nameof(client));
            }

            // Send and receive share one network stream, which is disposed once the reply line is
            // read.
            using (var stream = client.GetStream()) {
                await this.SendAsync(stream, dataToSend, cancellationToken);

                var receivedData = await this.ReceiveAsync(stream, cancellationToken);
                return receivedData;
            }
        }

        private async Task SendAsync(Stream stream, string dataToSend, CancellationToken cancellationToken) {
            cancellationToken.ThrowIfCancellationRequested();

            if (stream == null) {
                throw new ArgumentNullException(nameof(stream));
            }

            log.InfoFormat("Sending data to the poller: {0}", dataToSend);
            // The 4-byte prefix holds the character count in BitConverter's machine byte order.
            // With ASCII text each character is one byte, so "GetList" sends a prefix of 7
            // followed by 7 bytes.
            var dataLength = BitConverter.GetBytes(dataToSend.Length);
            await stream.WriteAsync(dataLength, 0, 4, cancellationToken);
            await stream.WriteAsync(Encoding.ASCII.GetBytes(dataToSend), 0, dataToSend.Length, cancellationToken);
            await stream.FlushAsync(cancellationToken);
        }

        private async Task<string> ReceiveAsync(Stream stream, CancellationToken cancellationToken) {
            cancellationToken.ThrowIfCancellationRequested();

            if (stream == null) {
                throw new ArgumentNullException(nameof(stream));
            }

            using (var reader = this.streamReaderFactory.Create(stream, Encoding.ASCII)) {
                // Reads up to the first line break, so the poller's JSON reply must fit on one
                // line, and anything after it is not read.
                var response = await reader.ReadLineAsync().WithCancellation(cancellationToken);
                return response;
            }
        }
    }
}

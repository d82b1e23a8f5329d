/*
 * Builds SNMP get, get-next, get-bulk and set requests for a RequestContext and sends them over
 * UDP until a matching answer comes or the retries run out. Each public method hands SendAsync a
 * factory that, given a fresh request id, builds either a version 3 message or a version 1 or 2
 * message. The version 3 message carries the user, the privacy provider and the context's
 * discovery report; the version 1 or 2 message carries the community. RequestContextFactory also
 * calls ExchangeAsync, with discovery set, so a report is accepted there. Cancelling the token
 * closes the socket, and the two helpers turn the failures that follow into
 * OperationCanceledException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Lextm.SharpSnmpLib;
using Lextm.SharpSnmpLib.Messaging;
using Lextm.SharpSnmpLib.Security;
using log4net;

namespace Ralnovex.Agent.Snmp
{
    /// <summary>
    /// The four request operations; each takes the context whose binding, retry policy and report
    /// shape the message.
    /// </summary>
    public interface IManager
    {
        Task<ISnmpMessage> GetAsync(IList<Variable> variables, RequestContext context, CancellationToken cancellationToken);

        Task<ISnmpMessage> GetNextAsync(IList<Variable> variables, RequestContext context, CancellationToken cancellationToken);

        Task<ISnmpMessage> GetBulkAsync(IList<Variable> variables, int nonRepeaters, int maxRepetitions, RequestContext context, CancellationToken cancellationToken);

        Task<ISnmpMessage> SetAsync(IList<Variable> variables, RequestContext context, CancellationToken cancellationToken);
    }

    /// <summary>
    /// Sends SNMP requests over UDP to a context's binding and returns the device's response.
    /// </summary>
    public sealed class Manager : IManager
    {
        /// <summary>
        /// Writes a debug line for each attempt that ends without an answer.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private readonly ISnmpProxySupport proxySupport;

        public Manager() : this(new SnmpProxySupport())
        {
        }

        public Manager(ISnmpProxySupport proxySupport)
        {
            this.proxySupport = proxySupport ?? throw new ArgumentNullException(nameof(proxySupport));
        }

        /// <summary>
        /// Version 3 takes a new message id, the user, an empty context name, the privacy provider,
        /// the maximum message size and the discovery report; any other version takes VersionOf and
        /// the community. The request id comes from SendAsync.
        /// </summary>
        public Task<ISnmpMessage> GetAsync(IList<Variable> variables, RequestContext context, CancellationToken cancellationToken) =>
            SendAsync(context, id => context.Binding.Version == 3
                ? new GetRequestMessage(VersionCode.V3, Messenger.NextMessageId, id, User(context), OctetString.Empty, variables, PrivacyOf(context), Messenger.MaxMessageSize, context.Report)
                : new GetRequestMessage(id, VersionOf(context), Community(context), variables), cancellationToken);

        /// <summary>
        /// Built as in GetAsync, with the same version 3 and community branches; GetBulkAsync and
        /// SetAsync below follow the same pattern.
        /// </summary>
        public Task<ISnmpMessage> GetNextAsync(IList<Variable> variables, RequestContext context, CancellationToken cancellationToken) =>
            SendAsync(context, id => context.Binding.Version == 3
                ? new GetNextRequestMessage(VersionCode.V3, Messenger.NextMessageId, id, User(context), OctetString.Empty, variables, PrivacyOf(context), Messenger.MaxMessageSize, context.Report)
                : new GetNextRequestMessage(id, VersionOf(context), Community(context), variables), cancellationToken);

        public Task<ISnmpMessage> GetBulkAsync(IList<Variable> variables, int nonRepeaters, int maxRepetitions, RequestContext context, CancellationToken cancellationToken) =>
            SendAsync(context, id => context.Binding.Version == 3
                ? new GetBulkRequestMessage(VersionCode.V3, Messenger.NextMessageId, id, User(context), OctetString.Empty, nonRepeaters, maxRepetitions, variables, PrivacyOf(context), Messenger.MaxMessageSize, context.Report)
                : new GetBulkRequestMessage(id, VersionOf(context), Community(context), nonRepeaters, maxRepetitions, variables), cancellationToken);

        public Task<ISnmpMessage> SetAsync(IList<Variable> variables, RequestContext context, CancellationToken cancellationToken) =>
            SendAsync(context, id => context.Binding.Version == 3
                ? new SetRequestMessage(VersionCode.V3, Messenger.NextMessageId, id, User(context), OctetString.Empty, variables, PrivacyOf(context), Messenger.MaxMessageSize, context.Report)
                : new SetRequestMessage(id, VersionOf(context), Community(context), variables), cancellationToken);

        /// <summary>
        /// Only reached for versions other than 3; 1 sends as V1 and every other value, such as 2,
        /// as V2.
        /// </summary>
        private static VersionCode VersionOf(RequestContext context) => context.Binding.Version == 1 ? VersionCode.V1 : VersionCode.V2;

        /// <summary>
        /// The community and the version 3 user name are both the credential's user name.
        /// </summary>
        private static OctetString Community(RequestContext context) => new OctetString(context.Binding.Security.Credential.UserName);

        private static OctetString User(RequestContext context) => new OctetString(context.Binding.Security.Credential.UserName);

        /// <summary>
        /// The user's authentication (from the credential's password) and privacy (from the
        /// encryption key).
        /// </summary>
        private static IPrivacyProvider PrivacyOf(RequestContext context)
        {
            var security = context.Binding.Security;
            IAuthenticationProvider authentication;
            // MD5 and SHA key their provider with the credential's password; any other value, such
            // as None, falls back to DefaultAuthenticationProvider.Instance.
            switch (security.SecurityOptions.AuthenticationProtocol)
            {
                case AuthenticationProtocol.MD5:
                    authentication = new MD5AuthenticationProvider(new OctetString(security.Credential.Password));
                    break;
                case AuthenticationProtocol.SHA:
                    authentication = new SHA1AuthenticationProvider(new OctetString(security.Credential.Password));
                    break;
                default:
                    authentication = DefaultAuthenticationProvider.Instance;
                    break;
            }

            // The privacy provider wraps the authentication one; DES and AES take the encryption
            // key, with a null key passed as an empty string, and any other value uses
            // DefaultPrivacyProvider.
            switch (security.SecurityOptions.PrivacyProtocol)
            {
                case PrivacyProtocol.DES:
                    return new DESPrivacyProvider(new OctetString(security.EncryptionKey ?? string.Empty), authentication);
                case PrivacyProtocol.AES:
                    return new AESPrivacyProvider(new OctetString(security.EncryptionKey ?? string.Empty), authentication);
                default:
                    return new DefaultPrivacyProvider(authentication);
            }
        }

        /// <summary>
        /// Draws the next request id for the factory and exchanges with discovery off, so a report
        /// answer throws.
        /// </summary>
        private Task<ISnmpMessage> SendAsync(RequestContext context, Func<int, ISnmpMessage> createRequest, CancellationToken cancellationToken) =>
            ExchangeAsync(createRequest(Messenger.NextRequestId), context.Binding, context.RetryPolicy, proxySupport, false, cancellationToken);

        /// <summary>
        /// Sends the request (through the proxy support, which adds any redirect details), then
        /// again after each timeout while retries are left; an answer to another request (request
        /// id, or message id for v3) is ignored. A response with an error status, or a report
        /// where a response is due, throws ErrorException; no answer at all throws
        /// TimeoutException. Discovery takes the report.
        /// </summary>
        internal static async Task<ISnmpMessage> ExchangeAsync(ISnmpMessage request, Binding binding, RetryPolicy retryPolicy, ISnmpProxySupport proxySupport, bool discovery, CancellationToken cancellationToken)
        {
            // Taken from the request before proxy wrapping, so answers are matched against the
            // caller's own request id.
            var requestId = request.RequestId();
            // Encoded once; every attempt resends these bytes, so each retry keeps the same
            // request and message ids and an answer to an earlier send still matches.
            var bytes = proxySupport.GetSnmpMessageHandler(request, binding).ToBytes();
            var endPoint = binding.EndPoint;
            // One socket serves all attempts; cancellation closes it, which fails any pending send
            // or receive.
            using (var client = new UdpClient(endPoint.AddressFamily))
            using (cancellationToken.Register(client.Close))
            {
                // The single pending receive; it is cleared only after a datagram has arrived.
                Task<UdpReceiveResult> receive = null;
                // attempt runs from 0 to Retries, so Retries 2 with Timeout 1 s means up to three
                // sends and about three seconds of waiting before TimeoutException.
                for (var attempt = 0; attempt <= retryPolicy.Retries; attempt++)
                {
                    await SendOrCancelAsync(client, bytes, endPoint, cancellationToken);
                    // Fixed for the attempt, so datagrams that match nothing use up the same
                    // window instead of restarting it.
                    var deadline = DateTime.UtcNow + retryPolicy.Timeout;
                    while (true)
                    {
                        // A receive that outlived an attempt still takes the next answer.
                        receive = receive ?? client.ReceiveAsync();
                        var left = deadline - DateTime.UtcNow;
                        // A passed deadline, or the delay finishing first, ends this attempt; the
                        // receive stays pending and is reused after the resend.
                        if (left <= TimeSpan.Zero || await Task.WhenAny(receive, Task.Delay(left)) != receive)
                        {
                            log.DebugFormat("No answer from {0} to request {1} (attempt {2}).", endPoint, requestId, attempt + 1);
                            break;
                        }

                        // The receive has finished; awaiting yields the datagram, or cancellation
                        // if the token closed the socket.
                        var result = await ReceiveOrCancelAsync(receive, cancellationToken);
                        receive = null;
                        // One datagram may hold several messages, decoded with the request's
                        // privacy provider; if none matches, the loop waits again within the same
                        // deadline.
                        foreach (var response in MessageFactory.ParseMessages(result.Buffer, 0, result.Buffer.Length, request.Privacy))
                        {
                            // Version 3 compares header message ids, other versions request ids.
                            if (request.Version == VersionCode.V3 ? response.Header.MessageId != request.Header.MessageId : response.RequestId() != requestId)
                                continue;

                            // The error text lists the object ids the report carries.
                            if (response is ReportMessage && !discovery)
                                throw new ErrorException($"{endPoint} reported {string.Join(", ", response.Variables().Select(v => v.Id))}.", response);

                            if (response is ResponseMessage answer && answer.ErrorStatus != ErrorCode.NoError)
                                throw new ErrorException($"{endPoint} answered {answer.ErrorStatus} (index {answer.ErrorIndex}).", answer);

                            // A matching response with NoError, or any other matching message
                            // type, is returned as it is.
                            return response;
                        }
                    }
                }
            }

            // Reached only when every attempt used its whole Timeout without a matching answer.
            throw new TimeoutException($"{endPoint} did not answer request {requestId} within {retryPolicy.Timeout} after {retryPolicy.Retries} retries.");
        }

        /// <summary>
        /// A send failure becomes OperationCanceledException only when the token is cancelled,
        /// since cancelling closes the socket; any other failure propagates unchanged.
        /// </summary>
        private static async Task SendOrCancelAsync(UdpClient client, byte[] bytes, System.Net.IPEndPoint endPoint, CancellationToken cancellationToken)
        {
            try
            {
                await client.SendAsync(bytes, bytes.Length, endPoint);
            }
            catch (Exception) when (cancellationToken.IsCancellationRequested)
            {
                throw new OperationCanceledException(cancellationToken);
            }
        }

        /// <summary>
        /// Same translation as SendOrCancelAsync, for the pending receive.
        /// </summary>
        private static async Task<UdpReceiveResult> ReceiveOrCancelAsync(Task<UdpReceiveResult> receive, CancellationToken cancellationToken)
        {
            try
            {
                return await receive;
            }
            catch (Exception) when (cancellationToken.IsCancellationRequested)
            {
                throw new OperationCanceledException(cancellationToken);
            }
        }
    }
}

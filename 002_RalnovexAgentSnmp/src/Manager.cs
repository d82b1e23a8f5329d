using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Lextm.SharpSnmpLib;
using Lextm.SharpSnmpLib.Messaging;
using log4net;

namespace Ralnovex.Agent.Snmp
{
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
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private readonly ISnmpProxySupport proxySupport;

        public Manager() : this(new SnmpProxySupport())
        {
        }

        public Manager(ISnmpProxySupport proxySupport)
        {
            this.proxySupport = proxySupport ?? throw new ArgumentNullException(nameof(proxySupport));
        }

        public Task<ISnmpMessage> GetAsync(IList<Variable> variables, RequestContext context, CancellationToken cancellationToken) =>
            SendAsync(id => new GetRequestMessage(id, VersionOf(context), Community(context), variables), context, cancellationToken);

        public Task<ISnmpMessage> GetNextAsync(IList<Variable> variables, RequestContext context, CancellationToken cancellationToken) =>
            SendAsync(id => new GetNextRequestMessage(id, VersionOf(context), Community(context), variables), context, cancellationToken);

        public Task<ISnmpMessage> GetBulkAsync(IList<Variable> variables, int nonRepeaters, int maxRepetitions, RequestContext context, CancellationToken cancellationToken) =>
            SendAsync(id => new GetBulkRequestMessage(id, VersionOf(context), Community(context), nonRepeaters, maxRepetitions, variables), context, cancellationToken);

        public Task<ISnmpMessage> SetAsync(IList<Variable> variables, RequestContext context, CancellationToken cancellationToken) =>
            SendAsync(id => new SetRequestMessage(id, VersionOf(context), Community(context), variables), context, cancellationToken);

        private static VersionCode VersionOf(RequestContext context)
        {
            switch (context.Binding.Version)
            {
                case 1: return VersionCode.V1;
                case 2: return VersionCode.V2;
                default: throw new NotSupportedException("SNMPv3 is not supported yet.");
            }
        }

        private static OctetString Community(RequestContext context) => new OctetString(context.Binding.Security.Credential.UserName);

        /// <summary>
        /// Sends the request, then again after each timeout while retries are left; an answer with
        /// another request id is ignored. A response with an error status throws ErrorException;
        /// no answer at all throws TimeoutException.
        /// </summary>
        private async Task<ISnmpMessage> SendAsync(Func<int, ISnmpMessage> createRequest, RequestContext context, CancellationToken cancellationToken)
        {
            var request = createRequest(Messenger.NextRequestId);
            var requestId = request.RequestId();
            var bytes = proxySupport.GetSnmpMessageHandler(request, context.Binding).ToBytes();
            var endPoint = context.Binding.EndPoint;
            using (var client = new UdpClient(endPoint.AddressFamily))
            using (cancellationToken.Register(client.Close))
            {
                Task<UdpReceiveResult> receive = null;
                for (var attempt = 0; attempt <= context.RetryPolicy.Retries; attempt++)
                {
                    await SendOrCancelAsync(client, bytes, endPoint, cancellationToken);
                    var deadline = DateTime.UtcNow + context.RetryPolicy.Timeout;
                    while (true)
                    {
                        // A receive that outlived an attempt still takes the next answer.
                        receive = receive ?? client.ReceiveAsync();
                        var left = deadline - DateTime.UtcNow;
                        if (left <= TimeSpan.Zero || await Task.WhenAny(receive, Task.Delay(left)) != receive)
                        {
                            log.DebugFormat("No answer from {0} to request {1} (attempt {2}).", endPoint, requestId, attempt + 1);
                            break;
                        }

                        var result = await ReceiveOrCancelAsync(receive, cancellationToken);
                        receive = null;
                        foreach (var response in MessageFactory.ParseMessages(result.Buffer, 0, result.Buffer.Length))
                        {
                            if (response.RequestId() != requestId)
                                continue;

                            if (response is ResponseMessage answer && answer.ErrorStatus != ErrorCode.NoError)
                                throw new ErrorException($"{endPoint} answered {answer.ErrorStatus} (index {answer.ErrorIndex}).", answer);

                            return response;
                        }
                    }
                }
            }

            throw new TimeoutException($"{endPoint} did not answer request {requestId} within {context.RetryPolicy.Timeout} after {context.RetryPolicy.Retries} retries.");
        }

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

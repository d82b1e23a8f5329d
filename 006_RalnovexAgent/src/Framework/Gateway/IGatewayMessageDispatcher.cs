/*
 * Component task that raises ResponseReceived for incoming responses and reports the server
 * address and the last HTTP status.
 */
using System;
using System.Collections.Concurrent;
using System.Net;

namespace Ralnovex.Agent.Framework.Gateway {
    interface IGatewayMessageDispatcher : IComponentTask {
        event EventHandler<ResponseReceivedEventArgs> ResponseReceived;
        Uri ServerAddress { get; }
        HttpStatusCode LastStatus { get; }
    }
}

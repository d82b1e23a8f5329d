/*
 * Disposable resolver that maps a message envelope to an MSMQ message queue receiver.
 */
using System;
using Ralnovex.Agent.Messaging;
using Ralnovex.Common.Messaging;
using Ralnovex.Common.Messaging.Msmq;

namespace Ralnovex.Agent.Framework.Routers {
    public interface IQueueResolver : IDisposable {
        IMessageQueueReceiver<MsmqMessageHandle> Resolve(IMessageEnvelope message);
    }
}

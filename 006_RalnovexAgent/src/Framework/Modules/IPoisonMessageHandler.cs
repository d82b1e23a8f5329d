/*
 * Disposable handler for MSMQ message handles. It is started asynchronously and notified when a
 * message is processed. It is also asked to handle a message asynchronously, through an overload
 * that carries a retry flag, with cancellation.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Ralnovex.Common.Messaging.Msmq;

namespace Ralnovex.Agent.Framework.Modules {
    public interface IPoisonMessageHandler : IDisposable {
        void OnMessageProcessed(MsmqMessageHandle handle);

        Task HandleAsync(
            MsmqMessageHandle handle,
            CancellationToken cancellationToken);

        Task HandleAsync(
            MsmqMessageHandle handle,
            bool retry,
            CancellationToken cancellationToken);

        Task StartAsync(CancellationToken cancellationToken);
    }
}

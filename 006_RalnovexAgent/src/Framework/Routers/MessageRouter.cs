/*
 * Sends message envelopes from the agent to a destination queue, decorating each one first when a
 * decorator is present. Route also registers the message with a correlation interceptor and
 * returns the interceptor's task for the reply. RouteAsync only enqueues the message and returns
 * nothing. In both, the destination address becomes the queue's routing string, and any enqueue
 * failure is rethrown as a MessageRouterException.
 */
namespace Ralnovex.Agent.Framework.Routers
{
    using System;
    using System.Threading;
    using System.Threading.Tasks;

    using Ralnovex.Agent.Messaging;
    using Ralnovex.Common.Messaging;

    /// <summary>
    ///  The central message router, sending messages from the agent to services and other agents.
    /// </summary>
    internal sealed class MessageRouter : IMessageRouter
    {
        /// <summary>
        ///  The message decorator.
        /// </summary>
        private readonly IDecorator<IMessageEnvelope> decorator;

        /// <summary>
        ///  The message queue to use when routing messages.
        /// </summary>
        private readonly IMessageQueueSender destinationMessageQueue;

        /// <summary>
        ///  The response interceptor.
        /// </summary>
        private readonly ICorrelationInterceptor interceptor;

        /// <summary>
        ///  A flag indicating whether the <see cref="MessageRouter" /> has been disposed.
        /// </summary>
        private bool disposed;

        public MessageRouter(
        IMessageQueueSender destinationMessageQueue,
        ICorrelationInterceptor interceptor,
        IDecorator<IMessageEnvelope> decorator)
        {
            this.destinationMessageQueue = destinationMessageQueue ?? throw new ArgumentNullException("destinationMessageQueue");
            this.interceptor = interceptor ?? throw new ArgumentNullException("interceptor");

            // The decorator may be null; both routing methods then skip decoration.
            this.decorator = decorator;
        }

        public void Dispose()
        {
            this.Dispose(true);
        }

        public Task<IMessageEnvelope> Route(IMessageEnvelope message, CancellationToken cancellationToken)
        {
            this.CheckDisposed();

            if (message == null)
            {
                throw new ArgumentNullException("message");
            }

            this.decorator?.Decorate(message);

            // Registration happens before the enqueue, so the reply task exists before the message
            // can leave. The caller's token goes only to this registration, and
            // CancellationToken.None below means the enqueue itself cannot be cancelled.
            var responseTask = this.interceptor.Register(message, cancellationToken);

            try
            {
                // A message without a destination is enqueued with an empty destination string
                // rather than rejected.
                var destination = message.Header.Destination != null
                                      ? message.Header.Destination.ToString()
                                      : string.Empty;
                this.destinationMessageQueue.Enqueue(message, destination, CancellationToken.None);
            }
            catch (Exception exception)
            {
                // The original error is kept as the inner exception, so callers can catch one
                // exception type for any queue failure.
                throw new MessageRouterException("The message could not be dispatched to the destination message queue.", exception);
            }

            return responseTask;
        }

        public void RouteAsync(IMessageEnvelope message)
        {
            this.CheckDisposed();

            if (message == null)
            {
                throw new ArgumentNullException("message");
            }

            // Same decoration and enqueue steps as Route, but with no interceptor registration, so
            // no reply is tracked.
            this.decorator?.Decorate(message);

            try
            {
                var destination = message.Header.Destination != null
                                      ? message.Header.Destination.ToString()
                                      : string.Empty;
                this.destinationMessageQueue.Enqueue(message, destination, CancellationToken.None);
            }
            catch (Exception exception)
            {
                throw new MessageRouterException("The message could not be dispatched to the destination message queue.", exception);
            }
        }

        /// <summary>
        /// Runs before the null-argument check in both routing methods, so a call after Dispose
        /// throws ObjectDisposedException even when the message is null.
        /// </summary>
        private void CheckDisposed()
        {
            if (this.disposed)
            {
                throw new ObjectDisposedException(this.GetType().Name);
            }
        }

        private void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                if (disposing)
                {
                    // Only the destination queue is disposed here, not the interceptor or the
                    // decorator.
                    this.destinationMessageQueue.Dispose();
                }

                this.disposed = true;
            }
        }
    }
}

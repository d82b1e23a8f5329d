using System;


using System.Messaging;

using System.Threading;

namespace Ralnovex.Common.Messaging
{
    /// <summary>
    /// Defines methods for sending messages to a queue.
    /// </summary>
    
    public interface IMessageQueueSender : IMessageQueue, IDisposable
    {
        /// <summary>
        /// Sends a new <see cref="Message"/> containing <paramref name="message"/> to the queue.
        /// </summary>
        /// <param name="message">The message to send.</param>
        /// <param name="label">Optional. A string to identify the message.</param>
        /// <param name="cancellationToken">A <see cref="CancellationToken"/> according to which the operation should be cancelled.</param>
        void Enqueue<TMessage>(TMessage message, string label = null, CancellationToken cancellationToken = default);

        /// <summary>
        /// Creates another instance of <see cref="IMessageQueueSender"/> with the same formatter and path as the current instance.
        /// </summary>
        IMessageQueueSender Clone();        
    }
}

using System;


using System.Messaging;

using System.Threading;
using System.Threading.Tasks;
using Ralnovex.Common.Messaging.Msmq;

namespace Ralnovex.Common.Messaging
{
    /// <summary>
    /// Defines methods for receiving messages from a message queue.
    /// </summary>
    
    public interface IMessageQueueReceiver<TMessageHandle> : IMessageQueue, IDisposable
    {
        /// <summary>
        /// Receives the next message in the queue and attempts to convert it to a <typeparamref name="T"/>.
        /// </summary>
        /// <typeparam name="T">The type to which to cast the message.</typeparam>
        /// <param name="messageHandle">The message handle from which to read.</param>
        /// <param name="message">The resulting message.</param>
        /// <param name="propertyFilter">The <see cref="MessagePropertyFilter"/> to apply to the message.</param>
        /// <param name="cancellationToken">A <see cref="CancellationToken"/> according to which the operation should be cancelled.</param>
        /// <returns>True if a message was successfully mapped</returns>
        bool TryDequeue<T>(TMessageHandle messageHandle, out T message,
            MessagePropertyFilter propertyFilter = MessagePropertyFilter.All,
            CancellationToken cancellationToken = default);

        /// <summary>
        /// Receives the next message in the queue and attempts to convert it to a <typeparamref name="T"/>.
        /// </summary>
        /// <typeparam name="T">The type to which to cast the message.</typeparam>
        /// <param name="message">The resulting message.</param>
        /// <param name="propertyFilter">The <see cref="MessagePropertyFilter"/> to apply to the message.</param>
        /// <param name="cancellationToken">A <see cref="CancellationToken"/> according to which the operation should be cancelled.</param>
        /// <returns>True if a message was successfully mapped</returns>
        bool TryDequeue<T>(out T message,
            MessagePropertyFilter propertyFilter = MessagePropertyFilter.All,
            CancellationToken cancellationToken = default);

        /// <summary>
        /// Removes the message at the given <paramref name="messageHandle"/> from the queue and discards it.
        /// </summary>
        /// <param name="messageHandle">A handle to the message to remove/discard from the queue.</param>
        bool TryRemove(TMessageHandle messageHandle);

        /// <summary>
        /// Receives the message at the given <paramref name="messageHandle"/> and attempts to convert it to a <typeparamref name="T"/>.
        /// </summary>
        /// <typeparam name="T">The type to which to cast the message.</typeparam>
        /// <param name="messageHandle">The message handle from which to read.</param>
        /// <param name="message">The resulting message.</param>
        /// <param name="propertyFilter">The <see cref="MessagePropertyFilter"/> to apply to the message.</param>
        /// <param name="cancellationToken">A <see cref="CancellationToken"/> according to which the operation should be cancelled.</param>
        bool TryPeek<T>(TMessageHandle messageHandle, out T message,
            MessagePropertyFilter propertyFilter = MessagePropertyFilter.All,
            CancellationToken cancellationToken = default);

        /// <summary>
        /// Returns true if the message pointed by <paramref name="messageHandle"/> is still in the queue.
        /// </summary>
        /// <param name="messageHandle">A handle to the message to model.</param>
        bool MessageExists(TMessageHandle messageHandle);

        /// <summary>
        /// Peeks at the first message in the queue and attempts to map it to a <typeparamref name="T"/>.
        /// </summary>
        /// <typeparam name="T">The type to which an encountered message will be mapped.</typeparam>
        /// <param name="propertyFilter">The <see cref="MessagePropertyFilter"/> to apply to the message.</param>
        /// <param name="cancellationToken">A <see cref="CancellationToken"/> according to which the operation should be cancelled.</param>
        Task<ReceiveResult<T, TMessageHandle>> PeekAsync<T>(
            MessagePropertyFilter propertyFilter = MessagePropertyFilter.All,
            CancellationToken cancellationToken = default);

        /// <summary>
        /// Peeks at the first message in the queue until either a message is found or the <paramref name="timeout"/>
        /// expires and attempts to map it to a <typeparamref name="T"/>.
        /// </summary>
        /// <typeparam name="T">The type to which an encountered message will be mapped.</typeparam>
        /// <param name="timeout">The maximum amount of time to wait for a message before indicating a timeout.</param>
        /// <param name="propertyFilter">The <see cref="MessagePropertyFilter"/> to apply to the message.</param>
        /// <param name="cancellationToken">A <see cref="CancellationToken"/> according to which the operation should be cancelled.</param>
        Task<ReceiveResult<T, TMessageHandle>> PeekAsync<T>(TimeSpan timeout, 
            MessagePropertyFilter propertyFilter = MessagePropertyFilter.All,
            CancellationToken cancellationToken = default);

        /// <summary>
        /// Waits for the first message to come in the queue.
        /// </summary>
        /// <param name="cancellationToken">A <see cref="CancellationToken"/> according to which the operation should be cancelled.</param>
        Task<ReceiveResult<object, TMessageHandle>> WaitAsync(CancellationToken cancellationToken = default);

        /// <summary>
        /// Waits for the first message to come in the queue during the entire period of time defined by <paramref name="timeout"/>.
        /// </summary>
        /// <param name="timeout">The maximum amount of time to wait for a message before indicating a timeout.</param>
        /// <param name="cancellationToken">A <see cref="CancellationToken"/> according to which the operation should be cancelled.</param>
        Task<ReceiveResult<object, TMessageHandle>> WaitAsync(TimeSpan timeout, CancellationToken cancellationToken = default);

        /// <summary>
        /// Returns an enumerator for the queue of type <see cref="MsmqMessageHandle"/>.
        /// </summary>
        /// <param name="propertyFilter">The <see cref="MessagePropertyFilter"/> to apply to the message.</param>
        IMessageEnumerator<MsmqMessageHandle> GetMessageQueueEnumerator(MessagePropertyFilter propertyFilter = MessagePropertyFilter.All);

        /// <summary>
        /// Moves the message at the given <paramref name="messageHandle"/> to the <paramref name="target"/> queue.
        /// </summary>
        /// <param name="messageHandle">A handle to the message to move to the specified queue</param>
        /// <param name="target">The queue to where the message should be moved.</param>
        void MoveTo(TMessageHandle messageHandle, IMessageQueueReceiver<TMessageHandle> target);

        /// <summary>
        /// Moves the message at the given <paramref name="messageHandle"/> from the <paramref name="source"/> queue to this queue.
        /// </summary>
        /// <param name="messageHandle">A handle to the message to move to the specified queue</param>
        /// <param name="source">The queue from which the message should be moved.</param>
        void MoveFrom(TMessageHandle messageHandle, IMessageQueueReceiver<TMessageHandle> source);

        /// <summary>
        /// Creates another instance of <see cref="IMessageQueueReceiver{TMessageHandle}"/> with the same formatter and path as the current instance.
        /// </summary>
        IMessageQueueReceiver<TMessageHandle> Clone();
    }
}

using System;
using System.Messaging;
using System.Threading;
using System.Transactions;

namespace Ralnovex.Common.Messaging.Msmq
{
    partial class MicrosoftMessageQueuing {

        /// <summary>
        /// Implementation of <see cref="IMessageEnumerator{MsmqMessageHandle}"/> for MSMQ.
        /// </summary>
        private sealed class MessageEnumerator : IMessageEnumerator<MsmqMessageHandle> {
            private readonly MessagePropertyFilter filter;
            private readonly System.Messaging.MessageEnumerator enumerator;
            private readonly MicrosoftMessageQueuing owner;
            private bool disposed;

            /// <summary>
            /// Creates a new instance of the <see cref="MessageEnumerator"/> class.
            /// </summary>
            /// <param name="owner">The queue that owns the enumerator.</param>
            /// <param name="propertyFilter">Specifies which properties of each message to retrieve.</param>
            public MessageEnumerator(MicrosoftMessageQueuing owner, MessagePropertyFilter propertyFilter) {
                if(owner == null)
                    throw new ArgumentNullException("owner");

                this.owner = owner;
                // Reads through this enumerator use the owner's MessageReadPropertyFilter, so each
                // method sets that filter before reading.
                this.enumerator = owner.queue.GetMessageEnumerator2();
                this.filter = propertyFilter;
            }

            /// <summary>
            /// Dequeues the current message from the queue and enumerator, and advances the enumerator to the next Message.
            /// </summary>
            /// <typeparam name="T">Type to dequeue.</typeparam>
            /// <returns>The dequeued message.</returns>
            public ReceiveResult<T, MsmqMessageHandle> DequeueCurrent<T>() {
                return this.DequeueCurrent<T>(this.filter);
            }

            /// <summary>
            /// Dequeues the current message from the queue and enumerator, and advances the enumerator to the next Message.
            /// </summary>
            /// <typeparam name="T">Type to dequeue.</typeparam>
            /// <param name="propertyFilter">Specifies which properties of the message to retrieve.</param>
            /// <returns>The dequeued message.</returns>
            public ReceiveResult<T, MsmqMessageHandle> DequeueCurrent<T>(MessagePropertyFilter propertyFilter) {
                this.owner.ThrowIfDisposed();

                using(TransactionScope scope = new TransactionScope()) {
                    System.Messaging.Message msmqMessage;

                    try {
                        this.owner.queue.MessageReadPropertyFilter = GetMsmqMessagePropertyFilter(propertyFilter);
                        // A zero wait turns an empty position into an immediate IOTimeout,
                        // reported as InvalidOperationException. Automatic enlists the removal in
                        // the scope, so if GetMessage then throws, the scope is not completed and
                        // the message stays in the queue.
                        msmqMessage = this.enumerator.RemoveCurrent(TimeSpan.Zero, MessageQueueTransactionType.Automatic);
                    }
                    catch(System.Messaging.MessageQueueException ex) {
                        if(ex.MessageQueueErrorCode == MessageQueueErrorCode.IOTimeout)
                            throw new InvalidOperationException("No messages to dequeue.");

                        throw this.owner.CreateMessageQueueException("Could not dequeue current message", ex);
                    }

                    ReceiveResult<T, MsmqMessageHandle> result = new ReceiveResult<T, MsmqMessageHandle>(this.owner.GetMessage<T>(propertyFilter, msmqMessage, CancellationToken.None), new MsmqMessageHandle(msmqMessage));

                    scope.Complete();
                    return result;
                }
            }

            /// <summary>
            /// Peeks the current message and returns the message but does not advance the enumerator to the next message.
            /// </summary>
            /// <typeparam name="T">Type to peek.</typeparam>
            /// <returns>The peeked message.</returns>
            public ReceiveResult<T, MsmqMessageHandle> PeekCurrent<T>() {
                return this.PeekCurrent<T>(this.filter);
            }

            /// <summary>
            /// Gets the <see cref="MsmqMessageHandle"/> of the current message.
            /// </summary>
            public MsmqMessageHandle CurrentMessageHandle {
                get {
                    this.ThrowIfDisposed();

                    try {
                        // The current filter object is edited in place to Id and LookupId only,
                        // since a handle needs nothing more. Every other read path assigns a fresh
                        // filter before reading, so this narrowing does not carry over to them.
                        this.owner.queue.MessageReadPropertyFilter.ClearAll();
                        this.owner.queue.MessageReadPropertyFilter.Id = true;
                        this.owner.queue.MessageReadPropertyFilter.LookupId = true;

                        return new MsmqMessageHandle(this.enumerator.Current);
                    }
                    catch(System.Messaging.MessageQueueException ex) {
                        throw this.owner.CreateMessageQueueException("Could not peek current message", ex);
                    }
                }
            }

            /// <summary>
            /// Peeks the current message and returns the message but does not advance the enumerator to the next message.
            /// </summary>
            /// <typeparam name="T">Type to peek.</typeparam>
            /// <param name="propertyFilter">Specifies which properties of the message to retrieve.</param>
            /// <returns>The peeked message.</returns>
            public ReceiveResult<T, MsmqMessageHandle> PeekCurrent<T>(MessagePropertyFilter propertyFilter) {
                this.ThrowIfDisposed();

                System.Messaging.Message msmqMessage;

                try {
                    this.owner.queue.MessageReadPropertyFilter = GetMsmqMessagePropertyFilter(propertyFilter);
                    msmqMessage = this.enumerator.Current;
                }
                catch(System.Messaging.MessageQueueException ex) {
                    throw this.owner.CreateMessageQueueException("Could not peek current message", ex);
                }

                return new ReceiveResult<T, MsmqMessageHandle>(this.owner.GetMessage<T>(propertyFilter, msmqMessage, CancellationToken.None), new MsmqMessageHandle(msmqMessage));
            }

            /// <summary>
            /// Move the current message to the target <see cref="IMessageQueue"/> and advances the enumerator to the next Message.
            /// </summary>
            /// <param name="targetQueue">The target queue.</param>
            public void MoveCurrentTo(IMessageQueueReceiver<MsmqMessageHandle> targetQueue) {
                if(targetQueue == null)
                    throw new ArgumentNullException("targetQueue");

                this.ThrowIfDisposed();

                MsmqMessageHandle messageHandle;

                // The handle is captured before the cursor moves, because the move below locates
                // the message by lookup id, not by cursor position.
                try {
                    this.owner.queue.MessageReadPropertyFilter.ClearAll();
                    this.owner.queue.MessageReadPropertyFilter.Id = true;
                    this.owner.queue.MessageReadPropertyFilter.LookupId = true;
                    messageHandle = new MsmqMessageHandle(this.enumerator.Current);
                }
                catch(System.Messaging.MessageQueueException ex) {
                    throw this.owner.CreateMessageQueueException("Could not move current message", ex);
                }

                try {
                    // The cursor advances while the current message is still in this queue. The
                    // zero wait keeps this from blocking when no further message is present.
                    this.enumerator.MoveNext(TimeSpan.Zero);
                }
                catch(System.Messaging.MessageQueueException ex) {
                    throw this.owner.CreateMessageQueueException("Could not move current message", ex);
                }

                // The owner's MoveTo checks peek access on this queue and, through the move
                // handle, on the target.
                this.owner.MoveTo(messageHandle, targetQueue);
            }

            public void Dispose() {
                if(!this.disposed) {
                    // Disposes only the MSMQ enumerator. The owning queue stays open.
                    this.disposed = true;
                    this.enumerator.Dispose();
                }
            }

            /// <summary>
            /// Advances the enumerator to the next message.
            /// </summary>
            /// <returns><b>true</b> if the move was successfull; otherwise <b>false</b> indicating that there are no more
            /// messages left in the queue.</returns>
            public bool MoveNext() {
                this.ThrowIfDisposed();

                try {
                    // Returns false at once, without waiting, when no further message is present.
                    return this.enumerator.MoveNext();
                }
                catch(System.Messaging.MessageQueueException ex) {
                    throw this.owner.CreateMessageQueueException("Could not move to next MSMQ message", ex);
                }
            }

            void System.Collections.IEnumerator.Reset() {
                this.ThrowIfDisposed();
                this.enumerator.Reset();
            }

            public object Current {
                get {
                    // Peeks using the filter given when the enumerator was created, and returns
                    // only the message, not the handle.
                    return this.PeekCurrent<object>(this.filter).Message;
                }
            }

            private void ThrowIfDisposed() {
                if(this.disposed)
                    throw new ObjectDisposedException(GetType().Name);

                // Also fails once the owning queue is disposed, since every read goes through its
                // MessageQueue.
                this.owner.ThrowIfDisposed();
            }
        }
    }
}

using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Messaging;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Transactions;
using log4net;
using Ralnovex.Common.Messaging.Msmq.Native;

namespace Ralnovex.Common.Messaging.Msmq
{
    /// <summary>
    /// Implementation of <see cref="IMessageQueue"/> using Microsoft Message Queuing (MSMQ).
    /// </summary>
    internal sealed partial class MicrosoftMessageQueuing : IMessageQueueReceiver<MsmqMessageHandle>, IMessageQueueSender, IMessageQueueAdministration {
        #region Constants, Enums

        /// <summary>
        /// Stored in the MSMQ AppSpecific property of every message. It records which parts exist,
        /// which are compressed and which the reader must request. A message with a compressed,
        /// required header and a compressed, required body carries 0x1|0x2|0x8|0x10|0x20|0x40|0x80
        /// = 0xFB.
        /// </summary>
        [Flags, Serializable]
        private enum MessageFlags {
            Base = 0x1,
            Body = 0x2,
            BodyCompressed = 0x8,
            BodyRequired = 0x10,
            BodyMask = Body | BodyCompressed | BodyRequired,
            Header = 0x20,
            HeaderCompressed = 0x40,
            HeaderRequired = 0x80,
            HeaderMask = Header | HeaderCompressed | HeaderRequired,
            BodyAndHeaderMask = BodyMask | HeaderMask
        }

        /// <summary>
        /// 4 MB minus 512 KB = 3,670,016 bytes.
        /// </summary>
        public const int MaxBodyStreamLength = 4 * 1024 * 1024 - 512 * 1024;
        private const int DefaultHeaderStreamCapacity = 4 * 1024;
        private const int DefaultBodyStreamCapacity = 32 * 1024;

        #endregion

        #region Fields

        private readonly MessageQueue queue;
        private readonly string subqueueName;
        private readonly IMessageFormatter formatter;
        private readonly ICompressor compressor;
        private readonly MsmqFactory factory;
        private readonly bool compressionEnabled;

        private bool disposed;

        #endregion

        #region MoveHandle

        private readonly Lazy<MsmqHandle> moveHandle;

        /// <summary>
        /// Used as the destination of a move, so a queue can only receive moved messages while it
        /// is undisposed and allows peeking.
        /// </summary>
        private MsmqHandle MoveHandle {
            get {
                ThrowIfDisposed();
                ThrowIfPeekDenied();

                return moveHandle.Value;
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the <see cref="IMessageFormatter"/> used to serialise messages.
        /// </summary>
        public IMessageFormatter Formatter {
            get {
                return formatter;
            }
        }

        /// <summary>
        /// Gets the name of the sub-queue.
        /// </summary>
        public string SubqueueName {
            get {
                return subqueueName;
            }
        }

        /// <summary>
        /// Gets a flag indicating if this is a sub-queue.
        /// </summary>
        public bool IsSubqueue {
            get {
                return subqueueName != null;
            }
        }

        /// <summary>
        /// Gets the <see cref="MsmqFactory"/> that used to create instances of this class.
        /// </summary>
        public MsmqFactory Factory {
            get {
                return factory;
            }
        }

        /// <summary>
        /// Gets the full path specifier of the queue.
        /// </summary>
        public string Path {
            get {
                return queue.Path;
            }
        }

        /// <summary>
        /// Gets or sets the label of the message queue.
        /// </summary>
        public string Label {
            get {
                ThrowIfDisposed();
                ThrowIfAdminDenied();

                return this.queue.Label;
            }

            set {
                ThrowIfDisposed();
                ThrowIfAdminDenied();

                try {
                    this.queue.Label = value;
                }
                catch (System.Messaging.MessageQueueException ex) {
                    throw CreateMessageQueueException("Could not set label", ex);
                }
            }
        }

        /// <summary>
        /// Gets or sets the maximum number of bytes that the message queue can contain.
        /// </summary>
        public long? MaxQueueSize {
            get {
                ThrowIfDisposed();
                ThrowIfAdminDenied();

                // MSMQ's infinite size is exposed as null, and null is written back as infinite.
                long? maxQueueSize = this.queue.MaximumQueueSize;
                if(maxQueueSize == MessageQueue.InfiniteQueueSize)
                    maxQueueSize = null;

                return maxQueueSize;
            }
            set {
                ThrowIfDisposed();
                ThrowIfAdminDenied();

                try {
                    this.queue.MaximumQueueSize = value.HasValue ? value.Value : MessageQueue.InfiniteQueueSize;
                }
                catch(System.Messaging.MessageQueueException ex) {
                    throw CreateMessageQueueException("Could not set maximum queue size", ex);
                }
            }
        }

        #endregion

        #region Construction

        public MicrosoftMessageQueuing(string path, QueueAccessMode accessMode, IMessageFormatter formatter, ICompressor compressor, MsmqFactory factory, bool compressionEnabled = true) {
            if(path == null)
                throw new ArgumentNullException("path");

            if(path.Length == 0)
                throw new ArgumentException("Path was invalid.", "path");

            // Path is assigned after construction. These arguments give a queue that does not deny
            // shared receive and has the connection cache enabled.
            this.queue = new MessageQueue(null, false, true, accessMode) { Path = path };
            // Null for a main queue. A non-null value makes this a sub-queue, which can be read
            // but never sent to.
            this.subqueueName = MsmqExtensions.SubqueueName(this.queue);
            this.formatter = formatter ?? throw new ArgumentNullException("formatter");
            this.compressor = compressor ?? throw new ArgumentNullException("compressor");
            this.factory = factory ?? throw new ArgumentNullException("factory");
            this.compressionEnabled = compressionEnabled;

            // The move handle is opened only on first use. ExecutionAndPublication makes
            // concurrent first uses share one handle, and Dispose closes it only if it was
            // created.
            this.moveHandle = new Lazy<MsmqHandle>(delegate {
                return this.queue.OpenQueueHandle(MQACCESS.MQ_MOVE_ACCESS, false);
            }, LazyThreadSafetyMode.ExecutionAndPublication);
        }

        private static readonly ILog log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// A clone owns a separate MessageQueue and move handle, so disposing one leaves the other
        /// usable.
        /// </summary>
        private MicrosoftMessageQueuing(MicrosoftMessageQueuing source) : this(source.queue.Path, source.queue.AccessMode, source.formatter, source.compressor, source.factory, source.compressionEnabled) { }
        IMessageQueueReceiver<MsmqMessageHandle> IMessageQueueReceiver<MsmqMessageHandle>.Clone() {
            return new MicrosoftMessageQueuing(this);
        }
        IMessageQueueSender IMessageQueueSender.Clone() {
            return new MicrosoftMessageQueuing(this);
        }

        #endregion

        #region GetSubqueuePath

        /// <summary>
        /// Sub-queue names must be 1 to 63 characters with no ';'. For a sub-queue, the trailing
        /// SubqueueName characters of Path are replaced by name. For example, Path 'q;a' with
        /// SubqueueName 'a' and name 'b' gives 'q;b', not 'q;a;b'.
        /// </summary>
        internal string GetSubqueuePath(string name) {
            if(name == null)
                throw new ArgumentNullException("name");
            if(name.Length == 0 || name.Length > 63 || name.IndexOf(';') >= 0)
                throw new ArgumentException("Invalid sub-queue name.", "name");

            if(this.SubqueueName == null)
                return this.Path + ";" + name;

            return new StringBuilder(this.Path.Length - this.SubqueueName.Length + name.Length)
                .Append(this.Path, 0, this.Path.Length - this.SubqueueName.Length)
                .Append(name)
                .ToString();
        }

        internal IEnumerable<string> GetSubqueueNames() {
            ThrowIfDisposed();

            return MsmqExtensions.GetSubqueueNames(this.queue);
        }

        #endregion

        #region Dispose

        /// <summary>
        /// Marks the instance disposed first, so repeat calls do nothing. A failure closing the
        /// move handle is logged rather than thrown, so the queue is still disposed.
        /// </summary>
        public void Dispose() {
            if(!this.disposed) {
                this.disposed = true;

                if(this.moveHandle != null && this.moveHandle.IsValueCreated) {
                    try {
                        this.moveHandle.Value.Dispose();
                    }
                    catch(Exception ex) {
                        log.Error("Could not dispose MessageQueue move handle.", ex);
                    }
                }

                this.queue.Dispose();
            }
        }

        #endregion
        #region TryDequeue, TryPeek, TryRemove, MessageExists

        /// <summary>
        /// Dequeues a message from the queue.
        /// </summary>
        /// <typeparam name="T">Type of message to dequeue.</typeparam>
        /// <param name="messageHandle">Handle to the message to dequeue.</param>
        /// <param name="message">The dequeued message.</param>
        /// <param name="propertyFilter">Specifies which properties of the message to retrieve.</param>
        /// <param name="cancellationToken"><see cref="CancellationToken"/> that may be used to cancel the operation.</param>
        /// <returns><b>true</b> if the a message was dequeued; otherwise <b>false</b>.</returns>
        /// <exception cref="MessageQueueException">An error occurred when accessing MSMQ.</exception>
        /// <exception cref="PoisonedMessageException">A message that is invalid or cannot be understood for other reasons has been received.</exception>
        public bool TryDequeue<T>(MsmqMessageHandle messageHandle, out T message, MessagePropertyFilter propertyFilter = MessagePropertyFilter.All, CancellationToken cancellationToken = default(CancellationToken)) {
            return TryPeekOrReceive(messageHandle, propertyFilter, cancellationToken, out message, false);
        }

        /// <summary>
        /// Dequeues a message from the queue.
        /// </summary>
        /// <typeparam name="T">Type of message to dequeue.</typeparam>
        /// <param name="message">The dequeued message.</param>
        /// <param name="propertyFilter">Specifies which properties of the message to retrieve.</param>
        /// <param name="cancellationToken"><see cref="CancellationToken"/> that may be used to cancel the operation.</param>
        /// <returns><b>true</b> if the a message was dequeued; otherwise <b>false</b>.</returns>
        /// <exception cref="MessageQueueException">An error occurred when accessing MSMQ.</exception>
        /// <exception cref="PoisonedMessageException">A message that is invalid or cannot be understood for other reasons has been received.</exception>
        public bool TryDequeue<T>(out T message, MessagePropertyFilter propertyFilter = MessagePropertyFilter.All, CancellationToken cancellationToken = default(CancellationToken)) {
            ThrowIfMessagePropertyFilterInvalid(propertyFilter);
            ThrowIfDisposed();
            ThrowIfReceiveDenied();
            cancellationToken.ThrowIfCancellationRequested();

            System.Messaging.MessagePropertyFilter filter = GetMsmqMessagePropertyFilter(propertyFilter);

            using(TransactionScope scope = new TransactionScope()) {
                message = default(T);
                System.Messaging.Message msmqMessage;

                try {

                    queue.MessageReadPropertyFilter = filter;
                    // A zero wait makes this non-blocking, and an empty queue surfaces as
                    // IOTimeout. Automatic enlists the receive in the scope above, so the removal
                    // only takes effect when the scope completes.
                    msmqMessage = queue.Receive(TimeSpan.Zero, MessageQueueTransactionType.Automatic);

                }
                catch (System.Messaging.MessageQueueException ex) {
                    if(ex.MessageQueueErrorCode != MessageQueueErrorCode.IOTimeout)
                        throw CreateMessageQueueException("Could not receive message from MSMQ", ex);

                    // Nothing was received, but the scope is still completed. Leaving a joined
                    // scope incomplete would abort a caller's ambient transaction.
                    scope.Complete();
                    return false;
                }

                // A message that cannot be parsed or deserialised throws here before Complete. The
                // receive is then rolled back and the message stays in the queue.
                message = this.GetMessage<T>(propertyFilter, msmqMessage, cancellationToken);

                scope.Complete();
                return true;
            }
        }

        /// <summary>
        /// Removes a message from the queue.
        /// </summary>
        /// <param name="messageHandle">Handle to the message to remove.</param>
        /// <returns><b>true</b> if a message was removed; otherwise a message was not removed and the lookup ID is not valid.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="messageHandle"/> is <b>null</b>.</exception>
        /// <exception cref="MessageQueueException">An error occurred when accessing MSMQ.</exception>
        public bool TryRemove(MsmqMessageHandle messageHandle) {
            if(messageHandle == null)
                throw new ArgumentNullException("messageHandle");

            ThrowIfDisposed();
            ThrowIfReceiveDenied();

            using(TransactionScope scope = new TransactionScope()) {
                try {
                    // Only ID and lookup ID is required, so we don't get the message data
                    queue.MessageReadPropertyFilter = GetMsmqMessagePropertyFilter(MessagePropertyFilter.None);

                    try {
                        // Remove the message from the queue. This moves the current pointer to the message after the one
                        // being removed, so we must NOT acccess the current message after performing this
                        queue.ReceiveByLookupId(MessageLookupAction.Current, messageHandle.LookupId, MessageQueueTransactionType.Automatic);
                    }
                    catch(InvalidOperationException) {
                        // No message in this queue has that lookup id.
                        scope.Complete();
                        return false;
                    }
                }
                catch(System.Messaging.MessageQueueException ex) {
                    throw CreateMessageQueueException("Error removing message from the queue", ex);
                }

                scope.Complete();
            }

            return true;
        }

        /// <summary>
        /// Peeks (reads without removing from queue) a message from the queue.
        /// </summary>
        /// <remarks>
        /// This method is <i>not</i> transactional.
        /// </remarks>
        /// <typeparam name="T">Type of message to peek.</typeparam>
        /// <param name="messageHandle">Handle to the message to peek.</param>
        /// <param name="message">The peeked message.</param>
        /// <param name="propertyFilter">Specifies which properties of the message to retrieve.</param>
        /// <param name="cancellationToken"><see cref="CancellationToken"/> that may be used to cancel the operation.</param>
        /// <returns><b>true</b> if the a message was peeked; otherwise <b>false</b>.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="messageHandle"/> is <b>null</b>.</exception>
        /// <exception cref="OperationCanceledException"><paramref name="cancellationToken"/> is cancelled.</exception>
        /// <exception cref="ObjectDisposedException">Queue has been disposed.</exception>
        /// <exception cref="MethodAccessException">Access to queue peek operations has been denied.</exception>
        /// <exception cref="MessageQueueException">An error occurred when accessing MSMQ.</exception>
        /// <exception cref="PoisonedMessageException">A message that is invalid or cannot be understood for other reasons has been received.</exception>
        public bool TryPeek<T>(MsmqMessageHandle messageHandle, out T message, MessagePropertyFilter propertyFilter = MessagePropertyFilter.All, CancellationToken cancellationToken = default(CancellationToken)) {
            return TryPeekOrReceive(messageHandle, propertyFilter, cancellationToken, out message, true);
        }

        /// <summary>
        /// Determines whether the message represented by the specified handle exists.
        /// </summary>
        /// <param name="messageHandle">The message handle.</param>
        /// <returns><b>true</b> if message exists; otherwise <b>false</b>.</returns>
        public bool MessageExists(MsmqMessageHandle messageHandle) {
            // With filter None no header or body is read and nothing is deserialised. The type
            // flags are still parsed, so a message with an invalid AppSpecific value throws
            // PoisonedMessageException instead of returning true.
            return TryPeekOrReceive(messageHandle, MessagePropertyFilter.None, CancellationToken.None, out object _, true);
        }
        

        #endregion

        #region PeekAsync, WaitAsync

        /// <summary>
        /// Peeks (reads without removing from queue) the next message from the queue.
        /// </summary>
        /// <remarks>
        /// MSMQ tries to peek the next message. If it fails to do so, the asynchronous operation will propagate the error.
        /// </remarks>
        /// <typeparam name="T">Type of message to peek.</typeparam>
        /// <param name="propertyFilter">Specifies which properties of the message to retrieve.</param>
        /// <param name="cancellationToken"><see cref="CancellationToken"/> that may be used to cancel the operation.</param>
        /// <returns>Task representing the asynchronous operation.</returns>
        /// <exception cref="ObjectDisposedException">Queue has been disposed.</exception>
        /// <exception cref="MethodAccessException">Access to queue peek operations has been denied.</exception>
        public Task<ReceiveResult<T, MsmqMessageHandle>> PeekAsync<T>(MessagePropertyFilter propertyFilter = MessagePropertyFilter.All, CancellationToken cancellationToken = default(CancellationToken)) {
            ThrowIfMessagePropertyFilterInvalid(propertyFilter);
            ThrowIfDisposed();
            ThrowIfPeekDenied();

            // Without a time-out this waits until a message arrives or the token is cancelled.
            return PeekOrWaitAsync<T>(propertyFilter, Timeout.InfiniteTimeSpan, cancellationToken, true);
        }

        /// <summary>
        /// Peeks (reads without removing from queue) the next message from the queue.
        /// </summary>
        /// <remarks>
        /// MSMQ tries to peek the next message within the specified time-out. Any error that occurs while peeking is swallowed.
        /// </remarks>
        /// <typeparam name="T">Type of message to peek.</typeparam>
        /// <param name="timeout">Time-out within which to block on the peek operation. Use <see cref="Timeout.InfiniteTimeSpan"/> to make the peek wait indefinitely.</param>
        /// <param name="propertyFilter">Specifies which properties of the message to retrieve.</param>
        /// <param name="cancellationToken"><see cref="CancellationToken"/> that may be used to cancel the operation.</param>
        /// <returns>Task representing the asynchronous operation.</returns>
        /// <exception cref="ArgumentException">Time-out is not infinite and is negative or greater than <see cref="int.MaxValue"/> milliseconds.</exception>
        /// <exception cref="ObjectDisposedException">Queue has been disposed.</exception>
        /// <exception cref="MethodAccessException">Access to queue peek operations has been denied.</exception>
        public Task<ReceiveResult<T, MsmqMessageHandle>> PeekAsync<T>(TimeSpan timeout, MessagePropertyFilter propertyFilter = MessagePropertyFilter.All, CancellationToken cancellationToken = default(CancellationToken)) {
            ThrowIfTimeoutInvalid(timeout);
            ThrowIfMessagePropertyFilterInvalid(propertyFilter);
            ThrowIfDisposed();
            ThrowIfPeekDenied();

            return PeekOrWaitAsync<T>(propertyFilter, timeout, cancellationToken, true);
        }

        /// <summary>
        /// Waits for the next message to arrive (by peeking it).
        /// </summary>
        /// <remarks>
        /// MSMQ tries to peek the next message without any message body being read. If it fails to do so, the asynchronous operation will propagate the error.
        /// </remarks>
        /// <param name="cancellationToken"><see cref="CancellationToken"/> that may be used to cancel the operation.</param>
        /// <returns>Task representing the asynchronous operation.</returns>
        /// <exception cref="ObjectDisposedException">Queue has been disposed.</exception>
        /// <exception cref="MethodAccessException">Access to queue peek operations has been denied.</exception>
        /// <exception cref="OperationCanceledException"><paramref name="cancellationToken"/> is cancelled.</exception>
        public Task<ReceiveResult<object, MsmqMessageHandle>> WaitAsync(CancellationToken cancellationToken = default(CancellationToken)) {
            ThrowIfDisposed();
            ThrowIfPeekDenied();

            return PeekOrWaitAsync<object>(MessagePropertyFilter.None, Timeout.InfiniteTimeSpan, cancellationToken, false);
        }

        /// <summary>
        /// Waits for the next message to arrive (by peeking it).
        /// </summary>
        /// <remarks>
        /// MSMQ tries to peek the next message without any message body being read within the specified time-out. Any error that occurs while peeking is swallowed.
        /// </remarks>
        /// <param name="timeout">Time-out within which to block on the peek operation. Use <see cref="Timeout.InfiniteTimeSpan"/> to make the wait indefinitely.</param>
        /// <param name="cancellationToken"><see cref="CancellationToken"/> that may be used to cancel the operation.</param>
        /// <returns>Task representing the asynchronous operation.</returns>
        /// <exception cref="ObjectDisposedException">Queue has been disposed.</exception>
        /// <exception cref="MethodAccessException">Access to queue peek operations has been denied.</exception>
        /// <exception cref="ArgumentException">Time-out is not infinite and is negative or greater than <see cref="int.MaxValue"/> milliseconds.</exception>
        /// <exception cref="OperationCanceledException"><paramref name="cancellationToken"/> is cancelled.</exception>
        public Task<ReceiveResult<object, MsmqMessageHandle>> WaitAsync(TimeSpan timeout, CancellationToken cancellationToken = default(CancellationToken)) {
            ThrowIfDisposed();
            ThrowIfPeekDenied();
            ThrowIfTimeoutInvalid(timeout);

            return PeekOrWaitAsync<object>(MessagePropertyFilter.None, timeout, cancellationToken, false);
        }

        #endregion

        #region Enqueue

        /// <summary>
        /// Enqueues a message to the end of this queue.
        /// </summary>
        /// <remarks>
        /// This method is transactional, if a transaction is available.
        /// </remarks>
        /// <typeparam name="TMessage">Type of message to enqueue.</typeparam>
        /// <param name="message">The message to enqueue.</param>
        /// <param name="label">An application defined label to attach to the message (or <b>null</b> to not use a label).</param>
        /// <param name="cancellationToken"><see cref="CancellationToken"/> that may be used to cancel the operation.</param>
        /// <exception cref="SerializationException">If unable to serialise the message.</exception>
        /// <exception cref="MessageQueueException">An error occurred when accessing MSMQ.</exception>
        /// <exception cref="OperationCanceledException"><paramref name="cancellationToken"/> is cancelled.</exception>
        /// <exception cref="ObjectDisposedException">Queue has been disposed.</exception>
        /// <exception cref="MethodAccessException">Access to queue enqueue operations has been denied.</exception>
        /// <exception cref="InvalidOperationException">This is a sub-queue. Messages cannot be enqueued to MSMQ sub-queues.</exception>
        public void Enqueue<TMessage>(TMessage message, string label = null, CancellationToken cancellationToken = default(CancellationToken)) {
            ThrowIfDisposed();
            ThrowIfSendDenied();

            if(!formatter.CanSerialise<TMessage>(message))
                throw new SerializationException("Cannot serialise message of type : " + typeof(TMessage));

            // Labels over 249 characters are cut to their first 249 characters rather than
            // rejected.
            if(label != null && label.Length > 249)
                label = label.Substring(0, 249);

            using(System.Messaging.Message msmqMessage = new System.Messaging.Message()) {
                // The label is set before the mapper runs, so the mapper can overwrite it.
                if(label != null)
                    msmqMessage.Label = label;

                // We might also be queuing to a previous version of the system so we need the message labels to be correct for backward compatibility.
                if(formatter is IMsmqMessageMapper msmqMessageMapper)
                    msmqMessageMapper.MapMsmqMessage(message, msmqMessage);

                // Base is always set, because the reader rejects any type whose bits outside the
                // header and body masks are not exactly Base. A message with neither header nor
                // body is stored as 0x1.
                MessageFlags messageType = MessageFlags.Base;

                // Header
                if(formatter.HasHeader(message)) {
                    messageType |= MessageFlags.Header;

                    using(MemoryStream headerStream = new MemoryStream(DefaultHeaderStreamCapacity)) {
                        if(compressionEnabled) {
                            // The compression stream is closed before ToArray runs, so the header
                            // is copied only after compression has finished writing.
                            using(Stream compressor = this.compressor.GetCompressionStream(headerStream, true))
                                this.formatter.SerialiseHeader(message, compressor, cancellationToken);

                            messageType |= MessageFlags.HeaderCompressed;
                        }
                        else {
                            this.formatter.SerialiseHeader(message, headerStream, cancellationToken);
                        }

                        // Store the header in the message extension
                        msmqMessage.Extension = headerStream.ToArray();
                    }

                    // HeaderRequired is set only when a header was written. A required header that
                    // the formatter cannot supply is rejected below, before anything is sent.
                    if(formatter.RequiresHeader<TMessage>(message))
                        messageType |= MessageFlags.HeaderRequired;
                }
                else if(formatter.RequiresHeader<TMessage>(message))
                    throw new SerializationException("Cannot serialise message as it requires a header : " + typeof(TMessage));

                // Body
                Stream bodyStream = null;

                try {
                    if(formatter.HasBody<TMessage>(message)) {
                        bodyStream = new MemoryStream(DefaultBodyStreamCapacity);
                        messageType |= MessageFlags.Body;

                        if(compressionEnabled) {
                            // As with the header, compression is finished before the length check
                            // and the send read bodyStream.
                            using(Stream compressor = this.compressor.GetCompressionStream(bodyStream, true))
                                this.formatter.SerialiseBody(message, compressor, cancellationToken);

                            messageType |= MessageFlags.BodyCompressed;
                        }
                        else {
                            this.formatter.SerialiseBody(message, bodyStream, cancellationToken);
                        }

                        bodyStream.Position = 0;

                        // The limit applies to the bytes actually sent, which are compressed when
                        // compression is enabled. A larger payload can pass if it compresses below
                        // the limit. When the limit is exceeded, nothing is sent.
                        if(bodyStream.Length > MaxBodyStreamLength) {
                            string formatMessage = string.Format(CultureInfo.InvariantCulture, "The message '{0}' cannot be enqueued because the body is too long ({1} bytes), and large message support is not enabled.", label ?? string.Empty, bodyStream.Length);
                            throw new MessageQueueException(formatMessage);
                        }

                        // Attach the body to the message
                        msmqMessage.BodyStream = bodyStream;

                        if(formatter.RequiresBody<TMessage>(message))
                            messageType |= MessageFlags.BodyRequired;
                    }
                    else if(formatter.RequiresBody<TMessage>(message))
                        throw new SerializationException("Cannot serialise message as it requires a body : " + typeof(TMessage));

                    // Combine the header and body type
                    SetMessageType(msmqMessage, messageType);

                    try {
                        using(TransactionScope scope = new TransactionScope()) {
                            // The default scope joins the caller's ambient transaction if there is
                            // one, otherwise it starts its own. Automatic enlists the send in it,
                            // so the message appears only when that transaction commits.
                            queue.Send(msmqMessage, System.Messaging.MessageQueueTransactionType.Automatic);
                            scope.Complete();
                        }
                    }
                    catch(System.Messaging.MessageQueueException ex) {
                        throw CreateMessageQueueException("Error queuing message", ex);
                    }
                }
                finally {
                    // Disposed only after Send, which reads the body stream.
                    bodyStream?.Dispose();
                }
            }
        }

        #endregion
        #region GetMessageQueueEnumerator

        /// <summary>
        /// Gets an <see cref="IMessageEnumerator{MsmqMessageHandle}"/> the can be used to enumerate the messages in the queue.
        /// </summary>
        /// <param name="propertyFilter">Specifies which properties of the message to retrieve.</param>
        /// <returns>An <see cref="IMessageEnumerator{MsmqMessageHandle}"/>.</returns>
        public IMessageEnumerator<MsmqMessageHandle> GetMessageQueueEnumerator(MessagePropertyFilter propertyFilter = MessagePropertyFilter.All) {
            ThrowIfMessagePropertyFilterInvalid(propertyFilter);
            ThrowIfDisposed();
            ThrowIfPeekDenied();

            return new MessageEnumerator(this, propertyFilter);
        }

        #endregion

        #region MoveTo, MoveFrom

        /// <summary>
        /// Moves message <paramref name="messageHandle"/> (in this queue) to <paramref name="target"/>.
        /// </summary>
        /// <remarks>
        /// This method is transactional, if a transaction is available.
        /// </remarks>
        /// <param name="messageHandle">Handle of the message to be moved.</param>
        /// <param name="target">The message queue to move the message to.</param>
        /// <exception cref="MessageQueueException">An error occurred when accessing MSMQ.</exception>
        /// <exception cref="ObjectDisposedException">Queue has been disposed.</exception>
        /// <exception cref="MethodAccessException">Access to queue peek operations has been denied.</exception>
        public void MoveTo(MsmqMessageHandle messageHandle, IMessageQueueReceiver<MsmqMessageHandle> target) {
            ThrowIfDisposed();
            ThrowIfPeekDenied();

            if(messageHandle == null)
                throw new ArgumentNullException("messageHandle");

            if(target == null)
                throw new ArgumentNullException("target");

            // Moves work only between instances of this class, because the move needs the target's
            // native handle.
            MicrosoftMessageQueuing targetMsmq = target as MicrosoftMessageQueuing;

            if(targetMsmq == null)
                throw new NotSupportedException("Cannot move message using a non-MSMQ implementation.");

            // The target's own move handle is used, so both this queue and the target must allow
            // peeking and be undisposed.
            this.Move(messageHandle, this.queue, targetMsmq.MoveHandle);
        }

        /// <summary>
        /// Moves the message <paramref name="messageHandle"/> (in <paramref name="source"/>) to this queue.
        /// </summary>
        /// <remarks>
        /// This method is transactional, if a transaction is available.
        /// </remarks>
        /// <param name="messageHandle">Handle of the message to be moved.</param>
        /// <param name="source">The message queue to move the message from.</param>
        /// <exception cref="MessageQueueException">An error occurred when accessing MSMQ.</exception>
        /// <exception cref="ObjectDisposedException">Queue has been disposed.</exception>
        /// <exception cref="MethodAccessException">Access to queue peek operations has been denied.</exception>
        public void MoveFrom(MsmqMessageHandle messageHandle, IMessageQueueReceiver<MsmqMessageHandle> source) {
            ThrowIfDisposed();
            ThrowIfPeekDenied();

            if(messageHandle == null)
                throw new ArgumentNullException("messageHandle");

            if(source == null)
                throw new ArgumentNullException("source");

            MicrosoftMessageQueuing sourceMsmq = source as MicrosoftMessageQueuing;

            if(sourceMsmq == null)
                throw new NotSupportedException("Cannot move message using a non-MSMQ implementation.");

            this.Move(messageHandle, sourceMsmq.queue, this.MoveHandle);
        }

        private void Move(MsmqMessageHandle messageHandle, MessageQueue sourceQueue, MsmqHandle msmqTargetHandle) {
            try {
                sourceQueue.Move(messageHandle.LookupId, msmqTargetHandle);
            }
            catch(System.Messaging.MessageQueueException ex) {
                throw CreateMessageQueueException("Could not move message", ex);
            }
        }

        #endregion
        #region Purge, Delete

        public void Purge() {
            this.ThrowIfDisposed();
            this.ThrowIfReceiveDenied();

            using(TransactionScope scope = new TransactionScope()) {
                try {
                    this.queue.Purge();
                }
                catch(System.Messaging.MessageQueueException ex) {
                    throw CreateMessageQueueException("Could not purge messages", ex);
                }

                scope.Complete();
            }
        }

        internal void Delete() {
            ThrowIfDisposed();
            ThrowIfAdminDenied();

            // The queue is deleted by path, and this instance is not disposed by it.
            using(TransactionScope scope = new TransactionScope()) {
                // Because this is an administrative operation, we don't catch any exceptions here, so they propagate back to the caller
                MessageQueue.Delete(this.queue.Path);

                scope.Complete();
            }
        }

        #endregion

        #region GetPermissions, SetPermissions, ResetPermissions

        /// <summary>
        /// Gets the Discretionary Access Control List (DACL) of this message queue.
        /// </summary>
        /// <returns>DACL (list of <see cref="AccessControlEntry"/>).</returns>
        /// <exception cref="MessageQueueException">An error occurred when accessing MSMQ.</exception>
        /// <exception cref="ObjectDisposedException">Queue has been disposed.</exception>
        /// <exception cref="MethodAccessException">Access to queue admin operations has been denied.</exception>
        public ICollection<AccessControlEntry> GetPermissions() {
            this.ThrowIfDisposed();
            ThrowIfAdminDenied();

            try {
                return this.queue.GetPermissions();
            }
            catch(System.Messaging.MessageQueueException ex) {
                throw CreateMessageQueueException("Could not get permissions", ex);
            }
        }

        /// <summary>
        /// Sets the Discretionary Access Control List (DACL) of this message queue.
        /// </summary>
        /// <param name="dacl">DACL (list of <see cref="AccessControlEntry"/>).</param>
        /// <exception cref="ArgumentNullException"><paramref name="dacl"/> is <b>null</b>.</exception>
        /// <exception cref="MessageQueueException">An error occurred when accessing MSMQ.</exception>
        /// <exception cref="ObjectDisposedException">Queue has been disposed.</exception>
        /// <exception cref="MethodAccessException">Access to queue admin operations has been denied.</exception>
        public void SetPermissions(IEnumerable<AccessControlEntry> dacl) {
            this.ThrowIfDisposed();
            ThrowIfAdminDenied();

            if(dacl == null)
                throw new ArgumentNullException("dacl");

            try {
                // No need to recreate dacl if already in correct type
                this.queue.SetPermissions(dacl as AccessControlList ?? new MessageQueueAccessControlList(dacl, false));
            }
            catch(System.Messaging.MessageQueueException ex) {
                throw CreateMessageQueueException("Could not set permissions", ex);
            }
        }

        /// <summary>
        /// Resets the Discretionary Access Control List (DACL) of this message queue to the default values.
        /// </summary>
        /// <exception cref="MessageQueueException">An error occurred when accessing MSMQ.</exception>
        /// <exception cref="ObjectDisposedException">Queue has been disposed.</exception>
        /// <exception cref="MethodAccessException">Access to queue admin operations has been denied.</exception>
        public void ResetPermissions() {
            this.ThrowIfDisposed();
            ThrowIfAdminDenied();

            try {
                this.queue.ResetPermissions();
            }
            catch(System.Messaging.MessageQueueException ex) {
                throw CreateMessageQueueException("Could not reset permissions", ex);
            }
        }

        #endregion
        #region ToString

        public override string ToString() {
            return "MSMQ Path=" + this.queue.Path;
        }

        #endregion

        private void ThrowIfDisposed() {
            if(this.disposed)
                throw new ObjectDisposedException(GetType().Name);
        }
        /// <summary>
        /// Every mode that can receive can also peek. Send alone cannot.
        /// </summary>
        private void ThrowIfPeekDenied() {
            switch(queue.AccessMode) {
                case QueueAccessMode.Receive:
                case QueueAccessMode.SendAndReceive:
                case QueueAccessMode.Peek:
                case QueueAccessMode.ReceiveAndAdmin:
                case QueueAccessMode.PeekAndAdmin:
                    break;

                default:
                    throw new MethodAccessException("Access to message queue peek operations denied.");
            }
        }
        private void ThrowIfReceiveDenied() {
            switch(queue.AccessMode) {
                case QueueAccessMode.Receive:
                case QueueAccessMode.SendAndReceive:
                case QueueAccessMode.ReceiveAndAdmin:
                    break;

                default:
                    throw new MethodAccessException("Access to message queue receive operations denied.");
            }
        }
        /// <summary>
        /// Sends are refused on sub-queues even when the access mode allows sending.
        /// </summary>
        private void ThrowIfSendDenied() {
            switch(queue.AccessMode) {
                case QueueAccessMode.Send:
                case QueueAccessMode.SendAndReceive:
                    break;

                default:
                    throw new MethodAccessException("Access to message queue send operations denied.");
            }

            if(this.IsSubqueue)
                throw new InvalidOperationException("Cannot enqueue message to a sub-queue.");
        }
        /// <summary>
        /// Admin work needs one of the two modes that include admin.
        /// </summary>
        private void ThrowIfAdminDenied() {
            switch(queue.AccessMode) {
                case QueueAccessMode.ReceiveAndAdmin:
                case QueueAccessMode.PeekAndAdmin:
                    break;

                default:
                    throw new MethodAccessException("Access to message queue admin operations denied.");
            }
        }

        #region TryPeekOrReceive

        /// <summary>
        /// Shared by PeekAsync and WaitAsync. It returns TimedOut when the time-out passes and
        /// throws OperationCanceledException when the token is cancelled. It deserialises the
        /// message only when peeking is true.
        /// </summary>
        private async Task<ReceiveResult<T, MsmqMessageHandle>> PeekOrWaitAsync<T>(MessagePropertyFilter propertyFilter, TimeSpan timeout, CancellationToken cancellationToken, bool peeking) {
            DateTimeOffset start = DateTimeOffset.UtcNow;

            if(log.IsDebugEnabled)
                log.DebugFormat("Peeking MSMQ : {0}", queue.Path);

            // The filter lives on the shared MessageQueue object, and the last assignment decides
            // which properties MSMQ returns. Every read path in this class therefore assigns it
            // immediately before reading.
            queue.MessageReadPropertyFilter = GetMsmqMessagePropertyFilter(propertyFilter);

            Task<System.Messaging.Message> peekTask = Task<System.Messaging.Message>.Factory.FromAsync(delegate (DateTimeOffset begin, TimeSpan to, CancellationToken token, AsyncCallback callback, object state) {
                token.ThrowIfCancellationRequested();

                // Timeout.InfiniteTimeSpan (-1 ms) maps to MSMQ's own infinite value and is never
                // reduced by elapsed time.
                if(to == Timeout.InfiniteTimeSpan) {
                    to = MessageQueue.InfiniteTimeout;
                }
                else {
                    // Reduce the time-out time remaining by the amount already used
                    to -= (DateTimeOffset.UtcNow - begin);

                    // Time already spent is taken off the time-out. For example, 5 s with 200 ms
                    // used leaves 4.8 s. Once nothing is left, the peek is made with a zero wait
                    // so it times out at once instead of being given a negative value.
                    if(to < TimeSpan.Zero)
                        to = TimeSpan.Zero;
                }

                try {
                    return queue.BeginPeek(to, state, callback);
                }
                catch(System.Messaging.MessageQueueException ex) {
                    throw CreateMessageQueueException("Could not peek MSMQ", ex);
                }
            }, delegate (IAsyncResult asyncResult) {
                return queue.EndPeek(asyncResult);
            }, start, timeout, cancellationToken, null);

            // BeginPeek cannot be cancelled, so an endless delay tied to the token races the peek.
            // Cancelling the token ends this wait even though the peek keeps running. The linked
            // source lets the delay be stopped without touching the caller's token. A token that
            // can never be cancelled skips this and awaits the peek directly.
            if(cancellationToken.CanBeCanceled) {
                using(CancellationTokenSource delayCancellation = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, CancellationToken.None))
                using(Task delayTask = Task.Delay(-1, delayCancellation.Token)) {
                    try {
                        await Task.WhenAny(delayTask, peekTask).ConfigureAwait(false); // We don't care which task completed
                    }
                    finally {
                        delayCancellation.Cancel(); // Stop delay task (safe to always call this, even if the task has completed)
                    }
                }
            }

            // A peek that finishes after cancellation is dropped. Since it was only a peek, the
            // message stays in the queue.
            cancellationToken.ThrowIfCancellationRequested(); // Never return result (or throw exception) if the operation has cancelled

            System.Messaging.Message message;

            try {
                message = await peekTask.ConfigureAwait(false);
            }
            catch(System.Messaging.MessageQueueException ex) {
                // Return a time-out error
                if(ex.MessageQueueErrorCode == MessageQueueErrorCode.IOTimeout)
                    return ReceiveResult<T, MsmqMessageHandle>.TimedOut;

                // Otherwise wrap and rethrow the error that MSMQ caused
                throw CreateMessageQueueException("Could not peek MSMQ", ex);
            }

            if(log.IsDebugEnabled)
                log.DebugFormat("Peek completed for message with Id '{0}' for MSMQ : {1}", message.Id, queue.Path);

            // WaitAsync passes peeking false. It gets only a handle with a default message, and
            // its filter None reads no header or body.
            T resultMessage = default(T);

            if(peeking)
                resultMessage = GetMessage<T>(propertyFilter, message, cancellationToken); // If we are simply peeking, then we can get a fully parsed message.
                                                                                           // if not, we just return a handle to the message and NOT the message.
            return new ReceiveResult<T, MsmqMessageHandle>(resultMessage, new MsmqMessageHandle(message));
        }

        private bool TryPeekOrReceive<T>(MsmqMessageHandle messageHandle, MessagePropertyFilter propertyFilter, CancellationToken cancellationToken, out T message, bool peeking) {
            if(messageHandle == null)
                throw new ArgumentNullException("messageHandle");

            ThrowIfMessagePropertyFilterInvalid(propertyFilter);
            ThrowIfDisposed();

            if(peeking)
                ThrowIfPeekDenied();
            else
                ThrowIfReceiveDenied();

            cancellationToken.ThrowIfCancellationRequested();

            System.Messaging.MessagePropertyFilter filter = GetMsmqMessagePropertyFilter(propertyFilter);

            // No transaction required for a peek.
            // If a peek is required, we still need a transaction scope however, in case we need to read the body
            // as the body cannot be read if it has not been received within a transaction.
            // If we only want the header, then a transaction scope is not required because it has already been received.
            using(TransactionScope scope = (peeking && !propertyFilter.HasFlag(MessagePropertyFilter.Body)) ? null : new TransactionScope()) {
                message = default(T);
                queue.MessageReadPropertyFilter = filter;

                System.Messaging.Message msmqMessage;

                try {
                    if(peeking) {
                        msmqMessage = queue.PeekByLookupId(MessageLookupAction.Current, messageHandle.LookupId);
                    }
                    else {
                        // Attempt to receive the message from the queue, given the specified Lookup Id
                        msmqMessage = queue.ReceiveByLookupId(MessageLookupAction.Current, messageHandle.LookupId, MessageQueueTransactionType.Automatic);
                    }
                }
                catch(InvalidOperationException) {
                    // We assume that an invalid operation means that the message does not exist
                    return false;
                }
                catch(System.Messaging.MessageQueueException ex) {
                    throw CreateMessageQueueException("Could not receive message from MSMQ", ex);
                }

                // For a receive, an exception here leaves the scope incomplete, so the message
                // returns to the queue. A peek removes nothing either way.
                message = this.GetMessage<T>(propertyFilter, msmqMessage, cancellationToken);

                scope?.Complete();
                return true;
            }
        }

        #endregion
        #region GetMessage

        /// <summary>
        /// Builds T only from the parts the filter requested. With filter None it still validates
        /// the type flags, then returns default(T).
        /// </summary>
        private T GetMessage<T>(MessagePropertyFilter propertyFilter, System.Messaging.Message msmqMessage, CancellationToken cancellationToken) {
            Stream headerStream = null;
            Stream bodyStream = null;
            MessageFlags messageType = this.ParseMessageType(msmqMessage);

            if(propertyFilter != MessagePropertyFilter.None) {

                // A part flagged as required but not requested is a caller error. It is reported
                // as SerializationException, not as a poisoned message. With filter None this
                // check is skipped.
                if(messageType.HasFlag(MessageFlags.HeaderRequired) && !propertyFilter.HasFlag(MessagePropertyFilter.Header))
                    throw new SerializationException("Cannot deserialise message as it requires header.");

                if(messageType.HasFlag(MessageFlags.BodyRequired) && !propertyFilter.HasFlag(MessagePropertyFilter.Body))
                    throw new SerializationException("Cannot deserialise message as it requires body.");
            }

            try {
                T message = default(T);

                // We can reconstruct the message from either the header, or the body, or a combination of both
                if(propertyFilter != MessagePropertyFilter.None) {
                    if(propertyFilter.HasFlag(MessagePropertyFilter.Header)) {
                        // The header stream reads over the Extension bytes and belongs to this
                        // method, so the finally block always disposes it, wrapped or not.
                        headerStream = new MemoryStream(msmqMessage.Extension, false);
                        if(messageType.HasFlag(MessageFlags.HeaderCompressed))
                            headerStream = this.compressor.GetDecompressionStream(headerStream, false);
                    }

                    if(propertyFilter.HasFlag(MessagePropertyFilter.Body)) {
                        bodyStream = msmqMessage.BodyStream;
                        if(messageType.HasFlag(MessageFlags.BodyCompressed))
                            bodyStream = this.compressor.GetDecompressionStream(bodyStream, true);
                    }

                    try {
                        // The formatter gets the body first, then the header, and a part not
                        // requested is passed as null. Any exception it throws, including one
                        // raised through the cancellation token, is reported as a poisoned message
                        // carrying the message handle.
                        message = (T)this.formatter.Deserialise(bodyStream, headerStream, cancellationToken);
                    }
                    catch(Exception ex) {
                        throw CreatePoisonedMessageException(msmqMessage, "Message could not be deserialised", ex);
                    }
                }

                return message;
            }
            finally {

                headerStream?.Dispose();

                // The reference check keeps the Message's own BodyStream open, so only a
                // decompression wrapper created above is disposed.
                if(bodyStream != null && !object.ReferenceEquals(bodyStream, msmqMessage.BodyStream))
                    bodyStream.Dispose();
            }
        }

        #endregion
        #region Message flag management

        private static void SetMessageType(System.Messaging.Message msmqMessage, MessageFlags messageType) {
            msmqMessage.AppSpecific = (int)messageType;
        }

        /// <summary>
        /// An unreadable type is reported as a poisoned message, with a handle so the caller can
        /// deal with it.
        /// </summary>
        private MessageFlags ParseMessageType(System.Messaging.Message msmqMessage) {
            MessageFlags messageType;

            if(TryParseMessageType(msmqMessage, out messageType))
                return messageType;

            throw CreatePoisonedMessageException(msmqMessage, "Message has an invalid message type", null);
        }

        /// <summary>
        /// A stored type is valid only when the bits outside the header and body masks are exactly
        /// Base, and any header or body bit comes with its Header or Body bit. For example, 0x0B
        /// (Base, Body, BodyCompressed) passes. 0x09 (BodyCompressed without Body) fails, and so
        /// does 0x00 (no Base).
        /// </summary>
        private static bool TryParseMessageType(System.Messaging.Message msmqMessage, out MessageFlags messageType) {
            messageType = (MessageFlags)msmqMessage.AppSpecific;

            // There must be some type (base)
            if(((messageType & ~MessageFlags.BodyAndHeaderMask)) == MessageFlags.Base) {
                // If there is a body, there must be a body type
                if(messageType.HasFlag(MessageFlags.Body) || (messageType & MessageFlags.BodyMask) == 0) {
                    // If there is a header, there must be a header type
                    if(messageType.HasFlag(MessageFlags.Header) || (messageType & MessageFlags.HeaderMask) == 0)
                        return true;
                }
            }

            // On failure the out value is zero, which is never a valid type because Base is
            // missing.
            messageType = 0;
            return false;
        }

        #endregion
        #region Exception creation and mapping

        /// <summary>
        /// The handle lets the caller remove or move the poisoned message by its lookup id.
        /// </summary>
        private PoisonedMessageException<MsmqMessageHandle> CreatePoisonedMessageException(System.Messaging.Message msmqMessage, string message, Exception innerException) {
            long lookupId = msmqMessage.LookupId;
            MsmqMessageHandle messageHandle = new MsmqMessageHandle(msmqMessage);

            return new PoisonedMessageException<MsmqMessageHandle>(messageHandle, string.Format("{0} : LookupId={1} MSMQ Path={2}", message, lookupId, this.queue.Path), innerException);
        }

        private MessageQueueException CreateMessageQueueException(string message, System.Messaging.MessageQueueException innerException) {
            // Without an inner error only the path is appended. With one, the MSMQ error code is
            // included as well.
            if(innerException == null)
                return new MessageQueueException(message + ": MSMQ Path=" + this.queue.Path);

            return new MessageQueueException(string.Format("{0} : Error Code=({1}) MSMQ Path={2}", message, innerException.MessageQueueErrorCode, this.queue.Path), innerException);
        }

        #endregion
        #region Utility

        /// <summary>
        /// AppSpecific is always read, because every read parses the message type from it.
        /// Extension carries the header and Body carries the body.
        /// </summary>
        private static System.Messaging.MessagePropertyFilter GetMsmqMessagePropertyFilter(MessagePropertyFilter filter) {
            return new System.Messaging.MessagePropertyFilter() {
                Id = true, // need this for messages that are peeked
                LookupId = true, // need this for lookups when receiving only a header or only body

                AppSpecific = true,
                Extension = filter.HasFlag(MessagePropertyFilter.Header),
                Body = filter.HasFlag(MessagePropertyFilter.Body)
            };
        }
        /// <summary>
        /// Accepts 0 to int.MaxValue ms (about 24.8 days), or exactly -1 ms for infinite. For
        /// example, -2 ms and int.MaxValue + 1 ms are rejected.
        /// </summary>
        private static void ThrowIfTimeoutInvalid(TimeSpan timeout) {
            if((timeout < TimeSpan.Zero && timeout != Timeout.InfiniteTimeSpan) || (long)timeout.TotalMilliseconds > int.MaxValue)
                throw new ArgumentOutOfRangeException("timeout", timeout, "Time out must be non-negative or infinite (-1ms), and not more than " + int.MaxValue.ToString(CultureInfo.InvariantCulture) + "ms.");
        }
        private static void ThrowIfMessagePropertyFilterInvalid(MessagePropertyFilter propertyFilter) {
            // There can only be flags 0x1 and 0x2 set
            if((propertyFilter & ~(MessagePropertyFilter.Body | MessagePropertyFilter.Header)) != 0)
                throw new ArgumentException("Message property filter has an undefined value.", "propertyFilter");
        }

        #endregion
    }
}

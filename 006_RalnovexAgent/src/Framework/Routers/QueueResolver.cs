namespace Ralnovex.Agent.Framework.Routers
{
    using System;
    using System.Collections.Concurrent;
    using System.Text.RegularExpressions;

    using Ralnovex.Agent.Messaging;
    using Ralnovex.Agent.Messaging.Serialisation;
    using Ralnovex.Common.Messaging;
    using Ralnovex.Common.Messaging.Msmq;

    using IMessageQueueReceiver =
              Ralnovex.Common.Messaging.IMessageQueueReceiver<Ralnovex.Common.Messaging.Msmq.MsmqMessageHandle>;

    /// <summary>
    ///  A resolver that maps incoming messages to an appropriate message queue.
    /// </summary>
    public abstract class QueueResolver : IQueueResolver
    {
        /// <summary>
        ///  The queue to dispatch error messages to.
        /// </summary>
        private readonly IMessageQueueReceiver deadLetterQueue;

        /// <summary>
        ///  A factory that creates the module message queue paths.
        /// </summary>
        private readonly IMessageQueuePathBuilderFactory pathBuilderFactory;

        /// <summary>
        ///  The queue factory.
        /// </summary>
        private readonly IMessageQueueFactory<MsmqMessageHandle> queueFactory;

        /// <summary>
        ///  The module name regular expression used to parse queue names from their uris.
        /// </summary>
        private static readonly Regex regex = new Regex(@"(\w+)/(\d+\.\d+\.\d+\.\d+)", RegexOptions.Compiled);

        /// <summary>
        ///  A collection of module names indexed by <see cref="Uri" />.
        /// </summary>
        private readonly ConcurrentDictionary<Uri, ModuleName> moduleNames;

        /// <summary>
        ///  A colleciton of module queues indexed by <see cref="ModuleName" />.
        /// </summary>
        private readonly ConcurrentDictionary<ModuleName, IMessageQueueReceiver> moduleQueues;

        /// <summary>
        ///  A flag indicating whether the <see cref="QueueResolver" /> has been disposed.
        /// </summary>
        private bool disposed;

        /// <summary>
        ///  Initialises a new instance of the <see cref="QueueResolver" /> class.
        /// </summary>
        /// <param name="deadLetterQueue">
        ///  A queue that dispatched error messages will be sent to.
        /// </param>
        /// <param name="pathBuilderFactory">
        ///  A path builder factory to build full paths for new queues.
        /// </param>
        /// <param name="queueFactory">
        ///  A queue factory for creating initialised queues.
        /// </param>
        /// <exception cref="ArgumentNullException">
        ///  Thrown if one of the construction arguments is null.
        /// </exception>
        protected QueueResolver(
        IMessageQueueReceiver deadLetterQueue,
        IMessageQueuePathBuilderFactory pathBuilderFactory,
        IMessageQueueFactory<MsmqMessageHandle> queueFactory)
        {
            // Preconditions: every argument is non-null and the dead-letter queue is a subqueue.
            // The dead-letter queue and all module receivers opened later are owned and disposed
            // by this resolver.
            if (deadLetterQueue == null)
            {
                throw new ArgumentNullException("deadLetterQueue");
            }

            if (!deadLetterQueue.IsSubqueue)
            {
                throw new ArgumentException("deadLetterQueue must be a subqueue.", "deadLetterQueue");
            }

            this.deadLetterQueue = deadLetterQueue;

            this.pathBuilderFactory = pathBuilderFactory ?? throw new ArgumentNullException("pathBuilderFactory");
            this.queueFactory = queueFactory ?? throw new ArgumentNullException("queueFactory");

            this.moduleQueues = new ConcurrentDictionary<ModuleName, IMessageQueueReceiver>();

            this.moduleNames = new ConcurrentDictionary<Uri, ModuleName>();
        }

        /// <summary>
        ///  Releases the resources used.
        /// </summary>
        public void Dispose()
        {
            // Suppresses finalization for any derived type that declares a finalizer.
            this.Dispose(true);

            GC.SuppressFinalize(this);
        }

        /// <summary>
        ///  Resolves the queue corresponding to the specified message.
        /// </summary>
        /// <param name="message">
        ///  The message.
        /// </param>
        /// <returns>
        ///  The message queue corresponding to the specified message or a dead letter queue if no queue could be resolved.
        /// </returns>
        public IMessageQueueReceiver Resolve(IMessageEnvelope message)
        {
            // A null message is rejected before the disposal check.
            if (message == null)
            {
                throw new ArgumentNullException("message");
            }

            this.CheckDisposed();

            // A message with no destination goes straight to the dead-letter queue.
            if (message.Header.Destination == null)
            {
                return this.deadLetterQueue;
            }

            // The derived class decides the direction. Incoming messages go to a module queue
            // parsed from the destination, and the rest go to the derived class's outgoing queue.
            // A null result from either goes to the dead-letter queue.
            var module =
            this.IsIncomingMessage(message.Header.Destination)
            ? this.GetModuleQueue(message)
            : this.GetOutgoingQueue(message);
            return module ?? this.deadLetterQueue;
        }

        protected void CheckDisposed()
        {
            if (this.disposed)
            {
                throw new ObjectDisposedException(this.GetType().Name);
            }
        }

        /// <summary>
        ///  Releases the resources used.
        /// </summary>
        /// <param name="disposing">
        ///  If true, disposes any disposable objects. If false, does not dispose disposable objects.
        /// </param>
        protected virtual void Dispose(bool disposing)
        {
            // Disposes the dead-letter queue and every cached module receiver. These are the same
            // instances that Resolve handed out, so those become unusable too.
            if (!this.disposed)
            {
                if (disposing)
                {
                    this.deadLetterQueue.Dispose();

                    foreach (var queue in this.moduleQueues.Values)
                    {
                        queue.Dispose();
                    }

                    this.moduleQueues.Clear();
                }

                this.disposed = true;
            }
        }

        /// <summary>
        ///  Resolves the queue corresponding to the specified module.
        /// </summary>
        /// <param name="message">
        ///  The message to resolve.
        /// </param>
        /// <returns>
        ///  The receiver for the specified module or null if the module cannot be found.
        /// </returns>
        private IMessageQueueReceiver GetModuleQueue(IMessageEnvelope message)
        {
            // Null when the destination path holds no name/version pair. The caller then falls
            // back to the dead-letter queue.
            var moduleName = this.ParseModuleName(message.Header.Destination);
            if (moduleName == null)
            {
                return null;
            }

            // One receiver is cached per module name and opened on that module's first message.
            if (!this.moduleQueues.TryGetValue(moduleName, out var moduleQueue))
            {
                var pathBuilder = this.pathBuilderFactory.GetModuleMessageQueuePathBuilder(false);
                var moduleQueuePath = pathBuilder.GetMessageQueuePath(moduleName);

                // Two threads may open a receiver for the same module at once. GetOrAdd below
                // keeps exactly one.
                var receiver = this.queueFactory.OpenReceiver(moduleQueuePath, MessageEnvelopeMsmqSerialiser.Instance);

                moduleQueue = this.moduleQueues.GetOrAdd(moduleName, receiver);

                // If we weren't the winner of the race due to concurrency, close the receivers.
                if (receiver != moduleQueue)
                {
                    receiver.Dispose();
                }
            }

            return moduleQueue;
        }

        /// <summary>
        ///  Gets the destination module name from the message.
        /// </summary>
        /// <param name="uri">
        ///  The message destination.
        /// </param>
        /// <returns>
        ///  The destination queue name.
        /// </returns>
        private ModuleName ParseModuleName(Uri uri)
        {
            if (uri == null)
            {
                return null;
            }

            // Only successful parses are cached. A URI that does not match is parsed again on
            // every message.
            if (!this.moduleNames.TryGetValue(uri, out var moduleName))
            {
                var match = regex.Match(uri.AbsolutePath);

                if (match.Success)
                {
                    // Version.Parse throws OverflowException if a part exceeds Int32.MaxValue, and
                    // that exception leaves Resolve. If another thread stored the URI first, its
                    // value is returned instead.
                    moduleName =
                    this.moduleNames.GetOrAdd(
                    uri,
                    address => new ModuleName(match.Groups[1].Value, Version.Parse(match.Groups[2].Value)));
                }
            }

            return moduleName;
        }

        /// <summary>
        ///  Resolves the outgoing queue corresponding to the specified message.
        /// </summary>
        /// <param name="message">
        ///  The message corresponding to the outgoing queue to resolve.
        /// </param>
        /// <returns>
        ///  The outgoing receiver corresponding to the specified message.
        /// </returns>
        protected abstract IMessageQueueReceiver GetOutgoingQueue(IMessageEnvelope message);

        /// <summary>
        ///  Checks whether the specified destination targets an incoming message.
        /// </summary>
        /// <param name="destination">
        ///  The destination to check.
        /// </param>
        /// <returns>
        ///  true if the destination is for an incoming message; otherwise, false.
        /// </returns>
        protected abstract bool IsIncomingMessage(AgentUri destination);
    }
}

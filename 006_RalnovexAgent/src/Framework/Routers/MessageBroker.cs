namespace Ralnovex.Agent.Framework.Routers
{
    using System;
    using System.Threading;
    using System.Threading.Tasks;

    using Ralnovex.Agent.Messaging;
    using Ralnovex.Common.Messaging;
    using Ralnovex.Common.Messaging.Msmq;

    using log4net;

    using IMessageQueueReceiver = Ralnovex.Common.Messaging.IMessageQueueReceiver<Ralnovex.Common.Messaging.Msmq.MsmqMessageHandle>;

    /// <summary>
    ///  Receiving messages from a queue and relaying them on to the module message queue.
    /// </summary>
    public class MessageBroker : ComponentTask, IMessageBroker
    {
        /// <summary>
        ///  Logger for this class
        /// </summary>
        private static readonly ILog log = log4net.LogManager.GetLogger(
        System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        ///  The queue to receive messages on.
        /// </summary>
        private readonly IMessageQueueReceiver incomingMessageQueue;

        /// <summary>
        ///  The resolver that decides which queue to pass messages to.
        /// </summary>
        private readonly IQueueResolver queueResolver;

        /// <summary>
        ///  A flag indicating whether the <see cref="MessageBroker" /> has been disposed.
        /// </summary>
        private bool disposed;

        /// <summary>
        ///  Initialises a new instance of the <see cref="MessageBroker" /> class.
        /// </summary>
        /// <param name="incomingMessageQueue">
        ///  The incoming message queue receiver.
        /// </param>
        /// <param name="queueResolver">
        ///  The queue resolver.
        /// </param>
        /// <param name="cancellationToken">
        ///  A cancellation token that is used to monitor task cancellation.
        /// </param>
        public MessageBroker(
        IMessageQueueReceiver incomingMessageQueue,
        IQueueResolver queueResolver,
        CancellationToken cancellationToken)
        : base(cancellationToken)
        {
            this.incomingMessageQueue = incomingMessageQueue ?? throw new ArgumentNullException("incomingMessageQueue");
            this.queueResolver = queueResolver ?? throw new ArgumentNullException("queueResolver");
        }

        /// <summary>
        /// Base resources are released first. The flag makes repeat calls do nothing for the
        /// receiver and the resolver, which this broker owns and disposes.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            if (!this.disposed)
            {
                if (disposing)
                {
                    log.Debug("Disposing MessageBroker");

                    this.incomingMessageQueue.Dispose();
                    this.queueResolver.Dispose();
                }

                this.disposed = true;
            }
        }

        /// <summary>
        ///  Starts the task.
        /// </summary>
        /// <returns>
        ///  A <see cref="System.Threading.Tasks.Task" /> representing the running task, for synchronisation purposes.
        /// </returns>
        protected override async Task RunAsync()
        {
            this.ThrowIfDisposed();

            try
            {
                while (!this.CancellationToken.IsCancellationRequested)
                {
                    string messageDestination = null;
                    string messageHandle = null;

                    try
                    {
                        // The message is peeked, not received. It leaves the incoming queue only
                        // through the move below, so a failure to resolve or move leaves it in
                        // place for the next attempt.
                        var receiveTask =
                            this.incomingMessageQueue.PeekAsync<MessageEnvelope>(
                                MessagePropertyFilter.All,
                                this.CancellationToken);

                        using (var receiveResult = await receiveTask)
                        {
                            // The move commits only if Complete is reached. An exception before
                            // that rolls the scope back when it is disposed, and the message stays
                            // on the incoming queue.
                            using (var transactionScope = new System.Transactions.TransactionScope(System.Transactions.TransactionScopeOption.Required))
                            {
                                // Captured before resolving so that the error log below can name
                                // the message that failed.
                                messageDestination =
                                receiveResult.Message.Header.Destination != null
                                ? receiveResult.Message.Header.Destination.ToString()
                                : string.Empty;
                                messageHandle = receiveResult.MessageHandle.ToString();

                                var targetQueue = this.queueResolver.Resolve(receiveResult.Message);
                                this.incomingMessageQueue.MoveTo(
                                receiveResult.MessageHandle,
                                targetQueue);

                                transactionScope.Complete();
                            }
                        }

                        // A successful move goes straight to the next message and skips the
                        // 30-second back-off.
                        continue;
                    }
                    catch (Exception ex)
                    {
                        // During shutdown the failure is turned into an
                        // OperationCanceledException, which ends the task instead of logging an
                        // error and retrying.
                        if (this.CancellationToken.IsCancellationRequested)
                        {
                            log.Info("ModuleController cancelled.", ex);

                            this.CancellationToken.ThrowIfCancellationRequested();
                        }

                        log.ErrorFormat(
                        "Error in ModuleController: {0}. Handle: {1}, Destination {2}",
                        ex,
                        messageHandle,
                        messageDestination);
                    }

                    // Any other failure waits 30 seconds. The delay observes the token, so a
                    // shutdown during the wait ends the task at once.
                    log.Debug("Waiting 30 seconds before retrying MessageBroker queue.");
                    await Task.Delay(TimeSpan.FromSeconds(30), this.CancellationToken);

                    messageDestination = null;
                    messageHandle = null;
                }

                // The loop only exits once cancellation is requested, so this always throws and
                // the task ends cancelled rather than completed.
                this.CancellationToken.ThrowIfCancellationRequested();
            }
            finally
            {
                log.Debug("MessageBroker task exiting.");
            }
        }
    }
}

namespace Ralnovex.Agent.Framework.Modules
{
    using System;
    using System.Threading;
    using System.Threading.Tasks;

    using global::Ralnovex.Agent.Framework.Modules.Messages;
    using global::Ralnovex.Agent.Messaging;

    using log4net;

    /// <summary>
    /// Base for agent modules. Initialize must be called exactly once with a context before
    /// handling or sending messages. Disposing only sets a flag.
    /// </summary>
    public abstract class AgentMessageHandler : IAgentModule, IMessageHandler
    {
        /// <summary>
        /// A flag indicating whether the <see cref="AgentMessageHandler" /> has been disposed.
        /// </summary>
        private bool disposed;

        /// <summary>
        ///  The request message currently being handled.
        /// </summary>
        private IMessageEnvelope requestMessage;

        /// <summary>
        /// The module context.
        /// </summary>
        private ModuleContext moduleContext;

        /// <summary>
        /// Initialises a new instance of the <see cref="AgentMessageHandler" /> class.
        /// </summary>
        protected AgentMessageHandler()
        {
            // The logger is named after the runtime type, so each derived module logs under its
            // own name.
            this.Log = LogManager.GetLogger(this.GetType());
        }

        /// <summary>
        /// Initialises a new instance of the <see cref="AgentMessageHandler" /> class.
        /// </summary>
        /// <param name="log">
        /// The logger for the module.
        /// </param>
        /// <exception cref="ArgumentNullException">
        ///  Thrown if the logger is null.
        /// </exception>
        protected AgentMessageHandler(ILog log)
        {
            this.Log = log ?? throw new ArgumentNullException("log");
        }

        /// <summary>
        /// Gets the module context.
        /// </summary>
        public ModuleContext Context
        {
            // Null until Initialize has been called. Throws once disposed.
            get
            {
                this.CheckDisposed();

                return this.moduleContext;
            }
        }

        /// <summary>
        /// Releases the resources used.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
        }

        /// <summary>
        /// Gets the logging instance for the agent.
        /// </summary>
        public ILog Log { get; }

        /// <summary>
        /// Gets the request message currently being handled.
        /// </summary>
        public IMessageEnvelope Message
        {
            get
            {
                this.CheckDisposed();

                return this.requestMessage;
            }

            // The setter has no disposal check and can be set after disposal, unlike the getter.
            internal set
            {
                this.requestMessage = value;
            }
        }

        /// <summary>
        /// Handles a request to the agent module.
        /// </summary>
        /// <param name="message">
        /// The request message.
        /// </param>
        /// <param name="cancellationToken">
        /// A cancellation token used for ending the request task, if the host is shutting down.
        /// </param>
        public virtual void Handle(IMessageEnvelope message, CancellationToken cancellationToken)
        {
            // The base implementation only validates and logs. Overrides call it first to get the
            // null, disposal and initialization checks.
            if (message == null)
            {
                throw new ArgumentNullException("message");
            }

            this.CheckDisposed();

            if (this.moduleContext == null)
            {
                throw new InvalidOperationException("The module has not been initialized.");
            }

            this.Log.DebugFormat(
                "Received message {0}\nFrom {1}",
                message.Header.Destination,
                message.Header.Source);
        }

        /// <summary>
        /// Initialises the agent with the specified context.
        /// </summary>
        /// <param name="context">
        /// The context.
        /// </param>
        /// <exception cref="ArgumentNullException">
        /// Thrown if the specified context is null.
        /// </exception>
        /// <exception cref="InvalidOperationException">
        /// Thrown if the agent has already been initialised.
        /// </exception>
        public virtual void Initialize(ModuleContext context)
        {
            if (context == null)
            {
                throw new ArgumentNullException("context");
            }

            this.CheckDisposed();

            // A second Initialize call throws, even with the same context.
            if (this.moduleContext != null)
            {
                throw new InvalidOperationException("The module has already been initialized.");
            }

            this.moduleContext = context;

            this.Log.DebugFormat("Initializing module: {0}", this.GetType().Name);
        }

        /// <summary>
        /// Waits for the module to cleanup in preparation for shutdown.
        /// </summary>
        public virtual void Wait()
        {
            this.CheckDisposed();
        }

        /// <summary>
        /// Sends a reply to the request's source without waiting for an answer.
        /// </summary>
        protected void Post(IMessageEnvelope request, object response)
        {
            if (request == null)
            {
                throw new ArgumentNullException("request");
            }

            if (response == null)
            {
                throw new ArgumentNullException("response");
            }

            var message = this.CreateEnvelope(request, response);
            this.Post(message);
        }

        /// <summary>
        /// Sends asynchronously the specified message.
        /// </summary>
        /// <param name="message">
        /// The message.
        /// </param>
        protected void Post(IMessageEnvelope message)
        {
            if (message == null)
            {
                throw new ArgumentNullException("message");
            }

            // Precondition: Initialize has been called, because the context is used without a null
            // check.
            this.CheckDisposed();

            this.Log.Debug(string.Format("Sending message: {0}", message.Header.Destination));

            this.moduleContext.RouteAsync(message);
        }

        /// <summary>
        ///  Sends asychronously the specified message.
        /// </summary>
        /// <param name="message">
        ///  The message.
        /// </param>
        /// <param name="agent">
        ///  The destination agent name.
        /// </param>
        /// <param name="timeToLive">
        ///  The time to live of the message or null to use the system default.
        /// </param>
        protected void Post(object message, AgentName agent, TimeSpan? timeToLive = null)
        {
            if (message == null)
            {
                throw new ArgumentNullException("message");
            }

            if (agent == null)
            {
                throw new ArgumentNullException("agent");
            }

            var envelope = MessageEnvelopeFactory.Default.CreateMessageEnvelope(message);

            // The source module name becomes part of the destination. A null time to live keeps
            // the system default.
            envelope.Header.Destination =
                AgentUri.CreateAgentUri(agent, this.moduleContext.ModuleName, message.GetType().Name);
            envelope.Header.TimeToLive = timeToLive;

            this.Post(envelope);
        }

        /// <summary>
        ///  Sends asychronously the specified message.
        /// </summary>
        /// <param name="message">
        ///  The message.
        /// </param>
        /// <param name="gateway">
        ///  The destination gateway name.
        /// </param>
        /// <param name="timeToLive">
        ///  The time to live of the message or null to use the system default.
        /// </param>
        protected void Post(object message, GatewayName gateway, TimeSpan? timeToLive = null)
        {
            if (message == null)
            {
                throw new ArgumentNullException("message");
            }

            if (gateway == null)
            {
                throw new ArgumentNullException("gateway");
            }

            var envelope = MessageEnvelopeFactory.Default.CreateMessageEnvelope(message);

            // Same as the agent overload, but the destination is built with a gateway URI.
            envelope.Header.Destination =
                AgentUri.CreateGatewayUri(gateway, this.moduleContext.ModuleName, message.GetType().Name);
            envelope.Header.TimeToLive = timeToLive;

            this.Post(envelope);
        }

        /// <summary>
        /// Sends a reply to the request's source and also waits for a correlated answer to that
        /// reply.
        /// </summary>
        public Task<IMessageEnvelope> SendAsync(IMessageEnvelope request, object response, CancellationToken cancellationToken)
        {
            if (request == null)
            {
                throw new ArgumentNullException("request");
            }

            if (response == null)
            {
                throw new ArgumentNullException("response");
            }

            var message = this.CreateEnvelope(request, response);
            return this.SendAsync(message, cancellationToken);
        }

        /// <summary>
        /// Sends asynchronously the specified message.
        /// </summary>
        /// <param name="message">
        /// The message.
        /// </param>
        /// <param name="cancellationToken">
        /// The cancellation token used to cancel the asynchronous operation.
        /// </param>
        /// <returns>
        /// A task corresponding to the delivery of the message.
        /// </returns>
        protected Task<IMessageEnvelope> SendAsync(IMessageEnvelope message, CancellationToken cancellationToken)
        {
            if (message == null)
            {
                throw new ArgumentNullException("message");
            }

            this.CheckDisposed();

            this.Log.Debug(string.Format("Sending message: {0}", message.Header.Destination));

            // The returned task completes when the router's interceptor matches a reply, not when
            // the message is queued.
            return this.moduleContext.Route(message, cancellationToken);
        }

        protected void CheckDisposed()
        {
            if (this.disposed)
            {
                throw new ObjectDisposedException(this.GetType().Name);
            }
        }

        /// <summary>
        /// Nothing is released here. Derived types release their own resources and call this base
        /// method.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                this.disposed = true;
            }
        }

        /// <summary>
        /// Addresses a response back to the host that sent the request. Context throws if this
        /// handler is disposed.
        /// </summary>
        private IMessageEnvelope CreateEnvelope(IMessageEnvelope request, object response)
        {
            var messageType = response.GetType();

            var envelope = MessageEnvelopeFactory.Default.CreateMessageEnvelope(
                response,
                messageType,
                null);
            // A request from gateway G is answered at G's gateway URI. Any other source is
            // answered as an agent of that host name. In both cases the module name and the
            // response type name are added.
            if (request.Header.Source.IsGatewayScheme)
            {
                var name = new GatewayName(request.Header.Source.HostName.Name);
                envelope.Header.Destination =
                    AgentUri.CreateGatewayUri(name, this.Context.ModuleName, messageType.Name);
            }
            else
            {
                var name = new AgentName(request.Header.Source.HostName.Name);
                envelope.Header.Destination = AgentUri.CreateAgentUri(name, this.Context.ModuleName, messageType.Name);
            }

            // The request's identifier becomes the correlation identifier, so the sender can match
            // this reply to its request.
            envelope.Header.CorrelationIdentifier = request.Header.Identifier;
            return envelope;
        }
    }
}

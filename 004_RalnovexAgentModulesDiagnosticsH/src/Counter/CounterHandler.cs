/*
 * Handles diagnostics counter messages for an agent module. Initialize starts a loop that sends a
 * ConfigurationRequest to any gateway at a fixed interval, then creates a watch manager from the
 * module context. A CounterConfigurationResponse passes its configuration to that manager. A
 * CounterRequest is answered with a CounterResult holding either the value read or the exception
 * raised. Initialize must run before Handle, because Handle uses the manager Initialize creates.
 * Wait and Dispose both stop the watches, and Wait also blocks until the request loop ends.
 */
namespace Ralnovex.Agent.Modules.Diagnostics.Handlers.Counter
{
    using System;
    using System.ServiceModel;
    using System.Threading;
    using System.Threading.Tasks;

    using Ralnovex.Agent.Framework.Modules;
    using Ralnovex.Agent.Framework.Modules.Messages;
    using Ralnovex.Agent.Messaging;
    using Ralnovex.Agent.Modules.Diagnostics.Messages;
    using log4net;
    using System.Reflection;

    [KnownMessageType(typeof(CounterConfigurationResponse))]
    [KnownMessageType(typeof(CounterRequest))]
    internal sealed class CounterHandler : AgentMessageHandler
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private readonly CounterFactory counterFactory;

        /// <summary>
        /// This is the pause between configuration requests and also each request's time-to-live.
        /// An unanswered request therefore expires about when the next one is sent.
        /// </summary>
        private readonly TimeSpan configurationRequestInterval;

        private readonly CounterWatchManagerFactory watchManagerFactory;

        private bool disposed;

        /// <summary>
        /// This is the request loop started by Initialize. It ends only when the context token is
        /// cancelled.
        /// </summary>
        private Task requestConfigurationTask;

        /// <summary>
        /// This is null before Initialize and again after StopWatches has run.
        /// </summary>
        private IWatchManager<CounterConfiguration> watchManager;

        public CounterHandler()
            : this(new CounterFactory(), new CounterWatchManagerFactory(), TimeSpan.FromMinutes(10))
        {
        }

        internal CounterHandler(
            CounterFactory counterFactory,
            CounterWatchManagerFactory watchManagerFactory,
            TimeSpan configurationRequestInterval)
        {
            if (counterFactory == null)
            {
                throw new ArgumentNullException("counterFactory");
            }

            if (watchManagerFactory == null)
            {
                throw new ArgumentNullException("watchManagerFactory");
            }

            // Zero is accepted; the loop then sends requests back to back with a zero delay.
            if (configurationRequestInterval < TimeSpan.Zero)
            {
                throw new ArgumentOutOfRangeException(
                    "configurationRequestInterval",
                    configurationRequestInterval,
                    "The interval must be >= TimeSpan.Zero.");
            }

            this.counterFactory = counterFactory;
            this.watchManagerFactory = watchManagerFactory;
            this.configurationRequestInterval = configurationRequestInterval;
        }

        public override void Handle(IMessageEnvelope message, CancellationToken cancellationToken)
        {
            base.Handle(message, cancellationToken);

            if (MessageEnvelopeFactory.Default.HasContentType<CounterConfigurationResponse>(message))
            {
                log.Debug("Received CounterConfigurationResponse.");
                var response = MessageEnvelopeFactory.Default.ReadContentAs<CounterConfigurationResponse>(message);
                this.watchManager.UpdateWatches(response.Configuration);
            }
            else if (MessageEnvelopeFactory.Default.HasContentType<CounterRequest>(message))
            {
                log.Debug("Received CounterRequest.");
                var request = MessageEnvelopeFactory.Default.ReadContentAs<CounterRequest>(message);
                this.SendCounterValue(request);
            }
            else
            {
                // Any other content type is logged with its destination action and rejected with a
                // ProtocolException.
                log.Error("Unrecognized message type: " + message.Header.Destination.Action);
                throw new ProtocolException("Unrecognized message type");
            }
        }

        public override void Initialize(ModuleContext context)
        {
            base.Initialize(context);

            // The async method runs synchronously up to its first await. The first
            // ConfigurationRequest is therefore posted inside this call, before the watch manager
            // below exists.
            this.requestConfigurationTask = this.RequestConfigurationAsync(this.configurationRequestInterval, this.Context.CancellationToken);
            this.watchManager = this.watchManagerFactory.Create(this.Context);
        }

        public override void Wait()
        {
            base.Wait();

            if (this.requestConfigurationTask != null)
            {
                try
                {
                    log.Debug("Waiting for counter module to shut down.");
                    
                    // Watches are stopped before the wait. The loop itself ends only after the
                    // context token is cancelled, and the resulting AggregateException from the
                    // cancelled task is swallowed.
                    this.StopWatches();
                    requestConfigurationTask.Wait();

                    log.Debug("Counter module shut down.");
                }
                catch (AggregateException)
                {
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            if (!this.disposed)
            {
                if (disposing)
                {
                    log.Debug("Disposing Counter module.");
                    // StopWatches clears the manager, so disposing after Wait does not shut it
                    // down a second time.
                    this.StopWatches();
                    log.Debug("Disposed Counter module.");
                }

                this.disposed = true;
            }
        }

        private async Task RequestConfigurationAsync(TimeSpan interval, CancellationToken cancellationToken)
        {
            while (!cancellationToken.IsCancellationRequested)
            {
                try
                {
                    log.Debug("Requesting performance counter configuration.");
                    this.Send(new ConfigurationRequest(), interval);
                }
                catch (Exception)
                {
                    log.Error(
                        "Unable to request configuration");
                }

                log.DebugFormat(
                    "Waiting {0} before requesting configuration again.", interval);
                // If the token is cancelled during the delay, the await throws and the task ends
                // as cancelled.
                await Task.Delay(interval, cancellationToken);
            }

            // The loop only exits once cancellation has been requested. This line therefore always
            // throws, and the task ends cancelled rather than completed.
            cancellationToken.ThrowIfCancellationRequested();
        }

        /// <summary>
        /// Addresses the envelope to any gateway under this module, with the message's type name as
        /// the action. For example, a CounterResult goes to action "CounterResult". A null
        /// timeToLive is written unchanged.
        /// </summary>
        private void Send(object message, TimeSpan? timeToLive = null)
        {
            var messageEnvelope = MessageEnvelopeFactory.Default.CreateMessageEnvelope(message);
            messageEnvelope.Header.Destination =
                AgentUri.CreateGatewayUri(GatewayName.Any, this.Context.ModuleName, message.GetType().Name);
            messageEnvelope.Header.TimeToLive = timeToLive;

            Post(messageEnvelope);
        }

        /// <summary>
        /// Each request opens a fresh counter, reads one value and disposes it. Any failure is
        /// logged and sent back as a CounterResult carrying the exception and the request's Id;
        /// this includes a null path rejected by the factory or a counter that cannot be read.
        /// </summary>
        private void SendCounterValue(CounterRequest request)
        {
            try
            {
                log.DebugFormat("Querying counter value: {0}", request.Path);
                using (var counter = this.counterFactory.Create(request.Path))
                {
                    float value = counter.NextValue();
                    var response = new CounterResult(request.Id, value);
                    Send(response);
                }
            }
            catch (Exception exception)
            {
                log.Error("Could not read counter value: " + request.Path, exception);
                var response = new CounterResult(request.Id, exception);
                Send(response);
            }
        }

        /// <summary>
        /// Shuts down, disposes and clears the manager; the null check makes any later call do
        /// nothing.
        /// </summary>
        private void StopWatches()
        {
            if (this.watchManager != null)
            {
                this.watchManager.Shutdown();
                this.watchManager.Dispose();
                this.watchManager = null;
            }
        }
    }
}

/*
 * Extends the message handler so that, once initialised, it repeatedly asks any gateway for its
 * configuration and applies whatever configuration message arrives. Initialize starts a background
 * loop that builds a request, posts it with a time to live equal to the request interval, and then
 * waits; the loop runs until the context's cancellation token is cancelled. Configure receives a
 * configuration, logs it and hands it to the derived class's ApplyConfiguration. Wait blocks until
 * that loop has ended.
 */
using Ralnovex.Agent.Messaging.Msmq;

namespace Ralnovex.Agent.Framework.Modules
{
    using System;
    using System.Threading;
    using System.Threading.Tasks;

    using global::Ralnovex.Common.Utils.Adapters.Threading;

    public abstract class ConfiguredAgentHandler<TConfigurationRequest, TConfiguration> : AgentMessageHandler
        where TConfigurationRequest: new()
    {
        private readonly TimeSpan configurationRequestInterval;

        private readonly IDelayFactory discoveryDelayFactory;

        private bool disposed;

        private Task requestConfigurationTask;

        protected ConfiguredAgentHandler()
            : this(new DelayFactory(), TimeSpan.FromMinutes(10))
        {
        }

        protected ConfiguredAgentHandler(IDelayFactory discoveryDelayFactory, TimeSpan configurationRequestInterval)
        {
            // Zero passes this check; only a negative interval is rejected.
            if (configurationRequestInterval < TimeSpan.Zero)
            {
                throw new ArgumentOutOfRangeException(
                    "configurationRequestInterval",
                    "configurationRequestInterval must be positive.");
            }

            this.discoveryDelayFactory = discoveryDelayFactory ?? throw new ArgumentNullException("discoveryDelayFactory");
            this.configurationRequestInterval = configurationRequestInterval;
        }

        public override void Initialize(ModuleContext context)
        {
            // The base call must come first, because it stores the context that the Context
            // property and Post read.
            base.Initialize(context);

            this.requestConfigurationTask = this.RequestConfigurationAsync(
                this.configurationRequestInterval,
                this.Context.CancellationToken);
        }

        public override void Wait()
        {
            base.Wait();

            if (this.requestConfigurationTask != null)
            {
                try
                {
                    this.Log.Debug("Waiting for configuration handler to shut down.");
                    // The loop ends by throwing on cancellation, so Wait surfaces that as an
                    // AggregateException, which is swallowed as the normal shutdown outcome.
                    this.requestConfigurationTask.Wait();
                    this.Log.Debug("Configuration handler shut down.");
                }
                catch (AggregateException)
                {
                }
            }
        }

        [KnownMessageType]
        public void Configure(TConfiguration configuration, CancellationToken cancellationToken)
        {
            if (configuration == null)
            {
                throw new ArgumentNullException("configuration");
            }

            this.LogConfiguration(configuration);

            this.ApplyConfiguration(configuration, cancellationToken);
        }

        protected abstract void ApplyConfiguration(TConfiguration configuration, CancellationToken cancellationToken);

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            if (!this.disposed)
            {
                if (disposing)
                {
                    this.Log.Debug("Disposing Configuration Handler.");

                    this.Log.Debug("Disposed Configuration Handler.");
                }

                this.disposed = true;
            }
        }

        protected virtual void LogConfiguration(TConfiguration configuration)
        {
            if (this.Log.IsDebugEnabled)
            {
                this.Log.DebugFormat("  {0}", configuration);
            }
        }

        private async Task RequestConfigurationAsync(TimeSpan interval, CancellationToken cancellationToken)
        {
            // A failure to build or post a request is logged and the loop carries on, so one bad
            // attempt does not stop later ones. A null request from BuildConfigurationRequest
            // skips the post for that round.
            while (!cancellationToken.IsCancellationRequested)
            {
                try
                {
                    var request = this.BuildConfigurationRequest();
                    if (request != null)
                    {
                        this.RequestConfiguration(request);
                    }
                }
                catch (Exception exception)
                {
                    this.Log.Error("Unable to request configuration" + exception);
                }

                this.Log.DebugFormat("Waiting {0} before requesting configuration again.", interval);
                await this.discoveryDelayFactory.CreateDelay(interval, cancellationToken);

                Thread.Sleep(1000);
            }

            // Throwing with the loop's own token makes the task end as cancelled rather than
            // completed.
            cancellationToken.ThrowIfCancellationRequested();
        }

        protected void RequestConfiguration(TConfigurationRequest configurationRequest)
        {
            this.Log.Debug("Requesting Configuration.");

            // The time to live equals the request interval, so an undelivered request expires
            // around the time the next one is sent.
            this.Post(configurationRequest, GatewayName.Any, this.configurationRequestInterval);
        }

        protected virtual TConfigurationRequest BuildConfigurationRequest()
        {
            return new TConfigurationRequest();
        }
    }
}

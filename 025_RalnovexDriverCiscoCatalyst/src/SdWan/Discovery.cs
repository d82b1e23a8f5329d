using Ralnovex.Driver.CiscoCatalyst.Api;
using log4net;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Ralnovex.Driver.CiscoCatalyst.SdWan
{
    /// <summary>
    /// Manages the auto-discovery of network resources connected to the specified Device.
    /// </summary>
    internal class Discovery : Ralnovex.Driver.Discovery.Discovery
    {
        private readonly ICiscoCatalystApi api;
        private readonly Controller controller;
        private readonly ModelBuilder modelBuilder;
        private bool disposed;

        /// <summary>
        /// Initializes a new instance of the <see cref="Discovery"/> class.
        /// </summary>
        public Discovery(Controller controller, ICiscoCatalystApi api, ILog log)
           : base(controller.Name)
        {
            this.controller = controller ?? throw new ArgumentNullException(nameof(controller));
            this.api = api ?? throw new ArgumentNullException(nameof(api));
            // The model builder shares this api instance, so disposing api here also affects it.
            modelBuilder = new ModelBuilder(api, log);
        }

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        public override void Dispose()
        {
            // Makes Dispose idempotent, so the api is disposed only once.
            if (disposed)
            {
                return;
            }

            base.Dispose();
            api.Dispose();
            disposed = true;
        }

        /// <summary>
        /// Called before <see cref="DiscoverAsync"/>.
        /// </summary>
        protected override async Task OnDiscoveryStartedAsync(CancellationToken cancellationToken)
        {
            await api.AuthenticateAsync(cancellationToken);
        }


        /// <summary>
        /// Called when discovery is stopped, just before the discovery is cleaned up and discarded.
        /// </summary>
        protected override async Task OnDiscoveryStoppedAsync()
        {
            // Logout uses its own timeout because no cancellation token reaches this stop hook.
            await api.LogoutAsync(CiscoCatalystApi.LogoutTimeout);
        }

        /// <summary>
        /// Discovers network devices.
        /// </summary>
        protected override async Task<IDevice> DiscoverAsync(CancellationToken cancellationToken)
        {
            // Re-authenticates when the session is gone; null means nothing was discovered this
            // cycle.
            if (!api.IsAuthenticated && !await api.AuthenticateAsync(cancellationToken))
            {
                return null;
            }

            return await modelBuilder.BuildAsync(controller, cancellationToken);
        }
    }
}

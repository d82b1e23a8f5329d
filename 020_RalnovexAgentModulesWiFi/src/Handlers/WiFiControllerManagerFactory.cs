/*
 * Builds a watch manager for WiFi controllers from dependencies given once at construction. The
 * constructor rejects any null dependency up front. Each Create call combines those shared
 * dependencies with the given module context into a new task factory. It then hands that factory,
 * with the context's cancellation token, to a new watch manager.
 */
using System;

using Ralnovex.Agent.Driver.WiFi.Contracts;
using Ralnovex.Agent.Framework.Modules;
using Ralnovex.Agent.Modules.WiFi.Contracts;
using Ralnovex.Common.Utils.Adapters.Threading;

namespace Ralnovex.Agent.Modules.WiFi.Handlers
{
    public class WiFiControllerManagerFactory
    {
        /// <summary>
        /// Discovery and information delays are kept apart and passed to the task factory in that
        /// order; both have the same type, so swapping the constructor arguments would silently
        /// swap them.
        /// </summary>
        readonly IDelayFactory discoveryDelayFactory;
        readonly IDelayFactory informationDelayFactory;
        readonly ISamplePoller samplePoller;
        readonly IWiFiDriverFactory controllerFactory;

        public WiFiControllerManagerFactory(IDelayFactory discoveryDelayFactory,
                                            IDelayFactory informationDelayFactory,
                                            ISamplePoller samplePoller,
                                            IWiFiDriverFactory controllerFactory)
        {
            if (discoveryDelayFactory == null)
                throw new ArgumentNullException("discoveryDelayFactory");
            if (informationDelayFactory == null)
                throw new ArgumentNullException("informationDelayFactory");
            if (samplePoller == null)
                throw new ArgumentNullException("samplePoller");
            if (controllerFactory == null)
                throw new ArgumentNullException("controllerFactory");

            this.discoveryDelayFactory   = discoveryDelayFactory;
            this.informationDelayFactory = informationDelayFactory;
            this.samplePoller            = samplePoller;
            this.controllerFactory       = controllerFactory;
        }

        /// <summary>
        /// Each call builds a new task factory and manager, so managers from one factory share only
        /// the injected dependencies; a null context throws before anything is built.
        /// </summary>
        public virtual IWatchManager<WiFiController> Create(ModuleContext moduleContext)
        {
            if (moduleContext == null)
                throw new ArgumentNullException("moduleContext");
            
            var taskFactory =
                new WiFiControllerTaskFactory(this.controllerFactory,
                                           this.discoveryDelayFactory,
                                           this.informationDelayFactory,
                                           this.samplePoller,                                           
                                           moduleContext);

            return new WatchManager<WiFiController>(taskFactory, moduleContext.CancellationToken);
        }
    }
}

/*
 * Holds a module's name, its router manager, a cancellation token and an optional version it is
 * upgrading from. It forwards each envelope to the router the manager picks for that message.
 * Dispatcher uses RouteAsync for one-way posts and Route for request and reply.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using Ralnovex.Agent.Framework.Routers;
using Ralnovex.Agent.Messaging;

namespace Ralnovex.Agent.Framework.Modules
{
    public sealed class ModuleContext
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        readonly CancellationToken cancellationToken;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        readonly IRouterManager routerManager;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        readonly ModuleName moduleName;

        public ModuleContext(ModuleName moduleName, IRouterManager routerManager, CancellationToken cancellationToken)
            : this(moduleName, routerManager, null, cancellationToken)
        {
        }

        public ModuleContext(ModuleName moduleName, IRouterManager routerManager, Version upgradeFrom, CancellationToken cancellationToken)
        {
            if (moduleName == null)
            {
                throw new ArgumentNullException("moduleName");
            }

            this.moduleName = moduleName;
            this.routerManager = routerManager ?? throw new ArgumentNullException("routerManager");
            UpgradeFrom = upgradeFrom;
            this.cancellationToken = cancellationToken;
        }

        /// <summary>
        /// This constructor leaves ModuleName and RouterManager null, the token equal to
        /// CancellationToken.None and IsUpgrade false.
        /// </summary>
        public ModuleContext()
        {
        }

        public CancellationToken CancellationToken
        {
            get { return cancellationToken; }
        }

        public bool IsUpgrade
        {
            // Any non-null upgradeFrom, such as version 1.2, makes this true; null makes it false.
            get { return UpgradeFrom != null; }
        }

        public ModuleName ModuleName
        {
            get { return moduleName; }
        }

        public IRouterManager RouterManager
        {
            get { return routerManager; }
        }

        public Version UpgradeFrom { get; private set; }

        /// <summary>
        /// The router is chosen per message, and whatever its RouteAsync returns is discarded, so
        /// no reply is awaited.
        /// </summary>
        public void RouteAsync(IMessageEnvelope message)
        {
            routerManager.GetRouter(message).RouteAsync(message);
        }

        /// <summary>
        /// The task's envelope is the reply from the router chosen for this message; the caller's
        /// token is passed through, not the context's own token.
        /// </summary>
        public Task<IMessageEnvelope> Route(IMessageEnvelope message, CancellationToken cancellationToken)
        {
            return RouterManager.GetRouter(message).Route(message, cancellationToken);
        }
    }
}

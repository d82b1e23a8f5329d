/*
 * Windows service entry for the poller module: it names the module from the shared constant and
 * its version, and builds a PollerModule over the lifetime and state handlers.
 */
#region References

using System.Diagnostics.CodeAnalysis;
using System.Threading;
using Ralnovex.Agent.Framework.Modules;

#endregion

namespace Ralnovex.Agent.Modules.Poller
{
  [ExcludeFromCodeCoverage]
  public sealed class PollerAgentService : AgentModuleService
  {
    protected override ModuleName ModuleName =>
      new ModuleName(Contracts.Constants.ModuleName, Version);

    protected override IAgentModule CreateModule(CancellationToken cancellationToken)
    {
      // The service's cancellation token reaches only the lifetime handler's WatchManager.
      var lifetimeHandler = HandlerFactory.CreatePollerLifetimeHandler(cancellationToken);
      var stateHandler = HandlerFactory.CreatePollerStateHandler();
      var handlers = new[] { lifetimeHandler, stateHandler };
      var module = new PollerModule(handlers);

      return module;
    }
  }
}

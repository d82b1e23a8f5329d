/*
 * Exposes the poller handlers as one agent module; all dispatching is left to the
 * DelegatingAgentMessageHandler base.
 */
#region References

using System.Collections.Generic;
using Ralnovex.Agent.Framework.Modules;
using Ralnovex.Agent.Modules.Poller.Contracts;

#endregion

namespace Ralnovex.Agent.Modules.Poller
{
  internal sealed class PollerModule : DelegatingAgentMessageHandler
  {
    internal PollerModule(IList<IAgentModule> handlers) : base(handlers)
    {
    }
  }
}

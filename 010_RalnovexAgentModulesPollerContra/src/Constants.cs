/*
 * Exposes the poller module's name as one shared read-only string.
 */
namespace Ralnovex.Agent.Modules.Poller.Contracts
{
	public static class Constants
	{
		public static readonly string ModuleName = "AgentPoller";
	}
}

/*
 * WCF configuration for IPollerModule whose constructor switches on UseMaxMessageSizes.
 */
using Ralnovex.Common.ServiceModel.Simplex;

namespace Ralnovex.Agent.Modules.Poller.Contracts
{
	public class PollerWcfConfiguration : SimplexServiceConfiguration<IPollerModule>
	{
		public PollerWcfConfiguration()
		{
			UseMaxMessageSizes = true;
		}
	}
}

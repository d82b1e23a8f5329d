/*
 * Revalidate request that selects one poller task by integer id.
 */
using System.Runtime.Serialization;

namespace Ralnovex.Agent.Modules.Poller.Contracts
{
	[DataContract]
	public class PollerTaskRevalidateRequest : AgentRequest
	{
		[DataMember]
		public int PollerTaskId { get; set; }
	}
}

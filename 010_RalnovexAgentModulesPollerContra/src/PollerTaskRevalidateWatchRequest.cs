/*
 * Request to revalidate the watch identified by WatchId.
 */
using System.Runtime.Serialization;

namespace Ralnovex.Agent.Modules.Poller.Contracts
{
	[DataContract]
	public sealed class PollerTaskRevalidateWatchRequest : AgentRequest
	{
		[DataMember]
		public int WatchId { get; set; }
	}
}

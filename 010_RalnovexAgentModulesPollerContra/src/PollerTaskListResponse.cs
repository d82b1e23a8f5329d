/*
 * Task-list reply holding a sequence of task summaries.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

using Ralnovex.Agent.Messaging.Serialisation;

namespace Ralnovex.Agent.Modules.Poller.Contracts
{
	[DataContract]
	[KnownType(typeof(List<PollerTaskResponse>))]
	[JsonCompressed]
	public sealed class PollerTaskListResponse : AgentResponse
	{
		[DataMember]
		public IEnumerable<PollerTaskResponse> List { get; set; }
	}
}

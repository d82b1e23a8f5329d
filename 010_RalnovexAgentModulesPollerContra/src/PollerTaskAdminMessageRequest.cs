/*
 * Admin-message request that targets one poller task by its integer id.
 */
using System;
using System.Runtime.Serialization;

namespace Ralnovex.Agent.Modules.Poller.Contracts
{
	[Serializable, DataContract]
	public sealed class PollerTaskAdminMessageRequest : AgentRequest
	{
		[DataMember]
		public int PollerTaskId { get; set; }
	}
}

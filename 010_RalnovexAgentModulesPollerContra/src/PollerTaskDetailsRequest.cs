/*
 * Details request that names, by id, the poller task whose details are wanted.
 */
using System;
using System.Runtime.Serialization;

namespace Ralnovex.Agent.Modules.Poller.Contracts
{
	[Serializable, DataContract]
	public sealed class PollerTaskDetailsRequest : AgentRequest
	{
		[DataMember]
		public int PollerTaskId { get; set; }
	}
}

/*
 * Task-list request with no fields beyond the agent name and timeout.
 */
using System;
using System.Runtime.Serialization;

namespace Ralnovex.Agent.Modules.Poller.Contracts
{
	[Serializable]
	[DataContract]
	public sealed class PollerTaskListRequest : AgentRequest
	{
	}
}

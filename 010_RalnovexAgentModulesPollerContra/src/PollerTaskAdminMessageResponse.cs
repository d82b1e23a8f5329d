/*
 * Admin-message reply carrying the task as a single string, marked JsonCompressed.
 */
using System.Runtime.Serialization;

using Ralnovex.Agent.Messaging.Serialisation;

namespace Ralnovex.Agent.Modules.Poller.Contracts
{
	[JsonCompressed]
	[DataContract]
	public sealed class PollerTaskAdminMessageResponse : AgentResponse
	{
		[DataMember]
		public string Task { get; set; }
	}
}

/*
 * Details reply returning a task id together with a free-form details string, marked
 * JsonCompressed.
 */
using System.Runtime.Serialization;

using Ralnovex.Agent.Messaging.Serialisation;

namespace Ralnovex.Agent.Modules.Poller.Contracts
{
	[JsonCompressed]
	[DataContract]
	public sealed class PollerTaskDetailsResponse : AgentResponse
	{
		[DataMember]
		public int Id { get; set; }

		[DataMember]
		public string Details { get; set; }
	}
}

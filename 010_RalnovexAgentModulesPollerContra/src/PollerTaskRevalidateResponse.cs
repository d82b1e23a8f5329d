/*
 * Revalidate reply whose Details string is always written to JSON, even when null, through
 * DefaultValueHandling.Include.
 */
using System.Runtime.Serialization;

using Ralnovex.Agent.Messaging.Serialisation;

using Newtonsoft.Json;

namespace Ralnovex.Agent.Modules.Poller.Contracts
{
	[DataContract]
	[JsonCompressed]
	public sealed class PollerTaskRevalidateResponse : AgentResponse
	{
		[DataMember]
		[JsonProperty(DefaultValueHandling = DefaultValueHandling.Include)]
		public string Details { get; set; }
	}
}

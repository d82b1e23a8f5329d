/*
 * Revalidate-watch reply listing the affected watch ids; the int array is registered as a known
 * type and is written to JSON even when null.
 */
using System.Runtime.Serialization;

using Ralnovex.Agent.Messaging.Serialisation;

using Newtonsoft.Json;

namespace Ralnovex.Agent.Modules.Poller.Contracts
{
	[DataContract]
	[KnownType(typeof(int[]))]
	[JsonCompressed]
	public sealed class PollerTaskRevalidateWatchResponse : AgentResponse
	{
		[DataMember]
		[JsonProperty(DefaultValueHandling = DefaultValueHandling.Include)]
		public int[] AffectedWatches { get; set; }
	}
}

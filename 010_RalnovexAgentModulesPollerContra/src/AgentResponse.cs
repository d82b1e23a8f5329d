/*
 * Base reply for poller operations; Json.NET writes ErrorMessage even when it is null, because
 * default values are explicitly included.
 */
using System;
using System.Runtime.Serialization;

using Newtonsoft.Json;

namespace Ralnovex.Agent.Modules.Poller.Contracts
{
	[Serializable]
	[DataContract]
	public class AgentResponse
	{
		[DataMember]
		[JsonProperty(DefaultValueHandling = DefaultValueHandling.Include)]
		public string ErrorMessage
		{
			get; set;
		}
	}
}

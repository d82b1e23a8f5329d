/*
 * Base contract for poller requests, carrying the target agent name and a timeout.
 */
using System;
using System.Runtime.Serialization;
using System.ComponentModel.DataAnnotations;

namespace Ralnovex.Agent.Modules.Poller.Contracts
{
	[Serializable]
	[DataContract]
	public class AgentRequest
	{
		[DataMember]
		public string AgentName { get; set; }

		[DataMember]
		[Range(typeof(TimeSpan), "00:00:00", "10675199.02:48:05.4775807")]
		public TimeSpan Timeout { get; set; }
	}
}

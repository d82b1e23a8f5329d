/*
 * Set-option reply carrying the option's previous value as a string, marked JsonCompressed like
 * the other replies.
 */
using System.Runtime.Serialization;

using Ralnovex.Agent.Messaging.Serialisation;

namespace Ralnovex.Agent.Modules.Poller.Contracts
{
	[JsonCompressed]
	[DataContract]
	public sealed class PollerTaskSetOptionResponse : AgentResponse
	{
		[DataMember]
		public string PreviousValue { get; set; }
	}
}

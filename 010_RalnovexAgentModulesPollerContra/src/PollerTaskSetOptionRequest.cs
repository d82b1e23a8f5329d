/*
 * Set-option request carrying an option name and its value, both as strings.
 */
using System;
using System.Runtime.Serialization;

namespace Ralnovex.Agent.Modules.Poller.Contracts
{
	[Serializable]
	[DataContract]
	public sealed class PollerTaskSetOptionRequest : AgentRequest
	{
		[DataMember]
		public string OptionName { get; set; }

		[DataMember]
		public string OptionValue { get; set; }
	}
}

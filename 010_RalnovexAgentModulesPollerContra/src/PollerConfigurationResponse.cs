/*
 * Configuration reply pairing a token string with one entry per poller; a constructed instance
 * starts with an empty Pollers list rather than null.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Ralnovex.Agent.Modules.Poller.Contracts
{
	[DataContract]
	public sealed class PollerConfigurationResponse
	{
		public PollerConfigurationResponse()
		{
			Pollers = new List<PollerConfiguration>();
		}

		[DataMember]
		public string Token { get; set; }

		[DataMember]
		public List<PollerConfiguration> Pollers { get; set; }
	}
}

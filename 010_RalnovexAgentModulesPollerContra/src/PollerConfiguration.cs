/*
 * A named poller with its settings; the constructor starts Settings as an empty list, so a newly
 * built instance can be appended to without a null check.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Ralnovex.Agent.Modules.Poller.Contracts
{
	[DataContract]
	public sealed class PollerConfiguration
	{
		public PollerConfiguration()
		{
			Settings = new List<ConfigurationSetting>();
		}

		[DataMember]
		public string Name { get; set; }

		[DataMember]
		public List<ConfigurationSetting> Settings { get; set; }
	}
}

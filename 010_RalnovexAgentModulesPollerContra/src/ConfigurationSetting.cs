/*
 * A name/value pair for one poller setting, which the debugger shows as "Name: Value".
 */
using System.Diagnostics;
using System.Runtime.Serialization;

namespace Ralnovex.Agent.Modules.Poller.Contracts
{
	[DataContract]
	[DebuggerDisplay("{Name}: {Value}")]
	public sealed class ConfigurationSetting
	{
		public ConfigurationSetting()
		{
		}

		/// <summary>
		/// Chains to the parameterless constructor before assigning both values.
		/// </summary>
		public ConfigurationSetting(string name, string value) : this()
		{
			Name = name;
			Value = value;
		}

		[DataMember]
		public string Name { get; set; }

		[DataMember]
		public string Value { get; set; }
	}
}

/*
 * Configuration request holding a single flag, ResetToken.
 */
using System;
using System.Runtime.Serialization;

namespace Ralnovex.Agent.Modules.Poller.Contracts
{
	[Serializable]
	[DataContract]
	public sealed class PollerConfigurationRequest
	{
		[DataMember]
		public bool ResetToken { get; set; }
	}
}

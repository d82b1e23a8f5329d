/*
 * Serializable read-only view over a list of service information, as sent in
 * AgentInformationResponse.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Ralnovex.Agent.Modules.Update.Messages
{
	[Serializable]
	public sealed class ServiceInformationCollection : ReadOnlyCollection<ServiceInformation>
	{
		public ServiceInformationCollection(IList<ServiceInformation> list)
			: base(list)
		{
		}
	}
}

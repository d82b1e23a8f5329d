/*
 * Empty serializable message whose type name, used as the action, requests agent information.
 */
using System;

namespace Ralnovex.Agent.Modules.Update.Messages
{
	[Serializable]
	public sealed class AgentInformationRequest
	{
		public AgentInformationRequest()
		{
		}
	}
}

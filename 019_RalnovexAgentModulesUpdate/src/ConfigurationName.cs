/*
 * String constants naming the configuration entries: agent name, agent and gateway configuration,
 * credentials, HTTP settings and server address.
 */
namespace Ralnovex.Agent.Modules.Update
{
	internal static class ConfigurationName
	{
		public const string AgentName = "AgentName";
		public const string AgentConfiguration = "AgentConfiguration";
		public const string GatewayConfiguration = "GatewayConfiguration";
		public const string Credentials = "Credentials";
		public const string HttpSettings = "HttpSettings";
		public const string ServerAddress = "ServerAddress";
	}
}

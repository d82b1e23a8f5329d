/*
 * Runs AgentService as a Windows service, with log4net configured from XML and watched for
 * changes.
 */
using Ralnovex.Agent.Service;
using Ralnovex.Common.Utils;

[assembly: log4net.Config.XmlConfigurator(Watch = true)]

namespace Ralnovex.Agent.Service
{
	internal static class Program
	{
		private static void Main()
		{
			WindowsService.Run<AgentService>();
		}
	}
}

using Ralnovex.Common.Utils;

namespace Ralnovex.Agent.Modules.Update
{
    static class Program
	{
		static void Main()
		{
			// The framework logs before this assembly does, so the configuration is read here.
			log4net.Config.XmlConfigurator.Configure();
			// Runs UpdateAgentService under the Windows service host.
			WindowsService.Run<UpdateAgentService>();
		}
	}
}

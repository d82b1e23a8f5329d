using Ralnovex.Common.Utils;

namespace Ralnovex.Agent.Modules.Update
{
    static class Program
	{
		static void Main()
		{
			// Runs UpdateAgentService under the Windows service host.
			WindowsService.Run<UpdateAgentService>();
		}
	}
}

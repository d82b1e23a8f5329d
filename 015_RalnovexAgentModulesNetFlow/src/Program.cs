using Ralnovex.Common.Utils;

namespace Ralnovex.Agent.Modules.Netflow
{
   internal static class Program
   {
      static void Main()
      {
         // The framework logs before this assembly does, so the configuration is read here.
         log4net.Config.XmlConfigurator.Configure();
         // Entry point that runs NetFlowAgentService under the Windows service host.
         WindowsService.Run<NetFlowAgentService>();
      }
   }
}

using Ralnovex.Common.Utils;

namespace Ralnovex.Agent.Modules.Netflow
{
   internal static class Program
   {
      static void Main()
      {
         // Entry point that runs NetFlowAgentService under the Windows service host.
         WindowsService.Run<NetFlowAgentService>();
      }
   }
}

/*
 * Service entry for the agent module named "Netflow" with the service's version. Each module it
 * creates uses a new collector factory and a new packet handler factory.
 */
using Ralnovex.Agent.Framework.Modules;
using Ralnovex.Agent.Modules.NetFlow;

using System.Threading;

namespace Ralnovex.Agent.Modules.Netflow
{
   public sealed class NetFlowAgentService : AgentModuleService
   {
      protected override ModuleName ModuleName => new ModuleName("Netflow", Version);
      protected override IAgentModule CreateModule(CancellationToken cancellationToken)
      {
         ICollectorFactory collectorFactory = new CollectorFactory();
         IPacketHandlerFactory packetHandlerFactory = new PacketHandlerFactory();

         return new NetFlowModule(collectorFactory, packetHandlerFactory);
      }
   }
}

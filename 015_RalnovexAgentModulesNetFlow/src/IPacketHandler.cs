/*
 * Factory that builds the aggregation, application discovery and seen-flows handlers, each typed
 * by its own configuration. The generic handler interface adds Configure to the base packet
 * handler. Its contravariant parameter lets a handler typed for a base configuration be used where
 * a derived one is expected.
 */
using Ralnovex.Agent.Modules.NetFlow.NetFlow;
using Ralnovex.Common.Utils.Adapters;
using Ralnovex.NetFlow.Contracts.AppVis;
using Ralnovex.NetFlow.Contracts.Data;
using Ralnovex.NetFlow.Contracts.Information;

namespace Ralnovex.Agent.Modules.NetFlow
{
    #region using


    #endregion

    public interface IPacketHandlerFactory
    {
        IPacketHandler<NetFlowWatchConfiguration> CreateAggregationHandler(Statistics statistics, IGateway gateway);

        IPacketHandler<AppVisConfiguration> CreateApplicationDiscoveryHandler(IGateway gateway, IDateTimeFactory dateTimeFactory);

        IPacketHandler<SeenFlowConfiguration> CreateSeenFlowsHandler(IGateway gateway, IDateTimeFactory dateTimeFactory);
    }

    public interface IPacketHandler<in T> : IPacketHandler
    {
        void Configure(T configuration);
    }
}

/*
 * Declares the handler kinds, plus a collector that opens, closes and filters by source address.
 * It also declares a factory that builds a collector from packet handlers, a gateway and
 * statistics, and the packet handler contract, which receives packets, scheduled intervals and
 * templates.
 */
using System.Collections.Generic;
using System.Net;

using Ralnovex.Agent.Modules.NetFlow.NetFlow;
using Ralnovex.Common.Utils.Adapters;
using Ralnovex.NetFlow.Contracts.AppVis;
using Ralnovex.NetFlow.Contracts.Data;
using Ralnovex.NetFlow.Contracts.Information;
using TorteTro;

namespace Ralnovex.Agent.Modules.NetFlow
{
    public enum HandlerTag
    {
        Aggregation,
        ApplicationVisibility,
        ThresholdCrossingAlert,
        RouteChangeEvent,
        ImmitigableEvent,
        SeenFlows
    }

    public interface ICollector
    {
        void Open();

        void Close();

        HashSet<IPAddress> SourceFilters { get; }
    }

    public interface ICollectorFactory
    {
        ICollector Create(IEnumerable<IPacketHandler> handlers, IGateway gateway, Statistics statistics);
    }

    public interface IPacketHandler
    {
        void Handle(Packet packet);

        void OnSchedule(Interval interval);

        void OnTemplate(Template template);
    }
}

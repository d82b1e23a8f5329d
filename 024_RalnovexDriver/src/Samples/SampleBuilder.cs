/*
 * Every method creates a fresh builder, so no state is shared between samples. It casts the
 * builder to its first-stage interface, because those members are explicit, then applies the watch
 * ID before the date and hands back the stage where measurements are set. An ID below 1 throws
 * from ForWatch in the builders shown.
 */
using System;

namespace Ralnovex.Driver.Samples
{
    /// <summary>
    /// Starts the builder of each kind of sample for a watch and a sample date.
    /// </summary>
    public static class SampleBuilder
    {
        public static IUplinkBuilderState ForUplink(DateTime date, int watchId) =>
            ((IUplinkBuilderWatchId)new UplinkSampleBuilder()).ForWatch(watchId).On(date);

        public static ITunnelBuilderState ForTunnel(DateTime date, int watchId) =>
            ((ITunnelBuilderWatchId)new TunnelSampleBuilder()).ForWatch(watchId).On(date);

        public static IPrecisionBuilderState ForPrecisionSample(DateTime date, int watchId) =>
            ((IPrecisionBuilderWatchId)new PrecisionSampleBuilder()).ForWatch(watchId).On(date);

        public static IMosBuilderState ForMosSample(DateTime date, int watchId) =>
            ((IMosBuilderWatchId)new MosSampleBuilder()).ForWatch(watchId).On(date);

        public static ICellularBuilderState ForCellularSample(DateTime date, int watchId) =>
            ((ICellularBuilderWatchId)new CellularSampleBuilder()).ForWatch(watchId).On(date);

        public static IWapBuilderState ForWap(DateTime date, int watchId) =>
            ((IWapBuilderWatchId)new WapSampleBuilder()).ForWatch(watchId).On(date);

        public static IDeviceStatusBuilderState ForDeviceStatus(DateTime date, int watchId) =>
            ((IDeviceStatusBuilderWatchId)new DeviceStatusSampleBuilder()).ForWatch(watchId).On(date);

        public static IHttpServerBuilderState ForHttpServerSample(DateTime date, int watchId) =>
            ((IHttpServerBuilderWatchId)new HttpServerSampleBuilder()).ForWatch(watchId).On(date);

        /// <summary>
        /// The switch builder also takes its port count together with the watch ID.
        /// </summary>
        public static ISwitchBuilderState ForSwitch(DateTime date, int watchId, int portCount) =>
            ((ISwitchBuilderWatchId)new SwitchSampleBuilder()).ForWatch(watchId, portCount).On(date);
    }
}

/*
 * Holds one interface's status for the polling cache and can be built in two ways.
 * FromInterfaceStats copies the full counter set from an InterfaceStats and sets
 * HasAdditionalPerDeviceStatistics to true. FromIInterfaceStatus copies only the key, timestamp,
 * admin and oper status and speed; every counter stays zero and the flag is false. Check the flag
 * before treating zero counters as real readings.
 */
using Ralnovex.Driver.CiscoCatalyst.Api.Dto;

namespace Ralnovex.Driver.CiscoCatalyst.SdWan.PollingCache
{
    internal sealed class InterfaceStatistics
    {
        /// <summary>
        /// Used for status-only sources; the flag is set to false and every counter keeps its
        /// default of zero.
        /// </summary>
        private InterfaceStatistics(string vDeviceDataKey, long lastUpdated, IfAdminStatus ifAdminStatus, IfOperStatus ifOperStatus, double? speedMbps)
        {
            HasAdditionalPerDeviceStatistics = false;
            VDeviceDataKey = vDeviceDataKey;
            LastUpdated = lastUpdated;
            IfAdminStatus = ifAdminStatus;
            IfOperStatus = ifOperStatus;
            SpeedMbps = speedMbps;
        }

        /// <summary>
        /// Used when full counters are available; the flag is set to true.
        /// </summary>
        private InterfaceStatistics(string vDeviceDataKey, long lastUpdated, IfAdminStatus ifAdminStatus, IfOperStatus ifOperStatus, double? speedMbps,
            long uptimeDate, long rxDrops, long rxErrors, long rxOctets, long rxPackets, long txDrops, long txErrors, long txOctets, long txPackets)
        {
            HasAdditionalPerDeviceStatistics = true;
            VDeviceDataKey = vDeviceDataKey;
            LastUpdated = lastUpdated;
            IfAdminStatus = ifAdminStatus;
            IfOperStatus = ifOperStatus;
            SpeedMbps = speedMbps;
            UptimeDate = uptimeDate;
            RxDrops = rxDrops;
            RxErrors = rxErrors;
            RxOctets = rxOctets;
            RxPackets = rxPackets;
            TxDrops = txDrops;
            TxErrors = txErrors;
            TxOctets = txOctets;
            TxPackets = txPackets;
        }

        public IfAdminStatus IfAdminStatus { get; }
        public IfOperStatus IfOperStatus { get; }
        public long LastUpdated { get; }
        public string VDeviceDataKey { get; }
        public double? SpeedMbps { get; }
        public bool HasAdditionalPerDeviceStatistics { get; }
        /// <summary>
        /// The only property with a public setter, so it can change after construction while every
        /// other value stays fixed.
        /// </summary>
        public long UptimeDate { get; set; }
        public long RxDrops { get; }
        public long RxErrors { get; }
        public long RxOctets { get; }
        public long RxPackets { get; }
        public long TxDrops { get; }
        public long TxErrors { get; }
        public long TxOctets { get; }
        public long TxPackets { get; }

        /// <summary>
        /// Copies every field, including the counters, and produces an instance with the flag set.
        /// </summary>
        public static InterfaceStatistics FromInterfaceStats(InterfaceStats interfaceStats)
            => new InterfaceStatistics(
                interfaceStats.VDeviceDataKey,
                interfaceStats.LastUpdated,
                interfaceStats.IfAdminStatus,
                interfaceStats.IfOperStatus,
                interfaceStats.SpeedMbps,
                interfaceStats.UptimeDate,
                interfaceStats.RxDrops,
                interfaceStats.RxErrors,
                interfaceStats.RxOctets,
                interfaceStats.RxPackets,
                interfaceStats.TxDrops,
                interfaceStats.TxErrors,
                interfaceStats.TxOctets,
                interfaceStats.TxPackets);

        /// <summary>
        /// Keeps only status fields, so counters read as zero and UptimeDate stays zero until it is
        /// set.
        /// </summary>
        public static InterfaceStatistics FromIInterfaceStatus(IInterfaceStatus interfaceStatus)
           => new InterfaceStatistics(
                interfaceStatus.VDeviceDataKey,
                interfaceStatus.LastUpdated,
                interfaceStatus.IfAdminStatus,
                interfaceStatus.IfOperStatus,
                interfaceStatus.SpeedMbps);
    }
}

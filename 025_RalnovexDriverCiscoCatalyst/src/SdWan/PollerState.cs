/*
 * Holds the CPU utilization type and four flags for skipping per-device statistics, interface,
 * app-route and tunnel calls, and compares two states by these five values.
 */
using System.Web;

namespace Ralnovex.Driver.CiscoCatalyst.SdWan
{
    internal class PollerState
    {
        public CpuUtilizationType CpuUtilizationType { get; set; }

        public bool ExcludePerDeviceStatisticsCall { get; set; }

        public bool ExcludePerDeviceInterfaceCall { get; set; }

        public bool ExcludePerDeviceAppRouteCall { get; set; }

        public bool ExcludePerDeviceTunnelCall { get; set; }

        /// <summary>
        /// This overload does not override object.Equals. It returns false for null and true only
        /// when all five values match.
        /// </summary>
        public bool Equals(PollerState other)
        {
            if (other == null)
            {
                return false;
            }
            return CpuUtilizationType == other.CpuUtilizationType
                && ExcludePerDeviceStatisticsCall == other.ExcludePerDeviceStatisticsCall
                && ExcludePerDeviceInterfaceCall == other.ExcludePerDeviceInterfaceCall
                && ExcludePerDeviceAppRouteCall == other.ExcludePerDeviceAppRouteCall
                && ExcludePerDeviceTunnelCall == other.ExcludePerDeviceTunnelCall;
        }
    }
}

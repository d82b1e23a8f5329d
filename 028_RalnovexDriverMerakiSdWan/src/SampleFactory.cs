/*
 * Builds monitoring samples for Meraki switches and their uplinks from dashboard data within one
 * controller poll item. Each public builder first looks up the switch's watch of the needed type
 * (switch or uplink), logs a warning and returns null when there is none, then drives a sample
 * builder. Port samples combine port status, traffic converted from KB to bytes, packet error
 * counts and a per-port stability metric kept in a cache across polls. Uplink samples map device
 * and port state to coloured blips before adding bytes, utilization and an error rate in parts per
 * million. Error variants mark switch samples as failed polls and give uplinks a blue blip, while
 * shared helpers decide up/down from status strings and sum packet counters by description.
 */
using Ralnovex.Driver.Meraki.Api.v1.Dto;
using Ralnovex.Driver.Network;
using Ralnovex.Driver.Policies;
using Ralnovex.Driver.Samples;
using log4net;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ralnovex.Driver.Meraki.SdWan
{
    public static class SampleFactory
    {
        /// <summary>
        /// Multiplier from the dashboard's kilobyte usage figures to bytes, so 5 KB becomes 5 *
        /// 1024 = 5120 bytes.
        /// </summary>
        private const int bytesPerKB = 1024;

        /// <summary>
        /// Packet counter description whose value is taken as the packet count; it is matched after
        /// trimming and ignoring case.
        /// </summary>
        private const string packetTotal = "Total";

        private static readonly ILog log = LogManager.GetLogger("SampleFactory");

        /// <summary>
        /// Packet counter descriptions whose values are summed as errors; lookups ignore case.
        /// </summary>
        private static readonly HashSet<string> packetErrors =
           new HashSet<string>(new[]
            {
                "CRC align errors"
            }, StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Status strings that count as up for an enabled port; any other status, compared ignoring
        /// case, makes the port operationally down.
        /// </summary>
        private static readonly HashSet<string> portUpStates =
            new HashSet<string>(new[]
            {
                "Connected",
                "Sub-gigabitspeed"
            }, StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Builds a failed-poll switch sample for one switch; callers must handle the null returned
        /// when the switch has no switch-type watch.
        /// </summary>
        public static Sample CreateSwitchErrorSample(PollItem<Controller> item, Switch switchDevice)
        {
            var switchWatch = switchDevice.Watches.FirstOrDefault(watch => watch.Type == WatchType.Switch);

            if (switchWatch == null)
            {
                log.WarnFormat("No switch watch for switch: {0} ({1})", switchDevice.Name, switchDevice.Id);
                return null;
            }

            // The switch's real port count is passed, as in CreateSwitchErrorSamples.
            return SampleBuilder.ForSwitch(item.SampleDate, switchWatch.Id, switchDevice.Ports.Count)
                                .WhenPollingFails()
                                .Create();
        }

        /// <summary>
        /// Builds one failed-poll sample per switch-type watch on every switch under the
        /// controller, so a switch without such a watch adds nothing and one with several adds
        /// several.
        /// </summary>
        public static IList<Sample> CreateSwitchErrorSamples(PollItem<Controller> item)
        {
            var samples = new List<Sample>();

            foreach (var switchDevice in item.Target.Children.OfType<Switch>())
            {
                foreach (var watch in switchDevice.Watches.OfType(WatchType.Switch))
                {
                    var sample = SampleBuilder.ForSwitch(item.SampleDate, watch.Id, switchDevice.Ports.Count)
                                              .WhenPollingFails()
                                              .Create();

                    samples.Add(sample);
                }
            }

            log.DebugFormat("Producing {0} switch port poll error sample(s) for '{1} ({2})'", samples.Count, item.Target.Name, item.Target.Id);

            return samples;
        }

        /// <summary>
        /// Builds a switch sample in which every port is reported with Unknown state rather than as
        /// missing.
        /// </summary>
        public static Sample CreateSwitchSample(PollItem<Controller> item, Switch switchDevice)
        {
            var switchWatch = switchDevice.Watches.FirstOrDefault(watch => watch.Type == WatchType.Switch);

            if (switchWatch == null)
            {
                log.WarnFormat("No switch watch for switch: {0} ({1})", switchDevice.Name, switchDevice.Id);
                return null;
            }

            var builderState = SampleBuilder.ForSwitch(item.SampleDate, switchWatch.Id, switchDevice.Ports.Count);

            foreach (var port in switchDevice.Ports)
            {
                // Each port's chain is closed with its own Create before the switch-level Create
                // on the shared builder state.
                builderState.WithPort(port.Index)
                            .WithState(PortState.Unknown)
                            .Create();
            }

            return builderState.Create();
        }

        public static Sample CreateSwitchSample(PollItem<Controller> item,
                                                Switch switchDevice,
                                                IReadOnlyDictionary<string, SwitchPortsPacketsDto> packetData,
                                                IReadOnlyDictionary<string, SwitchPortStatusDto> switchPortStatuses,
                                                StabilityMetricCache stabilityMetricCache,
                                                IReadOnlyDictionary<string, UsageInKB> portTraffic)
        {
            Watch switchWatch = switchDevice.Watches.FirstOrDefault(watch => watch.Type == WatchType.Switch);

            if (switchWatch == null)
            {
                log.WarnFormat("No switch watch for switch: {0} ({1})", switchDevice.Name, switchDevice.Id);
                return null;
            }

            ISwitchBuilderState builderState = SampleBuilder.ForSwitch(item.SampleDate, switchWatch.Id, switchDevice.Ports.Count);

            foreach (Port port in switchDevice.Ports)
            {
                // Meraki Dashboard may not have any port status / traffic data for specific ports

                if (!switchPortStatuses.TryGetValue(port.Id, out SwitchPortStatusDto portStatus)
                    || portTraffic is null
                    || !portTraffic.TryGetValue(port.Id, out UsageInKB traffic))
                {
                    // A port lacking a status entry or a traffic entry, or every port when the
                    // traffic dictionary is null, is reported as missing instead of getting zero
                    // values.
                    builderState.WithPortMissing(port.Index);
                    continue;
                }

                // A null traffic entry counts as 0; for example, Received of 5 KB gives 5 * 1024 =
                // 5120 bytes.
                long bytesIn = (long)(traffic?.Received ?? 0) * bytesPerKB;
                long bytesOut = (long)(traffic?.Sent ?? 0) * bytesPerKB;

                // Switch ports use each counter's Total value, whereas the uplink error rate uses
                // the Received value.
                CountPacketErrors(packetData, port, dto => dto.Total, out long totalErrors, out long totalPackets);

                // A disabled port, or an enabled port whose status is not in portUpStates, is
                // Down; every other port is Up.
                PortState state = IsPortOperationallyDown(portStatus) || IsPortAdministrativelyDown(portStatus)
                    ? PortState.Down
                    : PortState.Up;

                // Stability is kept per switch and port across polls; the metric is updated with
                // this poll's state before its Value is read for the sample.
                StabilityMetric stabilityMetric = stabilityMetricCache.Get(switchDevice.Id, port.Id);

                stabilityMetric.Update(state);

                builderState.WithPort(port.Index)
                            .WithTraffic(bytesIn, bytesOut, port.Speed, item.Interval)
                            .WithErrors(totalErrors, totalPackets)
                            .WithStability(stabilityMetric.Value)
                            .WithState(state)
                            .Create();
            }

            return builderState.Create();
        }

        /// <summary>
        /// Failed-poll uplink sample for one switch, shown as a blue blip, or null with a warning
        /// when there is no uplink watch.
        /// </summary>
        public static Sample CreateSwitchUplinkErrorSample(PollItem<Controller> item, Switch switchDevice)
        {
            var uplinkWatch = switchDevice.Watches.FirstOrDefault(watch => watch.Type == WatchType.Uplink);

            if (uplinkWatch == null)
            {
                log.WarnFormat("No uplink watch for switch: {0} ({1})", switchDevice.Name, switchDevice.Id);
                return null;
            }

            return SampleBuilder.ForUplink(item.SampleDate, uplinkWatch.Id)
                                .Graph
                                .BlueBlip()
                                .Create();
        }

        /// <summary>
        /// Flattens the watches of all switches, keeps the uplink-type ones and turns each into a
        /// blue-blip sample.
        /// </summary>
        public static IList<Sample> CreateSwitchUplinkErrorSamples(PollItem<Controller> item)
        {
            var samples = item.Target.Children.OfType<Switch>()
                                              .Watches()
                                              .Where(watch => watch.Type == WatchType.Uplink)
                                              .Select(watch => SampleBuilder.ForUplink(item.SampleDate, watch.Id)
                                                                            .Graph
                                                                            .BlueBlip()
                                                                            .Create())
                                              .ToList();

            log.DebugFormat("Producing {0} switch uplink poll error sample(s) for '{1} ({2})'", samples.Count, item.Target.Name, item.Target.Id);

            // OfType<Sample> drops any null entries before the list is returned.
            return samples.OfType<Sample>().ToList();
        }

        /// <summary>
        /// Uplink sample from device status alone: a red blip when the switch is not Online or
        /// Alerting, otherwise no blip, and no traffic values are set.
        /// </summary>
        public static Sample CreateSwitchUplinkSample(PollItem<Controller> item, Switch switchDevice, IReadOnlyDictionary<string, DeviceStatusDto> deviceStatuses)
        {
            var uplinkWatch = switchDevice.Watches.FirstOrDefault(watch => watch.Type == WatchType.Uplink);

            if (uplinkWatch == null)
            {
                log.WarnFormat("No uplink watch for switch: {0} ({1})", switchDevice.Name, switchDevice.Id);
                return null;
            }

            var builder = SampleBuilder.ForUplink(item.SampleDate, uplinkWatch.Id);

            bool isDeviceUp = IsDeviceUp(switchDevice.Id, deviceStatuses);

            if (!isDeviceUp)
            {
                return builder.Graph
                              .RedBlip()
                              .Create();
            }

            return builder.Graph
                          .NoBlip()
                          .Create();
        }

        /// <summary>
        /// Checks run in a fixed order and the first match wins: no watch or no uplink port gives
        /// null, a missing port status gives maroon, a device that is not up gives red, an
        /// operationally down port gives red and a disabled port gives maroon; only a port that
        /// passes all of these gets traffic and error values.
        /// </summary>
        public static Sample CreateSwitchUplinkSample(PollItem<Controller> item,
                                                      Switch switchDevice,
                                                      IReadOnlyDictionary<string, SwitchPortStatusDto> switchPortStatuses,
                                                      IReadOnlyDictionary<string, DeviceStatusDto> deviceStatuses,
                                                      IReadOnlyDictionary<string, SwitchPortsPacketsDto> packetData,
                                                      UsageInKB traffic)
        {
            Watch uplinkWatch = switchDevice.Watches.FirstOrDefault(watch => watch.Type == WatchType.Uplink);

            if (uplinkWatch == null)
            {
                log.WarnFormat("No uplink watch for switch: {0} ({1})", switchDevice.Name, switchDevice.Id);
                return null;
            }

            Port uplinkPort = switchDevice.Ports.FirstOrDefault(port => port.IsUplink);

            if (uplinkPort is null)
            {
                log.WarnFormat("No uplink port for switch: {0} ({1})", switchDevice.Name, switchDevice.Id);
                return null;
            }

            var builderState = SampleBuilder.ForUplink(item.SampleDate, uplinkWatch.Id);

            if (!switchPortStatuses.TryGetValue(uplinkPort.Id, out SwitchPortStatusDto portStatus))
            {
                return builderState.Graph
                                   .MaroonBlip()
                                   .Create();
            }

            bool isDeviceUp = IsDeviceUp(switchDevice.Id, deviceStatuses);

            if (!isDeviceUp)
            {
                return builderState.Graph
                                   .RedBlip()
                                   .Create();
            }

            if (IsPortOperationallyDown(portStatus))
            {
                return builderState.Graph
                                   .RedBlip()
                                   .Create();
            }

            if (IsPortAdministrativelyDown(portStatus))
            {
                return builderState.Graph
                                   .MaroonBlip()
                                   .Create();
            }

            // Error rate in parts per million of received packets on the uplink port.
            var errorsPpm = CalculateErrorsPpm(packetData, uplinkPort);

            // Unlike the per-port path these byte counts are unsigned, and a null traffic record
            // gives 0.
            ulong bytesIn = (ulong)(traffic?.Received ?? 0) * bytesPerKB;
            ulong bytesOut = (ulong)(traffic?.Sent ?? 0) * bytesPerKB;

            // Inbound utilization is measured against the watch's down speed and outbound against
            // its up speed; an unset speed is passed as 0.
            builderState.WithBytesInOut(bytesIn, bytesOut)
                        .WithUtilizationIn(bytesIn, item.Interval, uplinkWatch.Speed.Down.GetValueOrDefault())
                        .WithUtilizationOut(bytesOut, item.Interval, uplinkWatch.Speed.Up.GetValueOrDefault())
                        .WithErrorsIn(errorsPpm);

            // With no traffic record the sample is flagged as having no previous data instead of
            // getting a no-blip graph, even though the zero byte and utilization values are
            // already set.
            if (traffic is null)
            {
                return builderState.WithNoPreviousData()
                                   .Create();
            }

            return builderState.Graph
                               .NoBlip()
                               .Create();
        }

        /// <summary>
        /// A device counts as up only if it has a status entry and that status is Online or
        /// Alerting; an id missing from the dictionary means down.
        /// </summary>
        public static bool IsDeviceUp(string id, IReadOnlyDictionary<string, DeviceStatusDto> deviceStatuses)
        {
            return deviceStatuses.TryGetValue(id, out DeviceStatusDto deviceStatus)
                   && (deviceStatus.Status == DeviceStatus.Online || deviceStatus.Status == DeviceStatus.Alerting);
        }

        /// <summary>
        /// Integer ppm from received counters; for example, 3 errors in 1,500,000 packets gives 3 *
        /// 1,000,000 / 1,500,000 = 2, with any fraction truncated.
        /// </summary>
        private static int CalculateErrorsPpm(IReadOnlyDictionary<string, SwitchPortsPacketsDto> packetData, Port port)
        {
            CountPacketErrors(packetData, port, dto => dto.Received, out long totalErrors, out long totalPackets);

            // No packets received during the measured period, return zero

            if (totalPackets <= 0)
            {
                return 0;
            }

            // Multiplying before dividing stops small error counts from truncating to zero.
            return (int)((totalErrors * 1000000L) / totalPackets);
        }

        /// <summary>
        /// For one port, sums the value chosen by valueAccessor over counters described as Total
        /// into totalPackets and over the error descriptions into totalErrors; a port absent from
        /// packetData yields zeros for both.
        /// </summary>
        private static void CountPacketErrors(IReadOnlyDictionary<string, SwitchPortsPacketsDto> packetData,
                                              Port port,
                                              System.Func<PortPacketStatusDto, long> valueAccessor,
                                              out long totalErrors,
                                              out long totalPackets)
        {
            if (!packetData.TryGetValue(port.Id, out SwitchPortsPacketsDto portPackets))
            {
                totalErrors = 0;
                totalPackets = 0;
                return;
            }

            long errors = 0;
            long packets = 0;

            PortPacketStatusDto[] packetArray = portPackets.Packets;

            foreach (var packetStatus in packetArray)
            {
                // A null description becomes empty, which matches neither the total name nor any
                // error name.
                string desc = packetStatus.Description?.Trim() ?? string.Empty;

                if (desc.Equals(packetTotal, System.StringComparison.OrdinalIgnoreCase))
                {
                    packets += valueAccessor(packetStatus);
                }

                if (packetErrors.Contains(desc))
                {
                    errors += valueAccessor(packetStatus);
                }
            }

            totalErrors = errors;
            totalPackets = packets;
        }

        /// <summary>
        /// A port is administratively down only when Enabled is explicitly false.
        /// </summary>
        private static bool IsPortAdministrativelyDown(SwitchPortStatusDto portStatus)
        {
            return portStatus.Enabled == false;
        }

        /// <summary>
        /// A port is operationally down only when it is enabled and its status is not in
        /// portUpStates; disabled ports are left to the administrative check.
        /// </summary>
        private static bool IsPortOperationallyDown(SwitchPortStatusDto portStatus)
        {
            return portStatus.Enabled == true
                && !portUpStates.Contains(portStatus.Status);
        }
    }
}

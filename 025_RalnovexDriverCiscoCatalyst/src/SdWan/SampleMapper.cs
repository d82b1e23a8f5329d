/*
 * Turns previous and current device and interface readings into link-health samples for a watch.
 * ToSample derives elapsed time, reset flags, bandwidth, uptime and CPU from the reading pairs. It
 * leaves traffic, loss and utilisation at zero when the poller state excludes the interface call.
 * ToPartialSample fills only the status block, and ToUnreachableSample marks a WAN watch as
 * unreachable. Private helpers map uptime changes to resets, admin plus operational status to one
 * interface state, and CPU text to a number.
 */
using System;
using System.Globalization;
using Ralnovex.Driver.CiscoCatalyst.Api.Dto;
using Ralnovex.Driver.CiscoCatalyst.SdWan.PollingCache;
using Ralnovex.Driver.Network;
using Ralnovex.Driver.Samples;

namespace Ralnovex.Driver.CiscoCatalyst.SdWan;

internal static class SampleMapper
{
    /// <summary>
    /// 60,000, one minute if the dates are in milliseconds, and the largest gap IsFalseReset still
    /// counts.
    /// </summary>
    private const int uptimeThreshold = (1000 * 60);

    /// <summary>
    /// Equal dates return false. Otherwise any gap up to the threshold, in either direction,
    /// returns true: 1,000 and 31,000 differ by 30,000, so true; 1,000 and 70,000 differ by 69,000,
    /// so false.
    /// </summary>
    public static bool IsFalseReset(long lastUptimeDate, long currentUptimeDate)
    {
        if (lastUptimeDate == currentUptimeDate)
        {
            return false;
        }

        var interval = Math.Abs(currentUptimeDate - lastUptimeDate);

        return interval <= uptimeThreshold;
    }

    public static LinkHealthSample ToPartialSample(
        SampleData<DeviceSystemStatus> deviceData,
        Watch watch,
        DateTime sampleDate,
        SampleData<InterfaceStatistics> interfaceDelta = null)
    {
        // With no previous reading there is nothing to compare, so the flag stays false; otherwise
        // any change in uptime date counts as a reset.
        var systemReset = (deviceData.Last != null) && IsReset(deviceData.Last.UptimeDate, deviceData.Current.UptimeDate);
        var linkReset = (interfaceDelta.Last != null) && IsReset(interfaceDelta.Last.UptimeDate, interfaceDelta.Current.UptimeDate);

        return new LinkHealthSample(WatchType.WanLinkMultipath)
        {
            SampleStatus = new SampleStatus
            {
                ConfigChange = false,
                InterfaceState = ToInterfaceState(interfaceDelta.Current.IfOperStatus, interfaceDelta.Current.IfAdminStatus),
                LinkReset = linkReset,
                Priority = SamplePriority.Primary,
                SystemReset = systemReset,
                Quality = SampleQuality.Full
            },
            TimestampUtc = sampleDate,
            WatchId = watch.Id
        };
    }

    public static LinkHealthSample ToSample(
        SampleData<DeviceSystemStatus> deviceData,
        Watch watch,
        DateTime sampleDate,
        PollerState state,
        SampleData<InterfaceStatistics> interfaceDelta = null,
        CpuUtilizationType? cpuUtilizationType = default)
    {
        // Unlike ToPartialSample, both Last readings are read directly, so callers must supply a
        // previous device and interface reading.
        var systemReset = IsReset(deviceData.Last.UptimeDate, deviceData.Current.UptimeDate);
        var linkReset = IsReset(interfaceDelta.Last.UptimeDate, interfaceDelta.Current.UptimeDate);
        // Elapsed time comes from the interface update stamps, e.g. 10,000 then 70,000 gives 60
        // seconds, and feeds the traffic and utilisation calls below.
        var elapsedTime = ToElapsedTime(interfaceDelta.Last.LastUpdated, interfaceDelta.Current.LastUpdated);

        // The interface's reported speed is the fallback capacity; a configured watch speed
        // replaces it per direction here and in the bandwidth fields.
        var availableBitsPerSecond = Speed.Clamp(ModelMapper.ToBitsPerSecond(interfaceDelta.Current.SpeedMbps));
        var availableKilobitsPerSecond = ToKilobitsPerSecond(availableBitsPerSecond);

        // Uptime spans from the uptime date to the device's last update, not to the sample date.
        var systemUpTime = CalculateUptime(deviceData.Current.UptimeDate, deviceData.Current.LastUpdated);

        // CPU is mapped only when per-device statistics are polled and a CPU type is given;
        // otherwise it stays 0.
        var processorUtilisation = (!state.ExcludePerDeviceStatisticsCall && cpuUtilizationType.HasValue) ? MapCpuUtilization(deviceData.Current, cpuUtilizationType.Value) : default;

        var bytesIn = 0ul;
        var bytesOut = 0ul;
        var discardsInPpm = 0;
        var discardsOutPpm = 0;
        var errorsInPpm = 0;
        var errorsOutPpm = 0;
        var utilisationInPpm = 0f;
        var utilisationOutPpm = 0f;

        // With the interface call excluded, traffic, discards, errors and utilisation all stay at
        // zero.
        if (!state.ExcludePerDeviceInterfaceCall)
        {
            bytesIn = (ulong)interfaceDelta.Traffic(d => d.RxOctets, elapsedTime, watch.Speed?.Down ?? availableBitsPerSecond);
            bytesOut = (ulong)interfaceDelta.Traffic(d => d.TxOctets, elapsedTime, watch.Speed?.Up ?? availableBitsPerSecond);
            discardsInPpm = interfaceDelta.PartsPerMillion(d => d.RxDrops, d => d.RxPackets, systemReset);
            discardsOutPpm = interfaceDelta.PartsPerMillion(d => d.TxDrops, d => d.TxPackets, systemReset);
            errorsInPpm = interfaceDelta.PartsPerMillion(d => d.RxErrors, d => d.RxPackets, systemReset);
            errorsOutPpm = interfaceDelta.PartsPerMillion(d => d.TxErrors, d => d.TxPackets, systemReset);
            utilisationInPpm = interfaceDelta.Utilization(d => d.RxOctets, elapsedTime, watch.Speed?.Down ?? availableBitsPerSecond, systemReset);
            utilisationOutPpm = interfaceDelta.Utilization(d => d.TxOctets, elapsedTime, watch.Speed?.Up ?? availableBitsPerSecond, systemReset, uint.MaxValue);
        }

        return new LinkHealthSample(WatchType.WanLinkMultipath)
        {
            CpuUtilisation = processorUtilisation,
            BandwidthDownstream = watch.Speed?.DownKbps ?? availableKilobitsPerSecond,
            BandwidthUpstream = watch.Speed?.UpKbps ?? availableKilobitsPerSecond,
            BytesIn = bytesIn,
            BytesOut = bytesOut,
            DiscardsInPpm = discardsInPpm,
            DiscardsOutPpm = discardsOutPpm,
            ErrorsInPpm = errorsInPpm,
            ErrorsOutPpm = errorsOutPpm,
            LastConfigChange = 0,
            QueueLength = 0,
            SampleStatus = new SampleStatus
            {
                ConfigChange = false,
                InterfaceState = ToInterfaceState(interfaceDelta.Current.IfOperStatus, interfaceDelta.Current.IfAdminStatus),
                LinkReset = linkReset,
                Priority = SamplePriority.Primary,
                SystemReset = systemReset,
                Quality = SampleQuality.Partial
            },
            SystemUpTime = systemUpTime,
            TimestampUtc = sampleDate,
            UtilisationIn = utilisationInPpm,
            UtilisationOut = utilisationOutPpm,
            WatchId = watch.Id,
        };
    }

    public static Sample ToUnreachableSample(Watch watch, DateTime sampleDate)
    {
        // Only the two WAN link types are accepted, and the sample keeps the watch's own type
        // rather than forcing the multipath type.
        if (watch.Type != WatchType.WanLink && watch.Type != WatchType.WanLinkMultipath)
        {
            throw new InvalidOperationException("Invalid watch type: " + watch.Type);
        }

        return new LinkHealthSample(watch.Type)
        {
            SampleStatus = new SampleStatus
            {
                InterfaceState = InterfaceState.Unreachable,
                Priority = SamplePriority.Primary,
                Quality = SampleQuality.Unreachable
            },
            TimestampUtc = sampleDate,
            WatchId = watch.Id
        };
    }

    private static long CalculateUptime(long uptimeDate, long lastUpdated)
    {
        var ageInMilliseconds = lastUpdated - uptimeDate;
        // Dividing the millisecond span by 10 gives hundredths of a second, e.g. 60,000 becomes
        // 6,000.
        return ageInMilliseconds / 10L;
    }

    /// <summary>
    /// Any difference, however small, counts as a reset here; IsFalseReset is the separate check
    /// that tolerates small gaps.
    /// </summary>
    private static bool IsReset(long lastUptimeDate, long currentUptimeDate)
    {
        return lastUptimeDate != currentUptimeDate;
    }

    private static float MapCpuUtilization(DeviceSystemStatus deviceData, CpuUtilizationType cpuUtilizationType)
    {
        switch (cpuUtilizationType)
        {
            case CpuUtilizationType.System:
                // Invariant culture with thousands separators allowed parses text such as 1,234.5
                // the same on any machine; text that fails to parse yields 0.
                return (float.TryParse(deviceData.CpuSystem, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out var valueSystem)) ? valueSystem : default;
            case CpuUtilizationType.Total:
                // Total is 100 minus idle, e.g. idle 87.5 gives 12.5; idle text that fails to
                // parse counts as 0, giving 100.
                return 100.0f - ((float.TryParse(deviceData.CpuIdle, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out var valueIdle)) ? valueIdle : default);
            // Unlisted types fall through to the Default case and report user CPU.
            default:
            case CpuUtilizationType.Default:
                return (float.TryParse(deviceData.CpuUser, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out var valueUser)) ? valueUser : default;
        }
    }

    public static TimeSpan ToElapsedTime(long lastLastUpdated, long currentLastUpdated)
    {
        // A current stamp earlier than the last one yields a negative span.
        var ageInMilliseconds = currentLastUpdated - lastLastUpdated;
        return TimeSpan.FromMilliseconds(ageInMilliseconds);
    }

    /// <summary>
    /// Admin state is checked first. An admin-up interface reports Up only when its operational
    /// status is Up or Ready. Admin down, or admin up with any other operational status, reports
    /// OperationallyDown.
    /// </summary>
    private static InterfaceState ToInterfaceState(IfOperStatus operationalStatus, IfAdminStatus adminStatus)
    {
        switch (adminStatus)
        {
            case IfAdminStatus.Up:
                switch (operationalStatus)
                {
                    case IfOperStatus.Up:
                    case IfOperStatus.Ready:
                        return InterfaceState.Up;
                    default:
                        return InterfaceState.OperationallyDown;
                }

            case IfAdminStatus.Down:
                return InterfaceState.OperationallyDown;
            case IfAdminStatus.Testing:
                return InterfaceState.Testing;
            default:
                return InterfaceState.Undefined;
        }
    }

    private static long ToKilobitsPerSecond(long bitsPerSecond)
    {
        // Divides by 1000 in floating point and then truncates, e.g. 1,999,999 bps gives 1,999
        // kbps.
        return (long)(bitsPerSecond / 1000.0);
    }
}

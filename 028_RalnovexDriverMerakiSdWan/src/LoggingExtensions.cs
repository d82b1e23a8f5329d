/*
 * Logs the samples gathered for a device, first one info line per watch type with its sample
 * count, then one caller-supplied debug message. The single-sample overload wraps its sample in an
 * array and hands it to the list overload.
 */
using System.Collections.Generic;
using System.Linq;
using Ralnovex.Driver.Meraki.Api.v1;
using Ralnovex.Driver.Samples;
using log4net;

namespace Ralnovex.Driver.Meraki.SdWan
{
    internal static class LoggingExtensions
    {
        public static void Log(this Sample sample, LogContext logContext, string message, IDevice device,
            IEnumerable<Watch> watches, ILog log)
        {
            Log(new[] { sample }, logContext, message, device, watches, log);
        }

        public static void Log(this IEnumerable<Sample> samples, LogContext logContext, string message, IDevice device,
            IEnumerable<Watch> watches, ILog log)
        {
            // Built once because the samples are read again for the info counts and for the debug
            // total.
            var sampleArray = samples.ToList();

            if (log.IsInfoEnabled)
            {
                var groupedWatchTypes = sampleArray
                    .GroupBy(s => s.WatchType)
                    .Select(g => new { WatchType = g.Key, Count = g.Count() });

                foreach (var group in groupedWatchTypes)
                {
                    log.InfoFormat("{0}: WatchType: {1} with {2} samples", logContext, group.WatchType, group.Count);
                }
            }

            // The message is used as the format string, with the count, the word sample(s), the
            // context, the device name, the device id and the comma-joined watch ids as arguments
            // 0 to 5.
            log.DebugFormat(
                message,
                sampleArray.Count,
                "sample(s)",
                logContext, device.Name, device.Id,
                string.Join(",", watches.Select(w => w.Id.ToString()).ToArray()));
        }
    }
}

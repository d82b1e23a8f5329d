/*
 * Publishes host metrics for an agent module through two loops started in Initialize. One loop
 * samples CPU load every second. At 300 samples it posts a HostMetricMessage with CPU averages,
 * fixed-volume usage, physical memory and W32Time state, adding poller service and process metrics
 * when a poller directory exists, then clears the samples. The other loop posts a
 * HostInformationMessage with addresses, host name, OS and CPU facts at once and every 24 hours
 * after. Both go to any gateway under the HostMetrics action, and Wait rethrows any failure that
 * is not a cancellation.
 */
namespace Ralnovex.Agent.Modules.Diagnostics.Handlers.Host
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net.Sockets;
    using System.ServiceProcess;
    using System.Threading;
    using System.Threading.Tasks;

    using Ralnovex.Agent.Framework.Modules;
    using Ralnovex.Agent.Messaging;
    using Ralnovex.Agent.Modules.Diagnostics.Messages;
    using Ralnovex.Common.Utils.Adapters;
    using Ralnovex.Common.Utils.Adapters.Diagnostics;
    using Ralnovex.Common.Utils.Adapters.IO;
    using Ralnovex.Common.Utils.Adapters.Threading;
    using System.Globalization;
    using System.Diagnostics;
    using System.Management;
    using Ralnovex.Agent.Modules.Diagnostics.Models;

    public sealed class HostMetricsHandler : AgentMessageHandler
    {
        /// <summary>
        /// Both the five-minute metrics batch and the daily host information message use this
        /// action.
        /// </summary>
        private const string MetricsAction = "HostMetrics";
        private readonly IDateTimeFactory dateTimeFactory;
        /// <summary>
        /// This supplies the 24-hour wait in PollHostAsync; the one-second CPU wait uses Task.Delay
        /// directly.
        /// </summary>
        private readonly IDelayFactory informationDelayFactory;
        private readonly IDirectoryInfoFactory directoryInfoFactory;
        private readonly IHostInfo hostInfo;
        /// <summary>
        /// This is optional. It is set to true after the first host information post, so a caller
        /// can wait for that post.
        /// </summary>
        private readonly TaskCompletionSource<bool> completed;
        private bool disposed;
        private Task pollerTask;
        private Task hostMetricTask;

        public HostMetricsHandler(
            IHostInfoFactory hostInfoFactory,
            IDirectoryInfoFactory directoryInfoFactory,
            IDateTimeFactory dateTimeFactory,
            IDelayFactory informationDelayFactory,
            TaskCompletionSource<bool> completed = null)
        {
            if (hostInfoFactory == null)
            {
                throw new ArgumentNullException("hostInfoFactory");
            }

            if (directoryInfoFactory == null)
            {
                throw new ArgumentNullException("directoryInfoFactory");
            }

            if (dateTimeFactory == null)
            {
                throw new ArgumentNullException("dateTimeFactory");
            }

            if (informationDelayFactory == null)
            {
                throw new ArgumentNullException("informationDelayFactory");
            }

            this.directoryInfoFactory = directoryInfoFactory;
            this.dateTimeFactory = dateTimeFactory;
            this.informationDelayFactory = informationDelayFactory;
            // The host info is created here, so its CPU counter starts and takes its priming
            // reading when the handler is built, not when it is initialized.
            this.hostInfo = hostInfoFactory.Create();
            this.completed = completed;
        }

        public override void Initialize(ModuleContext context)
        {
            base.Initialize(context);
            // PollAsync waits before its first sample and returns at once. PollHostAsync calls
            // PollHost before its first await, so a host information message is posted during this
            // call.
            this.pollerTask = this.PollAsync(context.CancellationToken);
            this.hostMetricTask = this.PollHostAsync(context.CancellationToken);
        }

        public override void Wait()
        {
            base.Wait();

            if (this.pollerTask != null)
            {
                try
                {
                    this.pollerTask.Wait();
                }
                catch (AggregateException exception)
                {
                    // Cancellation is the normal way both loops end. An AggregateException holding
                    // only OperationCanceledException, which includes TaskCanceledException, is
                    // swallowed, and anything else is rethrown.
                    var hasError = exception
                        .Flatten()
                        .InnerExceptions
                        .Any(inner => !(inner is OperationCanceledException));

                    if (hasError)
                    {
                        throw;
                    }
                }
            }

            if(this.hostMetricTask != null)
            {
                try
                {
                    this.hostMetricTask.Wait();
                }
                catch(AggregateException exception)
                {
                    // The same rule applies to the host information loop. A real failure in the
                    // CPU loop has already been rethrown above, so this loop is not waited on in
                    // that case.
                    var hasError = exception
                        .Flatten()
                        .InnerExceptions
                        .Any(inner => !(inner is OperationCanceledException));

                    if(hasError)
                    {
                        throw;
                    }
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            if (!this.disposed)
            {
                // Only a disposing call releases the host info and its CPU counter.
                if (disposing && this.hostInfo != null)
                {
                    this.hostInfo.Dispose();
                }

                this.disposed = true;
            }
        }

        private static float CalculateAverage(ICollection<float> minuteSamples, TimeSpan interval)
        {
            // Samples are taken once per second; average the last interval's worth.
            // If we don't have enough data, just average what we do have
            var intervalSeconds = interval.TotalSeconds;
            // skip drops the oldest samples beyond the window. With 300 samples and a 5-second
            // window it skips 295 and averages the last 5. With a 300-second window it skips 0 and
            // averages all of them. Average throws on an empty collection, but Poll only calls
            // this with 300 samples.
            var skip = (int)Math.Max(0, minuteSamples.Count - intervalSeconds);
            var average = minuteSamples.Skip(skip).Average();
            return average;
        }

        private IEnumerable<HostMetric> GetCpuMetrics(ICollection<float> minuteSamples)
        {
            // Over 300 one-second samples, the three windows average the last 5, the last 60 and
            // all 300.
            var average = CalculateAverage(minuteSamples, TimeSpan.FromSeconds(5));
            yield return new HostMetric()
            {
                Name = "Cpu.FiveSecondAverage",
                Value = average.ToString("0.0", CultureInfo.InvariantCulture),
            };

            average = CalculateAverage(minuteSamples, TimeSpan.FromMinutes(1));
            yield return new HostMetric()
            {
                Name = "Cpu.OneMinuteAverage",
                Value = average.ToString("0.0", CultureInfo.InvariantCulture),
            };

            average = CalculateAverage(minuteSamples, TimeSpan.FromMinutes(5));
            yield return new HostMetric()
            {
                Name = "Cpu.FiveMinuteAverage",
                Value = average.ToString("0.0", CultureInfo.InvariantCulture),
            };
        }

        private IEnumerable<HostMetric> GetHostMetrics()
        {
            yield return new HostMetric()
            {
                Name = "Host.Name",
                Value = this.hostInfo.GetHostName(),
            };

            yield return new HostMetric()
            {
                Name = "Host.Version",
                Value = this.hostInfo.GetWindowsVersion(),
            };
        }

        private IEnumerable<HostMetric> GetIPAddressMetrics()
        {
            // Only IPv4 and IPv6 addresses pass, and IsLocal then removes loopback and link-local
            // ones.
            var addresses = this.hostInfo.GetAddresses()
                .Where(address => address.AddressFamily == AddressFamily.InterNetwork || address.AddressFamily == AddressFamily.InterNetworkV6)
                .Where(address => !IsLocal(address));

            int index = 0;
            foreach (var address in addresses)
            {
                // The index counts only kept addresses, giving IP.0.Address, IP.1.Address and so
                // on in DNS order.
                string name = String.Format("IP.{0}.Address", index);
                yield return new HostMetric()
                {
                    Name = name,
                    Value = address.ToString(),
                };

                index++;
            }
        }

        /// <summary>
        /// The check works on the text form. It treats as local 127.x, 169.254.x, any IPv6 text
        /// starting with "::" such as ::1, and the fe80:: link-local prefix.
        /// </summary>
        private bool IsLocal(System.Net.IPAddress address)
        {
            // Figure out if the address is local/loopback in-addr space
            return address.ToString().StartsWith("127.") ||
                address.ToString().StartsWith("169.254.") ||
                address.ToString().StartsWith("::") ||
                address.ToString().StartsWith("fe80::");
        }

        private IEnumerable<HostMetric> GetMemoryMetrics()
        {
            ulong usedPhysicalMemory;
            ulong totalPhysicalMemory;

            // If the native memory query fails, no memory metric is emitted at all, not even
            // zeros.
            if (this.hostInfo.TryGetPhysicalMemory(out usedPhysicalMemory, out totalPhysicalMemory))
            {
                yield return new HostMetric()
                {
                    Name = "Memory.Physical.UsedBytes",
                    Value = usedPhysicalMemory.ToString(),
                };

                yield return new HostMetric()
                {
                    Name = "Memory.Physical.TotalBytes",
                    Value = totalPhysicalMemory.ToString(),
                };
            }
        }

        private IEnumerable<HostMetric> GetProcessMetrics(string name, bool includeMemoryMetrics)
        {
            long virtualMemorySizeBytes;
            long workingSetBytes;
            var isRunning = this.hostInfo.TryGetProcessMemory(name, out virtualMemorySizeBytes, out workingSetBytes);

            // IsRunning is always emitted as "True" or "False". Memory sizes follow only when the
            // process was found and includeMemoryMetrics is true.
            yield return new HostMetric()
            {
                Name = string.Format("Process.{0}.IsRunning", name),
                Value = isRunning.ToString(),
            };

            if (isRunning && includeMemoryMetrics)
            {
                yield return new HostMetric()
                {
                    Name = string.Format("Process.{0}.VirtualMemorySizeBytes", name),
                    Value = virtualMemorySizeBytes.ToString(),
                };

                yield return new HostMetric()
                {
                    Name = string.Format("Process.{0}.WorkingSetBytes", name),
                    Value = workingSetBytes.ToString(),
                };
            }
        }

        private IEnumerable<HostMetric> GetServiceMetrics(string name)
        {
            var serviceState = this.hostInfo.GetServiceState(name);
            // A service that does not exist produces no metric rather than an empty one.
            if (serviceState == null)
            {
                yield break;
            }

            yield return new HostMetric()
            {
                Name = string.Format("Service.{0}.State", name),
                Value = serviceState.Value.ToString("G"),
            };
        }

        private IEnumerable<HostMetric> GetVolumeMetrics()
        {            
            foreach (var driveInfo in this.hostInfo.GetVolumes())
            {

                if (driveInfo.DriveType == System.IO.DriveType.Fixed)
                {
                    // Eliminate special drives
                    var name = driveInfo.Name;
                    // Used space is the total size minus the available free space, reported
                    // alongside the total under the drive's name.
                    var usedVolumeSpaceBytes = driveInfo.TotalSize - driveInfo.AvailableFreeSpace;

                    yield return new HostMetric()
                    {
                        Name = string.Format("Volume.{0}.UsedBytes", name),
                        Value = usedVolumeSpaceBytes.ToString(),
                    };

                    yield return new HostMetric()
                    {
                        Name = string.Format("Volume.{0}.TotalBytes", name),
                        Value = driveInfo.TotalSize.ToString(),
                    };
                }
            }
        }

        private IEnumerable<HostMetric> GetCpuTypeAndMemoryMetrics()
        {
            SystemMemory systemInfo = WmiManagement.SystemMemory();
            
            // ProcessorName is queried twice, once for the check and once for the value; a null or
            // empty name becomes "Unknown".
            yield return new HostMetric()
            {
                Name = "Cpu.Name",
                Value = string.IsNullOrEmpty(WmiManagement.ProcessorName()) ? "Unknown" : WmiManagement.ProcessorName()
            };

            yield return new HostMetric()
            {
                Name = "Cpu.NumberCores",
                Value = string.IsNullOrEmpty(Environment.ProcessorCount.ToString()) ? "Unknown" : Environment.ProcessorCount.ToString()
            };

            // An empty caption makes the whole value "Unknown". Otherwise the caption and version
            // are joined as "caption - (version)".
            yield return new HostMetric()
            {
                Name = "Os.Version",
                Value = string.IsNullOrEmpty(systemInfo.OsCaption) ? "Unknown" : systemInfo.OsCaption + " - (" + systemInfo.OsVersion + ")",
            };

            yield return new HostMetric()
            {
                Name = "Memory.Total.GB",
                Value = systemInfo.TotalMemorySizeGB.ToString(),
            };

            yield return new HostMetric()
            {
                Name = "Memory.Free.GB",
                Value = systemInfo.FreePhysicalMemoryGB.ToString(),
            };
        }

        private bool IsPollerAgent()
        {
            // A poller agent is recognised only by this directory existing. The check runs again
            // on every 300-sample publish.
            var directory = this.directoryInfoFactory.Create(@"C:\Ralnovex\Poller");
            return directory.Exists;
        }

        private async Task PollAsync(CancellationToken cancellationToken)
        {
            // The sample list belongs to this loop alone and is handed to Poll on each pass.
            IList<float> cpuSamples = new List<float>();
            TimeSpan pollInterval = TimeSpan.FromSeconds(1);

            while (!cancellationToken.IsCancellationRequested)
            {
                // The delay comes first, so the first sample is taken about a second after
                // Initialize. Because each Poll's own work adds to that second, a 300-sample batch
                // spans at least five minutes.
                await Task.Delay(pollInterval, cancellationToken);
                Poll(cpuSamples, this.Context);
            }

            // The loop exits only after cancellation, so this always throws and the task ends
            // cancelled, which Wait ignores.
            cancellationToken.ThrowIfCancellationRequested();
        }

        private async Task PollHostAsync(CancellationToken cancellationToken)
        {
            TimeSpan pollInterval = TimeSpan.FromHours(24);

            while (!cancellationToken.IsCancellationRequested)
            {
                // Posting comes before the wait, so information goes out at start-up and then once
                // per interval. An exception here is not caught: it faults the task and stops the
                // daily posts.
                PollHost(this.Context);
                await this.informationDelayFactory.CreateDelay(pollInterval, cancellationToken);
            }

            cancellationToken.ThrowIfCancellationRequested();
        }

        /// <summary>
        /// Each call appends one CPU reading. On exactly the 300th, the batch is built and posted
        /// and the list is cleared, so the next batch starts empty. An exception while building or
        /// posting escapes into PollAsync and ends the CPU loop.
        /// </summary>
        internal void Poll(IList<float> cpuSamples, ModuleContext context)
        {
            float cpuLoad = this.hostInfo.GetCpuLoad();
            cpuSamples.Add(cpuLoad);

            if (cpuSamples.Count == 300)
            {
                // The timestamp is taken before any of the host queries run.
                var timeStamp = this.dateTimeFactory.UtcNow;
                var metrics = new List<HostMetric>();

                // These methods are iterators, so their host queries actually run inside the
                // AddRange calls below, in the order CPU, volumes, memory, service.
                var cpuMetrics = this.GetCpuMetrics(cpuSamples);
                var volumeMetrics = this.GetVolumeMetrics();
                var memoryMetrics = this.GetMemoryMetrics();
                var serviceMetrics = this.GetServiceMetrics("W32Time");

                metrics.AddRange(cpuMetrics);
                metrics.AddRange(volumeMetrics);
                metrics.AddRange(memoryMetrics);
                metrics.AddRange(serviceMetrics);

                if (this.IsPollerAgent())
                {
                    var pollerShimMetrics = this.GetServiceMetrics("HL.PollerShim");
                    // TProxy reports only whether it is running, while Poller also reports its
                    // memory sizes.
                    var tProxyMetrics = this.GetProcessMetrics("TProxy", false);
                    var pollerHostMetrics = this.GetProcessMetrics("Poller", true);

                    metrics.AddRange(pollerShimMetrics);
                    metrics.AddRange(tProxyMetrics);
                    metrics.AddRange(pollerHostMetrics);
                }

                var metric = new HostMetricMessage()
                {
                    TimeStamp = timeStamp,
                    Metrics = metrics,
                };

                var metricMessageEnvelope = MessageEnvelopeFactory.Default.CreateMessageEnvelope(metric);
                metricMessageEnvelope.Header.Destination = AgentUri
                    .CreateGatewayUri(GatewayName.Any, context.ModuleName, MetricsAction);

                this.Post(metricMessageEnvelope);

                // Clearing only after a successful post keeps the 300-sample window aligned with
                // each published batch.
                cpuSamples.Clear();
            }
        }

        /// <summary>
        /// Builds and posts the host information batch. Unlike Poll, it keeps no state between
        /// calls apart from the completion source.
        /// </summary>
        internal void PollHost(ModuleContext context)
        {
            var timeStamp = this.dateTimeFactory.UtcNow;
            var metricsrec = new List<HostMetric>();

            metricsrec.AddRange(this.GetIPAddressMetrics());
            metricsrec.AddRange(this.GetHostMetrics());
            metricsrec.AddRange(this.GetCpuTypeAndMemoryMetrics());

            var metricrec = new HostInformationMessage()
            {
                TimeStamp = timeStamp,
                Metrics = metricsrec,
            };

            var metricrecMessageEnvelope = MessageEnvelopeFactory.Default.CreateMessageEnvelope(metricrec);
            metricrecMessageEnvelope.Header.Destination = AgentUri
                .CreateGatewayUri(GatewayName.Any, context.ModuleName, MetricsAction);

            this.Post(metricrecMessageEnvelope);

            // Only the first call completes the source; later daily posts see it already
            // completed. The check also avoids the InvalidOperationException that SetResult throws
            // when called a second time.
            if (this.completed != null && !this.completed.Task.IsCompleted)
            {
                this.completed.SetResult(true);
            }
        }
    }
}

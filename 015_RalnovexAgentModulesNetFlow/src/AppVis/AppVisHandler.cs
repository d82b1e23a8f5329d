/*
 * Accumulates per-watch byte volumes for each application and DSCP value seen in flow records, and
 * periodically sends them through the gateway. Handle walks each data flow set. Each record is
 * matched to configured watches by exporter address plus input or output SNMP interface, and its
 * IN_BYTES is added to an aggregate keyed by application identifier and DSCP. Configure only
 * stores the configuration, and OnSchedule applies it. OnSchedule also sends and clears the
 * aggregates once the configured interval has passed, and re-requests configuration. watchLookup
 * maps address/interface keys to watch ids, aggregates holds the per-watch data, and both are
 * rebuilt together when a configuration is applied.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Ralnovex.Common.Utils.Adapters;
using TorteTro;
using Ralnovex.NetFlow.Contracts;
using Ralnovex.NetFlow.Contracts.AppVis;
using log4net;

namespace Ralnovex.Agent.Modules.NetFlow.AppVis
{
    public sealed class AppVisHandler : IPacketHandler<AppVisConfiguration>
    {
        private static readonly ILog log = LogManager.GetLogger(HandlerTag.ApplicationVisibility.ToString());
        /// <summary>
        /// The five fields a template must carry for OnTemplate to tag it, and the fields Aggregate
        /// reads from each record.
        /// </summary>
        private static readonly ReadOnlyCollection<FieldType> requiredFields = new ReadOnlyCollection<FieldType>(new[]
        {
            FieldType.INPUT_SNMP, FieldType.OUTPUT_SNMP, FieldType.IN_BYTES, FieldType.APPLICATION_ID, FieldType.IP_TOS,
        });


        /// <summary>
        /// The outer key is the watch id. A watch with an empty inner dictionary is configured but
        /// has seen no matching traffic since the last send.
        /// </summary>
        private readonly Dictionary<int, Dictionary<ApplicationKey, Aggregate>> aggregates;
        private readonly IGateway gateway;
        private readonly WatchKeyFactory watchKeyFactory;
        /// <summary>
        /// Several watch ids may share one exporter address and interface, so each key maps to a
        /// list of ids.
        /// </summary>
        private readonly Dictionary<WatchKey, List<int>> watchLookup;
        private readonly IDateTimeFactory dateTimeFactory;
        /// <summary>
        /// End of the interval at which aggregates were last sent. It starts at construction time,
        /// so the first send waits a full sendInterval.
        /// </summary>
        private DateTime lastSend;
        /// <summary>
        /// Set by Configure and consumed by the next OnSchedule, so the lookup tables change only
        /// inside OnSchedule.
        /// </summary>
        private AppVisConfiguration pendingConfiguration;
        /// <summary>
        /// Stays at 30 minutes until an applied configuration supplies its Interval.
        /// </summary>
        private TimeSpan sendInterval;

        public AppVisHandler(IGateway gateway, IDateTimeFactory dateTimeFactory)
        {
            this.gateway = gateway ?? throw new ArgumentNullException(nameof(gateway));
            this.dateTimeFactory = dateTimeFactory ?? throw new ArgumentNullException("DateTimeFactory");
            watchKeyFactory = new WatchKeyFactory();
            aggregates = new Dictionary<int, Dictionary<ApplicationKey, Aggregate>>();
            watchLookup = new Dictionary<WatchKey, List<int>>();
            lastSend = dateTimeFactory.UtcNow;
            sendInterval = TimeSpan.FromMinutes(30);
            
            // Until a configuration is applied, there are no watches, so Handle aggregates
            // nothing.
            RequestConfiguration();
        }

        public void Configure(AppVisConfiguration configuration)
        {
            if (configuration == null)
            {
                throw new ArgumentNullException("configuration");
            }

            log.Debug("Received app discovery configuration.");
            // Replaces any configuration not yet applied, so only the latest one stored before the
            // next OnSchedule takes effect.
            pendingConfiguration = configuration;
        }

        public void Handle(Packet packet)
        {
            if (packet == null)
            {
                throw new ArgumentNullException("packet");
            }

            // Only DataFlowSet instances are aggregated, and any other flow set type is ignored.
            foreach (var flowSet in packet.FlowSets.OfType<DataFlowSet>())
            {
                Aggregate(packet.Header, flowSet);
            }
        }
        
        internal bool TryGetAggregate(int watchId, ApplicationKey applicationKey, out Aggregate aggregate)
        {
            aggregate = null;
                
            if (!aggregates.TryGetValue(watchId, out var applications))
            {
                return false;
            }
            
            if (!applications.TryGetValue(applicationKey, out var actual))
            {
                return false;
            }
            
            // Returns a copy, so callers cannot change the stored volume or timestamp.
            aggregate = new Aggregate
                        {
                            Timestamp = actual.Timestamp,
                            Volume = actual.Volume
                        };
            return true;
        }

        public bool IsConfigured(AppVisWatch watch)
        {
            // The factory throws ArgumentException when the watch address is not a parseable IPv4
            // address.
            var key = watchKeyFactory.Create(watch);
                
            // is the watch configured
            if (!watchLookup.ContainsKey(key))
            {
                return false;
            }

            // The lookup check uses only the address and interface, and the watch id must also
            // have an entry in aggregates.
            return IsWatchAggregated(watch.WatchId);
        }
            
        public bool IsWatchAggregated(int watchId)
        {
            return aggregates.ContainsKey(watchId);
        }
            
        public void OnSchedule(Interval interval)
        {
            if (interval == null)
            {
                throw new ArgumentNullException("interval");
            }

            if (pendingConfiguration != null)
            {
                // Applied before the send check, so watches removed by the new configuration are
                // dropped rather than sent, and the new Interval already governs this check.
                ApplyConfiguration(pendingConfiguration);
                pendingConfiguration = null;
            }

            if (IsSendInterval(interval))
            {
                SendDiscoveredApplications();
                // Uses the interval end rather than the clock. For example, with lastSend at 10:00
                // and a 30-minute interval, the interval ending 10:30 sends and sets lastSend to
                // 10:30.
                lastSend = interval.End;
            }

            if (interval.IsEndOfMinutes(10))
            {
                RequestConfiguration();
            }
        }

        public void OnTemplate(Template template)
        {
            // Tag any data templates that support monitoring
            if (!(template is DataTemplate))
            {
                return;
            }

            IEnumerable<FieldType> fieldTypes = template.Fields.Select(field => field.FieldType);
            // supported is true when at least one required field is absent, so the tag is added
            // only to templates that carry all five.
            var supported = requiredFields.Except(fieldTypes).Any();

            if (!supported)
            {
                template.Tags.Add(HandlerTag.ApplicationVisibility);
            }
        }

        private void AddWatches(IEnumerable<int> watches)
        {
            // add new watches to the list
            var newWatches = watches.Except(aggregates.Keys).ToList();
            foreach (var watchId in newWatches)
            {
                var applications = new Dictionary<ApplicationKey, Aggregate>();
                aggregates.Add(watchId, applications);
            }
        }

        private void Aggregate(Header packetHeader, DataFlowSet flowSet)
        {
            foreach (var record in flowSet)
            {
                if (!record.TryGetValue(FieldType.INPUT_SNMP, out var inputValue))
                {
                    return;
                }

                if (!record.TryGetValue(FieldType.OUTPUT_SNMP, out var outputValue))
                {
                    return;
                }


                if (!record.TryGetValue(FieldType.IN_BYTES, out var bytesValue))
                    return;


                if (!record.TryGetValue(FieldType.APPLICATION_ID, out var applicationIdValue))
                    return;

                if (!record.TryGetValue(FieldType.IP_TOS, out var tosValue))
                    return;
                // Only the upper six bits of TOS are kept (see DscpFromTos).
                byte dscp = DscpFromTos((byte)tosValue);

                var applicationIdentifier = (ApplicationIdentifier)applicationIdValue;
                var applicationKey = new ApplicationKey(applicationIdentifier, dscp);
                // A count above long.MaxValue comes out negative through the ulong-to-long cast,
                // and the check below logs such values with their raw bytes.
                long octets = (long) (ulong) bytesValue;

                // Both lookups use the exporter's source address, so one record can match watches
                // on its input interface and on its output interface.
                var inputWatches = GetWatches(packetHeader.Source.EndPoint.Address, (int)inputValue);
                var outputWatches = GetWatches(packetHeader.Source.EndPoint.Address, (int)outputValue);

                if (octets < 0)
                {
                    var octetString = BitConverter.ToString(bytesValue.RawValue);
                    log.ErrorFormat("Application octets is less than zero: {0}, {1}", applicationIdentifier, octetString);
                }

                foreach (var watch in inputWatches)
                {
                    UpdateApplication(watch, applicationKey, octets);
                }
                
                // Except removes watches already updated for the input interface, so a watch
                // matching both interfaces counts the record's bytes once.
                foreach (var watch in outputWatches.Except(inputWatches))
                {
                    UpdateApplication(watch, applicationKey, octets);
                }
            }
        }

        private void ApplyConfiguration(AppVisConfiguration configuration)
        {
            // Throws ArgumentException for any watch whose address is not a parseable IPv4
            // address.
            var keepWatches = BuildWatchLookup(configuration);

            log.InfoFormat("Applying configuration. Watches monitored: {0}", aggregates.Count);
            LogConfiguration(configuration);

            // Removal and addition both key on the ids in keepWatches, so surviving watches keep
            // their aggregates and a configuration change does not reset their volumes.
            RemoveWatches(keepWatches);
            AddWatches(keepWatches);
            sendInterval = configuration.Interval;

            log.InfoFormat("Applied configuration. Watches monitored: {0}", aggregates.Count);
        }

        private HashSet<int> BuildWatchLookup(AppVisConfiguration configuration)
        {
            var keepWatches = new HashSet<int>();
            // The lookup is rebuilt from scratch for every configuration, so address/interface
            // pairs no longer configured stop matching records.
            watchLookup.Clear();
            foreach (var watch in configuration.Watches)
            {
                var key = watchKeyFactory.Create(watch);
                if (!watchLookup.TryGetValue(key, out var existingWatches))
                {
                    existingWatches = new List<int>();
                    watchLookup.Add(key, existingWatches);
                }
                // Duplicate entries for the same id and key are collapsed, so a record updates a
                // watch once per interface direction.
                if (!existingWatches.Contains(watch.WatchId))
                {
                    existingWatches.Add(watch.WatchId);
                }
                keepWatches.Add(watch.WatchId);
            }
            return keepWatches;
        }

        private static byte DscpFromTos(byte tos)
        {
            // For example, TOS 184 (binary 10111000) AND 252 stays 184, and shifting right by two
            // gives 46.
            byte dscp = (byte) ((tos & 252) >> 2);
            return dscp;
        }

        private static void LogConfiguration(AppVisConfiguration configuration)
        {
            log.InfoFormat("Interval: {0}", configuration.Interval);
            log.InfoFormat("Total Watches: {0}", configuration.Watches.Count);
            // The per-watch lines are skipped when info logging is off, avoiding one formatting
            // call per watch.
            if (!log.IsInfoEnabled)
            {
                return;
            }
            foreach (var watch in configuration.Watches)
            {
                log.InfoFormat("WatchId: {0} Address: {1} Interface: {2}", watch.WatchId, watch.Address, watch.InterfaceIndex);
            }
        }

        private static void LogDiscoveredApplications(IEnumerable<DiscoveredApplication> applications)
        {
            if (!log.IsInfoEnabled)
            {
                return;
            }
            foreach (var application in applications)
            {
                log.InfoFormat("{0},{1},{2},{3},{4}", application.WatchId, application.ApplicationId, application.Timestamp, application.Volume, application.Dscp);
            }
        }
        
        private void RemoveWatches(IEnumerable<int> keepWatches)
        {
            // remove watches no longer in the list
            var removeWatches = aggregates.Keys.Except(keepWatches).ToList();
            foreach (var watchId in removeWatches)
            {
                aggregates.Remove(watchId);
            }
        }
        
        private void RequestConfiguration()
        {
            log.DebugFormat("Requesting configuration");
            gateway.Send("ApplicationDiscoveryConfigurationRequest", TimeSpan.FromMinutes(10));
        }

        private IReadOnlyList<int> GetWatches(System.Net.IPAddress address, int interfaceIndex)
        {
            var key = new WatchKey(address, interfaceIndex);
            // Returns a copy, or an empty list for an unconfigured key, so callers never receive
            // null.
            return watchLookup.TryGetValue(key, out var value)
                       ? value.ToList()
                       : new List<int>();
        }

        private bool IsSendInterval(Interval interval)
        {
            var intervalSinceLastSend = interval.End - lastSend;
            // The boundary is inclusive: elapsed time exactly equal to sendInterval triggers a
            // send.
            return intervalSinceLastSend >= sendInterval;
        }
        
        private void SendDiscoveredApplications()
        {
            log.Info("Sending discovered applications: ");
            log.InfoFormat("LocationId,ApplicationId,Timestamp,Volume,DSCP");
            // Every watch is visited, but only watches with at least one aggregate produce a
            // message, one message per watch.
            foreach (var watch in aggregates)
            {
                var watchId = watch.Key;
                var applicationAggregates = watch.Value;

                var discoveredApplications = applicationAggregates.Select(applicationAggregate => new DiscoveredApplication
                                                                                                       {
                                                                                                           ApplicationId = applicationAggregate.Key.ApplicationIdentifier.ToLong(),
                                                                                                           Dscp = applicationAggregate.Key.Dscp,
                                                                                                           WatchId = watchId,
                                                                                                           Timestamp = applicationAggregate.Value.Timestamp,
                                                                                                           Volume = applicationAggregate.Value.Volume
                                                                                                       }).ToList();

                // log the discovered applications        
                LogDiscoveredApplications(discoveredApplications);

                if (discoveredApplications.Count > 0)
                {
                    // send discovered applications
                    var discoveredApplicationMessage = new DiscoveredApplications
                                                           {
                                                               Applications = discoveredApplications
                                                           };

                    gateway.Send(discoveredApplicationMessage);
                    
                    // clear the cache
                    applicationAggregates.Clear();
                }
            }
        }

        private void UpdateApplication(int watchId, ApplicationKey applicationKey, long octets)
        {
            // Watch ids without an aggregates entry are ignored.
            if (!aggregates.TryGetValue(watchId, out var applications))
            {
                return;
            }

            if (!applications.TryGetValue(applicationKey, out var aggregate))
            {
                // Timestamp records when the first bytes for this key arrived since the watch was
                // added or last sent, and later updates only add volume.
                var currentTime = dateTimeFactory.UtcNow;
                aggregate = new Aggregate
                {
                    Timestamp = currentTime
                };
                applications.Add(applicationKey, aggregate);
            }

            aggregate.Volume += octets;
        }
    }
}

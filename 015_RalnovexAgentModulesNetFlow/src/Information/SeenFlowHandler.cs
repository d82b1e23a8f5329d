/*
 * Tracks which exporter address and SNMP interface pairs appear as input or output interfaces in
 * incoming flow records, and reports new or updated pairs through the gateway. Configure only
 * stores a pending configuration. OnSchedule applies it, requests configuration on its first call
 * and afterwards when the ten-minute check holds, and sends on the fifteen-minute check. Handle
 * does nothing until an applied configuration enables it. Records live in a set keyed by address
 * and interface, so repeated sightings refresh one record's LastSeen.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Ralnovex.Common.Utils.Adapters;
using TorteTro;
using Ralnovex.NetFlow.Contracts;
using Ralnovex.NetFlow.Contracts.Data;
using Ralnovex.NetFlow.Contracts.Information;
using FieldType = TorteTro.FieldType;

namespace Ralnovex.Agent.Modules.NetFlow.Information
{
    public sealed class SeenFlowHandler : IPacketHandler<SeenFlowConfiguration>
    {
        /// <summary>
        /// The comparer makes address plus interface the identity, so Add and TryGetValue ignore
        /// the timestamps.
        /// </summary>
        private readonly HashSet<FlowRecord> flows;
        private readonly IGateway gateway;
        private readonly IDateTimeFactory dateTimeFactory;
        private bool initialized;
        private SeenFlowConfiguration pendingConfiguration;
        /// <summary>
        /// False by default, so packets are ignored until a configuration enables the handler.
        /// </summary>
        private bool enabled;

        public SeenFlowHandler(IGateway gateway, IDateTimeFactory dateTimeFactory)
        {
            this.gateway = gateway ?? throw new ArgumentNullException(nameof(gateway));
            this.dateTimeFactory = dateTimeFactory ?? throw new ArgumentNullException(nameof(dateTimeFactory));

            flows = new HashSet<FlowRecord>(new FlowRecordEqualityComparer());
            initialized = false;
        }

        public void Configure(SeenFlowConfiguration configuration)
        {
            // Storing null discards any configuration still pending, and ApplyConfiguration
            // ignores a null value.
            pendingConfiguration = configuration;
        }

        public void Handle(Packet packet)
        {
            if (enabled)
            {
                UpdateFlows(packet);
            }
        }

        public void OnSchedule(Interval interval)
        {
            // Runs before the request and send steps, so a toggle clears the flows before any are
            // sent.
            ApplyConfiguration();

            // The first call always requests configuration, whatever the interval.
            if (!initialized)
            {
                RequestConfiguration();
                initialized = true;
            }
            else if (IsConfigurationInterval(interval))
            {
                RequestConfiguration();
            }

            if (IsSendInterval(interval))
            {
                SendFlows();
            }
        }

        private void ApplyConfiguration()
        {
            // A configuration that keeps the current Enabled value changes nothing.
            if (pendingConfiguration == null || enabled == pendingConfiguration.Enabled)
            {
                return;
            }

            enabled = pendingConfiguration.Enabled;
            // Flows are dropped on both enabling and disabling, so a re-enabled handler starts
            // empty and reports every pair as new.
            flows.Clear();

            pendingConfiguration = null;
        }

        public void OnTemplate(Template template)
        {
            // Do nothing
        }

        public static bool IsConfigurationInterval(Interval interval)
        {
            return interval.IsEndOfMinutes(10);
        }

        private static bool IsSendInterval(Interval interval)
        {
            return interval.IsEndOfMinutes(15);
        }
        
        private void RequestConfiguration()
        {
            gateway.Send("SeenFlowConfigurationRequest", NetflowConstants.SeenFlow.ConfigurationRequestInterval);
        }

        private void RemoveFlows(IEnumerable<FlowRecord> records)
        {
            foreach (var record in records)
            {
                flows.Remove(record);
            }
        }

        private void SendFlows()
        {
            var currentTime = dateTimeFactory.UtcNow;
            var expiredFlows = new List<FlowRecord>();
            var sendFlows = new List<FlowRecord>();

            foreach (var flowRecord in flows)
            {
                // Expiry is checked first, so a pair unseen for a day is dropped even if it was
                // never sent.
                if (flowRecord.IsExpired(currentTime))
                {
                    expiredFlows.Add(flowRecord);
                }
                else if (flowRecord.IsSendRequired(currentTime))
                {
                    // Setting LastSent makes IsNew false and restarts the six-hour update clock
                    // for this record.
                    flowRecord.LastSent = currentTime;
                    sendFlows.Add(flowRecord);
                }
            }

            // Removal waits until after the loop because changing the HashSet while enumerating it
            // would throw.
            RemoveFlows(expiredFlows);
            SendFlows(sendFlows);
        }

        private void SendFlows(IEnumerable<FlowRecord> records)
        {
            var flowDtos = records.Select(record => record.ToDto()).ToList();
            // No message is sent when no record is due.
            if (flowDtos.Count == 0)
            {
                return;
            }

            var message = new SeenFlows {Flows = flowDtos};
            gateway.Send(message);
        }

        private static FlowRecord ToFlowRecord(DataRecord record, FieldType interfaceField, IPAddress address, DateTime date)
        {
            if (!record.TryGetValue(interfaceField, out var interfaceValue))
            {
                return null;
            }

            return new FlowRecord
            {
                Address = address,
                Interface = (int)(uint)interfaceValue,
                LastSeen = date,
                FirstSeen = date
            };
        }

        private void UpdateFlows(Packet packet)
        {
            // Read once per packet, so every record in the packet shares one LastSeen value.
            var currentTime = dateTimeFactory.UtcNow;

            // Extract the relevant records from the packet
            var records = packet.FlowSets.OfType<DataFlowSet>().SelectMany(flowset => flowset);

            // Loop the records and update the flows
            foreach (var record in records)
            {
                UpdateFlows(record, currentTime, packet.Header.Source.EndPoint.Address);
            }
        }

        private void UpdateFlows(DataRecord record, DateTime currentTime, IPAddress address)
        {
            // One record can yield two pairs, one for each interface field present, and a missing
            // field only skips that direction.
            var input = ToFlowRecord(record, FieldType.INPUT_SNMP, address, currentTime);
            if (input != null)
            {
                UpdateFlows(input);
            }

            var output = ToFlowRecord(record, FieldType.OUTPUT_SNMP, address, currentTime);
            if (output != null)
            {
                UpdateFlows(output);
            }
        }

        private void UpdateFlows(FlowRecord flowRecord)
        {
            // TryGetValue returns the stored instance, so only its LastSeen is refreshed while
            // FirstSeen and LastSent are kept, and the new instance is discarded.
            if (flows.TryGetValue(flowRecord, out var existingFlowRecord))
            {
                existingFlowRecord.LastSeen = flowRecord.LastSeen;
                return;
            }

            flows.Add(flowRecord);
        }
    }
}

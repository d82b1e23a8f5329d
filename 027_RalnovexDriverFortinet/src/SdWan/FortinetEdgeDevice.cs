/*
 * Describes an autodiscovered SD-WAN edge device with its interfaces, tunnels, watches and
 * location, and decides whether a newly discovered copy differs from the stored one. Interfaces
 * and tunnels are serialized through private readonly fields, while the public views are ignored
 * by JSON. Watches and IsSlaveDevice are not serialized at all. Equality adds interface, tunnel,
 * location and watch comparison to the base Host check. The tunnel comparison also logs each
 * added, removed or changed tunnel when debug logging is on.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Ralnovex.Driver.Attributes;
using Ralnovex.Driver.Network;
using Ralnovex.Driver.Samples;
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Ralnovex.Driver.Fortinet.SdWan
{
    [Manufacturer(Name = "Fortinet")]
    [DeviceCategory(Category = DeviceCategory.Sdwan)]
    [AutoDiscovered]
    [JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
    public sealed class FortinetEdgeDevice : FortinetDevice, INetworkDevice, ILocatable, IPollable
    {
        /// <summary>
        /// Both constructors create these collections, so they are never null after construction.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        [JsonProperty("interfaces")] readonly NetworkInterfaceCollection interfaces;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        [JsonProperty("tunnels")] readonly TunnelCollection tunnels;
        
        public FortinetEdgeDevice()
        {
            interfaces = new NetworkInterfaceCollection();
            tunnels = new TunnelCollection();
            Watches = new WatchCollection();
        }

        public FortinetEdgeDevice(string id)
            : base(id)
        {
            interfaces = new NetworkInterfaceCollection();
            tunnels = new TunnelCollection();
            Watches = new WatchCollection();
        }

        [JsonIgnore]
        public NetworkInterfaceCollection Interfaces => interfaces;

        [JsonIgnore]
        public TunnelCollection Tunnels => tunnels;

        /// <summary>
        /// A get-only property with JsonIgnore, so it is created empty by the constructor and is
        /// never restored from JSON.
        /// </summary>
        [JsonIgnore]
        public WatchCollection Watches { get; }

        public sealed override string Hostname { get; set; }

        public Location Location { get; set; }

        [JsonIgnore]
        public bool IsSlaveDevice { get; set; }

        private static readonly ILog log = LogManager.GetLogger("FortinetEdgeDevice");

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            return this == obj || obj is FortinetEdgeDevice p && Equals(p);
        }

        /// <summary>
        /// Treats two null lists as equal and a single null as unequal. Otherwise it builds the
        /// symmetric difference and reports equality only when that difference is empty.
        /// </summary>
        private bool Equals(
            IList<Tunnel> oldTunnels,
            IList<Tunnel> newTunnels)
        {
            if (oldTunnels == null && newTunnels == null)
            {
                return true;
            }

            if (oldTunnels == null || newTunnels == null)
            {
                return false;
            }

            var difference = oldTunnels.SymmetricDifference(newTunnels).ToList();
            bool tunnelsUpdated = difference.Any();
            // The per-tunnel log output is built only when debug logging is enabled and something
            // differs.
            if (log.IsDebugEnabled && tunnelsUpdated)
            {
                log.DebugFormat("Tunnels modified on {0}", Name);
                // ToDictionary throws on a repeated tunnel Id, but this runs only in this debug
                // branch.
                var oldById = oldTunnels.ToDictionary(t => t.Id);
                var newById = newTunnels.ToDictionary(t => t.Id);
                foreach (var diff in difference)
                {
                    // An Id found in both lists is logged as UPDATED, one found only in the old
                    // list as DELETED, and one found only in the new list as NEW.
                    if (oldById.TryGetValue(diff.Id, out var dOld) && newById.TryGetValue(diff.Id, out var dNew))
                    {
                        log.DebugFormat("UPDATED {0} {1} ({2}) to {3}", dNew.Id, dNew.Name, dNew.Status,
                            dNew.DestinationId);
                    }
                    else if (oldById.TryGetValue(diff.Id, out var d))
                    {
                        log.DebugFormat("DELETED: {0} {1} ({2}) to {3}", d.Id, d.Name, d.Status, d.DestinationId);
                    }
                    else if (newById.TryGetValue(diff.Id, out d))
                    {
                        log.DebugFormat("NEW: {0} {1} ({2}) to {3}", d.Id, d.Name, d.Status, d.DestinationId);
                    }
                }
            }

            return !tunnelsUpdated;
        }

        /// <summary>
        /// The other device's tunnels are passed as the old list, so a tunnel present only on this
        /// instance is logged as NEW. Watches must match in the same order, element by element.
        /// </summary>
        private bool Equals(FortinetEdgeDevice other)
        {
            return base.Equals(other) && Interfaces.SequenceEquivalent(other.interfaces)
                                      && Equals(other.tunnels, Tunnels)
                                      && Equals(Location, other.Location) &&
                                      Watches.SequenceEqual(other.Watches);
        }
    }
}

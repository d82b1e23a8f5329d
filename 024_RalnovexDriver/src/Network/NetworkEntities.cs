/*
 * Models the interfaces, tunnels, ports and performance tests that a network device reports. Each
 * entity's id is set once in its constructor and cannot change. IdentifiableCollection keys items
 * by that id. Each concrete collection clones itself by sending every item through JSON and back.
 * The interface and tunnel clones can then drop their nested performance tests. CellularDetails
 * and Sim hold a gateway's list of SIMs.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Newtonsoft.Json;

namespace Ralnovex.Driver.Network
{
    /// <summary>
    /// An uplink or cellular interface of a network device.
    /// </summary>
    public sealed class NetworkInterface : IIdentifiable
    {
        public NetworkInterface(string id)
        {
            Validate.Id(id);
            Id = id;
            // Speed and PerformanceTests start non-null, so callers can fill them in without null
            // checks.
            Speed = new Speed();
            PerformanceTests = new PerformanceTestCollection();
        }

        public string Id { get; }

        public string Name { get; set; }

        public int? Index { get; set; }

        public string Address { get; set; }

        /// <summary>
        /// [JsonProperty] lets the serializer use the private setter, so Speed survives the JSON
        /// round trip the collection clones use.
        /// </summary>
        [JsonProperty]
        public Speed Speed { get; private set; }

        public NetworkInterfaceStatus Status { get; set; }

        public NetworkInterfaceType InterfaceType { get; set; }

        /// <summary>
        /// Nullable here, unlike Tunnel.PollInterval.
        /// </summary>
        public TimeSpan? PollInterval { get; set; }

        public bool IsApiPolled { get; set; }

        public PerformanceTestCollection PerformanceTests { get; }
    }

    /// <summary>
    /// A tunnel from a device to another (DestinationId).
    /// </summary>
    public sealed class Tunnel : IIdentifiable
    {
        public Tunnel(string id)
        {
            Validate.Id(id);
            Id = id;
            PerformanceTests = new PerformanceTestCollection();
        }

        public string Id { get; }

        public string Name { get; set; }

        public string DestinationId { get; set; }

        public TunnelStatus Status { get; set; }

        /// <summary>
        /// Not nullable, so an unset value is TimeSpan.Zero.
        /// </summary>
        public TimeSpan PollInterval { get; set; }

        public string Tag { get; set; }

        public PerformanceTestCollection PerformanceTests { get; }
    }

    /// <summary>
    /// A performance test over an interface or tunnel; its id is given, or is the JSON of an API
    /// key object.
    /// </summary>
    public sealed class PerformanceTest : IIdentifiable, ILinkable
    {
        /// <summary>
        /// Marks this constructor for reading JSON, since the object overload also takes a single
        /// argument.
        /// </summary>
        [JsonConstructor]
        public PerformanceTest(string id)
        {
            Validate.Id(id);
            Id = id;
        }

        /// <summary>
        /// The id is the JSON text of apiKey. For example, new { a = 1 } gives the id {"a":1}. A
        /// string held in an object variable comes here and becomes a quoted JSON string, not the
        /// raw text.
        /// </summary>
        public PerformanceTest(object apiKey) : this(JsonConvert.SerializeObject(apiKey))
        {
        }

        public string Id { get; }

        public string Name { get; set; }

        public string From { get; set; }

        public string To { get; set; }

        public string FromHost { get; set; }

        public string ToHost { get; set; }

        public PerformanceTestType Type { get; set; }

        public TimeSpan PollInterval { get; set; }

        public Uri Link { get; set; }
    }

    /// <summary>
    /// A switch port.
    /// </summary>
    public sealed class Port : IIdentifiable
    {
        public Port(string id)
        {
            Validate.Id(id);
            Id = id;
        }

        public string Id { get; }

        public string Name { get; set; }

        public int Index { get; set; }

        public bool IsUplink { get; set; }

        /// <summary>
        /// Starts non-null but has a public setter, so unlike NetworkInterface.Speed it can be
        /// replaced, even with null.
        /// </summary>
        public Speed Speed { get; set; } = new Speed();
    }

    /// <summary>
    /// Items keyed by their id.
    /// </summary>
    public abstract class IdentifiableCollection<T> : KeyedCollection<string, T> where T : IIdentifiable
    {
        protected override string GetKeyForItem(T item) => item.Id;

        /// <summary>
        /// Uses the key dictionary when it can. KeyedCollection builds that dictionary only once
        /// items are added.
        /// </summary>
        public bool TryGetValue(string id, out T item)
        {
            if (id != null && Dictionary != null)
            {
                return Dictionary.TryGetValue(id, out item);
            }

            // Handles a collection whose dictionary does not exist yet, and a null id, which
            // Dictionary.TryGetValue would reject. The search is linear.
            item = this.FirstOrDefault(candidate => candidate.Id == id);
            return item != null;
        }

        /// <summary>
        /// Add throws on a duplicate id. Items added before the duplicate stay in the collection.
        /// </summary>
        public void AddRange(IEnumerable<T> items)
        {
            foreach (var item in items)
            {
                Add(item);
            }
        }

        /// <summary>
        /// Copies of the items, made through their JSON.
        /// </summary>
        protected IEnumerable<T> CloneItems() => this.Select(item => JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(item)));
    }

    public sealed class PerformanceTestCollection : IdentifiableCollection<PerformanceTest>
    {
        public PerformanceTestCollection Clone()
        {
            var clone = new PerformanceTestCollection();
            clone.AddRange(CloneItems());
            return clone;
        }
    }

    public sealed class NetworkInterfaceCollection : IdentifiableCollection<NetworkInterface>
    {
        public NetworkInterfaceCollection Clone(bool includePerformanceTests = true)
        {
            var clone = new NetworkInterfaceCollection();
            clone.AddRange(CloneItems());
            // The tests are copied along with their parent and then cleared from the copies. The
            // source items keep their tests.
            if (!includePerformanceTests)
            {
                foreach (var networkInterface in clone)
                {
                    networkInterface.PerformanceTests.Clear();
                }
            }

            return clone;
        }
    }

    public sealed class TunnelCollection : IdentifiableCollection<Tunnel>
    {
        public TunnelCollection Clone(bool includePerformanceTests = true)
        {
            var clone = new TunnelCollection();
            clone.AddRange(CloneItems());
            if (!includePerformanceTests)
            {
                foreach (var tunnel in clone)
                {
                    tunnel.PerformanceTests.Clear();
                }
            }

            return clone;
        }
    }

    public sealed class PortCollection : IdentifiableCollection<Port>
    {
        public PortCollection Clone()
        {
            var clone = new PortCollection();
            clone.AddRange(CloneItems());
            return clone;
        }
    }

    /// <summary>
    /// The cellular side of a gateway: its SIMs.
    /// </summary>
    public sealed class CellularDetails
    {
        public CellularDetails()
        {
            // Starts empty. The property has no setter, so callers change this one list in place.
            Sims = new List<Sim>();
        }

        public List<Sim> Sims { get; }
    }

    public sealed class Sim
    {
        /// <summary>
        /// The ICCID is stored as given, without the Validate.Id call the other entities make.
        /// </summary>
        public Sim(string iccid)
        {
            Iccid = iccid;
        }

        public string Iccid { get; }
    }
}

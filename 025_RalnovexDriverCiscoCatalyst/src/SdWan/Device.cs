/*
 * Models a routing device that holds interface, tunnel and watch collections, created by both
 * constructors so they are non-null once built. The interface and tunnel collections are
 * serialized through their private fields under fixed names, with the public getters excluded. The
 * watches are not serialized at all. Equality adds collection and location checks on top of the
 * base comparison.
 */
using System.Diagnostics;
using System.Linq;
using Ralnovex.Driver.Attributes;
using Ralnovex.Driver.Network;
using Ralnovex.Driver.Samples;
using Newtonsoft.Json;

namespace Ralnovex.Driver.CiscoCatalyst.SdWan;

[AutoDiscovered]
[DeviceCategory(Category = DeviceCategory.Routing)]
[JsonObject(NamingStrategyType = typeof(Newtonsoft.Json.Serialization.CamelCaseNamingStrategy))]
[Manufacturer(Name = "CiscoCatalyst")]
public sealed class Device : Ralnovex.Driver.Device, ICiscoCatalystDevice, INetworkDevice, IPollable
{
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    [JsonProperty("interfaces")]
    private readonly NetworkInterfaceCollection interfaces;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    [JsonProperty("tunnels")]
    private readonly TunnelCollection tunnels;

    [JsonIgnore]
    public NetworkInterfaceCollection Interfaces => interfaces;

    [JsonIgnore]
    public TunnelCollection Tunnels => tunnels;

    public Device()
    {
        this.interfaces = new NetworkInterfaceCollection();
        this.tunnels = new TunnelCollection();
        this.Watches = new WatchCollection();
    }

    public Device(string id) : base(id)
    {
        this.interfaces = new NetworkInterfaceCollection();
        this.tunnels = new TunnelCollection();
        this.Watches = new WatchCollection();
    }

    public int CpuCount { get; set; }
    public HostDetails Host { get; set; }
    public string Hostname { get; set; }
    public Location Location { get; set; }

    [JsonIgnore]
    public WatchCollection Watches { get; }

    /// <summary>
    /// Only base state is hashed. Equals requires base.Equals to pass, so devices it treats as
    /// equal still land on the same hash whenever the base pair agrees.
    /// </summary>
    public override int GetHashCode()
    {
        return base.GetHashCode();
    }

    public override bool Equals(object obj)
    {
        if (object.ReferenceEquals(this, obj)) { return true; }
        return obj is Device d && Equals(d);
    }

    public void SetHost(HostDetails host)
    {
        this.Host = host;
    }

    private bool Equals(Device other)
    {
        // Interfaces and tunnels compare as sets: an empty symmetric difference means the same
        // members in any order. Watches must match in the same order. object.Equals lets two null
        // locations match.
        return base.Equals(other) &&
            !Interfaces.SymmetricDifference(other.Interfaces).Any() &&
            !Tunnels.SymmetricDifference(other.Tunnels).Any() &&
            object.Equals(Location, other.Location) &&
            this.Watches.SequenceEqual(other.Watches);
    }
}

/*
 * Models a discovered wireless access point that adds host details and a location to its base
 * type, serializes with camel-case names and compares by value over the base state plus those two
 * properties.
 */
using System;
using Ralnovex.Driver.Attributes;
using Newtonsoft.Json;

namespace Ralnovex.Driver.Extreme
{
  [AutoDiscovered]
  [ManufacturerAttribute(Name = "Extreme")]
  [DeviceCategory(Category = DeviceCategory.WAP)]
  [JsonObject(NamingStrategyType = typeof(Newtonsoft.Json.Serialization.CamelCaseNamingStrategy))]
  public sealed class AccessPoint : Network.WirelessAccessPoint, IDeviceInformation, ILocatable
  {
    public AccessPoint()
    {
    }

    public AccessPoint(string id)
      : base(id)
    {
    }

    public HostDetails Host { get; set; }

    public Location Location { get; set; }

    public override bool Equals(object obj)
    {
      if (ReferenceEquals(this, obj))
      {
        return true;
      }

      AccessPoint child = obj as AccessPoint;

      return child != null && Equals(child);
    }

    /// <summary>
    /// Only the base state feeds the hash, so Host and Location can change without changing it.
    /// </summary>
    public override int GetHashCode()
    {
      return base.GetHashCode();
    }

    /// <summary>
    /// Static object.Equals handles a null Host or Location on either side.
    /// </summary>
    private bool Equals(AccessPoint other)
    {
      return
        base.Equals(other) &&
        Equals(Host, other.Host) &&
        Equals(Location, other.Location);
    }
  }
}

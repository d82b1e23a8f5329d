/*
 * Discovers the access points behind an Extreme controller: it logs in, checks API permissions,
 * lists devices whose function is AP and returns a clone of the controller with them as children.
 * Each device becomes an AccessPoint with host details and a location named from its location
 * path. Watches from the previous controller and its children are copied onto the new tree, and
 * logout runs at the end whatever the outcome.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Ralnovex.Driver.Discovery;
using Ralnovex.Driver.Extreme.Api;
using Ralnovex.Driver.Samples;

namespace Ralnovex.Driver.Extreme
{
  internal sealed class Discovery : global::Ralnovex.Driver.Discovery.Discovery
  {
    private readonly IExtremeApi api;
    private readonly Controller current;

    public Discovery(Controller current, IExtremeApi api)
      : base(current.Name)
    {
      this.current = current;
      this.api = api ?? throw new ArgumentNullException(nameof(api));
    }

    /// <summary>
    /// Returns null on failed login, missing permissions or any exception, including cancellation,
    /// which is caught and logged here; the finally block still logs out under its own timeout.
    /// </summary>
    protected override async Task<IDevice> DiscoverAsync(CancellationToken cancellationToken)
    {
      try
      {
        if (!await api.LoginAsync(current, cancellationToken))
        {
          log.WarnFormat("Could not login user: {0}", current.UserName);
          return null;
        }

        if (!await api.CheckPermissionsAsync(current.UserName, log, cancellationToken))
        {
          return null;
        }

        Controller result = Clone.Device(current, false);
        var wireless = await QueryWapsAsync(current.IncludeSimulatedDevices, cancellationToken);
        result.Children.Add(wireless);
        // Must run after the new children are added, since each of them is looked up by Id in the
        // previous controller.
        CopyChildWatches(current, result);
        return result;
      }
      catch (Exception ex)
      {
        log.Error("Error during discovery", ex);
        return null;
      }
      finally
      {
        await api.LogoutAsync();
      }
    }

    private static void CopyChildWatches(Controller from, Controller to)
    {
      foreach (var child in to.Children.OfType<IDevice>())
      {
        if (child is IPollable pollable && from.Children.TryGetValue(child.Id, out IDevice c) && c is IPollable p)
        {
          pollable.Watches.AddRange(p.Watches);
        }
      }

      to.Watches.AddRange(from.Watches);
    }

    private static bool IsWap(Api.Device device)
    {
      return device.DeviceFunction.Equals("AP", StringComparison.OrdinalIgnoreCase);
    }

    private async Task<List<AccessPoint>> QueryWapsAsync(bool includeSimulated, CancellationToken cancellationToken)
    {
      // A null device list becomes an empty one, so discovery then yields a controller with no
      // access points.
      var devices = (await api.ListDevicesAsync(new[] { ListDevicesView.Detail, ListDevicesView.Location }, cancellationToken))?.Where(IsWap).ToList() ?? new List<Api.Device>(0);

      // Simulated devices are dropped unless includeSimulated is set; a missing hostname falls
      // back to the numeric Id.
      return devices.Where(device => includeSimulated || !device.Simulated).Select(device => new AccessPoint(device.Id.ToString())
      {
        Name = device.Hostname?.Trim() ?? device.Id.ToString(),
        Enabled = true,
        MacAddress = device.MacAddress?.Trim(),
        Host = ToHostDetails(device),
        Location = ToLocation(device),
      }).ToList();
    }

    private static Location ToLocation(Api.Device device)
    {
      // LocationId 0 is treated as no location, so the device gets its own location keyed and
      // named by hostname or Id.
      if (device.LocationId == 0)
      {
        string defaultLocation = device.Hostname?.Trim() ?? device.Id.ToString();
        return new Location(defaultLocation)
        {
          Name = defaultLocation,
        };
      }

      string locationId = device.LocationId.ToString();

      string name;

      if (device.Locations == null || device.Locations.Count == 0)
      {
        name = locationId;
      }
      else
      {
        ICollection<string> locations = device.Locations.Select(l => l.Name).ToList();

        // A final segment longer than 100 characters is cut to its first 100 and used alone.
        if (locations.Last().Length > 100)
        {
          name = locations.Last().Substring(0, 100);
        }
        else
        {
          int characterCount = 0;

          List<string> keep = new List<string>();

          // Walks from the deepest segment upward, counting one separator for every segment but
          // the first; e.g. Global, Building A, Floor 1 costs 7+1, 10+1 and 6, totalling 25,
          // within 100, and reverses to Global\Building A\Floor 1. Since the count only grows,
          // once 100 is passed every higher segment is dropped, keeping a trailing part of the
          // path.
          for (int i = locations.Count - 1; i >= 0; i--)
          {
            string location = locations.ElementAt(i);

            int length = i != 0 ? 1 : 0;
            characterCount += location.Length + length;

            if (characterCount <= 100)
            {
              keep.Add(location);
            }
          }

          keep.Reverse();

          name = string.Join("\\", keep);
        }
      }

      return new Location(locationId)
      {
        Name = name,
      };
    }

    private static HostDetails ToHostDetails(Api.Device device)
    {
      var details = new HostDetails();

      details.Description = device.Description?.Trim() ?? string.Empty;
      details.Licenses = null;
      details.Model = device.ProductType?.Trim() ?? string.Empty;
      details.Name = device.Hostname?.Trim() ?? device.Id.ToString();
      details.Serial = device.SerialNumber?.Trim() ?? string.Empty;
      details.IP = !string.IsNullOrEmpty(device.IP) ? device.IP?.Trim() : device.IPv6Address?.Trim();
      details.Versions = device.SoftwareVersion != null ? new List<string> { device.SoftwareVersion?.Trim() } : new List<string>();

      return details;
    }
  }
}

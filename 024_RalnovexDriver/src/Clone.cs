/*
 * Deep-copies devices by round-tripping them through Json.NET, and copies interface, tunnel and
 * performance-test collections between devices. The Device overloads write type names on every
 * object so the copy is rebuilt as the same concrete types. They use CloneContractResolver to
 * bring Children and Watches into the JSON when asked. The Interfaces, Tunnels and
 * PerformanceTests overloads find the source device in controller.Children by the target's Id.
 * They replace the target's collection with copies, and do nothing when no child with that Id and
 * type exists.
 */
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using Newtonsoft.Json;
using Ralnovex.Driver.Attributes;
using Ralnovex.Driver.Network;
namespace Ralnovex.Driver
{
    /// <summary>
    /// Static type containing methods for cloning various <see cref="INameable"/> types.
    /// </summary>
    public static class Clone
    {
        public static T Device<T>([CanBeNull] T device, bool includeChildren = true, bool includeWatches = true) where T : class, IDevice
        {
            if (device == null)
            {
                return default(T);
            }

            // TypeNameHandling.All writes a $type entry so the concrete device type survives the
            // round trip. ReadAhead lets that metadata be found even when it is not the first
            // property. The copy keeps the original Id because Device serializes its private id
            // field.
            var settings = new JsonSerializerSettings
                                {
                                    ContractResolver = new CloneContractResolver(includeChildren, includeWatches),
                                    Formatting = Formatting.None,
                                    TypeNameHandling = TypeNameHandling.All,
                                    MetadataPropertyHandling = MetadataPropertyHandling.ReadAhead
                                };

            var json = JsonConvert.SerializeObject(device, Formatting.None, settings);

            return JsonConvert.DeserializeObject<T>(json, settings);
        }

        public static IList<T> Device<T>([CanBeNull] IList<T> devices, bool includeChildren = true, bool includeWatches = true) where T : IDevice
        {
            if (devices == null)
            {
                return null;
            }

            var settings = new JsonSerializerSettings
                                {
                                    ContractResolver = new CloneContractResolver(includeChildren, includeWatches),
                                    Formatting = Formatting.None,
                                    TypeNameHandling = TypeNameHandling.All,
                                    MetadataPropertyHandling = MetadataPropertyHandling.ReadAhead
                                };

            var json = JsonConvert.SerializeObject(devices, Formatting.None, settings);

            // Deserializing to the runtime type of the input list, rather than to IList<T>, gives
            // back the same kind of list that was passed in.
            return (IList<T>)JsonConvert.DeserializeObject(json, devices.GetType(), settings);
        }

        /// <summary>
        /// Creates a deep copy of the devices collection. 
        /// </summary>
        public static IEnumerable<IDevice> Device(IList<IDevice> devices, DeviceCategory deviceCategory,
            bool includeChildren = true, bool includeWatches = true)
        {
            // Devices of another category are dropped; a device type without
            // DeviceCategoryAttribute counts as None. ToList makes the copies once, at call time,
            // instead of on each enumeration.
            return
                devices.Where(device => device.GetCategory() == deviceCategory)
                    .Select(device => Device(device, includeChildren, includeWatches))
                    .ToList();
        }

        public static void Interfaces<T>(IDevice controller, IEnumerable<T> to) where T: IDevice, INetworkDevice
        {
            foreach (var device in to)
            {
                // Called without the flag, so every device here copies its interfaces with
                // includePerformanceTests true.
                Interfaces(controller, device);
            }
        }

        public static void Interfaces<T>(IDevice controller, T to, bool includePerformanceTests = true) where T : IDevice, INetworkDevice
        {
            if (!controller.Children.TryGetValue(to.Id, out T from))
            {
                return;
            }

            // The copies are made before the target is cleared, so even when the controller's
            // child is the target object itself its interfaces are not lost.
            var cloned = from.Interfaces.Clone(includePerformanceTests);

            to.Interfaces.Clear();
            to.Interfaces.AddRange(cloned);
        }

        public static void Tunnels<T>(IDevice controller, IEnumerable<T> to) where T: IDevice, INetworkDevice
        {
            foreach (var device in to)
            {
                Tunnels(controller, device);
            }
        }

        public static void Tunnels<T>(IDevice controller, T to, bool includePerformanceTests = true) where T: IDevice, INetworkDevice
        {
            if (!controller.Children.TryGetValue(to.Id, out T from))
            {
                return;
            }

            var cloned = from.Tunnels.Clone(includePerformanceTests);

            to.Tunnels.Clear();
            to.Tunnels.AddRange(cloned);
        }

        public static void PerformanceTests<T>(IDevice controller, IEnumerable<T> to) where T: IDevice, INetworkDevice
        {
            foreach (var device in to)
            {
                PerformanceTests(controller, device);
            }
        }

        public static void PerformanceTests<T>(IDevice controller, T to) where T : IDevice, INetworkDevice
        {
            if (!controller.Children.TryGetValue(to.Id, out T from))
            {
                return;
            }

            // Only tunnels present on both devices, matched by Id, are touched. A target tunnel
            // with no source counterpart keeps its performance tests.
            foreach (var srcTunnel in from.Tunnels)
            {
                if (to.Tunnels.TryGetValue(srcTunnel.Id, out Tunnel dstTunnel))
                {
                    var cloned = srcTunnel.PerformanceTests.Clone();

                    dstTunnel.PerformanceTests.Clear();
                    dstTunnel.PerformanceTests.AddRange(cloned);
                }
            }
        }
    }
}

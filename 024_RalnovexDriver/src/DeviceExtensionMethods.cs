using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using JetBrains.Annotations;
using Ralnovex.Driver.Attributes;
using Ralnovex.Driver.Network;
using Ralnovex.Driver.Samples;
namespace Ralnovex.Driver
{
    /// <summary>
    /// Extension methods to allow the <see cref="IDevice"/> type to be cast to another device type. This
    /// is required as we don't use multiple inheritance but still want the ability to request certain device types.
    /// </summary>
    public static class DeviceExtensionMethods
    {
        public static bool Any([ItemNotNull] this IEnumerable<Watch> watches, WatchType type)
        {
            return watches.Any(watch => watch.Type == type);
        }

        [ItemNotNull]
        public static IEnumerable<Watch> Watches([ItemNotNull] this IEnumerable<IDevice> devices)
        {
            // Devices that are not pollable contribute no watches. The sequence is evaluated
            // lazily.
            return devices.OfType<IPollable>().SelectMany(pollable => pollable.Watches);
        }

        [ItemNotNull]
        public static IEnumerable<Watch> Watches([ItemNotNull] this IEnumerable<IDevice> devices, WatchType type)
        {
            return devices.OfType<IPollable>().SelectMany(pollable => pollable.Watches)
                .Where(w => w.Type == type);
        }

        /// <summary>
        /// Gets the category of this device
        /// </summary>
        public static DeviceCategory GetCategory(this IDevice device)
        {
            var type = device.GetType();

            // Inherited attributes count, so a subclass without its own attribute takes its base
            // type's category. With no attribute at all, the category is None.
            var deviceType = type.GetCustomAttribute<DeviceCategoryAttribute>(true);

            return deviceType?.Category ?? DeviceCategory.None;
        }

        /// <summary>
        /// Gets the explicit device manufacturer or if not set, the target platform manufacturer.
        /// </summary>
        public static string GetManufacturer(this IDevice device)
        {
            return ManufacturerAttribute.GetName(device.GetType());
        }

        [CanBeNull]
        public static Uri GetDeviceLink(this IDevice device)
        {
            return (device as ILinkable)?.Link;
        }

        [CanBeNull]
        public static Uri GetPerformanceTestLink(this IDevice device, string uplinkId, string performanceTestId)
        {
            // Returns null at the first missing step: not a network device, no interface with
            // uplinkId, or no test with performanceTestId.
            if (!(device is INetworkDevice networkDevice))
            {
                return null;
            }

            if (!networkDevice.Interfaces.TryGetValue(uplinkId, out NetworkInterface uplink))
            {
                return null;
            }

            if (!uplink.PerformanceTests.TryGetValue(performanceTestId, out PerformanceTest performanceTest))
            {
                return null;
            }

            return performanceTest.Link;
        }

        public static bool IsCellularGateway(this IDevice device)
        {
            return device is ICellularGateway;
        }

        /// <summary>
        /// Determines whether the specified device has links visible. If the device shows links, and the parent
        /// does not, the result will still be true i.e. device setting overrides parent setting.
        /// </summary>
        public static bool IsLinkVisible(this IDevice device, IDevice parent = null)
        {
            if (device == null)
            {
                return false;
            }

            // The device's own setting wins even when it is false, and the parent is consulted
            // only if the device has none. With neither, links are shown. For example, device
            // false and parent true gives false.
            if (device is ILinkSettings deviceLinkSettings)
            {
                return deviceLinkSettings.ShowLinks;
            }

            if (parent is ILinkSettings parentLinkSettings)
            {
                return parentLinkSettings.ShowLinks;
            }

            return true;
        }
    }
}

/*
 * Decides whether a device counts as up or alerting from its availability status, taken either
 * straight from a DTO or by looking an id up in a dictionary of availabilities. The dictionary
 * overloads delegate to the DTO overloads, and a null dictionary, an unknown id or a null DTO each
 * yield false instead of throwing.
 */
using Ralnovex.Driver.Meraki.Api.v1.Dto;
using System.Collections.Generic;

namespace Ralnovex.Driver.Meraki.SdWan
{
    internal static class DeviceAvailabilityExtensions
    {
        public static bool IsDeviceUp(this IReadOnlyDictionary<string, DeviceAvailabilityDto> deviceAvailabilities, string id)
        {
            if (deviceAvailabilities == null)
            {
                return false;
            }

            if (deviceAvailabilities.TryGetValue(id, out DeviceAvailabilityDto deviceAvailability) == false)
            {
                return false;
            }

            return deviceAvailability.IsDeviceUp();
        }

        public static bool IsDeviceUp(this DeviceAvailabilityDto deviceAvailability)
        {
            if (deviceAvailability == null)
            {
                return false;
            }

            // Alerting counts as up, so an alerting device is both up and alerting at once; every
            // other status is treated as not up.
            return deviceAvailability.Status == DeviceStatus.Online || deviceAvailability.Status == DeviceStatus.Alerting;
        }

        public static bool IsDeviceAlerting(this IReadOnlyDictionary<string, DeviceAvailabilityDto> deviceAvailabilities, string id)
        {
            if (deviceAvailabilities == null)
            {
                return false;
            }

            if (deviceAvailabilities.TryGetValue(id, out DeviceAvailabilityDto deviceAvailability) == false)
            {
                return false;
            }

            return deviceAvailability.IsDeviceAlerting();
        }

        public static bool IsDeviceAlerting(this DeviceAvailabilityDto deviceAvailability)
        {
            if (deviceAvailability == null)
            {
                return false;
            }

            return deviceAvailability.Status == DeviceStatus.Alerting;
        }
    }
}

/*
 * Keyed list of devices indexed by Id. It looks devices up by type, copies watches into another
 * collection, and reconciles itself against a fresh device list, reporting what was added,
 * replaced and removed.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using JetBrains.Annotations;
using Ralnovex.Driver.Samples;
namespace Ralnovex.Driver
{
    public sealed class DeviceCollection : KeyedCollection<string, IDevice>
    {
        [ItemNotNull]
        public IEnumerable<Watch> Watches => DeviceExtensionMethods.Watches(this);

        /// <summary>
        /// Copy any watches from this collection to another device collection.
        /// </summary>
        public void CopyWatches(DeviceCollection to)
        {
            // Only targets that are both Device and IPollable are handled. Watches are appended to
            // the target's list without clearing it first.
            foreach (var device in to.OfType<Device>())
            {
                if (device is IPollable toPollable && this.TryGetValue(device.Id, out Device fromDevice))
                {
                    if (fromDevice is IPollable fromPollable)
                    {
                        toPollable.Watches.AddRange(fromPollable.Watches);
                    }
                }
            }
        }

        public void Add(IEnumerable<IDevice> devices)
        {
            if (devices == null)
            {
                // Devices are added one at a time. A duplicate Id raises KeyedCollection's
                // ArgumentException partway through, and the devices added before it stay in.
                throw new ArgumentException(nameof(devices));
            }

            foreach (var device in devices)
            {
                Add(device);
            }
        }

        public bool TryGetValue<T>(string id, out T device) where T : IDevice
        {
            // The lookup dictionary is null until the first item is added, hence the check. A
            // device stored under the Id that is not a T also gives false.
            if (Dictionary != null && Dictionary.TryGetValue(id, out IDevice value) && value is T result)
            {
                device = result;
                return true;
            }

            device = default(T);
            return false;
        }

        public bool Update([NotNull] IEnumerable<IDevice> devices, [NotNull] out IEnumerable<IDevice> added,
            [NotNull] out IEnumerable<IDevice> updated, [NotNull] out IEnumerable<IDevice> deleted)
        {
            var changed = false;
            var addedDevices = new List<IDevice>();
            var updatedDevices = new List<IDevice>();

            // Duplicate Ids in the input make ToDictionary throw before the collection is changed.
            var deviceLookup = devices.ToDictionary(device => device.Id, device => device);

            foreach (var device in deviceLookup.Values)
            {
                if (TryGetValue(device.Id, out IDevice currentDevice))
                {
                    // For Device, Equals compares only id, Enabled and Name, so a changed
                    // Description alone keeps the stored instance and is not reported.
                    if (!device.Equals(currentDevice))
                    {
                        // Remove followed by Add moves the replacement to the end. Example: with
                        // [A, B] and input [B', C], where B' differs from B, the collection ends
                        // as [B', C]. The outputs are updated [B'], added [C] and deleted [A], and
                        // true is returned.
                        Remove(device.Id);
                        Add(device);
                        updatedDevices.Add(device);
                        changed = true;
                    }
                }
                else
                {
                    Add(device);
                    addedDevices.Add(device);
                    changed = true;
                }
            }

            // ToList takes a snapshot, so the removals below do not alter the collection being
            // enumerated. Devices added above are in deviceLookup and are kept.
            var deletedDevice = this.Where(device => !deviceLookup.ContainsKey(device.Id)).ToList();

            if (deletedDevice.Count > 0)
            {
                changed = true;
            }

            foreach (var device in deletedDevice)
            {
                Remove(device);
            }

            added = addedDevices;
            updated = updatedDevices;
            deleted = deletedDevice;

            return changed;
        }

        protected override string GetKeyForItem(IDevice item)
        {
            return item.Id;
        }
    }
}

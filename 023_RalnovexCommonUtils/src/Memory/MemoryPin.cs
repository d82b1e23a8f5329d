/*
 * Pins a set of objects through an ILockMemory for the lifetime of an instance and hands out each
 * object's fixed address. Handles are stored by the pinned object. Dispose frees them all and
 * clears the map, so lookups after disposal throw.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Ralnovex.Common.Utils.Memory
{
    public class MemoryPin : IDisposable
    {
        private readonly ILockMemory lockMemoryHandler;
        private readonly IDictionary<object, GCHandle> hashMap;

        public MemoryPin(ILockMemory lockMemory, object lockObject) : this(lockMemory, new[] { lockObject })
        {
        }

        public MemoryPin(object[] objectsToLock) : this(new LockMemory(), objectsToLock)
        {
        }

        public MemoryPin(ILockMemory lockHandler, object[] lockObjects)
        {
            lockMemoryHandler = lockHandler ?? throw new ArgumentNullException("lockHandler");

            if (lockObjects == null)
            {
                throw new ArgumentNullException("lockObjects");
            }

            if (lockObjects.Length == 0)
            {
                throw new ArgumentException("Cannot lock empty array of objects!", "lockObjects");
            }

            hashMap = new Dictionary<object, GCHandle>(lockObjects.Length);
            for (int i = 0; i < lockObjects.Length; i++)
            {
                // Allocating a pinned handle throws ArgumentException for objects with
                // non-blittable contents.
                GCHandle handle = lockMemoryHandler.LockObjectMemory(lockObjects[i]);
                // Keyed by handle.Target, the object itself, using the dictionary's default
                // equality. Passing equal objects twice makes Add throw ArgumentException.
                hashMap.Add(handle.Target, handle);
            }
        }

        public IntPtr GetPinnedMemoryPointer(object objectToLookup)
        {
            GCHandle handle;
            if (hashMap.TryGetValue(objectToLookup, out handle))
            {
                // For an array, this is the address of its first element.
                return handle.AddrOfPinnedObject();
            }

            throw new ArgumentException(
                string.Format("Unable to find {0} parameter in pinned memory list.", objectToLookup), "objectToLookup");
        }

        #region IDisposable implementation

        public void Dispose()
        {
            // Serializes Dispose calls made on the same instance.
            lock (this)
            {
                foreach (GCHandle handle in hashMap.Values)
                {
                    lockMemoryHandler.UnlockObjectMemory(handle);
                }

                hashMap.Clear();
            }
        }

        #endregion
    }
}

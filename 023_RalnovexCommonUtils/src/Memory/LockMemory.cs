/*
 * Pins an object with a pinned GCHandle so the garbage collector cannot move it. A handle is freed
 * only while it is still allocated.
 */
using System.Runtime.InteropServices;

namespace Ralnovex.Common.Utils.Memory
{
    public class LockMemory : ILockMemory
    {
        public GCHandle LockObjectMemory(object objectRefToLock)
        {
            return GCHandle.Alloc(objectRefToLock, GCHandleType.Pinned);
        }

        public void UnlockObjectMemory(GCHandle handleRefToUnlock)
        {
            if (handleRefToUnlock.IsAllocated) 
            {
                handleRefToUnlock.Free();
            }
        }
    }
}

/*
 * Locks an object's memory and returns a GCHandle, which is later passed back to unlock it.
 */
using System.Runtime.InteropServices;

namespace Ralnovex.Common.Utils.Memory
{
    public interface ILockMemory
    {
        GCHandle LockObjectMemory(object objectRefToLock);

        void UnlockObjectMemory(GCHandle handleRefToUnlock);
    }
}

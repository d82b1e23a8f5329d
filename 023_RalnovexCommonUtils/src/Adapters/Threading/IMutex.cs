/*
 * Describes a disposable mutex that is waited on with a millisecond timeout and then released.
 */
using System;

namespace Ralnovex.Common.Utils.Adapters.Threading
{
    public interface IMutex : IDisposable
    {
        bool WaitOne(int millisecondsTimeout, bool exitContext);

        void ReleaseMutex();
    }
}

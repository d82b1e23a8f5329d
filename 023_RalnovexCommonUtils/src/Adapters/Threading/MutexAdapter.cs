/*
 * Owns a System.Threading.Mutex, named or not, created from the given arguments and exposed
 * through IMutex. Disposing the adapter releases the handle.
 */
using System.Threading;

// ReSharper disable once CheckNamespace
namespace Ralnovex.Common.Utils.Adapters.Threading
{
    internal sealed class MutexAdapter : IMutex
    {
        private readonly Mutex mutex;

        public MutexAdapter(bool initiallyOwned, string name)
        {
            mutex = new Mutex(initiallyOwned, name);
        }

        public void Dispose()
        {
            mutex.Dispose();
        }

        /// <summary>
        /// Returns false when the timeout passes without getting ownership.
        /// </summary>
        public bool WaitOne(int millisecondsTimeout, bool exitContext)
        {
            return mutex.WaitOne(millisecondsTimeout, exitContext);
        }

        /// <summary>
        /// Must be called on the thread that owns the mutex, once for each successful wait.
        /// </summary>
        public void ReleaseMutex()
        {
            mutex.ReleaseMutex();
        }
    }
}

// ReSharper disable once CheckNamespace
namespace Ralnovex.Common.Utils.Adapters.Threading
{
    public sealed class MutexFactory : IMutexFactory
    {
        /// <summary>
        /// Each call creates a new MutexAdapter with its own Mutex handle, and the caller must
        /// dispose it.
        /// </summary>
        public IMutex Create(bool initiallyOwned, string name)
        {
            return new MutexAdapter(initiallyOwned, name);
        }
    }
}

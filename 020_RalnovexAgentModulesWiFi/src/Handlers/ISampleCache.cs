/*
 * Contract for a keyed store that returns the value held for a key or replaces it.
 */
namespace Ralnovex.Agent.Modules.WiFi.Handlers
{
    public interface ISampleCache<TKey, TValue>
    {
        TValue Get(TKey key);
        void Update(TKey key, TValue value);
    }
}

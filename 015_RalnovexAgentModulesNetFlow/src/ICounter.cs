/*
 * Settable long counter that can be incremented, by one by default, or reset.
 */
namespace Ralnovex.Agent.Modules.NetFlow
{
    public interface ICounter
    {
        long Value { get; set; }

        void Increment(long amount = 1);

        void Reset();
    }
}

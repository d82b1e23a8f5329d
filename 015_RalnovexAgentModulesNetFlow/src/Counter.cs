/*
 * A long counter whose every read, write, add and reset goes through Interlocked, so the receive
 * and schedule threads can share it without a lock.
 */
using System.Threading;

namespace Ralnovex.Agent.Modules.NetFlow
{
   internal sealed class Counter : ICounter
   {
      private long value;
      public long Value
      {
         get => Interlocked.Read(ref this.value);
         set => Interlocked.Exchange(ref this.value, value);
      }

      public void Increment(long amount = 1)
      {
         Interlocked.Add(ref this.value, amount);
      }

      public void Reset()
      {
         Interlocked.Exchange(ref this.value, 0);
      }
   }
}

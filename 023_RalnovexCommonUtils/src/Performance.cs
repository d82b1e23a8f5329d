/*
 * Starts a Measurement for a using block. The one-argument overload logs only when the block takes
 * over one second.
 */
using System;

namespace Ralnovex.Common.Utils
{
    public static class Performance
    {
        public static IDisposable Info(string label)
        {
            return Info(label, TimeSpan.FromSeconds(1));
        }

        public static IDisposable Info(string label, TimeSpan max)
        {
            return new Measurement(label, max);
        }
    }
}

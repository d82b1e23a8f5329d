/*
 * Declares a poller that the caller starts, stops and disposes when done.
 */
using System;

namespace Ralnovex.Driver.Samples
{
    public interface IPoller : IDisposable
    {
        void Start();

        void Stop();
    }
}

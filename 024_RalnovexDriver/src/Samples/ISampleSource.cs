/*
 * Publishes collected samples to subscribers through a single event.
 */
using System;

namespace Ralnovex.Driver.Samples
{
    public interface ISampleSource
    {
        event EventHandler<SamplesCollectedEventArgs> SamplesCollected;
    }
}

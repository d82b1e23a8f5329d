/*
 * Event payload for a batch of collected samples; the list starts empty rather than null until a
 * caller replaces it.
 */
using System;
using System.Collections.Generic;

namespace Ralnovex.Driver.Samples
{
    public sealed class SamplesCollectedEventArgs : EventArgs
    {
        public SamplesCollectedEventArgs()
        {
            Samples = new List<Sample>();
        }

        /// <summary>
        /// List of Sample instances.
        /// </summary>
        public List<Sample> Samples { get; set; }
    }
}

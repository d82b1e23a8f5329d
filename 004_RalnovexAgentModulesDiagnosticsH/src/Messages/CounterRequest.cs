using System;
using System.Runtime.Serialization;

namespace Ralnovex.Agent.Modules.Diagnostics.Messages
{
    /// <summary>
    /// Asks for a single read of a counter, answered with a CounterResult carrying the same Id.
    /// </summary>
    [Serializable]
    [DataContract]
    public sealed class CounterRequest
    {
        [DataMember]
        public int Id { get; set; }

        [DataMember]
        public CounterPath Path { get; set; }
    }
}

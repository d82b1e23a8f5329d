using System;
using System.Runtime.Serialization;

namespace Ralnovex.Agent.Modules.Diagnostics.Messages
{
    /// <summary>
    /// One counter to sample every Interval. Equal by value, as the WatchManager compares
    /// configurations to decide which watches to start and stop.
    /// </summary>
    [Serializable]
    [DataContract]
    public sealed class CounterConfiguration : IEquatable<CounterConfiguration>
    {
        [DataMember]
        public int Id { get; set; }

        [DataMember]
        public CounterPath Path { get; set; }

        [DataMember]
        public TimeSpan Interval { get; set; }

        public bool Equals(CounterConfiguration other)
        {
            return other != null && Id == other.Id && Equals(Path, other.Path) && Interval == other.Interval;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as CounterConfiguration);
        }

        public override int GetHashCode()
        {
            return Id ^ (Path?.GetHashCode() ?? 0) ^ Interval.GetHashCode();
        }
    }
}

/*
 * Keys a counter by value: equal category, name and instance compare and hash alike, which
 * CounterConfiguration's own equality relies on.
 */
using System;
using System.Runtime.Serialization;

namespace Ralnovex.Agent.Modules.Diagnostics.Messages
{
    /// <summary>
    /// A performance counter by category, name and instance; the instance may be empty.
    /// </summary>
    [Serializable]
    [DataContract]
    public sealed class CounterPath : IEquatable<CounterPath>
    {
        [DataMember]
        public string Category { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string Instance { get; set; }

        public bool Equals(CounterPath other)
        {
            return other != null && Category == other.Category && Name == other.Name && Instance == other.Instance;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as CounterPath);
        }

        public override int GetHashCode()
        {
            // Null parts hash as empty strings, so a null Instance and an empty one hash alike
            // though Equals tells them apart.
            return (Category ?? string.Empty).GetHashCode() ^ (Name ?? string.Empty).GetHashCode() ^ (Instance ?? string.Empty).GetHashCode();
        }

        public override string ToString()
        {
            // An empty or null instance drops its slash, e.g. Memory/Available Bytes, else
            // Processor/% Processor Time/_Total.
            return string.IsNullOrEmpty(Instance) ? $"{Category}/{Name}" : $"{Category}/{Name}/{Instance}";
        }
    }
}

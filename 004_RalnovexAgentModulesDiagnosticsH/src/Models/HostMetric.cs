/*
 * One named host reading, with its value kept as a string.
 */
using System;
using System.Runtime.Serialization;

namespace Ralnovex.Agent.Modules.Diagnostics.Models
{
    [Serializable]
    [DataContract]
    public sealed class HostMetric
    {
        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string Value { get; set; }
    }
}

/*
 * A serializable set of host metrics stamped with TimeStamp, each a name and string value; same
 * shape as HostMetricMessage.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Ralnovex.Agent.Modules.Diagnostics.Models;

namespace Ralnovex.Agent.Modules.Diagnostics.Messages
{
    [Serializable]
    [DataContract]
    public sealed class HostInformationMessage
    {
        [DataMember]
        public DateTime TimeStamp { get; set; }

        [DataMember]
        public List<HostMetric> Metrics { get; set; }
    }
}

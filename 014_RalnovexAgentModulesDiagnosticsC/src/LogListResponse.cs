using System;
using System.Collections.Generic;
using System.Runtime.Serialization;


namespace Ralnovex.Agent.Modules.Diagnostics.Contracts
{
    /// <summary>
    /// Reply object that contains a list of Log files
    /// </summary>
    [Serializable]
    [DataContract]
    [KnownType(typeof(List<string>))]
    public sealed class LogListResponse : AgentResponse
    {
        /// <summary>
        /// Declared as IEnumerable, so the concrete collection must be a registered known type;
        /// List&lt;string&gt; is the one declared above.
        /// </summary>
        [DataMember]
        public IEnumerable<string> LogList { get; set; }
    }
}

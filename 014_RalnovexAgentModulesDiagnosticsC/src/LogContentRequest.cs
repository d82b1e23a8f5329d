using System;
using System.Runtime.Serialization;


namespace Ralnovex.Agent.Modules.Diagnostics.Contracts
{
    /// <summary>
    /// Used to request the content of a specific log(file)
    /// </summary>
    [Serializable]
    [DataContract]
    public sealed class LogContentRequest : AgentRequest
    {
        /// <summary>
        /// Names one file, presumably as returned in a LogListResponse.
        /// </summary>
        [DataMember]
        public string FileName { get; set; }
    }
}

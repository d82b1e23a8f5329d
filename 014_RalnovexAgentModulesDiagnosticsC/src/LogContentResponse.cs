using System;
using System.Runtime.Serialization;


namespace Ralnovex.Agent.Modules.Diagnostics.Contracts
{
    /// <summary>
    /// Response object containing content of a Log(file)
    /// </summary>
    [Serializable]
    [DataContract]
    public sealed class LogContentResponse : AgentResponse
    {
        /// <summary>
        /// Holds the whole file content as one string, so its size is bounded by the binding's
        /// message size limits.
        /// </summary>
        [DataMember]
        public string Content { get; set; }
    }
}

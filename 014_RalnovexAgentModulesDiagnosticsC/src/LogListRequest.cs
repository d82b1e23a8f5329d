using System;
using System.Runtime.Serialization;


namespace Ralnovex.Agent.Modules.Diagnostics.Contracts
{
    /// <summary>
    /// Request LogList from Agent
    /// A LogList is list of Log files
    /// </summary>
    [Serializable]
    [DataContract]
    public sealed class LogListRequest : AgentRequest
    {
        /// <summary>
        /// Filter on Logs included in list
        /// For example buildState*.log will match all files using that pattern 
        /// </summary>
        [DataMember]
        public string Filter { get; set; }
    }
}

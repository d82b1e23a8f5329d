using System;
using System.Runtime.Serialization;


namespace Ralnovex.Agent.Modules.Diagnostics.Contracts.Commands
{
    /// <summary>
    /// Response object that contains the outcome of a Command Request
    /// </summary>
    [Serializable]
    [DataContract]
    public class CommandResponse : AgentResponse
    {
        /// <summary>
        /// Both process output streams are returned as captured text.
        /// </summary>
        [DataMember]
        public string StandardError { get; set; }

        [DataMember]
        public string StandardOutput { get; set; }

        /// <summary>
        /// The process exit code; success is whatever the invoked tool reports as zero.
        /// </summary>
        [DataMember]
        public int ExitCode { get; set; }
    }
}

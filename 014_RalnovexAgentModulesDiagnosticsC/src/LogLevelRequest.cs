using System;
using System.Runtime.Serialization;


namespace Ralnovex.Agent.Modules.Diagnostics.Contracts
{
    /// <summary>
    /// Object used to change the log level of a specific Log(file)
    /// </summary>
    [Serializable]
    [DataContract]
    public sealed class LogLevelRequest : AgentRequest
    {
        /// <summary>
        /// The level to apply to the named module.
        /// </summary>
        [DataMember]
        public LogLevel Level { get; set; }

        /// <summary>
        /// Names the module whose level changes, not a log file.
        /// </summary>
        [DataMember]
        public string Module { get; set; }
    }
}

/*
 * API-side serializable command with name, context and arguments.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Ralnovex.Agent.Modules.Shell.Contracts.Api
{
    [DataContract]
    public class CommandDto
    {
        /// <summary>
        /// Keys are unique here, unlike the pair list in the Agent request.
        /// </summary>
        [DataMember]
        public Dictionary<string, string> Arguments { get; set; }
        [DataMember]
        public string Command { get; set; }
        [DataMember]
        public string Context { get; set; }
    }
}

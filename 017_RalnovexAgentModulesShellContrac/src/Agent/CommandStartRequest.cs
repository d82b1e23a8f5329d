/*
 * Serializable request carrying a command name, a context string and arguments, plus the inherited
 * CommandId.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Ralnovex.Agent.Modules.Shell.Contracts.Agent
{
    [DataContract]
    public class CommandStartRequest: CommandMessage
    {
        [DataMember]
        public string Command { get; set; }
        [DataMember]
        public string Context { get; set; }
        /// <summary>
        /// A pair list keeps order and allows repeated keys, unlike a dictionary.
        /// </summary>
        [DataMember]
        public List<KeyValuePair<string, string>> Arguments { get; set; }
    }
}

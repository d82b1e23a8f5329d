/*
 * API status record for one command: id, context, name, state and result text.
 */
using System.Runtime.Serialization;

namespace Ralnovex.Agent.Modules.Shell.Contracts.Api
{
    [DataContract]
    public class CommandStatusDto
    {
        [DataMember]
        public string CommandId { get; set; }
        [DataMember]
        public string Context { get; set; }
        [DataMember]
        public string Name { get; set; }
        /// <summary>
        /// This is the Api CommandState, not the Agent one; their numeric values differ.
        /// </summary>
        [DataMember]
        public CommandState State { get; set; }
        [DataMember]
        public string Result { get; set; }
    }
}

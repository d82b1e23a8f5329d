/*
 * Serializable response holding a list of CommandStatusResponse entries; Commands is null until
 * set.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Ralnovex.Agent.Modules.Shell.Contracts.Agent
{
    [DataContract]
    public class CommandStatusListResponse
    {
        [DataMember]
        public IList<CommandStatusResponse> Commands { get; set; }
    }
}

using System.Runtime.Serialization;

namespace Ralnovex.Agent.Modules.Shell.Contracts.Agent
{
    /// <summary>
    /// The state of the command named by CommandId, and its result once it is done.
    /// </summary>
    [DataContract]
    public class CommandStatusResponse : CommandMessage
    {
        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string Context { get; set; }

        [DataMember]
        public CommandState State { get; set; }

        [DataMember]
        public string Result { get; set; }
    }
}

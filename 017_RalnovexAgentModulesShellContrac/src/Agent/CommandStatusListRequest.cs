/*
 * Serializable request with no members; its type alone carries the meaning.
 */
using System.Runtime.Serialization;

namespace Ralnovex.Agent.Modules.Shell.Contracts.Agent
{
    [DataContract]
    public class CommandStatusListRequest
    {
    }
}

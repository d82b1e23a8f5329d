/*
 * Agent states keyed by EnumMember names. Unknown is 0 and has no serialized name.
 */
using System.Runtime.Serialization;

namespace Ralnovex.Driver.ThousandEyes.Api.V6.Agents
{
    public enum AgentState
    {
        Unknown = 0,

        [EnumMember(Value = "Online")]
        Online,

        [EnumMember(Value = "Offline")]
        Offline,

        [EnumMember(Value = "Disabled")]
        Disabled
    }
}

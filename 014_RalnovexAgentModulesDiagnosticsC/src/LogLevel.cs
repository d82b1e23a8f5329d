/*
 * Log levels sent in LogLevelRequest; EnumMember makes data contracts serialize each by its name.
 */
using System;
using System.Runtime.Serialization;


namespace Ralnovex.Agent.Modules.Diagnostics.Contracts
{
    [Serializable]
    [DataContract]
    public enum LogLevel
    {
        [EnumMember] Debug,
        [EnumMember] Warn,
        [EnumMember] Info,
        [EnumMember] Error,
        [EnumMember] Fatal,
    }
}

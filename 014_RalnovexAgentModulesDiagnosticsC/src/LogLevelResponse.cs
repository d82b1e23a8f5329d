using System;
using System.Runtime.Serialization;


namespace Ralnovex.Agent.Modules.Diagnostics.Contracts
{
    /// <summary>
    /// Response object that contains the outcome of a LogLevel Request
    /// </summary>
    [Serializable]
    [DataContract]
    public sealed class LogLevelResponse : AgentResponse
    {
    }
}

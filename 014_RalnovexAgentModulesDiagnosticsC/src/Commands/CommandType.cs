/*
 * Enumerates command kinds; None is the zero default.
 */
using System;


namespace Ralnovex.Agent.Modules.Diagnostics.Contracts.Commands
{
    [Serializable]
    public enum CommandType
    {
        None,
        Ping,
        Traceroute,
    }
}

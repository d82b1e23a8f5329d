/*
 * Flag values are Agent 1 and Module 2, so the two combined give 3.
 */
using System;

namespace Ralnovex.Agent.Framework.Modules {
    [Flags]
    public enum AgentServiceTypes {
        Agent = 0x1,
        Module = 0x2,
    }
}

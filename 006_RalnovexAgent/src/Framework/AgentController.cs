/*
 * Declares a WCF service contract that returns the agent status. IComponentTask is a disposable
 * component that exposes its Task.
 */
using System;
using System.ServiceModel;
using System.Threading.Tasks;
using log4net;

namespace Ralnovex.Agent.Framework {
    [ServiceContract]
    public interface IAgentController {
        [OperationContract]
        AgentStatus GetStatus();
    }

    public interface IComponentTask : IDisposable {
        Task Task { get; }
    }
}

/*
 * Gives the controller tool access to the agent. It reads the agent's status and the Windows
 * service's status. It starts or stops the service and resets the activation code asynchronously,
 * with cancellation.
 */
using System;
using System.ServiceProcess;
using System.Threading;
using System.Threading.Tasks;
using Ralnovex.Agent.Framework;
using Ralnovex.Agent.Security;

namespace Ralnovex.Agent.Service.Controller
{
    public interface IServiceControllerModel : IDisposable
    {
        AgentStatus GetAgentStatus();

        ServiceControllerStatus GetServiceStatus();

        Task ResetActivationCodeAsync(ActivationCode activationCode, CancellationToken cancellationToken);

        Task StartServiceAsync(CancellationToken cancellationToken);

        Task StopServiceAsync(CancellationToken cancellationToken);
    }
}

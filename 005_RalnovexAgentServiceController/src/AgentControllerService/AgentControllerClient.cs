using System;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Threading;
using System.Threading.Tasks;
using Ralnovex.Agent.Framework;

namespace Ralnovex.Agent.Service.Controller.AgentControllerService
{
    /// <summary>
    /// The client side of the agent's status endpoint: the same contract name and namespace as
    /// Ralnovex.Agent.Framework.IAgentController.
    /// </summary>
    [ServiceContract(Name = "IAgentController")]
    public interface IAgentController
    {
        [OperationContract]
        AgentStatus GetStatus();
    }

    public sealed class AgentControllerClient : ClientBase<IAgentController>, IAgentController
    {
        private const int Attempts = 5;
        private static readonly TimeSpan MonoCallTimeout = TimeSpan.FromSeconds(10);

        public AgentControllerClient(Binding binding, EndpointAddress remoteAddress)
            : base(binding, remoteAddress)
        {
        }

        /// <summary>
        /// Mono's named pipe transport waits for ever for a pipe that nobody serves, and its
        /// server is away for a moment after each connection, during which a new connection is
        /// reset. So on Mono the call is only made once the pipe's socket file is there, and a
        /// reset call is made again on a new channel; when every attempt fails the endpoint is
        /// reported as not listening, or the failure as a communication failure. A Mono server that
        /// stopped answering could hold a call for ever, so a call there is given up after
        /// MonoCallTimeout, as a timeout.
        /// </summary>
        public AgentStatus GetStatus()
        {
            for (var attempt = 1; ; attempt++)
            {
                try
                {
                    if (IsMono && !PipeExists())
                    {
                        throw new EndpointNotFoundException("There was no endpoint listening at " + Endpoint.Address.Uri);
                    }

                    var channel = attempt == 1 ? Channel : ChannelFactory.CreateChannel();
                    if (!IsMono)
                    {
                        return channel.GetStatus();
                    }

                    var call = Task.Run(() => channel.GetStatus());
                    if (Task.WhenAny(call, Task.Delay(MonoCallTimeout)).GetAwaiter().GetResult() != call)
                    {
                        throw new System.TimeoutException("The agent did not answer within " + MonoCallTimeout + ".");
                    }

                    return call.GetAwaiter().GetResult();
                }
                catch (Exception ex) when (ex is IOException || ex is EndpointNotFoundException)
                {
                    if (attempt == Attempts)
                    {
                        throw ex as CommunicationException ?? new CommunicationException(ex.Message, ex);
                    }

                    Thread.Sleep(200);
                }
            }
        }

        private static bool IsMono => Type.GetType("Mono.Runtime") != null;

        /// <summary>
        /// Mono serves a pipe on a socket file named after it in the temporary folder.
        /// </summary>
        private bool PipeExists()
        {
            var socket = "CoreFxPipe_" + Endpoint.Address.Uri.AbsolutePath.TrimStart('/').Replace('/', '\\');
            return Directory.EnumerateFiles(Path.GetTempPath(), "CoreFxPipe_*").Any(file => file.EndsWith(socket, StringComparison.Ordinal));
        }
    }
}

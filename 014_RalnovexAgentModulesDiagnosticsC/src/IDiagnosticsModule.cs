/*
 * WCF service contract exposing asynchronous log-management and network diagnostic operations;
 * each takes an AgentRequest subtype and returns an AgentResponse subtype.
 */
using System.ServiceModel;
using System.Threading.Tasks;


namespace Ralnovex.Agent.Modules.Diagnostics.Contracts
{
    [ServiceContract]
    public interface IDiagnosticsModule
    {
        /// <summary>
        /// Each operation may fault with ValidationDetail listing validation errors instead of
        /// returning a response.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(ValidationDetail))]
        Task<LogLevelResponse> ExecuteLogLevelRequestAsync(LogLevelRequest request);

        [OperationContract]
        [FaultContract(typeof(ValidationDetail))]
        Task<LogListResponse> ExecuteLogListRequestAsync(LogListRequest request);

        [OperationContract]
        [FaultContract(typeof(ValidationDetail))]
        Task<LogContentResponse> ExecuteLogContentRequestAsync(LogContentRequest request);

        /// <summary>
        /// Ping and traceroute share CommandResponse, which carries the exit code and captured
        /// output.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(ValidationDetail))]
        Task<Commands.CommandResponse> PingAsync(Commands.PingRequest request);

        [OperationContract]
        [FaultContract(typeof(ValidationDetail))]
        Task<Commands.CommandResponse> TraceRouteAsync(Commands.TraceRouteRequest request);
    }
}

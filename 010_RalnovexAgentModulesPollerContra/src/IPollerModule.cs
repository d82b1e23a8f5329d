/*
 * WCF service contract for the poller module. Its five task-based operations list tasks, fetch one
 * task's details, revalidate a task or a watch, and set an option. Each operation takes an
 * AgentRequest subclass and returns an AgentResponse subclass.
 */
using System.ServiceModel;
using System.Threading.Tasks;

namespace Ralnovex.Agent.Modules.Poller.Contracts
{
	[ServiceContract]
	public interface IPollerModule
	{
		[OperationContract]
		Task<PollerTaskListResponse> PollerTasksAsync(PollerTaskListRequest request);

		[OperationContract]
		Task<PollerTaskDetailsResponse> PollerTaskDetailsAsync(PollerTaskDetailsRequest request);

		[OperationContract]
		Task<PollerTaskRevalidateResponse> PollerTaskRevalidateAsync(PollerTaskRevalidateRequest request);

		[OperationContract]
		Task<PollerTaskRevalidateWatchResponse> PollerTaskRevalidateWatchAsync(PollerTaskRevalidateWatchRequest request);

		[OperationContract]
		Task<PollerTaskSetOptionResponse> PollerTaskSetOptionAsync(PollerTaskSetOptionRequest request);
	}
}

/*
 * WCF service contract for the tech test module: single WAP and tech-test requests return
 * responses asynchronously, while the bulk call returns nothing.
 */
using System.ServiceModel;
using System.Threading.Tasks;

namespace Ralnovex.Agent.Modules.TechTest.Contracts
{
    [ServiceContract]
    public interface ITechTestModule
    {
        /// <summary>
        /// Invalid requests are reported as faults carrying ValidationDetail errors.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(ValidationDetail))]
        Task<WapResponse> ExecuteWapRequestAsync(WapRequest request);

        [OperationContract]
        [FaultContract(typeof(ValidationDetail))]
        Task<TechTestResponse> ExecuteTechTestRequestAsync(TechTestRequest request);

        /// <summary>
        /// Returns void, so results of the bulk requests come back through no reply of this
        /// operation.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(ValidationDetail))]
        void ExecuteBulkTechTestRequestAsync(TechTestRequest[] requests);
    }
}

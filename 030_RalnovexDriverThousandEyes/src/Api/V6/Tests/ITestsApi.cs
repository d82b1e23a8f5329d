/*
 * Declares asynchronous lookups of tests: details for one test id, all tests, or tests of one
 * TestType. Each returns a TestList and takes an optional account group and cancellation token.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Ralnovex.Driver.ThousandEyes.Api.V6.Tests
{
    public interface ITestsApi
    {
        Task<TestList> GetTestDetailsAsync(int testId, int? accountGroupId = null, CancellationToken cancellationToken = default(CancellationToken));
        Task<TestList> GetTestsAsync(int? accountGroupId = null, CancellationToken cancellationToken = default(CancellationToken));
        Task<TestList> GetTestsAsync(TestType type, int? accountGroupId = null, CancellationToken cancellationToken = default(CancellationToken));
    }
}

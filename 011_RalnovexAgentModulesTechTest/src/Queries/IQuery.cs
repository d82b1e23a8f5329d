/*
 * Declares an internal contract for asynchronous queries that produce a result of type T and take
 * a cancellation token.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Ralnovex.Agent.Modules.TechTest.Queries
{
    internal interface IQuery<T>
    {
        Task<T> ExecuteAsync(CancellationToken cancellationToken);
    }
}

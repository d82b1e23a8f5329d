/*
 * Contract for fetching a URI, with optional timeout and cancellation, into a string that
 * UpdateModule uses as a file path, and for deleting what was fetched.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Ralnovex.Agent.Modules.Update
{
	public interface IDownloadStrategy : IDisposable
	{
		Task<string> DownloadAsync(Uri uri, CancellationToken cancellationToken);

		Task<string> DownloadAsync(Uri uri, TimeSpan timeout, CancellationToken cancellationToken);

		bool Delete(Uri uri);
	}
}

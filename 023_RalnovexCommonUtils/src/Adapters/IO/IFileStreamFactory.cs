/*
 * Opens a Stream for a file path with the given mode, access and sharing, either directly or as a
 * task that takes a cancellation token.
 */
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Ralnovex.Common.Utils.Adapters.IO
{
    public interface IFileStreamFactory
    {
        Stream Create(string path, FileMode mode, FileAccess access, FileShare share);

        Task<Stream> CreateAsync(string path,
            FileMode mode,
            FileAccess access,
            FileShare share,
            CancellationToken cancellationToken);
    }
}

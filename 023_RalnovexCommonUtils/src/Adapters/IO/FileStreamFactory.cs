/*
 * Opens FileStreams directly. CreateAsync retries every 200 milliseconds while the file is held
 * with a sharing or lock violation.
 */
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Ralnovex.Common.Utils.Adapters.IO
{
    [ExcludeFromCodeCoverage]
    public class FileStreamFactory : IFileStreamFactory
    {
        #region IFileStreamFactory Members

        public virtual Stream Create(string path, FileMode mode, FileAccess access, FileShare share)
        {
            return new FileStream(path, mode, access, share);
        }

        public async Task<Stream> CreateAsync(string path, FileMode mode, FileAccess access, FileShare share, CancellationToken cancellationToken)
        {
            // No retry limit: only success, another error or cancellation ends the loop. Create is
            // virtual, so an override is retried too.
            while (true)
            {
                try
                {
                    return Create(path,
                        mode,
                        access,
                        share);
                }
                catch (IOException ex)
                {
                    // The low 16 bits of an IOException's HResult carry the Win32 error code.
                    var errorCode = (SystemErrorCode)(ex.HResult & 0xFFFF);

                    if (errorCode != SystemErrorCode.SharingViolation &&
                        errorCode != SystemErrorCode.LockViolation)
                    {
                        throw;
                    }
                }

                // Cancellation raises TaskCanceledException from the delay, which ends the loop.
                await Task.Delay(200, cancellationToken);
            }
        }

        #endregion
    }
}
